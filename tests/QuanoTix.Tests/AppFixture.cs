using System.Net;
using DSPcore.lib;
using Microsoft.Maui.Controls;
using Microsoft.Maui.StandIn;

namespace QuanoTix.Tests;

/// <summary>
/// The app as its head starts it (MauiProgram, App, AppShell with MainPage) on the MAUI stand-in, with the DSP device
/// stand-in on a free loopback port and a config folder of its own; Dispose closes the window (and so the core).
/// </summary>
public sealed class AppFixture : IDisposable
{
    public readonly DspDevice.Device Device = new();
    public readonly string ConfigDir = Directory.CreateTempSubdirectory().FullName;

    public AppFixture()
    {
        // Port 0 lets the device take a free port, which Device.Port reports after Start.
        Device.Start(0);
        // Both variables must be set before ConfigService.Load and Head.Open, which read them at
        // start.
        Environment.SetEnvironmentVariable("QUANOTIX_DEVICES", $"{IPAddress.Loopback}:{Device.Port}");
        Environment.SetEnvironmentVariable("QUANOTIX_CONFIG_DIR", ConfigDir);
        ConfigService.Load();
        // Resets module data left in the static core by earlier tests.
        DSPdata.MainModData = new(0);
        Head.Open(MauiProgram.CreateMauiApp);
        // class=0 is the device's card, so the device has been found and drawn.
        Until(() => Page is MainPage && DSPdata.arrDevice.Count > 0 && Find("class=0") != null, "the device on MainPage");
    }

    public static Page Page => Driver.Root;

    public static Element Find(string target)
    {
        // Any failure reads as null, so Until predicates can poll for elements that do not exist
        // yet.
        try { return Driver.Find(target); }
        catch (Exception) { return null; }
    }

    /// <summary>Lets the UI loop run until done holds (or fails the test).</summary>
    public static void Until(Func<bool> done, string what, int ms = 8000) =>
        Assert.True(UiLoop.RunUntil(() => UiLoop.Run(done), ms), "waited for " + what);

    public static string Do(string command) => Driver.Execute(command);

    /// <summary>Waits until the page is not busy (a channel or module change is over).</summary>
    public static void Idle() => Until(() => Find("type=ActivityIndicator") is View { IsVisible: false }, "the page idle");

    /// <summary>Waits for the alert or prompt, answers it (null cancels) and returns what it showed.</summary>
    public static string Answer(string text)
    {
        Until(() => Dialogs.Current != null, "an alert or prompt");
        string shown = Dialogs.Current.ToString();
        Do("answer " + text);
        return shown;
    }

    /// <summary>Taps the device's card and waits for DevicePage with its channels.</summary>
    public void OpenDevice()
    {
        Do("tap class=0");
        Until(() => Page is Pages.DevicePage && Find("text=IN1") != null, "DevicePage");
    }

    /// <summary>Opens the device and selects a channel by its block's label (IN1, P1, OUT1 ...).</summary>
    public void SelectChannel(string label)
    {
        // The device is opened only when DevicePage is not already showing.
        if (Page is not Pages.DevicePage) OpenDevice();
        Do("tap text=" + label);
        // NewSession marks the head amp as bound to the newly selected channel.
        Until(() => Find("modHA") is View ha && ha.BindingContext is DSPcore.lib.ViewModels.HA_DATA d && d.NewSession, "the head amp of " + label);
        Idle();
    }

    /// <summary>Opens a module of the selected channel (its type name) by tapping the head amp's button.</summary>
    public static void OpenModule(string button, string module)
    {
        Do("tap " + button);
        Until(() => Find("type=" + module) is View { IsVisible: true }, module);
        Idle();
    }

    public void Dispose()
    {
        Head.Close();
        Device.Stop();
        // Errors caught on the UI loop fail the test, after the window and device are already
        // down.
        Assert.Empty(UiLoop.Errors);
    }
}
