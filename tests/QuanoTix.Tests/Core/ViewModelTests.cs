/*
 * Tests the view models that edit a channel: head amp, PEQ and GEQ bands, delay, crossover and
 * limiter. Most tests call HandFilled. It replaces the core's device lists with one device of
 * three identical inputs and returns those inputs, so the assertions can read what the view models
 * changed. The first test instead runs the core against a device on loopback and checks that its
 * edits survive a scene reload.
 */
using System.Net;
using DSPcore.lib;
using DSPcore.lib.ViewModels;
using static DSPcore.lib.kStruct;

namespace QuanoTix.Tests.Core;

// DSPdata is the core's: these tests run in its collection, most with DSPdata filled by hand (one device, three inputs).
[Collection("Core")]
public class ViewModelTests
{
    /// <summary>
    /// Input 0 of device 0, the first of HandFilled's channels.
    /// </summary>
    private static readonly tag_module_header In0 = new(0) { IOside = IOside.IN, chindex = 0 };

    /// <summary>
    /// Every PEQ band starts at gain_idx 36, freq_idx 100 and q_idx 20, and every GEQ band at
    /// gain_idx 36. The tests compare against these values.
    /// </summary>
    private static ChannelData[] HandFilled(LimiterFormat peak = LimiterFormat.Dynamic)
    {
        ChannelData Ch() => new()
        {
            PEQ = Enumerable.Range(0, 5).Select(_ => new EQband { gain_idx = 36, freq_idx = 100, q_idx = 20 }).ToArray(),
            GEQ = Enumerable.Range(0, 31).Select(_ => new EQband { gain_idx = 36 }).ToArray(),
        };
        var inputs = new[] { Ch(), Ch(), Ch() };
        // All three lists are cleared and refilled together, so index 0 in each refers to the same
        // hand-made device.
        DSPdata.arrDevice.Clear();
        DSPdata.DeviceAr.Clear();
        DSPdata.arrDetail.Clear();
        // MaxDelay 100 is the cap that the delay tests run into; peak sets the input limiter
        // format.
        DSPdata.arrDevice.Add(new DeviceData { InputData = inputs, ModelData = { MaxDelay = 100, Input_limit_peak = peak } });
        DSPdata.DeviceAr.Add(new DeviceUnit(0, new IPEndPoint(IPAddress.Loopback, 9)));
        DSPdata.arrDetail.Add(new DeviceDetail());
        return inputs;
    }

    [Fact]
    public void ChangesReachTheDeviceStandInAndSurviveASceneReload()
    {
        using var f = new DeviceFixture();
        DeviceFixture.LoadScene();
        var out2 = new tag_module_header(0) { IOside = IOside.OUT, chindex = 2 };
        var ha = new HA_DATA(out2);
        // Fresh view model instances after the reload must read back each edit made here, with the
        // gain reading 5.
        ha.Gain.INCgain();
        ha.Mute = kMUTE.TOGGLE;
        ha.SetChannelName("Sub L");
        new PEQ_Section_DATA(out2, 3).StrTOvalue("6", EQ_CMD.Gain);
        new XOVER_DATA(out2).HPF_Type = 9;
        new Delay_DATA(out2).DelayMS = 12.34;
        new Device_DATA(out2).PanelBright = 200;

        DeviceFixture.LoadScene();
        Assert.Equal((5, kMUTE.MUTE, "Sub L"), (ha.Gain.Gain, ha.Mute, ha.CHname));
        Assert.Equal("6.0", new PEQ_Section_DATA(out2, 3).gain_str);
        Assert.Equal((9, 12.34), (new XOVER_DATA(out2).HPF_Type, new Delay_DATA(out2).DelayMS));
        // Zeroed locally, so the value of 200 can only come from the device's identity reply.
        DSPdata.arrDevice[0].PanelBright = 0;
        DSPtask.StartupSuccess();  // asks for the identity, which carries the settings
        Assert.True(DeviceFixture.WaitFor(() => DSPdata.arrDevice[0].PanelBright == 200), "panel brightness not stored");
    }

