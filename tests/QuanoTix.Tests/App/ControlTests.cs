/*
 * Calls ControlLogic and a KnobSlider directly on the UI loop inside an AppFixture, then checks
 * what reached the device's controls data or what the Driver finds shown. Each test waits with
 * AppFixture.Until for effects that arrive later, and Dispose pops any popup left open.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.StandIn;
using Mopups.Pages;
using Mopups.Services;
using QuanoTix.Assets;
using QuanoTix.Knob;
using QuanoTix.Services;

namespace QuanoTix.Tests.App;

/// <summary>What no page calls yet: ControlLogic's control messages and help popup, and the KnobSlider.</summary>
[Collection("Core")]
public sealed class ControlTests : IDisposable
{
    /// <summary>
    /// The ?. chain gives null when the device holds no entry for id, which the first test uses to
    /// show that nothing was sent.
    /// </summary>
    static int? Control(AppFixture app, string id) => (int?)app.Device.Data["controls"]?[id]?["value"];

    /// <summary>A popup left open would cover the next test's pages.</summary>
    public void Dispose() => UiLoop.Run(() => { while (MopupService.Instance.PopupStack.Count > 0) MopupService.Instance.PopAsync(); });

    [Fact]
    public void ControlTapAndFaderCommandsReachTheSelectedDevice()
    {
        using var app = new AppFixture();
        UiLoop.Run(() => ControlLogic.OnControlTapped(new Grid { StyleId = "btn_play" }, new TappedEventArgs(null)));
        AppFixture.Until(() => Control(app, "btn_play") == 1, "the tap");
        // Each command is checked before the next is sent, so the values trace the fader step by
        // step: DOWN 1, UP 0, RESET 2, FIRE 5.
        foreach (var (command, value) in new[] { ("DOWN", 1), ("UP", 0), ("RESET", 2), ("FIRE", 5) })
        {
            UiLoop.Run(() => ControlLogic.ManageFaderParameter("fd_master", command));
            AppFixture.Until(() => Control(app, "master") == value, command);
        }

        // an unknown command, and a tap on a view that is not a control grid, send nothing
        UiLoop.Run(() => ControlLogic.ManageFaderParameter("fd_master", "HOLD"));
        UiLoop.Run(() => ControlLogic.OnControlTapped(new Label { StyleId = "lbl_name" }, new TappedEventArgs(null)));
        // Runs the UI loop for 200 ms so that a stray message would have arrived before the
        // assert.
        AppFixture.Do("wait 200");
        Assert.Equal((5, null), (Control(app, "master"), Control(app, "lbl_name")));
    }

    [Fact]
    public void HelpOpensForAControlsIdAndItsCloseTapClosesIt()
    {
        using var app = new AppFixture();
        foreach (string id in new[] { "fd_master", "fm_mix", "hp1" })
            UiLoop.Run(() => ControlLogic.ShowHelpForControl(id));
        // None of these three ids opens a help popup.
        Assert.Empty(MopupService.Instance.PopupStack);

        UiLoop.Run(() => ControlLogic.ShowHelpForControl("btn_play"));
        Assert.IsType<HelpPopup>(AppFixture.Page);
        Assert.NotNull(AppFixture.Find("text=btn_play"));
        // The Driver looks in the top popup before the page, so CLOSE is found on the HelpPopup.
        AppFixture.Do("tap text=CLOSE");
        AppFixture.Until(() => AppFixture.Page is MainPage, "the popup closed");
    }

    [Fact]
    public void KnobSliderTakesATapOrADragWithinItsRangeAndDraws()
    {
        using var app = new AppFixture();
        var changes = new List<(int, int)>();
        var knob = UiLoop.Run(() =>
        {
            var k = new KnobSlider { HeightRequest = 120, MaxValue = 50, KnobID = 3 };
            k.onValueChange += (id, v) => changes.Add((id, v));
            MopupService.Instance.PushAsync(new PopupPage { Content = k });
            return k;
        });
        // Letting the loop run gives the pushed knob its drawn height. The taps below then hit y 5
        // and y 115, outside the track, giving 50 and 0, and y 60, giving 25.
        AppFixture.Do("wait 50");
        // the track runs from y 10 (MaxValue) to 110 (0) of the height it was drawn at
        foreach (string y in new[] { "5", "115", "60" })
            AppFixture.Do("tap type=KnobSlider 0 " + y);
        // With no press yet, this move records no change.
        AppFixture.Do("point type=KnobSlider moved 0 35");
        AppFixture.Do("point type=KnobSlider pressed 0 60");
        // Dragging to y 35 gives (110 - 35) / 100 * 50 = 37.5, recorded as 37; y -20 lies above
        // the track and gives MaxValue 50.
        AppFixture.Do("point type=KnobSlider moved 0 35");
        AppFixture.Do("point type=KnobSlider moved 0 -20");
        AppFixture.Do("point type=KnobSlider released 0 -20");
        // After release, this move records nothing.
        AppFixture.Do("point type=KnobSlider moved 0 60");
        Assert.Equal(new[] { (3, 50), (3, 0), (3, 25), (3, 37), (3, 50) }, changes);
        Assert.Equal(50f, knob.Value);
    }
}
