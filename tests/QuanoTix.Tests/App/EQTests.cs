using System.Text.Json.Nodes;
using DSPcore.lib;
using DSPcore.lib.Calculate;
using Microsoft.Maui.Controls;
using Microsoft.Maui.StandIn;
using QuanoTix.Modules.EQfft;

namespace QuanoTix.Tests.App;

/// <summary>PEQ (OUT1: 10 bands, the first module shown) and GEQ (IN1: 31 bands, after the hidden PEQ in the tree).</summary>
[Collection("Core")]
public class EQTests
{
    static JsonNode Band(AppFixture app, string side, string eq, int band) => app.Device.Data[side][0][eq][band];
    static int Idx(AppFixture app, string side, string eq, int band, string key) => (int)Band(app, side, eq, band)[key];

    /// <summary>A command, then the handlers' Task.Run work and their continuations end, as between a person's taps.</summary>
    static string Do(string command)
    {
        string shown = AppFixture.Do(command);
        // An empty task is queued after the command's handlers, and its completion is waited for.
        var queued = Task.Run(() => { });
        AppFixture.Until(() => queued.IsCompleted, "the thread pool");
        // Runs the UI loop for 20 ms, so continuations posted back to the UI thread can run before
        // the next command.
        UiLoop.RunFor(20);
        return shown;
    }

    static void Answer(string text)
    {
        AppFixture.Answer(text);
        Do("");
    }

    static void OpenPEQ(AppFixture app)
    {
        app.SelectChannel("OUT1");
        AppFixture.Until(() => AppFixture.Find("type=PEQ") is View { IsVisible: true }, "PEQ");
    }

    static void OpenGEQ(AppFixture app)
    {
        app.SelectChannel("IN1");
        AppFixture.OpenModule("text=GEQ", "GEQ");
    }

    /// <summary>The band's curve is EQfftCalculate's response of what the device holds, and its point sits at its frequency and gain.</summary>
    static void CurveFollows(AppFixture app, string side, string eq, int band)
    {
        var b = Band(app, side, eq, band);
        // The frequency, gain and Q come from the same tables the app uses, indexed by what the
        // device stores. The last argument, 0, is passed unchanged to calculateEQ_FFT.
        double f = EQconstaint.FreqTable[(int)b["freq_idx"]], g = EQconstaint.EqGain[(int)b["gain_idx"]];
        var expected = new EQfftCalculate().calculateEQ_FFT(g, f, EQconstaint.QVFactorTable[(int)b["q_idx"]], (int)b["type_idx"], 0);
        var p = EQdrawer.EQDataProperty;
        // Curves are compared within 1e-6. The block's frequency and gain must match exactly,
        // since both come from the same table entries.
        AppFixture.Until(() => p.curvePointArray[band].Zip(expected).All(x => Math.Abs(x.First - x.Second) < 1e-6), "the curve of band " + band);
        Assert.Equal((f, g), (p.FreqTemp[band], p.GainTemp[band]));
    }

