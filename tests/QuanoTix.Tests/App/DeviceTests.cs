using System.Text.Json.Nodes;
using DSPcore.lib;
using Microsoft.Maui.Controls;
using Microsoft.Maui.StandIn;
using QuanoTix.Modules.VU;

namespace QuanoTix.Tests.App;

/// <summary>Output routing, DeviceRouting, DeviceSetting, the VU meters and the config save.</summary>
[Collection("Core")]
public class DeviceTests
{
    static JsonNode Info(AppFixture app, string key) => app.Device.Data["info"][key];
    static ulong SendTo(AppFixture app, int input) => (ulong)app.Device.Data["input"][input]["SendTO"];
    static bool Checked(string target) => UiLoop.Run(() => ((CheckBox)AppFixture.Find(target)).IsChecked);

    /// <summary>
    /// Opens DevicePage first, because the SETTING and Routing buttons are tapped there, then waits
    /// until the page of type T is current.
    /// </summary>
    static void Open<T>(AppFixture app, string button)
    {
        app.OpenDevice();
        AppFixture.Do("tap text=" + button);
        AppFixture.Until(() => AppFixture.Page is T, typeof(T).Name);
    }

    static string Answer(string text) => AppFixture.Answer(text);

    [Fact]
    public void OutputRoutingSourceCheckboxesSetTheRoutingMask()
    {
        using var app = new AppFixture();
        app.SelectChannel("OUT2");
        AppFixture.OpenModule("class=routing", "OutputRouting");
        // L = IN1 (to OUT1, OUT3), R = IN2 (to OUT2, OUT4)
        Assert.Equal((false, true), (Checked("type=CheckBox#1"), Checked("type=CheckBox#2")));
        AppFixture.Do("set type=CheckBox#1 true");
        AppFixture.Do("set type=CheckBox#2 false");
        // Ticking IN1 for OUT2 sets bit 1: 0b0101 to 0b0111. Unticking IN2 clears bit 1: 0b1010 to
        // 0b1000.
        AppFixture.Until(() => SendTo(app, 0) == 0b0111 && SendTo(app, 1) == 0b1000, "the routing on the device");

        // a model with one input has no R source: its box changes nothing
        var inputs = app.Device.Data["input"].AsArray();
        while (inputs.Count > 1) inputs.RemoveAt(1);
        // The app reads the shorter input list as a one-input model. The wait makes sure that has
        // happened before the box is ticked.
        AppFixture.Until(() => DSPdata.arrDevice[0].ModelData.Input_DSP == 1, "the one-input model");
        app.SelectChannel("OUT1");
        AppFixture.Do("set type=CheckBox#2 true");
        // No change is expected, so a fixed wait stands in for a condition before checking that
        // IN1's mask is unchanged.
        AppFixture.Do("wait 200");
        Assert.Equal(0b0111ul, SendTo(app, 0));
    }

    [Fact]
    public void DeviceRoutingShowsAndTogglesEachSourcesOutputs()
    {
        using var app = new AppFixture();
        Open<Pages.DeviceRouting>(app, "Routing");
        // Boxes with ClassId 1 to 4 are the outputs of the source chosen in the picker, read in
        // OUT1 to OUT4 order.
        bool[] Shown() => Enumerable.Range(1, 4).Select(i => Checked("class=" + i)).ToArray();
        Assert.Equal(new[] { true, false, true, false }, Shown());
        AppFixture.Do("set class=2 true");
        // Ticking OUT2 for IN1 turns 0b0101 into 0b0111.
        AppFixture.Until(() => SendTo(app, 0) == 0b0111, "IN1 to OUT2 on the device");

        AppFixture.Do("set type=Picker IN2");
        Assert.Equal(new[] { false, true, false, true }, Shown());
        AppFixture.Do("set class=4 false");
        // IN2 drops OUT4: 0b1010 becomes 0b0010. IN1's mask must stay 0b0111, so each source's
        // boxes write only that source's mask.
        AppFixture.Until(() => SendTo(app, 1) == 0b0010, "IN2 off OUT4 on the device");
        Assert.Equal(0b0111ul, SendTo(app, 0));
    }

