namespace DSPcore.lib.Calculate
{
    /// <summary>One EQ band as the graph computes it: frequency in Hz, gain in dB, Q, EQ type (see EQfftCalculate), ByPass 1 = bypassed.</summary>
    public class EQbandParam
    {
        public double Freq = 1000;
        public double Gain;
        public double QValue = 1;
        public int EQtype;
        public int ByPass;

        public EQbandParam()
        {
        }

        /// <summary>
        /// Copy for the HPF/LPF slots (hlpf true): EQtype is then a crossover filter type (EQfftCalculate.FilterTypeNames),
        /// the point sits on the 0 dB line, and a bypassed filter gets type -1, which calculateHLPF_* draw flat.
        /// </summary>
        public EQbandParam(EQbandParam src, bool hlpf)
        {
            Freq = src.Freq;
            Gain = src.Gain;
            QValue = src.QValue;
            EQtype = src.EQtype;
            ByPass = src.ByPass;
            if (hlpf)
            {
                Gain = 0;
                if (ByPass == 1)
                {
                    EQtype = -1;
                }
            }
        }
    }
}