    [Fact]
    public void PeqBandEditsReachTheDeviceAndSurviveAReload()
    {
        using var app = new AppFixture();
        OpenPEQ(app);
        int O(int band, string key) => Idx(app, "output", "PEQ", band, key);

        // From band 1, two > taps and one < tap end on band 2, index 1.
        foreach (var t in new[] { "Image#2", "Image#2", "Image#1" }) Do("tap type=" + t); // > > < : band 2
        Do("tap type=Image#4");      // gain >
        Do("tap type=Image#6");      // freq >
        Do("tap type=Image#7");      // Q <
        // Each tap is one table step from the starting 36, 50 and 20.
        AppFixture.Until(() => (O(1, "gain_idx"), O(1, "freq_idx"), O(1, "q_idx")) == (37, 51, 19), "band 2 on the device");
        Do("tap type=Image#3");      // gain <
        AppFixture.Until(() => O(1, "gain_idx") == 36, "gain back");

        Do("set type=Picker#2 2");   // band 3
        // Slider value 50 is (50 − 36) × 0.5 = +7 dB, shown later as "7.0".
        Do("set type=Slider#2 50");  // gain +7 dB
        Do("set type=Slider#4 40");  // Q
        // Taps band 3's frequency label to open the prompt. Typing 1000 stores index 170, shown as
        // "1.00k".
        Do("tap text=126");          // the frequency, typed
        Answer("1000");
        Do("set type=Picker#3 1");   // Low Shelf
        AppFixture.Until(() => (O(2, "gain_idx"), O(2, "q_idx"), O(2, "freq_idx"), O(2, "type_idx")) == (50, 40, 170, 1), "band 3 on the device");
        CurveFollows(app, "output", "PEQ", 2);
        // The trailing 2 double taps the label, which resets Q to index 20.
        Do("tap text=Q 2");          // reset Q
        AppFixture.Until(() => O(2, "q_idx") == 20, "Q reset");
        Do("tap class=on");          // master EQ off
        AppFixture.Until(() => (bool)app.Device.Data["output"][0]["PEQbypass"], "PEQ bypassed");

        Do("back");
        OpenPEQ(app);
        Do("set type=Picker#2 2");
        string shown = Do("show");
        // After the reload the panel shows the bypass state, the type, the gain, the frequency and
        // the Q slider's value and range from the device.
        foreach (var s in new[] { "class=off", "\"Low Shelf\"", "\"7.0\"", "\"1.00k\"", "value=50 (0..72)" }) Assert.Contains(s, shown);
        Do("tap class=off");
        AppFixture.Until(() => !(bool)app.Device.Data["output"][0]["PEQbypass"], "PEQ on");
    }

    [Fact]
    public void PeqGraphPointPanAndPinchMoveTheBandAndItsCurve()
    {
        using var app = new AppFixture();
        OpenPEQ(app);
        int O(string key) => Idx(app, "output", "PEQ", 0, key);
        var d = new EQdrawer();
        // Presses on band 1's block, drags through 300 Hz/+3 dB to 1 kHz/+6 dB and releases. Only
        // the end point is checked.
        Do($"point grdGraph pressed {d.getBlockPosX(0)} {d.getBlockPosY(0)}");
        Do($"point grdGraph moved {d.freqToFFTScreenPosX(300)} {d.logValue_ToFFTScreenY(3)}");
        Do($"point grdGraph moved {d.freqToFFTScreenPosX(1000)} {d.logValue_ToFFTScreenY(6)}");
        Do($"point grdGraph released {d.freqToFFTScreenPosX(1000)} {d.logValue_ToFFTScreenY(6)}");
        // The frequency is allowed 3% off 1 kHz, because the position snaps to the nearest table
        // entry. +6 dB is index 48.
        AppFixture.Until(() => Math.Abs(EQconstaint.FreqTable[O("freq_idx")] / 1000 - 1) < 0.03 && O("gain_idx") == 48, "band 1 at 1 kHz, +6 dB");
        int f = O("freq_idx");
        CurveFollows(app, "output", "PEQ", 0);

        Do("pan grdGraph started 0 0");
        Do("pan grdGraph running 5 0");
        Do("pan grdGraph running 10 0");
        Do("pan grdGraph completed 10 0");
        // A 10-unit pan to the right moves the frequency up two table entries from where the drag
        // left it.
        AppFixture.Until(() => O("freq_idx") == f + 2, "frequency panned up");
        Do("pinch grdGraph started 1");
        foreach (var scale in new[] { 1.2, 1.4, 1.6 }) Do("pinch grdGraph running " + scale);
        Do("pinch grdGraph completed 1.6");
        // A pinch growing to 1.6 takes Q from index 20 to 17.
        AppFixture.Until(() => O("q_idx") == 17, "Q pinched");
        CurveFollows(app, "output", "PEQ", 0);
    }

