/*
 * Two view models of a channel's limiter. Limiter_DATA serves the Dynamic and MultiDynamic
 * formats, and Limiter_EXP_DATA serves one peak or RMS limiter of the Limiter4p0 format. Both read
 * the live channel's LimitPeak or LimitRMS, clamp every edit into a range, skip unchanged values,
 * and write through Send, so linked channels on the same side get the same value before each is
 * sent. Both bypass setters write the channel's single LimitBypass through SendBypass, which also
 * bumps the device's BypassRES so the head amp's module lights refresh. Edits raise
 * PropertyChanged with a null name, which marks every property as changed.
 */
using static DSPcore.lib.kStruct;

namespace DSPcore.lib.ViewModels
{
    /// <summary>
    /// The limiter of a channel whose model uses the Dynamic or MultiDynamic (D-stack) format: peak threshold,
    /// hold and release, RMS threshold, time constant and release. Ranges follow the format (the LIMITview sliders).
    /// </summary>
    public class Limiter_DATA : Channel_DATA
    {
        private readonly LimiterFormat format;

        public Limiter_DATA(tag_module_header hdr) : base(hdr)
        {
            ModelData m = DSPdata.arrDevice[hdr.DeviceID].ModelData;
            // Input channels follow the model's input peak format and all other sides the output
            // one; the format only decides the peak ranges in Range.
            format = hdr.IOside == IOside.IN ? m.Input_limit_peak : m.Output_limit_peak;
        }

        public short peakThresh { get => ch.LimitPeak.Thresh; set => Set(LimiterType.PEAK, Limiter_CMD.Thresh, value); }
        public ushort peakHold { get => ch.LimitPeak.Hold; set => Set(LimiterType.PEAK, Limiter_CMD.Hold, value); }
        public ushort peakDecay { get => ch.LimitPeak.Release; set => Set(LimiterType.PEAK, Limiter_CMD.Release, value); }
        public short rmsThresh { get => ch.LimitRMS.Thresh; set => Set(LimiterType.RMS, Limiter_CMD.Thresh, value); }
        public ushort rmsTC { get => ch.LimitRMS.Attack; set => Set(LimiterType.RMS, Limiter_CMD.Attack, value); }
        public ushort rmsDecay { get => ch.LimitRMS.Release; set => Set(LimiterType.RMS, Limiter_CMD.Release, value); }

        public string peakThresh_str => peakThresh + " dB";
        public string peakHold_str => peakHold + " ms";
        public string peakDecay_str => peakDecay + " ms";
        public string rmsThresh_str => rmsThresh + " dB";
        public string rmsTC_str => rmsTC + " ms";
        public string rmsDecay_str => rmsDecay + " ms";

        /// <summary>On while bypassed; writing Effect flips it.</summary>
        public kBYPASS LimiterBypass
        {
            get => ch.LimitBypass ? kBYPASS.On : kBYPASS.Off;
            set
            {
                // Effect flips the current bypass, On sets it, and any other value clears it.
                bool bypass = value == kBYPASS.Effect ? !ch.LimitBypass : value == kBYPASS.On;
                SendBypass(c => c.LimitBypass = bypass);
                OnPropertyChanged(nameof(LimiterBypass));
            }
        }

        public void INC(LimiterType typ, Limiter_CMD cmd) => Step(typ, cmd, 1);
        public void DEC(LimiterType typ, Limiter_CMD cmd) => Step(typ, cmd, -1);

        /// <summary>The RMS time constant answers to Attack and to Hold (LIMITview shows it in the Hold row).</summary>
        private void Step(LimiterType typ, Limiter_CMD cmd, int by)
        {
            // Remapped before reading, so INC on the RMS Hold row steps the time constant instead
            // of landing in Range's (0, -1) case.
            if (typ == LimiterType.RMS && cmd == Limiter_CMD.Hold) { cmd = Limiter_CMD.Attack; }
            Set(typ, cmd, Get(ch, typ, cmd) + by);
        }

