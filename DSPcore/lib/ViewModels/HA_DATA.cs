/*
 * Binds a channel's head amp controls to the live ChannelData. Each getter reads DSPdata through
 * ch. Each setter changes the channel, and through Send also every channel of its link group on
 * the same side, then sends to the device. HA_DATA holds an HA_Gain built on the same header, so
 * gain edits go through HA_Gain.SetGain, and HA_DATA turns the gain into a 0..100 slider position.
 * SetHAdata, or the header constructor, must run before edits; until then ch is a blank channel
 * and Send does nothing. The Update methods only raise PropertyChanged after the device data has
 * changed elsewhere.
 */
using System.Globalization;
using static DSPcore.lib.kStruct;

namespace DSPcore.lib.ViewModels
{
    /// <summary>The head amp of a channel: name, gain, link, mute, phase, and the state of its modules' buttons.</summary>
    public class HA_DATA : Channel_DATA
    {
        /// <summary>Link groups a channel can join; 0 = no link.</summary>
        public const int LinkGroups = 4;

        /// <summary>
        /// A snapshot of the capability flags, taken when the header is set. Until then it holds a
        /// blank channel's flags, and it is not refreshed on later reads.
        /// </summary>
        public HA_Ability Ability { get; private set; } = new(new ChannelData());
        public HA_Gain Gain { get; private set; } = new();
        /// <summary>
        /// Five entries, No Link then Link 1 to Link 4, so a Picker index equals the Link value
        /// passed to LinkSelectChange.
        /// </summary>
        public List<HA_LinkItem> LinkItem { get; } = Enumerable.Range(0, LinkGroups + 1)
            .Select(i => new HA_LinkItem { LinkName = i == 0 ? "No Link" : "Link " + i }).ToList();

        public HA_DATA()
        {
        }

        public HA_DATA(tag_module_header hdr) : base(hdr)
        {
            SetHAdata(hdr);
        }

        /// <summary>true once the object stands for a channel.</summary>
        public bool NewSession => isSet;

        /// <summary>
        /// Sets the header and rebuilds Ability and Gain for it. Gain is a separate Channel_DATA on
        /// the same header, so it reads and sends the same channel.
        /// </summary>
        public void SetHAdata(tag_module_header hdr)
        {
            this.hdr = hdr;
            isSet = true;
            Ability = new HA_Ability(ch);
            Gain = new HA_Gain(hdr);
        }

        public string CHname => ch.Name;
        public double GainSliderValue
        {
            // Maps Gain from -600..120 (0.1 dB) to 0..100; a gain of 0 gives 600 * 100 / 720 =
            // 83.3.
            get => (Gain.Gain - HA_Gain.GainMin) * 100.0 / (HA_Gain.GainMax - HA_Gain.GainMin);
            set => SetGainSliderValue(value);
        }
        public int LinkSelect => ch.Link;

        public kMUTE Mute
        {
            get => ch.Mute ? kMUTE.MUTE : kMUTE.UNMUTE;
            set
            {
                // TOGGLE flips the current mute, MUTE sets it, and any other value clears it. The
                // value is worked out once from this channel and written to every linked channel.
                bool mute = value == kMUTE.TOGGLE ? !ch.Mute : value == kMUTE.MUTE;
                Send(c => c.Mute = mute);
                OnPropertyChanged(nameof(MuteStyle));
            }
        }

        public kPHASE Phase
        {
            get => ch.Phase ? kPHASE.INVERT : kPHASE.NORMAL;
            set
            {
                bool inv = value == kPHASE.TOGGLE ? !ch.Phase : value == kPHASE.INVERT;
                Send(c => c.Phase = inv);
                OnPropertyChanged(nameof(PhaseStyle));
            }
        }

        public string MuteStyle => ch.Mute ? "mute" : "un_mute";
        public string PhaseStyle => ch.Phase ? "inv" : "nor";
        public string EQbypassStyle => ch.PEQbypass ? "eq_off" : "eq_on";
        public string GEQbypassStyle => ch.GEQbypass ? "eq_off" : "eq_on";
        public string FIRbypassStyle => ch.FIRbypass ? "fir_off" : "fir_on";
        public bool PEQenable => !ch.PEQbypass;
        public bool GEQenable => !ch.GEQbypass;
        public bool FIRenable => !ch.FIRbypass;
        public bool DelayEnable => !ch.DelayBypass;
        public bool LimitEnable => !ch.LimitBypass;

        /// <summary>Slider position 0..100 over the gain range.</summary>
        public void SetGainSliderValue(double value)
        {
            short before = Gain.Gain;
            // Inverse of the getter, rounded to whole 0.1 dB steps: 50 gives -600 + 50 * 720 / 100
            // = -240, that is -24.0 dB. SetGain clamps the result and skips an unchanged value.
            Gain.SetGain((int)Math.Round(HA_Gain.GainMin + value * (HA_Gain.GainMax - HA_Gain.GainMin) / 100.0));
            // Compared with the value before the call, so a slider move that rounds to the same
            // gain raises no change.
            if (Gain.Gain != before) { OnPropertyChanged(nameof(GainSliderValue)); }
        }

