namespace DSPcore.lib
{
    /// <summary>
    /// One channel of a device: what it can do (from the device's model) and every parameter it holds.
    /// The device sends it whole in its scene; ManageDSP.SET_CHANNEL sends it back after each change.
    /// EQ values are indexes into EQconstaint's tables (EqGain, FreqTable, QVFactorTable).
    /// </summary>
    public class ChannelData
    {
        // abilities
        public bool isCHname, isGain, isLink, isMUTE, isPHASE, isPEQ, isGEQ, isXover, isDELAY, isLIMIT, isFIR, isRouting;

        // head amp: gain in 0.1 dB, link group (0 = none)
        public string Name = "";
        public short Gain;
        public bool Mute, Phase;
        public byte Link;

        // PEQ / GEQ
        public bool PEQbypass, GEQbypass;
        public EQband[] PEQ = [];
        public EQband[] GEQ = [];

        // crossover
        public XoverFilter HPF = new();
        public XoverFilter LPF = new();

        // delay in 0.01 ms
        public ushort Delay;
        public bool DelayBypass;

        // limiter
        public LimiterParam LimitPeak = new();
        public LimiterParam LimitRMS = new();
        public bool LimitBypass;

        // FIR impulse response
        public double[] FIRtaps = [];
        public bool FIRbypass;

        // routing of an input: bit n = output n
        public ulong SendTO;

        // meter levels in dB, as the device reports them
        public double Level, LimitLevel;
    }

    public class EQband
    {
        public int gain_idx, freq_idx, q_idx, type_idx;
        public bool ByPass;
    }

    public class XoverFilter
    {
        public int freq_idx, type_idx;
        public bool Bypass;
    }

    public class LimiterParam
    {
        public short Thresh;
        public ushort Ratio, Attack, Hold, Release, Knee;
        public byte Type;
        public bool Bypass;
    }
}
