namespace DSPcore.lib
{
    /// <summary>The EQ graph's two curves (FFTII is the second channel of a linked pair).</summary>
    public enum FFT_LINE { FFTI, FFTII }

    /// <summary>Density of the EQ graph's frequency grid.</summary>
    public enum EQtableStyle { mini, normal, medium, full }

    /// <summary>
    /// The EQ tables. gain_idx, freq_idx and q_idx of a band are indexes into EqGain, FreqTable and QVFactorTable;
    /// their lengths match the PEQ/GEQ sliders (Maximum 72, 300, 68).
    /// </summary>
    public static class EQconstaint
    {
        /// <summary>20 Hz .. 20 kHz, 100 steps a decade (about 1/30 octave).</summary>
        public const int FreqTableLength = 301;
        public static readonly double[] FreqTable = MakeFreqTable();

        /// <summary>-18 .. +18 dB in 0.5 dB; 0 dB at GainTableLength / 2.</summary>
        public const int GainTableLength = 73;
        public static readonly double[] EqGain = Enumerable.Range(0, GainTableLength).Select(i => (i - GainTableLength / 2) * 0.5).ToArray();

        /// <summary>Q from about 0.26 to 25.8, log-spaced; Q = 1 at index 20.</summary>
        public const int QTableLength = 69;
        public static readonly double[] QVFactorTable = Enumerable.Range(0, QTableLength).Select(i => Math.Round(Math.Pow(10, (i - 20) / 34.0), 2)).ToArray();

        // Every grid table is a leading part of GridFreqTableFull (the order need not be ascending),
        // so strGridFreqTableNormal[k] labels line k of any of them.
        public static readonly double[] GridFreqTableFull =
        {
            100, 1000, 10000, 50, 500, 5000, 20, 200, 2000, 20000, 30, 300, 3000,
            40, 60, 70, 80, 90, 400, 600, 700, 800, 900, 4000, 6000, 7000, 8000, 9000
        };
        public static readonly string[] strGridFreqTableNormal =
        {
            "100", "1k", "10k", "50", "500", "5k", "20", "200", "2k", "20k", "30", "300", "3k",
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", ""
        };
        public static readonly double[] GridFreqTableMINI = GridFreqTableFull[..3];
        public static readonly double[] GridFreqTableNormal = GridFreqTableFull[..10];
        public static readonly double[] GridFreqTableMedium = GridFreqTableFull[..13];

        /// <summary>Labels of the five gain grid lines, -24 .. +24 dB.</summary>
        public static readonly string[] strGridGainTable = { "-24", "-12", "0", "+12", "+24" };

        private static double[] MakeFreqTable()
        {
            var t = new double[FreqTableLength];
            for (int i = 0; i < FreqTableLength; i++)
            {
                double f = 20 * Math.Pow(10, i / 100.0);
                t[i] = f < 100 ? Math.Round(f, 1) : Math.Round(f);
            }
            return t;
        }
    }

    /// <summary>The frequency table that PEQ/GEQ freq_idx indexes (the same as EQconstaint.FreqTable).</summary>
    public static class FFTConstaint
    {
        public static readonly double[] FreqTable = EQconstaint.FreqTable;
    }

    /// <summary>Slider ranges of the limiter: threshold and knee in dB, ratio as n:1, attack/hold/release in ms.</summary>
    public static class DynamicConstaint
    {
        public const int ThreshMin = -40, ThreshMax = 20;
        public const int RatioMin = 1, RatioMax = 20;
        public const int AttackMin = 1, AttackMax = 200;
        public const int HoldMin = 0, HoldMax = 500;
        public const int ReleaseMin = 10, ReleaseMax = 2000;
        public const int KneeMin = 0, KneeMax = 12;
    }
}