        /// <summary>Joins link group idx (0 = none); other indexes are ignored.</summary>
        public void LinkSelectChange(byte idx)
        {
            if (!isSet || idx > LinkGroups) { return; }
            // Unlike Send, this writes only this channel's Link and sends only its header.
            ch.Link = idx;
            ManageDSP.SET_CHANNEL(hdr);
            OnPropertyChanged(nameof(LinkSelect));
        }

        public void SetChannelName(string name)
        {
            // Like LinkSelectChange, this changes only this channel, not its link group.
            if (!isSet) { return; }
            ch.Name = name.Length > 15 ? name[..15] : name;
            ManageDSP.SET_CHANNEL(hdr);
            OnPropertyChanged(nameof(CHname));
        }

        public void UpdateData()
        {
            OnPropertyChanged(nameof(Ability));
            OnPropertyChanged(nameof(Gain));
            OnPropertyChanged(nameof(CHname));
            OnPropertyChanged(nameof(LinkSelect));
            // Passing MODEL_HEADAMP makes that overload refresh only the gain; any other module
            // type would send it back here, and the two overloads would call each other in a loop.
            UpdateData(MODULE_TYPE.MODEL_HEADAMP);
            UpdateEnable();
            UpdateStyle();
        }

        /// <summary>MODEL_HEADAMP: the gain; anything else: everything.</summary>
        public void UpdateData(MODULE_TYPE mod)
        {
            if (mod != MODULE_TYPE.MODEL_HEADAMP)
            {
                UpdateData();
                return;
            }
            Gain.Update();
            OnPropertyChanged(nameof(GainSliderValue));
        }

        public void UpdateEnable()
        {
            OnPropertyChanged(nameof(PEQenable));
            OnPropertyChanged(nameof(GEQenable));
            OnPropertyChanged(nameof(FIRenable));
            OnPropertyChanged(nameof(DelayEnable));
            OnPropertyChanged(nameof(LimitEnable));
        }

        public void UpdateStyle()
        {
            OnPropertyChanged(nameof(MuteStyle));
            OnPropertyChanged(nameof(PhaseStyle));
            OnPropertyChanged(nameof(EQbypassStyle));
            OnPropertyChanged(nameof(GEQbypassStyle));
            OnPropertyChanged(nameof(FIRbypassStyle));
        }
    }

    /// <summary>What a channel can do, as its model says.</summary>
    public class HA_Ability
    {
        public HA_Ability(ChannelData c)
        {
            isCHname = c.isCHname; isGain = c.isGain; isLink = c.isLink; isMUTE = c.isMUTE; isPHASE = c.isPHASE;
            isPEQ = c.isPEQ; isGEQ = c.isGEQ; isXover = c.isXover; isDELAY = c.isDELAY; isLIMIT = c.isLIMIT;
            isFIR = c.isFIR; isRouting = c.isRouting;
        }

        public bool isCHname { get; }
        public bool isGain { get; }
        public bool isLink { get; }
        public bool isMUTE { get; }
        public bool isPHASE { get; }
        public bool isPEQ { get; }
        public bool isGEQ { get; }
        public bool isXover { get; }
        public bool isDELAY { get; }
        public bool isLIMIT { get; }
        public bool isFIR { get; }
        public bool isRouting { get; }
    }

    /// <summary>The head amp gain in 0.1 dB, from GainMin to GainMax.</summary>
    public class HA_Gain : Channel_DATA
    {
        public const short GainMin = -600, GainMax = 120, GainStep = 5;

        public HA_Gain()
        {
        }

        public HA_Gain(tag_module_header hdr) : base(hdr)
        {
        }

        public short Gain => ch.Gain;
        public string Gain_str_short => (Gain / 10.0).ToString("0.0", CultureInfo.InvariantCulture);

        /// <summary>
        /// Steps of 5 = 0.5 dB; at 118, INC asks for 123, which SetGain clamps to 120.
        /// </summary>
        public void INCgain() => SetGain(Gain + GainStep);
        public void DECgain() => SetGain(Gain - GainStep);
        public void RSTgain() => SetGain(0);

        /// <summary>A typed gain in dB; false, and nothing changes, for text or a value outside the range.</summary>
        public bool gainString(string str)
        {
            if (!ParseValue(str, out double db)) { return false; }
            // Converts dB to tenths and rounds: "-12.34" gives -123, and "13" gives 130, which is
            // above GainMax, so false is returned.
            int value = (int)Math.Round(db * 10);
            if (value < GainMin || value > GainMax) { return false; }
            SetGain(value);
            return true;
        }

        internal void SetGain(int value)
        {
            short gain = (short)Math.Clamp(value, GainMin, GainMax);
            // Nothing is sent when the clamped value equals the current one, as with INC at
            // GainMax.
            if (gain == Gain) { return; }
            Send(c => c.Gain = gain);
            Update();
        }

        internal void Update()
        {
            OnPropertyChanged(nameof(Gain));
            OnPropertyChanged(nameof(Gain_str_short));
        }
    }

    /// <summary>A choice of the link Picker.</summary>
    public class HA_LinkItem
    {
        public string LinkName { get; set; } = "";
    }
}
