using System.Text.Json.Nodes;
using DSPcore.lib;
using DSPcore.lib.Calculate;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.StandIn;
using QuanoTix.Modules.EQfft;
using QuanoTix.ViewModel;

namespace QuanoTix.Tests.App;

/// <summary>
/// The delay, limiter and FIR panels of DevicePage, used as a person does; each value is checked on the device stand-in.
/// Rows of the limiter are reached by ClassId peak / rms: DEC, slider, INC per row (thresh 1-3, ratio 4-6, attack 7-9,
/// hold 10-12, release 13-15, knee 16-18), then the type picker (19); the D-stack external rows follow (peak 20-28).
/// </summary>
[Collection("Core")]
public class DelayLimiterFirTests
{
    static JsonNode Out(AppFixture app, int ch) => app.Device.Data["output"][ch];
    static JsonNode In(AppFixture app, int ch) => app.Device.Data["input"][ch];
    /// <summary>
    /// Finds the module's root element by its type and casts its BindingContext. A wrong T throws
    /// an InvalidCastException inside UiLoop.Run.
    /// </summary>
    static T Context<T>(string module) => UiLoop.Run(() => (T)AppFixture.Find("type=" + module).BindingContext);
    static bool Shown(string target) => UiLoop.Run(() =>
    {
        // Walks from the target up through every parent, so a visible control inside a hidden
        // container still counts as hidden.
        for (Element e = AppFixture.Find(target); e != null; e = e.Parent)
            if (e is VisualElement { IsVisible: false }) return false;
        return true;
    });

    /// <summary>The head amp's light beside a module's button.</summary>
    static bool Light(string button) =>
        UiLoop.Run(() => ((Layout)AppFixture.Find("text=" + button).Parent).Children.OfType<Ellipse>().Single().IsVisible);

    /// <summary>Selects a channel (IN1, OUT3 ...) and opens one of its modules by the head amp's button.</summary>
    static void Open(AppFixture app, string channel, string button, string module)
    {
        app.SelectChannel(channel);
        // Builds the head amp label from the last character: "IN1" gives "In 1" and "OUT3" gives
        // "Out 3".
        string name = (channel.StartsWith("IN") ? "In " : "Out ") + channel[^1];
        AppFixture.Until(() => AppFixture.Find("text=" + name) != null, "the channel selected");
        AppFixture.OpenModule("text=" + button, module);
    }

    static void Prompt(string target, string text)
    {
        AppFixture.Do("tap " + target);
        // The answer is only sent once a dialog exists, so it cannot reach an earlier prompt or
        // arrive before one opens.
        AppFixture.Until(() => Dialogs.Current != null, "the prompt of " + target);
        AppFixture.Do("answer " + text);
    }

    [Fact]
    public void DelayByTapsSliderAndSwitch()
    {
        using var app = new AppFixture();
        Open(app, "OUT2", "DELAY", "Delay");
        // Starting from 0, INC, INC, DEC leaves 1. The slider then sets 1234.4, which the device
        // stores as 1234. In units of 0.01 ms that is 12.34 ms, and 12.34 ms × 343.21 m/s gives
        // 4.235 m, shown as "4.24".
        AppFixture.Do("tap class=peak#2");   // DEC, INC, slider
        AppFixture.Do("tap class=peak#2");
        AppFixture.Do("tap class=peak#1");
        AppFixture.Until(() => (int)Out(app, 1)["Delay"] == 1, "INC, INC, DEC on the device");
        AppFixture.Do("set class=peak#3 1234.4");
        AppFixture.Until(() => (int)Out(app, 1)["Delay"] == 1234, "the slider's delay on the device");
        var view = Context<DELAYview>("Delay");
        Assert.Equal(("12.34", "4.24"), (view.bDelayMS, view.bDelayMeater));   // metres at 343.21 m/s (20 °C)

        Assert.True(Light("DELAY"));
        // The switch sets DelayBypass, and the head amp light beside DELAY goes out with it.
        AppFixture.Do("tap class=delay_on#2");
        AppFixture.Until(() => (bool)Out(app, 1)["DelayBypass"] && !Light("DELAY"), "the delay off, on the device and the head amp");
    }