    [Fact]
    public void EqBandStepsStopAtTheTableEndsAndResetGoesToZeroDb()
    {
        var ch = HandFilled();
        var band = new PEQ_Section_DATA(In0, 0);
        // At index 0, DEC must not go below the start of the table.
        band.gain_idx = 0;
        band.DEC(EQ_CMD.Gain);
        Assert.Equal(0, ch[0].PEQ[0].gain_idx);
        band.freq_idx = EQconstaint.FreqTableLength - 1;
        band.INC(EQ_CMD.Freq);
        Assert.Equal(EQconstaint.FreqTableLength - 1, band.freq_idx);
        // The last frequency entry shows as 20.0k and maps to 20000 Hz.
        Assert.Equal("20.0k", band.freq_str);
        Assert.Equal(20000, band.EQbandData.param.Freq);
        band.RESET_EQ(EQ_CMD.Gain, true);
        Assert.Equal("0.0", band.gain_str);

        var geq = new GEQ_Section_DATA(In0, 17);
        geq.RESET_EQ(EQ_CMD.freq, false);
        Assert.Equal("1.00k", geq.freq_str);
    }

    [Theory]
    [InlineData("abc", EQ_CMD.Gain)]
    [InlineData("18.5", EQ_CMD.Gain)]
    [InlineData("10", EQ_CMD.Freq)]
    [InlineData("30", EQ_CMD.LPeq)]
    [InlineData("1", EQ_CMD.EQtype)]
    public void StrTOvalueRejectsTextAndValuesOutsideTheTable(string typed, EQ_CMD cmd)
    {
        var ch = HandFilled();
        var band = new PEQ_Section_DATA(In0, 1);
        // Each case must fail and leave the band exactly as HandFilled made it, with type_idx
        // still 0.
        Assert.False(band.StrTOvalue(typed, cmd));
        Assert.Equal((36, 100, 20, 0), (ch[0].PEQ[1].gain_idx, ch[0].PEQ[1].freq_idx, ch[0].PEQ[1].q_idx, ch[0].PEQ[1].type_idx));
    }

    [Fact]
    public void StrTOvalueTakesTheNearestTableEntry()
    {
        HandFilled();
        var band = new PEQ_Section_DATA(In0, 1);
        Assert.True(band.StrTOvalue("-3.2", EQ_CMD.Gain));
        Assert.True(band.StrTOvalue("1000", EQ_CMD.Freq));
        Assert.True(band.StrTOvalue("2", EQ_CMD.LPeq));  // 1.97 is the nearest Q
        // -3.2 snaps to the nearest gain entry, -3.0, and 1000 snaps to 1.00k.
        Assert.Equal(("-3.0", "1.00k", "1.97"), (band.gain_str, band.freq_str, band.q_str));
    }

    [Fact]
    public void HeadAmpGainStaysInItsRangeAndGainStringRejectsBadInput()
    {
        var ch = HandFilled();
        var ha = new HA_DATA(In0);
        // Non-numeric text and 12.5 are rejected. -3.5 is stored as -35, so the channel holds gain
        // in tenths of a dB.
        Assert.False(ha.Gain.gainString("loud"));
        Assert.False(ha.Gain.gainString("12.5"));
        Assert.True(ha.Gain.gainString("-3.5"));
        Assert.Equal(-35, ch[0].Gain);
        Assert.Equal("-3.5", ha.Gain.Gain_str_short);
        // With the slider at its top, INC must stay at GainMax; with the slider at 0, DEC must
        // stay at GainMin.
        ha.SetGainSliderValue(100);
        ha.Gain.INCgain();
        Assert.Equal(HA_Gain.GainMax, ch[0].Gain);
        ha.SetGainSliderValue(0);
        ha.Gain.DECgain();
        Assert.Equal(HA_Gain.GainMin, ch[0].Gain);
        ha.Gain.RSTgain();
        Assert.Equal(0, ch[0].Gain);
    }

    [Fact]
    public void MuteAndPhaseToggle()
    {
        var ch = HandFilled();
        var ha = new HA_DATA(In0);
        ha.Mute = kMUTE.TOGGLE;
        ha.Phase = kPHASE.TOGGLE;
        Assert.Equal(("mute", "inv"), (ha.MuteStyle, ha.PhaseStyle));
        Assert.True(ch[0].Mute && ch[0].Phase);
        ha.Mute = kMUTE.TOGGLE;
        ha.Phase = kPHASE.TOGGLE;
        Assert.Equal(("un_mute", "nor"), (ha.MuteStyle, ha.PhaseStyle));
    }

