/*
 * Runs the static DSP core against a device on loopback, through DeviceFixture. The tests cover
 * discovery, scene loads, parameter writes, presets, device settings and enum aliases. They share
 * the Core collection so they run one at a time, and each fixture is disposed when its test ends,
 * which closes the core. Replies arrive asynchronously, so the tests poll with WaitFor, either on
 * a value or on a counter in DeviceFixture.Res that changes once the matching reply has been
 * handled.
 */
using System.Net;
using DSPcore.lib;
using static DSPcore.lib.kStruct;

namespace QuanoTix.Tests.Core;

[Collection("Core")]
public class ConnectionTests
{
    /// <summary>
    /// Header for output channel 1 of device 0. Both the channel data lookups and the commands
    /// below use it.
    /// </summary>
    static readonly tag_module_header Out1 = new(0) { IOside = IOside.OUT, chindex = 1 };

    [Fact]
    public void DiscoveryAddsTheDeviceOnlyWhileCreateDeviceModule()
    {
        using var f = new DeviceFixture(create: false);
        // With create false, the device must stay unlisted even after its first reply has had time
        // to arrive.
        Thread.Sleep(100);  // the first answer has come
        Assert.Empty(DSPdata.arrDevice);

        ConnDSP.CreateDeviceModule = true;
        // The flag is set first; the device is expected to be listed only after this new startup
        // query is answered.
        DSPtask.StartupSuccess();
        Assert.True(DeviceFixture.WaitFor(() => DSPdata.arrDevice.Count == 1));
        DeviceData d = DSPdata.arrDevice[0];
        Assert.Equal(("QX-4 Demo", "QX-4", IPAddress.Loopback.ToString()), (d.devName, d.ModelData.ModelName, d.devIPstring));
        Assert.Equal((4, 4, 2), (d.ModelData.Input_DSP, d.ModelData.Output_DSP, d.ModelData.PortInput));
        Assert.Equal(LimiterFormat.Limiter4p0, d.ModelData.Output_limit_peak);
        Assert.True(d.Online && OnlineRDY && d.dev_Mode == DEV_MODE.OPERATION);
    }

    [Fact]
    public void NobodyAnsweringLeavesTheListEmptyAndTheCoreRunning()
    {
        // Not in a using statement: the test disposes the fixture itself partway through to check
        // that the loop stops.
        var f = new DeviceFixture(answer: false);
        var led = new HashSet<byte>();
        // Samples ledState every 5 ms for 1.2 s, keeping each distinct value seen.
        for (var end = DateTime.UtcNow.AddMilliseconds(1200); DateTime.UtcNow < end; Thread.Sleep(5))  // two discovery rounds
            led.Add(ledState);
        Assert.Empty(DSPdata.arrDevice);
        Assert.False(OnlineRDY);
        // Bounds how many core loop passes ran while nobody answered.
        Assert.InRange(LoopCount, 1100, 2500);
        // Exactly two distinct LED values must show, so the LED changes even with no device
        // answering.
        Assert.Equal(2, led.Count);

        f.Dispose();
        // After Dispose the count must freeze: 20 ms later it is unchanged.
        long stopped = LoopCount;
        Thread.Sleep(20);
        Assert.Equal(stopped, LoopCount);
    }

    [Fact]
    public void LoadSceneFillsTheChannelsAndThenTheSelectedDevicesLevelsArePolled()
    {
        using var f = new DeviceFixture();
        DeviceFixture.LoadScene();
        // Both counters read 1 after one scene load, so the load also brings one bypass reply.
        Assert.Equal((1, 1), (DeviceFixture.Res.SceneLoad, DeviceFixture.Res.BypassRES));
        DeviceData d = DSPdata.arrDevice[0];
        Assert.Equal((4, 4, 2), (d.InputData.Length, d.OutputData.Length, d.PortInputData.Length));
        Assert.Equal(("In 1", 31, 5ul), (d.InputData[0].Name, d.InputData[0].GEQ.Length, d.InputData[0].SendTO));
        Assert.Equal((150, 5), (d.OutputData[2].Delay, d.OutputData[2].FIRtaps.Length));
        Assert.Equal("02Speech", DSPdata.arrDetail[0].Preset_name[2].Name_String);

        // Zeroing the level first means that seeing -13 later proves a new level reply was handled
        // after the scene load.
        DSPdata.GetChannel(Out1).Level = 0;
        Assert.True(DeviceFixture.WaitFor(() => DSPdata.GetChannel(Out1).Level == -13), "levels not polled");
    }

    [Fact]
    public void ParametersSentAreStoredAndComeBackWithTheNextScene()
    {
        using var f = new DeviceFixture();
        DeviceFixture.LoadScene();
        ChannelData ch = DSPdata.GetChannel(Out1);
        ch.Gain = -35;
        ch.PEQ[3].gain_idx = 50;
        ManageDSP.SET_CHANNEL(Out1);
        // 5 | 2 is 7: input 0's SendTO, which was 5 after the scene load, must read 7 at once,
        // before any reload.
        ManageDSP.OUTPUT_MATRIX(Out1, 5 | 2, 0, 1, true);
        Assert.Equal(7ul, DSPdata.arrDevice[0].InputData[0].SendTO);

        DeviceFixture.LoadScene();
        // A different ChannelData instance after the reload shows that the values come from the
        // device's reply, not from the old object.
        Assert.NotSame(ch, DSPdata.GetChannel(Out1));
        Assert.Equal((-35, 50), (DSPdata.GetChannel(Out1).Gain, DSPdata.GetChannel(Out1).PEQ[3].gain_idx));
        Assert.Equal(7ul, DSPdata.arrDevice[0].InputData[0].SendTO);
    }

