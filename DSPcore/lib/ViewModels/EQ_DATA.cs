using System.Globalization;
using DSPcore.lib.Calculate;
using static DSPcore.lib.kStruct;

namespace DSPcore.lib.ViewModels
{
    /// <summary>An item of a Picker: ID and the text shown.</summary>
    public class PickerList_cls
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
    }

    /// <summary>A band as the EQ graph draws it.</summary>
    public class EQbandData
    {
        public EQbandParam param = new();
    }

    /// <summary>The master of a channel's PEQ or GEQ: band count and master bypass.</summary>
    public abstract class EQ_Master_DATA : Channel_DATA
    {
        private readonly bool peq;

        protected EQ_Master_DATA()
        {
        }

        protected EQ_Master_DATA(tag_module_header hdr, bool peq) : base(hdr)
        {
            this.peq = peq;
        }

        protected int BandNum => (peq ? ch.PEQ : ch.GEQ).Length;

        /// <summary>true while the EQ is in effect (not bypassed).</summary>
        public bool ToggleBypass => !(peq ? ch.PEQbypass : ch.GEQbypass);

        public void FlipMasterBypass(bool send)
        {
            bool bypass = ToggleBypass;
            void flip(ChannelData c) { if (peq) { c.PEQbypass = bypass; } else { c.GEQbypass = bypass; } }
            if (send) { SendBypass(flip); } else { flip(ch); }
            OnPropertyChanged(nameof(ToggleBypass));
        }

        public void UpdateLink()
        {
            OnPropertyChanged(nameof(ToggleBypass));
        }
    }

    public class GEQ_Master_DATA : EQ_Master_DATA
    {
        public GEQ_Master_DATA()
        {
        }

        public GEQ_Master_DATA(tag_module_header hdr) : base(hdr, false)
        {
        }

        public int GEQbandNum => BandNum;
    }

    public class PEQ_Master_DATA : EQ_Master_DATA
    {
        public PEQ_Master_DATA()
        {
        }

        public PEQ_Master_DATA(tag_module_header hdr) : base(hdr, true)
        {
        }

        public int eqBandNum => BandNum;
    }

    /// <summary>
    /// One band of a channel's PEQ or GEQ. Its values are indexes into EQconstaint's tables; every change is
    /// kept inside its table, sent, and mirrored in EQbandData.param for the graph.
    /// </summary>
    public abstract class EQ_Section_DATA : Channel_DATA
    {
        /// <summary>EQ types of a band (Peak, Low Shelf, High Shelf, Low Pass, High Pass, Band Pass, Notch).</summary>
        public const int EQtypeNum = 7;

        private readonly int band;
        private readonly bool peq;

        public EQbandData EQbandData { get; } = new();

        protected EQ_Section_DATA(tag_module_header hdr, int band, bool peq) : base(hdr)
        {
            this.band = band;
            this.peq = peq;
            UpdateEQband();
        }

        private EQband[] Bands(ChannelData c) => peq ? c.PEQ : c.GEQ;
        private EQband b => Bands(ch)[band];

        public int gain_idx { get => b.gain_idx; set => Set(EQ_CMD.gain, value, true); }
        public int freq_idx { get => b.freq_idx; set => Set(EQ_CMD.freq, value, true); }
        public int q_idx { get => b.q_idx; set => Set(EQ_CMD.q, value, true); }
        public int type_idx { get => b.type_idx; set => Set(EQ_CMD.type, value, true); }
        public int EQtype => b.type_idx;

        public string gain_str => EQconstaint.EqGain[b.gain_idx].ToString("0.0", CultureInfo.InvariantCulture);
        public string freq_str => FreqString(EQconstaint.FreqTable[b.freq_idx]);
        public string q_str => EQconstaint.QVFactorTable[b.q_idx].ToString("0.00", CultureInfo.InvariantCulture);

        public void INC(EQ_CMD cmd) => Set(cmd, Get(cmd) + 1, true);
        public void DEC(EQ_CMD cmd) => Set(cmd, Get(cmd) - 1, true);

        /// <summary>Back to the band's default: 0 dB, its place on the frequency scale, the default Q, Peak.</summary>
        public void RESET_EQ(EQ_CMD cmd, bool send)
        {
            int bands = Bands(ch).Length;
            int value = cmd switch
            {
                EQ_CMD.gain => EQconstaint.GainTableLength / 2,
                EQ_CMD.freq => Nearest(EQconstaint.FreqTable, bands > 1 ? 20 * Math.Pow(1000, band / (bands - 1.0)) : 1000),
                EQ_CMD.q => Nearest(EQconstaint.QVFactorTable, peq ? 1.0 : 4.32),
                _ => 0,
            };
            Set(cmd, value, send);
        }

        /// <summary>A typed gain (dB), frequency (Hz) or Q; false, and nothing changes, for text or a value outside the table.</summary>
        public bool StrTOvalue(string str, EQ_CMD cmd)
        {
            double[] table = Table(cmd);
            if (table == null || !ParseValue(str, out double value)) { return false; }
            if (value < table.Min() || value > table.Max()) { return false; }
            Set(cmd, Nearest(table, value), true);
            return true;
        }

        /// <summary>EQbandData.param from the band's indexes.</summary>
        public void UpdateEQband()
        {
            EQband e = b;
            EQbandData.param = new EQbandParam
            {
                Freq = EQconstaint.FreqTable[e.freq_idx],
                Gain = EQconstaint.EqGain[e.gain_idx],
                QValue = EQconstaint.QVFactorTable[e.q_idx],
                EQtype = e.type_idx,
                ByPass = e.ByPass ? 1 : 0,
            };
        }

        public void UpdateLink()
        {
            UpdateEQband();
            OnPropertyChanged(null);
        }

        private static double[] Table(EQ_CMD cmd) => cmd switch
        {
            EQ_CMD.gain => EQconstaint.EqGain,
            EQ_CMD.freq => EQconstaint.FreqTable,
            EQ_CMD.q => EQconstaint.QVFactorTable,
            _ => null,
        };

        private int Get(EQ_CMD cmd) => cmd switch
        {
            EQ_CMD.gain => b.gain_idx,
            EQ_CMD.freq => b.freq_idx,
            EQ_CMD.q => b.q_idx,
            _ => b.type_idx,
        };

        private void Set(EQ_CMD cmd, int value, bool send)
        {
            value = Math.Clamp(value, 0, (Table(cmd)?.Length ?? EQtypeNum) - 1);
            if (value == Get(cmd)) { return; }
            void put(ChannelData c)
            {
                EQband[] bands = Bands(c);
                if (band >= bands.Length) { return; }
                switch (cmd)
                {
                    case EQ_CMD.gain: bands[band].gain_idx = value; break;
                    case EQ_CMD.freq: bands[band].freq_idx = value; break;
                    case EQ_CMD.q: bands[band].q_idx = value; break;
                    default: bands[band].type_idx = value; break;
                }
            }
            if (send) { Send(put); } else { put(ch); }
            UpdateEQband();
            OnPropertyChanged(null);
        }
    }

    public class GEQ_Section_DATA : EQ_Section_DATA
    {
        public GEQ_Section_DATA(tag_module_header hdr, int band) : base(hdr, band, false)
        {
        }
    }

    public class PEQ_Section_DATA : EQ_Section_DATA
    {
        public PEQ_Section_DATA(tag_module_header hdr, int band) : base(hdr, band, true)
        {
        }
    }
}
