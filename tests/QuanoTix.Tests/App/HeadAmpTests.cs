using System.Text.Json.Nodes;
using Microsoft.Maui.Controls;
using Microsoft.Maui.StandIn;

namespace QuanoTix.Tests.App;

[Collection("Core")]
public class HeadAmpTests
{
    /// <summary>Double taps target, which opens a prompt, and answers it.</summary>
    static void Prompt(string target, string answer)
    {
        AppFixture.Do($"tap {target} 2");
        AppFixture.Answer(answer);
        // Gives the prompt's handler 100 ms on the UI loop before the caller checks anything.
        UiLoop.RunFor(100);
    }

    static void Stored(Func<JsonNode> channel, string field, string value) =>
        AppFixture.Until(() => channel()[field]?.ToJsonString() == value, $"{field} = {value} on the device");

    [Fact]
    public void HeadAmpEditsReachTheDevice()
    {
        using var app = new AppFixture();
        app.SelectChannel("IN1");
        AppFixture.Idle();
        JsonNode In1() => app.Device.Data["input"][0];
        AppFixture.Do("tap text=+");
        AppFixture.Do("tap text=+");
        AppFixture.Do("tap text=-");
        // Two + and one − leave one 0.5 dB step, stored as 5.
        Stored(In1, "Gain", "5");
        AppFixture.Do("tap text=Gain 2");
        Stored(In1, "Gain", "0");
        Prompt("text=0.0", "-12.5");
        // Typed -12.5 dB is stored as -125.
        Stored(In1, "Gain", "-125");
        AppFixture.Do("set type=Slider#1 50");
        // Slider value 50 stores -240, and the label shows "-24.0".
        Stored(In1, "Gain", "-240");
        Assert.NotNull(AppFixture.Find("text=-24.0"));
        AppFixture.Do("tap text=MUTE");
        AppFixture.Do("tap text=PHASE");
        Stored(In1, "Mute", "true");
        Stored(In1, "Phase", "true");
        Assert.NotNull(AppFixture.Find("class=mute"));
        AppFixture.Do("set type=Picker#1 2");
        Stored(In1, "Link", "2");
        Prompt("\"text=In 1\"", "Kick drum");
        Stored(In1, "Name", "\"Kick drum\"");
    }

    [Fact]
    public void TypedValuesThatDoNotFitAreRefusedOrCut()
    {
        using var app = new AppFixture();
        app.SelectChannel("OUT1");
        AppFixture.Idle();
        JsonNode Out1() => app.Device.Data["output"][0];
        Prompt("text=0.0", "3");
        Stored(Out1, "Gain", "30");
        foreach (string typed in new[] { "abc", "", "99", "-61" })
            Prompt("text=3.0", typed);
        // An empty name is refused, so the label still reads "Out 1" for the next prompt.
        Prompt("\"text=Out 1\"", "");
        Prompt("\"text=Out 1\"", "ABCDEFGHIJKLMNOPQRST");
        // A 20-letter name is cut to its first 15.
        Stored(Out1, "Name", "\"ABCDEFGHIJKLMNO\"");
        Assert.Equal(30, (int)Out1()["Gain"]);
        Assert.NotNull(AppFixture.Find("text=3.0"));
    }

    [Fact]
    public void ModuleButtonsOpenTheirModules()
    {
        using var app = new AppFixture();
        foreach (var (channel, button, module) in new[] { ("OUT1", "XOVER", "Xover"), ("OUT1", "FIR", "FIR"), ("OUT1", "DELAY", "Delay"),
            ("OUT1", "LIMIT", "Limiter"), ("OUT1", "Routing#2", "OutputRouting"), ("OUT1", "PEQ", "PEQ"), ("IN1", "GEQ", "GEQ") })
        {
            app.SelectChannel(channel);
            AppFixture.Idle();
            AppFixture.Do("tap text=" + button);
            // Waits for each module to show before the next button, so each pass starts from a
            // settled page.
            AppFixture.Until(() => AppFixture.Find("type=" + module) is View { IsVisible: true }, button + " opening " + module);
            AppFixture.Idle();
        }
    }
}