    [Fact]
    public void LinkCopiesAChangeToTheLinkedChannelOnly()
    {
        var ch = HandFilled();
        // Puts inputs 0 and 2 in link group 1 and leaves input 1 out. Edits to input 0 are then
        // copied to input 2 only.
        new HA_DATA(In0).LinkSelectChange(1);
        new HA_DATA(In0 with { chindex = 2 }).LinkSelectChange(1);
        var ha = new HA_DATA(In0);
        ha.Mute = kMUTE.TOGGLE;
        new PEQ_Section_DATA(In0, 0).INC(EQ_CMD.Gain);
        Assert.Equal((true, false, true), (ch[0].Mute, ch[1].Mute, ch[2].Mute));
        Assert.Equal((37, 36, 37), (ch[0].PEQ[0].gain_idx, ch[1].PEQ[0].gain_idx, ch[2].PEQ[0].gain_idx));
        // Once input 0 leaves the link, its toggle affects it alone, and input 2 stays muted.
        ha.LinkSelectChange(0);
        ha.Mute = kMUTE.TOGGLE;
        Assert.Equal((false, true), (ch[0].Mute, ch[2].Mute));
    }

    [Fact]
    public void DelayStaysInsideZeroToMaxDelay()
    {
        var ch = HandFilled();
        var delay = new Delay_DATA(In0);
        delay.DECdelay();
        Assert.Equal(0, ch[0].Delay);
        // 250 ms is clamped to MaxDelay 100. An INC at the cap leaves Delay at 10000, so Delay
        // counts hundredths of a ms.
        delay.DelayMS = 250;
        Assert.Equal(100.0, delay.DelayMS);
        delay.INCdelay();
        Assert.Equal(10000, ch[0].Delay);
        // Setting BP reads back as OFF.
        delay.bYPASS = kBYPASS.BP;
        Assert.Equal(kBYPASS.OFF, delay.bYPASS);
    }

    [Fact]
    public void DelayInMsAndInDistanceAgree()
    {
        HandFilled();
        var delay = new Delay_DATA(In0);
        // 10 ft converted to ms and back must print 10.00.
        delay.DelayMS = TConvert.ConverterDelay(DelayType.feet, 10);
        Assert.Equal("10.00", TConvert.DelayConverter(delay.DelayMS, DelayType.feet));
    }

    [Fact]
    public void XoverStepsStopAtTheTableEndsAndBypassFlips()
    {
        var ch = HandFilled();
        var x = new XOVER_DATA(In0);
        x.DEC(EQ_CMD.SET_HPFREQ);
        Assert.Equal(0, ch[0].HPF.freq_idx);
        // 999 lies past the table; INC then leaves LPF on the last entry, 20.0k.
        x.LPF_Freq = 999;
        x.INC(EQ_CMD.SET_LPFREQ);
        Assert.Equal(EQconstaint.FreqTableLength - 1, ch[0].LPF.freq_idx);
        Assert.Equal("20.0k", x.LPF_FreqStr);
        x.Set_Bypass(EQ_CMD.SET_HPBYPASS);
        Assert.True(x.HPF_Bypass);
        // Bypassing sets EQtype -1, the type that EQmathTests shows yields an all-zero curve.
        Assert.Equal(-1, x.HPFband.param.EQtype);
    }

    [Fact]
    public void LimiterRangesFollowTheFormat()
    {
        var ch = HandFilled(LimiterFormat.MultiDynamic);
        var lim = new Limiter_DATA(In0);
        // Under MultiDynamic, a threshold of 100 clamps to 24, and INC stays at 24.
        lim.peakThresh = 100;
        Assert.Equal(24, ch[0].LimitPeak.Thresh);
        lim.INC(LimiterType.PEAK, Limiter_CMD.Thresh);
        Assert.Equal("24 dB", lim.peakThresh_str);
        // Setting Effect reads back as On.
        lim.LimiterBypass = kBYPASS.Effect;
        Assert.Equal(kBYPASS.On, lim.LimiterBypass);

        var exp = new Limiter_EXP_DATA(In0, LimiterType.RMS);
        // With the ratio at its maximum, INC must not raise it; one DEC must leave the knee at
        // KneeMin.
        exp.UserRatio = DynamicConstaint.RatioMax;
        exp.INC(DynamicsCMD.RATIO);
        exp.DEC(DynamicsCMD.KNEE);
        Assert.Equal((DynamicConstaint.RatioMax, DynamicConstaint.KneeMin), (ch[0].LimitRMS.Ratio, ch[0].LimitRMS.Knee));
    }
}