        /// <summary>Range of a parameter; the peak ones depend on the format.</summary>
        private (int min, int max) Range(LimiterType typ, Limiter_CMD cmd)
        {
            // multi picks the MultiDynamic ranges, otherwise the Dynamic ones apply. For amp:
            // SubModel 2 gives OutputAMP 2, so channels 0 to 3 take hold and release 0..2, while
            // channel 4 takes 0..202 and 5..1000.
            bool multi = format == LimiterFormat.MultiDynamic;
            // a D-stack internal amp channel takes its hold and release as 0 slow, 1 normal, 2 fast (LIMITview's AMP radios)
            bool amp = multi && hdr.chindex < new DstackModel(DSPdata.arrDevice[hdr.DeviceID].DeviceDetail.SubModel).OutputAMP * 2;
            // Any pair not listed, such as a peak Attack or an RMS Hold, returns (0, -1), an empty
            // range that Set treats as not editable.
            return (typ, cmd) switch
            {
                (LimiterType.PEAK, Limiter_CMD.Thresh) => multi ? (-30, 24) : (0, 100),
                (LimiterType.PEAK, Limiter_CMD.Hold) => amp ? (0, 2) : multi ? (0, 202) : (0, 100),
                (LimiterType.PEAK, Limiter_CMD.Release) => amp ? (0, 2) : multi ? (5, 1000) : (0, 100),
                (LimiterType.RMS, Limiter_CMD.Thresh) => (DynamicConstaint.ThreshMin, DynamicConstaint.ThreshMax),
                (LimiterType.RMS, Limiter_CMD.Attack) => (DynamicConstaint.AttackMin, DynamicConstaint.AttackMax),
                (LimiterType.RMS, Limiter_CMD.Release) => (DynamicConstaint.ReleaseMin, DynamicConstaint.ReleaseMax),
                _ => (0, -1),
            };
        }

        private static LimiterParam Param(ChannelData c, LimiterType typ) => typ == LimiterType.PEAK ? c.LimitPeak : c.LimitRMS;

        private static int Get(ChannelData c, LimiterType typ, Limiter_CMD cmd)
        {
            LimiterParam p = Param(c, typ);
            return cmd switch { Limiter_CMD.Thresh => p.Thresh, Limiter_CMD.Attack => p.Attack, Limiter_CMD.Hold => p.Hold, _ => p.Release };
        }

        private void Set(LimiterType typ, Limiter_CMD cmd, int value)
        {
            (int min, int max) = Range(typ, cmd);
            // An empty range leaves the parameter untouched and sends nothing.
            if (max < min) { return; }
            // Clamping makes INC, DEC and typed values stop at the ends; a peak release of 2000 on
            // a non-amp MultiDynamic channel becomes 1000.
            value = Math.Clamp(value, min, max);
            // Unchanged values are not sent, so DEC at the minimum does nothing.
            if (value == Get(ch, typ, cmd)) { return; }
            // The lambda runs on this channel and then on each linked channel, writing the same
            // clamped value into that channel's peak or RMS parameters.
            Send(c =>
            {
                LimiterParam p = Param(c, typ);
                switch (cmd)
                {
                    case Limiter_CMD.Thresh: p.Thresh = (short)value; break;
                    case Limiter_CMD.Attack: p.Attack = (ushort)value; break;
                    case Limiter_CMD.Hold: p.Hold = (ushort)value; break;
                    default: p.Release = (ushort)value; break;
                }
            });
            OnPropertyChanged(null);
        }
    }

