/*
 * Drives the app's crossover view through text commands and checks that each edit lands in the
 * device's own stored data for the first output. The test opens OUT1 and switches to the XOVER
 * module. It then taps, sets and drags controls located by InXover. After each group of edits,
 * Stored waits until the device's JSON for HPF or LPF matches. Drag replays a press, two moves and
 * a release on the graph, starting at the point position an EQdrawer computes for the band. The
 * order matters: each expected JSON also carries the values left by the earlier edits.
 */
using System.Text.Json.Nodes;
using DSPcore.lib;
using Microsoft.Maui.Controls;
using QuanoTix.Modules;
using QuanoTix.Modules.EQfft;

namespace QuanoTix.Tests.App;

[Collection("Core")]
public class XoverTests
{
    /// <summary>The n-th element of a type inside the crossover module, as a host target.</summary>
    static string InXover(string type, int n)
    {
        // Walks the numbered matches of the type from 1 upward until Find returns null. For each
        // match it climbs the parent chain, and only matches inside an Xover count down n. So n =
        // 2 picks the second such element even when other elements of that type come first on the
        // page.
        for (int i = 1; AppFixture.Find($"type={type}#{i}") is Element e; i++)
        {
            for (var p = e.Parent; p != null; p = p.Parent)
                if (p is Xover && --n == 0) return $"type={type}#{i}";
        }
        // Reached when the numbered matches run out before n of them were found inside a
        // crossover.
        throw new ArgumentException($"no {type} #{n} in the crossover");
    }

    /// <summary>Drags the point of a filter (Xover.HPFband / LPFband) from where the drawer puts it to x, y (the graph is drawn at the stand-in's size).</summary>
    static void Drag(int band, double x, double y)
    {
        // A fresh drawer is used only for coordinates: the press starts where it places the band's
        // point.
        var d = new EQdrawer();
        AppFixture.Do($"point grdGraph#2 pressed {d.getBlockPosX(band)} {d.getBlockPosY(band)}");
        // The first move goes halfway in x but straight to the target y, so the pointer passes
        // through an intermediate position before reaching and releasing at x, y.
        AppFixture.Do($"point grdGraph#2 moved {(x + d.getBlockPosX(band)) / 2} {y}");
        AppFixture.Do($"point grdGraph#2 moved {x} {y}");
        AppFixture.Do($"point grdGraph#2 released {x} {y}");
    }

    [Fact]
    public void XoverEditsReachTheDevice()
    {
        // Disposing the fixture at the end closes the app, stops the device and asserts that the
        // UI loop recorded no errors.
        using var app = new AppFixture();
        app.SelectChannel("OUT1");
        AppFixture.Idle();
        AppFixture.Do("tap text=XOVER");
        // The module switch is asynchronous, so the test polls until the Xover view is visible
        // before searching inside it.
        AppFixture.Until(() => AppFixture.Find("type=Xover") is View { IsVisible: true }, "the crossover");
        // Reads the device's copy of output 0's filter, so the assertions check what arrived
        // rather than what the view holds.
        JsonNode Filter(string f) => app.Device.Data["output"][0][f];
        void Stored(string f, string value) =>
            AppFixture.Until(() => Filter(f).ToJsonString() == value, $"{f} = {value} on the device");

        // The two Stored calls below give the expected HPF and LPF state after these four taps, in
        // this order.
        AppFixture.Do("tap " + InXover("Image", 2));
        AppFixture.Do("tap " + InXover("Image", 2));
        AppFixture.Do("tap " + InXover("Image", 1));
        AppFixture.Do("tap " + InXover("Image", 3));
        // Stored compares whole JSON strings, so every field and its order must match.
        Stored("HPF", """{"freq_idx":61,"type_idx":1,"Bypass":false}""");
        Stored("LPF", """{"freq_idx":289,"type_idx":1,"Bypass":true}""");
        // Slider and picker 1 drive the high-pass and 2 the low-pass, as the results below show.
        // Tapping the HPF label flips its Bypass from false to true.
        AppFixture.Do($"set {InXover("Slider", 1)} 100");
        AppFixture.Do($"set {InXover("Picker", 1)} 3");
        AppFixture.Do("tap text=HPF");
        Stored("HPF", """{"freq_idx":100,"type_idx":3,"Bypass":true}""");
        AppFixture.Do($"set {InXover("Slider", 2)} 250");
        AppFixture.Do($"set {InXover("Picker", 2)} 2");
        AppFixture.Do("tap text=LPF");
        Stored("LPF", """{"freq_idx":250,"type_idx":2,"Bypass":false}""");

        // dragging a point (up or down too) moves its frequency only, to the table entry under the pointer
        var d = new EQdrawer();
        // The targets are the screen x of table entries 150 and 200, at y values different from
        // the start. The later assertions expect only the frequency to change, with type and
        // bypass kept as set above.
        Drag(Xover.HPFband, d.freqToFFTScreenPosX(EQconstaint.FreqTable[150]), 120);
        Drag(Xover.LPFband, d.freqToFFTScreenPosX(EQconstaint.FreqTable[200]), 300);
        // One index of tolerance allows the pointer to land on a neighbouring table entry.
        AppFixture.Until(() => Math.Abs((int)Filter("LPF")["freq_idx"] - 200) <= 1, "the dragged LPF on the device");
        // From here the view's own frequencies are the expected values, so the device must hold
        // exactly the index the view chose.
        var shown = (QuanoTix.ViewModel.XOVERview)AppFixture.Find("type=Xover").BindingContext;
        Assert.InRange(shown.HPF_Freq, 149, 151);
        Stored("HPF", $$"""{"freq_idx":{{shown.HPF_Freq}},"type_idx":3,"Bypass":true}""");
        Stored("LPF", $$"""{"freq_idx":{{shown.LPF_Freq}},"type_idx":2,"Bypass":false}""");
        Assert.NotNull(AppFixture.Find("text=" + shown.LPF_FreqStr));
    }
}