    [Fact]
    public void DelayTypedInMsAndDistanceAtTheConfiguredSoundSpeed()
    {
        using var app = new AppFixture();
        Open(app, "OUT1", "DELAY", "Delay");
        var view = Context<DELAYview>("Delay");
        int Delay() => (int)Out(app, 0)["Delay"];
        Prompt("text=0.00", "5.5");
        // Typed milliseconds are stored in hundredths: 5.5 becomes 550.
        AppFixture.Until(() => Delay() == 550, "5.5 ms on the device");
        Prompt("text=5.50", "abc");
        // Text that does not parse changes nothing, so there is no event to wait for. A fixed wait
        // lets any handler run before the check that 550 and "5.50" remain.
        AppFixture.Do("wait 100");
        Assert.Equal((550, "5.50"), (Delay(), view.bDelayMS));
        Prompt("text=5.50", "-3");
        AppFixture.Until(() => Delay() == 0, "a negative delay as 0");

        // Typing a speed stores it in ConfigService, and the distance field is then converted at
        // 340 m/s.
        Prompt("text=343.21", "340");
        AppFixture.Until(() => view.bSoundSpeed == "340.00", "the typed sound speed");
        Assert.Equal(340, ConfigService.GetDouble(ConfigKey.SoundSpeed));
        // The delay is 0 again, so both fields read "0.00"; "#2" picks the second one, the
        // distance. 3.4 m / 340 m/s = 10 ms = 1000.
        Prompt("text=0.00#2", "3.4");
        AppFixture.Until(() => Delay() == 1000, "3.4 m at 340 m/s as 10 ms");
        // Setting 20 °C brings the speed back to 343.21. The stored 10 ms then reads 0.010 s ×
        // 343.21 = 3.43 m.
        Prompt("text=" + view.bTemperature, "20");
        AppFixture.Until(() => view.bSoundSpeed == "343.21" && view.bDelayMeater == "3.43", "the speed at 20 °C and the distance at it");
        Assert.Equal(20, ConfigService.GetDouble(ConfigKey.Temperature), 9);
    }

    [Fact]
    public void LimiterRowsBySliderAndTapsTypeAndSwitch()
    {
        using var app = new AppFixture();
        Open(app, "OUT1", "LIMIT", "Limiter");   // Limiter4p0 on both
        // Each command is a slider set or a DEC/INC tap on the rows in the class summary. For
        // example, rms attack is set to 25 and DEC (rms#7) then gives 24, and peak ratio 4.6 lands
        // as 5.
        foreach (string c in new[] { "tap class=peak#3", "set class=peak#5 4.6", "set class=peak#11 120", "tap class=peak#13", "set class=peak#17 6",
                                     "set class=rms#2 -12", "tap class=rms#6", "set class=rms#8 25", "tap class=rms#7", "tap class=rms#12",
                                     "set class=rms#14 500", "tap class=rms#16", "set class=peak#19 2", "tap class=limit_on#2" })
            AppFixture.Do(c);
        int P(string k) => (int)Out(app, 0)["LimitPeak"][k];
        int R(string k) => (int)Out(app, 0)["LimitRMS"][k];
        // The last command, limit_on#2, bypasses the limiter. Waiting for it also waits for every
        // command before it, since they are sent in order.
        AppFixture.Until(() => (bool)Out(app, 0)["LimitBypass"] && !Light("LIMIT"), "the limiter off, on the device and the head amp");
        Assert.Equal(new[] { 1, 5, 120, 199, 6, 2 }, new[] { P("Thresh"), P("Ratio"), P("Hold"), P("Release"), P("Knee"), P("Type") });
        Assert.Equal(new[] { -12, 5, 24, 51, 500, 2 }, new[] { R("Thresh"), R("Ratio"), R("Attack"), R("Hold"), R("Release"), R("Knee") });
        Assert.Equal((false, true), (Shown("class=peak#5"), Shown("class=rms#5")));   // types 3 and 4 have no ratio
        Open(app, "OUT2", "LIMIT", "Limiter");
        // The hidden ratio row belongs only to OUT1's type. Opening OUT2 shows the row again.
        Assert.True(Shown("class=peak#5"));   // OUT2's own type
    }