    /// <summary>
    /// One limiter (peak or RMS) of a channel whose model uses the Limiter4p0 format: threshold (dB), ratio (n:1),
    /// attack, hold, release (ms), knee (dB), type, inside DynamicConstaint's ranges. The bypass is the channel's.
    /// </summary>
    public class Limiter_EXP_DATA : Channel_DATA
    {
        /// <summary>
        /// Min and Max are indexed by (int)cmd, so each position must hold the range of the
        /// DynamicsCMD with that numeric value. The order here is threshold, ratio, attack, hold,
        /// release, knee.
        /// </summary>
        private static readonly int[] Min = { DynamicConstaint.ThreshMin, DynamicConstaint.RatioMin, DynamicConstaint.AttackMin, DynamicConstaint.HoldMin, DynamicConstaint.ReleaseMin, DynamicConstaint.KneeMin };
        private static readonly int[] Max = { DynamicConstaint.ThreshMax, DynamicConstaint.RatioMax, DynamicConstaint.AttackMax, DynamicConstaint.HoldMax, DynamicConstaint.ReleaseMax, DynamicConstaint.KneeMax };
        /// <summary>
        /// PEAK selects the channel's LimitPeak; any other type selects LimitRMS.
        /// </summary>
        private readonly LimiterType limType;

        public Limiter_EXP_DATA(tag_module_header hdr, LimiterType limType) : base(hdr)
        {
            this.limType = limType;
        }

        private LimiterParam Param(ChannelData c) => limType == LimiterType.PEAK ? c.LimitPeak : c.LimitRMS;

        public short Threshold { get => Param(ch).Thresh; set => Set(DynamicsCMD.THRESH, value); }
        public ushort UserRatio { get => Param(ch).Ratio; set => Set(DynamicsCMD.RATIO, value); }
        public ushort attack { get => Param(ch).Attack; set => Set(DynamicsCMD.ATTACK, value); }
        public ushort hold { get => Param(ch).Hold; set => Set(DynamicsCMD.HOLD, value); }
        public ushort release { get => Param(ch).Release; set => Set(DynamicsCMD.RELEASE, value); }
        public ushort knee { get => Param(ch).Knee; set => Set(DynamicsCMD.KNEE, value); }

        public byte type
        {
            get => Param(ch).Type;
            set
            {
                // type has no range check; only an unchanged value is skipped.
                if (value == type) { return; }
                Send(c => Param(c).Type = value);
                OnPropertyChanged(nameof(type));
            }
        }

        /// <summary>On while bypassed; writing Effect flips it.</summary>
        public kBYPASS bypass
        {
            // This is the same LimitBypass that Limiter_DATA and the other limiter type use, so
            // bypassing the peak limiter also bypasses the RMS one.
            get => ch.LimitBypass ? kBYPASS.On : kBYPASS.Off;
            set
            {
                bool b = value == kBYPASS.Effect ? !ch.LimitBypass : value == kBYPASS.On;
                SendBypass(c => c.LimitBypass = b);
                OnPropertyChanged(nameof(bypass));
            }
        }

        public void INC(DynamicsCMD cmd) => Set(cmd, Get(cmd) + 1);
        public void DEC(DynamicsCMD cmd) => Set(cmd, Get(cmd) - 1);

        /// <summary>
        /// Reads through the public getters; any command not listed reads knee.
        /// </summary>
        private int Get(DynamicsCMD cmd) => cmd switch
        {
            DynamicsCMD.THRESH => Threshold,
            DynamicsCMD.RATIO => UserRatio,
            DynamicsCMD.ATTACK => attack,
            DynamicsCMD.HOLD => hold,
            DynamicsCMD.RELEASE => release,
            _ => knee,
        };

        private void Set(DynamicsCMD cmd, int value)
        {
            // INC at the top or DEC at the bottom clamps back to the current value, so nothing is
            // sent.
            value = Math.Clamp(value, Min[(int)cmd], Max[(int)cmd]);
            if (value == Get(cmd)) { return; }
            Send(c =>
            {
                LimiterParam p = Param(c);
                switch (cmd)
                {
                    case DynamicsCMD.THRESH: p.Thresh = (short)value; break;
                    case DynamicsCMD.RATIO: p.Ratio = (ushort)value; break;
                    case DynamicsCMD.ATTACK: p.Attack = (ushort)value; break;
                    case DynamicsCMD.HOLD: p.Hold = (ushort)value; break;
                    case DynamicsCMD.RELEASE: p.Release = (ushort)value; break;
                    default: p.Knee = (ushort)value; break;
                }
            });
            OnPropertyChanged(null);
        }
    }
}