    [Fact]
    public void TheDeviceNameIsSavedOnlyAfterTheConfirm()
    {
        using var app = new AppFixture();
        Open<Pages.DeviceSetting>(app, "SETTING");
        AppFixture.Do("set type=Entry#1 Rack A");
        AppFixture.Do("tap text=SAVE#1");
        // Declining the confirm leaves the device's first name in place. Nothing changes, so a
        // fixed wait comes before the check.
        Answer("No");
        AppFixture.Do("wait 200");
        Assert.Equal("QX-4 Demo", (string)Info(app, "Name"));

        AppFixture.Do("tap text=SAVE#1");
        Answer("Yes");
        // Confirming returns to DevicePage, which shows the new name.
        AppFixture.Until(() => AppFixture.Page is Pages.DevicePage && AppFixture.Find("text=Rack A") != null, "the name on DevicePage");
        AppFixture.Until(() => (string)Info(app, "Name") == "Rack A", "the name on the device");
    }

    [Fact]
    public void APresetLoadsAndTheSceneIsSavedUnderATypedName()
    {
        using var app = new AppFixture();
        // Preset index 1, listed as "02 Speech", is given a copy of the current outputs with OUT1
        // renamed. Loading it can then be seen in the app's OutputData.
        var speech = app.Device.Data["output"].DeepClone();
        speech[0]["Name"] = "Speech out";
        app.Device.Data["presets"][1]["output"] = speech;
        Open<Pages.DeviceSetting>(app, "SETTING");
        AppFixture.Do("set type=Picker#1 02 Speech");
        AppFixture.Do("tap text=LOAD");
        Answer("Yes");
        AppFixture.Until(() => AppFixture.Page is Pages.DevicePage && DSPdata.arrDevice[0].OutputData[0].Name == "Speech out", "preset 2 loaded");

        AppFixture.Do("tap text=SETTING");
        AppFixture.Until(() => AppFixture.Page is Pages.DeviceSetting, "DeviceSetting");
        AppFixture.Do("set type=Picker#1 2");
        AppFixture.Do("tap text=SAVE#2");
        // The first SAVE on picker index 2 opens a dialog naming the preset's initial "Music".
        // Answer(null) returns its text. The second SAVE is then answered with the new name.
        Assert.Contains("initial \"Music\"", Answer(null));
        AppFixture.Do("tap text=SAVE#2");
        Answer("Mine");
        AppFixture.Until(() => (string)app.Device.Data["presets"][2]["Name"] == "Mine"
            && (string)app.Device.Data["presets"][2]["output"]?[0]["Name"] == "Speech out", "preset 3 saved on the device");
        // The app's preset list runs one place above the device's array: device preset 2 shows at
        // index 3, as "03Mine".
        Assert.Equal("03Mine", DSPdata.arrDetail[0].Preset_name[3].Name_String);
    }

    [Fact]
    public void SubModelAndBatteryReachTheDeviceAndBackReturns()
    {
        using var app = new AppFixture();
        Open<Pages.DeviceSetting>(app, "SETTING");
        AppFixture.Do("set type=Picker#2 1");
        AppFixture.Do("set type=Picker#3 Lead-acid");
        AppFixture.Do("set type=Picker#4 6 strings");
        // The expected values are SubModel 2 for picker index 1, battery type 3 for Lead-acid and
        // 6 for "6 strings".
        AppFixture.Until(() => ((int)Info(app, "SubModel"), (int)Info(app, "BatteryType"), (int)Info(app, "BatteryString")) == (2, 3, 6), "the settings on the device");
        AppFixture.Do("tap text=BACK");
        AppFixture.Until(() => AppFixture.Page is Pages.DevicePage, "DevicePage");
    }

