/*
 * Binds a channel's crossover controls to its live HPF and LPF filters. Every edit goes through
 * Change, which applies it with Send to this channel and each linked one on its side. Change then
 * rebuilds HPFband and LPFband from the filters and marks every property as changed. UpdateLink
 * does the last two steps after a linked channel has changed elsewhere.
 */
using DSPcore.lib.Calculate;
using static DSPcore.lib.kStruct;

namespace DSPcore.lib.ViewModels
{
    /// <summary>
    /// The crossover of a channel: HPF and LPF, each a frequency index into EQconstaint.FreqTable, a filter type
    /// (EQfftCalculate.FilterTypeNames) and a bypass. Every change is sent and mirrored in HPFband / LPFband for the graph.
    /// </summary>
    public class XOVER_DATA : Channel_DATA
    {
        public EQbandData HPFband { get; } = new();
        public EQbandData LPFband { get; } = new();

        public XOVER_DATA(tag_module_header hdr) : base(hdr)
        {
            UpdateBand();
        }

        public int HPF_Freq { get => ch.HPF.freq_idx; set => SetFreq(true, value); }
        public int LPF_Freq { get => ch.LPF.freq_idx; set => SetFreq(false, value); }
        public int HPF_Type { get => ch.HPF.type_idx; set => SetType(true, value); }
        public int LPF_Type { get => ch.LPF.type_idx; set => SetType(false, value); }
        public bool HPF_Bypass => ch.HPF.Bypass;
        public bool LPF_Bypass => ch.LPF.Bypass;
        public string HPF_FreqStr => FreqString(EQconstaint.FreqTable[HPF_Freq]);
        public string LPF_FreqStr => FreqString(EQconstaint.FreqTable[LPF_Freq]);

        /// <summary>SET_HPFREQ / SET_LPFREQ one step up.</summary>
        public void INC(EQ_CMD cmd)
        {
            // Goes through the property setter, so at the last table index the clamp returns the
            // same index and nothing is sent.
            if (cmd == EQ_CMD.SET_HPFREQ) { HPF_Freq++; }
            else if (cmd == EQ_CMD.SET_LPFREQ) { LPF_Freq++; }
        }

        public void DEC(EQ_CMD cmd)
        {
            if (cmd == EQ_CMD.SET_HPFREQ) { HPF_Freq--; }
            else if (cmd == EQ_CMD.SET_LPFREQ) { LPF_Freq--; }
        }

        /// <summary>SET_HPBYPASS / SET_LPBYPASS flip that filter's bypass.</summary>
        public void Set_Bypass(EQ_CMD cmd)
        {
            if (cmd != EQ_CMD.SET_HPBYPASS && cmd != EQ_CMD.SET_LPBYPASS) { return; }
            bool hpf = cmd == EQ_CMD.SET_HPBYPASS;
            // The new bypass is worked out once from this channel, so linked channels end with the
            // same bypass whatever theirs was.
            bool bypass = !Filter(ch, hpf).Bypass;
            Change(hpf, f => f.Bypass = bypass);
        }

        public void UpdateLink()
        {
            UpdateBand();
            OnPropertyChanged(null);
        }

        private static XoverFilter Filter(ChannelData c, bool hpf) => hpf ? c.HPF : c.LPF;

        private void SetFreq(bool hpf, int value)
        {
            // Frequency steps past either end are clamped to the first or last table entry.
            value = Math.Clamp(value, 0, EQconstaint.FreqTableLength - 1);
            if (value == Filter(ch, hpf).freq_idx) { return; }
            Change(hpf, f => f.freq_idx = value);
        }

        private void SetType(bool hpf, int value)
        {
            // An out-of-range or negative type is ignored rather than clamped as the frequency is.
            if (value < 0 || value >= EQfftCalculate.FilterTypeNames.Length || value == Filter(ch, hpf).type_idx) { return; }
            Change(hpf, f => f.type_idx = value);
        }

        private void Change(bool hpf, Action<XoverFilter> change)
        {
            Send(c => change(Filter(c, hpf)));
            UpdateBand();
            OnPropertyChanged(null);
        }

        private void UpdateBand()
        {
            // Both graph bands are rebuilt on every change, whichever filter moved.
            HPFband.param = Param(ch.HPF);
            LPFband.param = Param(ch.LPF);
        }

        private static EQbandParam Param(XoverFilter f)
        {
            // Only frequency, type and bypass are taken from the filter; gain and Q are not set
            // here.
            var p = new EQbandParam { Freq = EQconstaint.FreqTable[f.freq_idx], EQtype = f.type_idx, ByPass = f.Bypass ? 1 : 0 };
            return new EQbandParam(p, true);
        }
    }
}