    [Fact]
    public void ResetAllAsksFirst()
    {
        using var app = new AppFixture();
        OpenPEQ(app);
        Do("tap type=Image#4");
        AppFixture.Until(() => Idx(app, "output", "PEQ", 0, "gain_idx") == 37, "gain up");
        // The trailing 2 double taps RESET EQ. Declining the confirm below must leave the +0.5 dB
        // gain (index 37).
        Do("tap \"text=RESET EQ\" 2");
        Answer("No");
        UiLoop.RunFor(200);
        Assert.Equal(37, Idx(app, "output", "PEQ", 0, "gain_idx"));
        Do("tap \"text=RESET EQ\" 2");
        Answer("Yes");
        AppFixture.Until(() => Idx(app, "output", "PEQ", 0, "gain_idx") == 36, "PEQ reset");
        // each band back to 0 dB, Q 1, Peak, at its place on the scale (20 Hz .. 20 kHz)
        var bands = app.Device.Data["output"][0]["PEQ"].AsArray();
        Assert.All(bands, b => Assert.Equal((36, 20, 0), ((int)b["gain_idx"], (int)b["q_idx"], (int)b["type_idx"])));
        // Band 1 resets to index 0 and band 10 to index 300, the two ends of the 20 Hz to 20 kHz
        // scale.
        Assert.Equal((0, 300), ((int)bands[0]["freq_idx"], (int)bands[9]["freq_idx"]));
    }

    [Fact]
    public void GeqEditsReachTheDeviceAndSurviveAReload()
    {
        using var app = new AppFixture();
        OpenGEQ(app);
        int I(int band, string key) => Idx(app, "input", "GEQ", band, key);

        Do("tap type=Image#10");     // > : band 2
        Do("tap type=Image#12");     // gain >
        Do("tap type=Image#13");     // freq <
        Do("tap type=Image#16");     // Q >
        // Band 2 starts at frequency index 10, so one < gives 9; gain and Q each move one step.
        AppFixture.Until(() => (I(1, "gain_idx"), I(1, "freq_idx"), I(1, "q_idx")) == (37, 9, 43), "band 2 on the device");
        Do("set type=Slider#6 15");
        // Opens the prompt by tapping the gain label "0.5" (index 37). Typing -3 stores 36 − 6 =
        // 30.
        Do("tap text=0.5");          // the gain, typed
        Answer("-3");
        Do("set type=Picker#5 2");   // High Shelf
        AppFixture.Until(() => (I(1, "freq_idx"), I(1, "gain_idx"), I(1, "type_idx")) == (15, 30, 2), "band 2 edits");
        // A double tap on the third Gain label puts band 2 back at 0 dB.
        Do("tap text=Gain#3 2");
        AppFixture.Until(() => I(1, "gain_idx") == 36, "gain reset");

        var d = new EQdrawer();                 // band 10 (126 Hz) dragged to 200 Hz, -6 dB
        Do($"point grdGraph#2 pressed {d.getBlockPosX(9)} {d.getBlockPosY(9)}");
        Do($"point grdGraph#2 moved {d.freqToFFTScreenPosX(200)} {d.logValue_ToFFTScreenY(-6)}");
        Do($"point grdGraph#2 released {d.freqToFFTScreenPosX(200)} {d.logValue_ToFFTScreenY(-6)}");
        // 200 Hz is frequency index 100 and -6 dB is gain index 24.
        AppFixture.Until(() => (I(9, "freq_idx"), I(9, "gain_idx")) == (100, 24), "band 10 dragged");
        CurveFollows(app, "input", "GEQ", 9);
        Do("pinch grdGraph#2 started 1");
        // A pinch shrinking to 0.5 sets Q index 43 for band 10.
        Do("pinch grdGraph#2 running 0.5");
        AppFixture.Until(() => I(9, "q_idx") == 43, "Q pinched");
        Do("tap class=on#3");
        AppFixture.Until(() => (bool)app.Device.Data["input"][0]["GEQbypass"], "GEQ bypassed");

        Do("back");
        OpenGEQ(app);
        Do("set type=Picker#4 1");
        string shown = Do("show");
        // The reload shows band 2's type and its frequency slider at 15 out of 0..300.
        foreach (var s in new[] { "\"High Shelf\"", "value=15 (0..300)" }) Assert.Contains(s, shown);

        Do("tap \"text=RESET EQ#2\" 2");
        Answer("Yes");
        // A confirmed RESET EQ sets band 2's frequency back to index 10 and band 3's gain to 0 dB.
        AppFixture.Until(() => I(1, "freq_idx") == 10 && I(2, "gain_idx") == 36, "GEQ reset");
        Assert.Contains("value=10 (0..300)", Do("show"));  // the sliders follow the reset
    }