    [Fact]
    public void WifiPasswordsShorterThan8AreRefusedAndTheClientJoinsAFoundNetwork()
    {
        using var app = new AppFixture();
        Open<Pages.DeviceSetting>(app, "SETTING");
        AppFixture.Do("set type=Entry#2 short");
        AppFixture.Do("tap text=Save#1");
        // "short" has 5 characters and is refused with an OK-only message. "stage-pass" has 10 and
        // goes to the confirm.
        Assert.Contains("at least 8 characters", Answer("OK"));
        AppFixture.Do("set type=Entry#2 stage-pass");
        AppFixture.Do("tap text=Save#1");
        Answer("Yes");
        AppFixture.Until(() => (string)Info(app, "WifiAPpass") == "stage-pass", "the AP password on the device");

        // The networks are placed on the device before Find, so the scan returns them. The busy
        // indicator runs during the scan and stops when it ends.
        app.Device.Data["ssids"] = new JsonArray("Lobby", "FOH");
        AppFixture.Do("tap text=Find");
        Assert.True(UiLoop.Run(() => ((ActivityIndicator)AppFixture.Find("actBusy")).IsRunning));
        AppFixture.Until(() => !((ActivityIndicator)AppFixture.Find("actBusy")).IsRunning, "the busy indicator stopped");
        AppFixture.Do("set type=Picker#5 FOH");
        AppFixture.Do("set type=Entry#3 foh-secret");
        AppFixture.Do("tap text=Save#2");
        Answer("Yes");
        AppFixture.Until(() => ((string)Info(app, "WifiClientSSID"), (string)Info(app, "WifiClientPass")) == ("FOH", "foh-secret"), "the client network on the device");
    }

    [Fact]
    public void FactoryResetAfterTheConfirmBringsBackTheDevicesFirstData()
    {
        using var app = new AppFixture();
        // A changed gain is planted so the reset has something to undo.
        app.Device.Data["output"][0]["Gain"] = -100;
        Open<Pages.DeviceSetting>(app, "SETTING");
        AppFixture.Do("tap \"text=Factory Reset\"");
        Answer("No");
        AppFixture.Do("wait 200");
        Assert.Equal(-100, (int)app.Device.Data["output"][0]["Gain"]);

        AppFixture.Do("tap \"text=Factory Reset\"");
        Answer("Yes");
        // Confirming returns to DevicePage with the gain back at 0.
        AppFixture.Until(() => AppFixture.Page is Pages.DevicePage && DSPdata.arrDevice[0].OutputData[0].Gain == 0, "the reset scene");
    }

    [Fact]
    public void MetersFollowTheDevicesLevelsAndAChangedConfigIsSavedWithinASecond()
    {
        using var app = new AppFixture();
        app.OpenDevice();
        // The meter is the first child of the layout that holds the OUT1 label.
        var vu = (VuMeterControl)UiLoop.Run(() => ((Layout)AppFixture.Find("text=OUT1").Parent).Children[0]);
        // VuLevel is 96 plus the dB level: -12 gives 84, -3 gives 93, and -96 gives 0.
        AppFixture.Until(() => vu.VuLevel == 96 - 12, "OUT1 at -12 dB");
        app.Device.Data["output"][0]["Level"] = -3;
        AppFixture.Until(() => vu.VuLevel == 96 - 3, "OUT1 at -3 dB");
        app.Device.Data["output"][0]["Level"] = -96;
        AppFixture.Until(() => vu.VuLevel == 0, "OUT1 silent");

        string file = Path.Combine(app.ConfigDir, "config.json");
        ConfigService.SaveSoundSpeedByTempPrecise(30);
        // Saving a temperature has to reach config.json within the 1500 ms given to this wait.
        AppFixture.Until(() => File.Exists(file) && File.ReadAllText(file).Contains("\"Temperature\":30"), "config.json", 1500);
    }
}