    [Fact]
    public void LimiterFollowsEachChannelsFormat()
    {
        using var app = new AppFixture();
        Open(app, "IN1", "LIMIT", "Limiter");   // Dynamic: peak thresh, hold, release; RMS thresh, time constant (the hold row), release
        // The IN1 rows keep the same class ids but stand for the Dynamic format's fields. rms#3
        // and rms#12 are the INC taps of thresh and the hold row.
        AppFixture.Do("tap class=rms#3");
        AppFixture.Do("tap class=rms#12");
        var view = Context<LIMITview>("Limiter");
        Assert.Equal(("-5 dB", "11 ms"), (view.bRMSthresh, view.bRMSHold));
        // In this format the hold row's slider writes the device's Attack field, as the wait below
        // checks with 37.
        AppFixture.Do("set class=rms#11 37");
        Assert.Equal("37 ms", view.bRMSHold);
        AppFixture.Do("set class=peak#11 70");
        AppFixture.Until(() => (int)In(app, 0)["LimitRMS"]["Thresh"] == -5 && (int)In(app, 0)["LimitRMS"]["Attack"] == 37
                               && (int)In(app, 0)["LimitPeak"]["Hold"] == 70, "the Dynamic limiter on the device");
        Assert.Equal((false, false), (Shown("class=peak#19"), Shown("class=rms#8")));

        Open(app, "OUT1", "LIMIT", "Limiter");
        // Changing to OUT1 brings back the type picker and the attack row, and the peak threshold
        // slider's floor becomes -40.
        Assert.Equal((true, true, -40.0), (Shown("class=peak#19"), Shown("class=rms#8"), UiLoop.Run(() => ((Slider)AppFixture.Find("class=peak#2")).Minimum)));
        // Reads the view object taken while IN1 was shown, so this check expects the same
        // LIMITview to show OUT1's values.
        Assert.Equal("10:1", view.bPeakRatio);
    }

    [Fact]
    public void DstackAmpLimiterByRadiosOnInternalAmpsAndRowsOnExternalOnes()
    {
        using var app = new AppFixture();
        // Changing the device's info switches the app to the D-stack format, and the wait below
        // confirms the app has read it before the panel opens.
        app.Device.Data["info"]["OutputLimitPeak"] = "MultiDynamic";   // sub-model 1: one amp module, OUT1-OUT2 internal
        AppFixture.Until(() => DSPdata.arrDevice[0].ModelData.Output_limit_peak == LimiterFormat.MultiDynamic, "the D-stack format");
        Open(app, "OUT1", "LIMIT", "Limiter");
        // On the internal amps the peak hold and release are chosen with radio buttons. The wait
        // shows FAST storing 2 and SLOW storing 0.
        AppFixture.Do("set type=RadioButton#3 true");   // hold FAST
        AppFixture.Do("set type=RadioButton#4 true");   // release SLOW
        AppFixture.Until(() => (int)Out(app, 0)["LimitPeak"]["Hold"] == 2 && (int)Out(app, 0)["LimitPeak"]["Release"] == 0, "the radios on the device");

        Open(app, "OUT3", "LIMIT", "Limiter");
        // OUT3 is an external amp, so its limiter shows the rows from 20 on instead of radios.
        Assert.False(Shown("type=RadioButton"));
        AppFixture.Do("tap class=peak#22");
        AppFixture.Do("tap class=peak#26");
        AppFixture.Until(() => (int)Out(app, 2)["LimitPeak"]["Thresh"] == 1 && (int)Out(app, 2)["LimitPeak"]["Release"] == 199, "thresh and release on the device");
    }

    [Fact]
    public void FirCurveFromTheImpulseAndSwitch()
    {
        using var app = new AppFixture();
        Open(app, "OUT1", "FIR", "FIR");
        // The expected curve is computed from the taps the device holds, with the same FFT and
        // sample rate the drawer uses, and then compared point by point.
        double[] taps = Out(app, 0)["FIRtaps"].AsArray().Select(t => (double)t).ToArray();
        double[] curve = new EQfftCalculate().calculateFIR_FFT(taps, EQfftCalculate.SampleRate);
        AppFixture.Until(() => curve.Zip(EQdrawer.EQDataProperty.PointArray[0]).All(p => Math.Abs(p.First - p.Second) < 1e-9), "the FIR's curve");
        // The FIR starts bypassed, so its light is off. Tapping fir_off#2 clears FIRbypass and
        // turns the light on.
        Assert.False(Light("FIR"));
        AppFixture.Do("tap class=fir_off#2");
        AppFixture.Until(() => !(bool)Out(app, 0)["FIRbypass"] && Light("FIR"), "the FIR on, on the device and the head amp");
    }
}