    [Fact]
    public void TypedTextOrValuesOutsideTheTablesKeepTheBandAndStepsStopAtTheEnds()
    {
        using var app = new AppFixture();
        OpenPEQ(app);
        int O(string key) => Idx(app, "output", "PEQ", 0, key);
        foreach (var typed in new[] { "abc", "40", "" })
        {
            // Opens the gain prompt through the second "0.0" label. "abc", "" and "40" are each
            // refused; 40 dB is past the +18 dB that index 72 reaches.
            Do("tap text=0.0#2");
            Answer(typed);
        }
        Do("tap text=1.00");
        // The Q prompt is tapped as "1.00". 100 has no entry in the Q table, so the band keeps Q
        // index 20.
        Answer("100");
        UiLoop.RunFor(200);
        Assert.Equal((36, 20), (O("gain_idx"), O("q_idx")));
        Do("tap type=Image#1");      // < at band 1
        Do("set type=Slider#4 67");
        Do("tap type=Image#8");
        // Q is set to 67 and then stepped up twice. It stops at 68, the last index.
        Do("tap type=Image#8");      // Q > at the table's end
        Do("set type=Slider#2 1");
        Do("tap type=Image#3");
        // Gain is set to 1 and stepped down twice. It stops at index 0, which is (0 − 36) × 0.5 =
        // -18 dB.
        Do("tap type=Image#3");      // gain < at -18 dB
        AppFixture.Until(() => (O("q_idx"), O("gain_idx")) == (68, 0), "the ends");
        // < on band 1 does not wrap: the picker is still on Band 1.
        Assert.Contains("Picker index=0 \"Band 1\"", Do("show"));
    }

    [Fact]
    public void PeqAfterXoverAndGeqDrawsOnlyItsBandsWithTheirQBlocks()
    {
        using var app = new AppFixture();
        // Sets OUT1's HPF before the panels open, so the Xover panel draws it.
        app.Device.Data["output"][0]["HPF"]["freq_idx"] = 65;  // 89 Hz, between the PEQ's points and Q blocks
        OpenPEQ(app);
        AppFixture.OpenModule("text=XOVER", "Xover");
        AppFixture.OpenModule("text=PEQ", "PEQ");
        var p = EQdrawer.EQDataProperty;
        // After Xover was shown, the PEQ curve must stay flat, so it holds only the PEQ's own flat
        // bands and no HPF.
        AppFixture.Until(() => p.PointArray[0].All(v => Math.Abs(v) < 1e-6), "a flat PEQ curve (no crossover in it)");
        var d = new EQdrawer();                 // where the crossover's HPF point was: nothing to drag
        // Presses where the HPF's point sits on the Xover graph and drags it. This step has no
        // assertion; the test only needs it to run without failing.
        Do($"point grdGraph pressed {d.getBlockPosX(31)} {d.getBlockPosY(31)}");
        Do("point grdGraph moved 400 100");
        Do("point grdGraph released 400 100");

        OpenGEQ(app);
        AppFixture.OpenModule("text=PEQ", "PEQ");
        // After GEQ and then PEQ again, DrawQblock must be true, so the PEQ's Q blocks are drawn
        // again.
        Assert.True(d.DrawQblock);
    }
}