    [Fact]
    public void APresetSavedThenLoadedRestoresItsChannelsAndAResetTheFilesData()
    {
        using var f = new DeviceFixture();
        DeviceFixture.LoadScene();
        DSPdata.GetChannel(Out1).Gain = -60;
        ManageDSP.SET_CHANNEL(Out1);
        // NameRes is read before saving; the save counts as done once the device's preset-name
        // reply changes it.
        int names = DeviceFixture.Res.NameRes;
        ManageDSP.SaveCurrentDatatoPRESET(0, 2, "Show");
        Assert.True(DeviceFixture.WaitFor(() => DeviceFixture.Res.NameRes != names), "preset names not answered");

        DSPdata.GetChannel(Out1).Gain = 30;
        ManageDSP.SET_CHANNEL(Out1);
        int scene = DeviceFixture.Res.SceneLoad;
        ConnDSP.LoadPreset(Out1, 2);
        // Loading preset 2 must restore the -60 that was saved, replacing the 30 set afterwards.
        Assert.True(DeviceFixture.WaitFor(() => DeviceFixture.Res.SceneLoad != scene));
        Assert.Equal(-60, DSPdata.GetChannel(Out1).Gain);
        Assert.Equal("02Show", DSPdata.arrDetail[0].Preset_name[2].Name_String);

        ManageDSP.SYS_RESET(0);
        // The preset load already moved the counter to scene + 1, so this waits for the further
        // scene load that follows the reset.
        Assert.True(DeviceFixture.WaitFor(() => DeviceFixture.Res.SceneLoad != scene + 1));
        Assert.Equal(0, DSPdata.GetChannel(Out1).Gain);
        Assert.Equal("02Speech", DSPdata.arrDetail[0].Preset_name[2].Name_String);
    }

    [Fact]
    public void DeviceSettingsAreStoredByTheDeviceAndTheWifiScanAnswered()
    {
        using var f = new DeviceFixture();
        Assert.True(DeviceFixture.WaitFor(() => DSPdata.arrDevice.Count == 1));
        DeviceData d = DSPdata.arrDevice[0];
        ManageDSP.SET_Battery_config(0, 5, 2);
        ManageDSP.SetWifiAP(0, "FOH", "secret123");
        DataStruct.tag_dev cfg = d.DeviceDetail;
        // The name is given with padding, and it must come back trimmed as "Stage Amp".
        cfg.deviceName = trimStringtoChar("  Stage Amp  ");
        ManageDSP.SaveDeviceConfig(d.devIPstring, cfg);
        Assert.Equal("Stage Amp", d.devName);

        (d.BatteryString, d.WifiClientSSID, d.devName) = (0, "", "");
        int names = DeviceFixture.Res.NameRes;
        DSPtask.StartupSuccess();
        Assert.True(DeviceFixture.WaitFor(() => d.BatteryString == 5 && d.BatteryType == 2 && d.WifiClientSSID == "FOH" && d.devName == "Stage Amp"));
        Assert.NotEqual(names, DeviceFixture.Res.NameRes);

        // Asks for the Wi-Fi network list; the WifiSSIDlist counter reaching 1 marks the reply.
        DSPdata.DeviceAr[0].GetAbility(kDetail.kDetail_wifi_ssid_list);
        Assert.True(DeviceFixture.WaitFor(() => DeviceFixture.Res.WifiSSIDlist == 1));
        Assert.Equal(["Studio", "Stage Left", "FOH"], d.WifiSSID);
    }

    [Fact]
    public void EnumAliasesTheAppReliesOnShareOneValue()
    {
        // Several names stand for one value. These checks fail if any alias pair drifts apart.
        Assert.True(IOside.IN == IOside.INPUT && IOside.IN == IOside.Input && IOside.OUT == IOside.OUTPUT);
        Assert.True(MODULE_TYPE.EQ_PEQ == MODULE_TYPE.PEQ20 && MODULE_TYPE.EQ_GEQ == MODULE_TYPE.GEQ31
            && MODULE_TYPE.LIMITER == MODULE_TYPE.LIMIT && MODULE_TYPE.ROUTING == MODULE_TYPE.OUTPUT_ROUTING);
        // SIMPLEX and XOVER must stay distinct, unlike the aliased pairs.
        Assert.NotEqual(MODULE_TYPE.SIMPLEX, MODULE_TYPE.XOVER);
        Assert.True(EQ_CMD.gain == EQ_CMD.Gain && EQ_CMD.Gain == EQ_CMD.LOAD_GAIN_ALL_BAND
            && EQ_CMD.freq == EQ_CMD.Freq && EQ_CMD.Freq == EQ_CMD.LOAD_FREQ_ALL_BAND
            && EQ_CMD.q == EQ_CMD.LPeq && EQ_CMD.LPeq == EQ_CMD.LOAD_QFUNC_ALL_BAND
            && EQ_CMD.type == EQ_CMD.EQtype && EQ_CMD.EQtype == EQ_CMD.LOAD_FTYPE_ALL_BAND
            && EQ_CMD.getEQdata == EQ_CMD.NONE && EQ_CMD.NONE == EQ_CMD.LOAD_ALL_BAND);
    }
}
