/*
 * Computes the frequency response curves that the EQ graph draws, one value per graph point, for a
 * single EQ band, a high- or low-pass crossover filter, or a FIR impulse. Each public pair first
 * builds a complex response: EQ bands and crossovers as a cascade of biquad coefficient sections
 * evaluated by Response, FIR impulses through a zero-padded FFT. Magnitude then turns that
 * response into dB, and Phase turns it into scaled degrees. Rejected input yields null, which both
 * converters turn into an all-zero array, drawn as a flat line. The only shared data are the
 * static read-only tables.
 */
using System.Numerics;

namespace DSPcore.lib.Calculate
{
    /// <summary>
    /// Frequency response of EQ bands, crossover filters and FIR impulses on the EQ graph's 1024 points:
    /// point x is 10^(x / 1024 * log10(24000)) Hz. Magnitude in dB; phase in degrees scaled by 36/180,
    /// so that +-180 degrees spans the graph's +-36 scale. Biquads run at 48 kHz (RBJ cookbook).
    /// EQ types (the PEQ/GEQ type picker's order): 0 peak, 1 low shelf, 2 high shelf, 3 low pass, 4 high pass,
    /// 5 band pass, 6 notch; gain applies to 0..2. Crossover types: the index into FilterTypeNames.
    /// </summary>
    public class EQfftCalculate
    {
        public const int PointNum = 1024;
        public const int SampleRate = 48000;
        /// <summary>
        /// Example: a phase of -90 degrees is drawn as -90 * 0.2 = -18.
        /// </summary>
        private const double PhaseScale = 36.0 / 180.0;

        /// <summary>
        /// HLPFresponse relies on these positions: 0..7 are Butterworth orders 1..8, 8..11
        /// Linkwitz-Riley, 12..18 Bessel, so reordering or inserting names changes which filter an
        /// index builds.
        /// </summary>
        public static readonly string[] FilterTypeNames =
        {
            "Butterworth 6 dB/oct", "Butterworth 12 dB/oct", "Butterworth 18 dB/oct", "Butterworth 24 dB/oct",
            "Butterworth 30 dB/oct", "Butterworth 36 dB/oct", "Butterworth 42 dB/oct", "Butterworth 48 dB/oct",
            "Linkwitz-Riley 12 dB/oct", "Linkwitz-Riley 24 dB/oct", "Linkwitz-Riley 36 dB/oct", "Linkwitz-Riley 48 dB/oct",
            "Bessel 12 dB/oct", "Bessel 18 dB/oct", "Bessel 24 dB/oct", "Bessel 30 dB/oct",
            "Bessel 36 dB/oct", "Bessel 42 dB/oct", "Bessel 48 dB/oct"
        };

        // Bessel low-pass sections normalised to -3 dB at 1: (frequency factor, Q), Q 0 = first order; index = order - 2
        private static readonly (double f, double q)[][] Bessel =
        {
            new[] { (1.2720, 0.5774) },
            new[] { (1.3227, 0.0), (1.4476, 0.6910) },
            new[] { (1.4302, 0.5219), (1.6034, 0.8055) },
            new[] { (1.5023, 0.0), (1.5563, 0.5635), (1.7554, 0.9165) },
            new[] { (1.6039, 0.5103), (1.6892, 0.6112), (1.9047, 1.0233) },
            new[] { (1.6844, 0.0), (1.7164, 0.5324), (1.8224, 0.6608), (2.0495, 1.1263) },
            new[] { (1.7785, 0.5060), (1.8321, 0.5596), (1.9532, 0.7109), (2.1887, 1.2257) },
        };

        /// <summary>
        /// Log-spaced from 1 Hz at x = 0 through sqrt(24000), about 154.9 Hz, at x = 512, to about
        /// 23.8 kHz at x = 1023.
        /// </summary>
        private static readonly double[] PointFreq =
            Enumerable.Range(0, PointNum).Select(x => Math.Pow(10, x / (double)PointNum * Math.Log10(24000))).ToArray();

        public double[] calculateEQ_FFT(double gain, double freq, double q, int eqType, int bypass)
        {
            // A bypassed or invalid band gives null here, so the curve is all 0 dB.
            return Magnitude(EQresponse(gain, freq, q, eqType, bypass));
        }

        public double[] calculateEQ_PHASE(double gain, double freq, double q, int eqType, int bypass)
        {
            return Phase(EQresponse(gain, freq, q, eqType, bypass));
        }

        /// <summary>side 0 = high-pass, 1 = low-pass; eqType indexes FilterTypeNames (anything else is flat).</summary>
        public double[] calculateHLPF_FFT(int side, int eqType, double freq)
        {
            return Magnitude(HLPFresponse(side, eqType, freq));
        }

        public double[] calculateHLPF_PHASE(int side, int eqType, double freq)
        {
            return Phase(HLPFresponse(side, eqType, freq));
        }

        public double[] calculateFIR_FFT(double[] impulse, int sampleRate)
        {
            return Magnitude(FIRresponse(impulse, sampleRate));
        }

        public double[] calculateFIR_PHASE(double[] impulse, int sampleRate)
        {
            return Phase(FIRresponse(impulse, sampleRate));
        }

        private static Complex[] EQresponse(double gain, double freq, double q, int eqType, int bypass)
        {
            // Anything outside types 0..6 is rejected here, so the switch's default arm below only
            // ever handles type 6, the notch.
            if (bypass == 1 || freq <= 0 || q <= 0 || eqType < 0 || eqType > 6)
            {
                return null;
            }
            // Clamping to 0.49 * 48000 = 23520 Hz keeps w below pi; for example, 30000 Hz is drawn
            // as 23520 Hz, with w = 0.98 pi.
            double w = 2 * Math.PI * Math.Min(freq, 0.49 * SampleRate) / SampleRate;
            double cs = Math.Cos(w), alpha = Math.Sin(w) / (2 * q);
            // A is the square root of the linear gain; 6 dB gives A of about 1.413. sA is the
            // shelf term 2 * sqrt(A) * alpha.
            double A = Math.Pow(10, gain / 40), sA = 2 * Math.Sqrt(A) * alpha;
            // Each array is b0, b1, b2, a0, a1, a2. Low pass (3) and high pass (4) reuse Pass2
            // with side 1 and side 0, so gain does not affect them.
            double[] s = eqType switch
            {
                0 => new[] { 1 + alpha * A, -2 * cs, 1 - alpha * A, 1 + alpha / A, -2 * cs, 1 - alpha / A },
                1 => new[] { A * ((A + 1) - (A - 1) * cs + sA), 2 * A * ((A - 1) - (A + 1) * cs), A * ((A + 1) - (A - 1) * cs - sA),
                             (A + 1) + (A - 1) * cs + sA, -2 * ((A - 1) + (A + 1) * cs), (A + 1) + (A - 1) * cs - sA },
                2 => new[] { A * ((A + 1) + (A - 1) * cs + sA), -2 * A * ((A - 1) + (A + 1) * cs), A * ((A + 1) + (A - 1) * cs - sA),
                             (A + 1) - (A - 1) * cs + sA, 2 * ((A - 1) - (A + 1) * cs), (A + 1) - (A - 1) * cs - sA },
                3 => Pass2(1, freq, q),
                4 => Pass2(0, freq, q),
                5 => new[] { alpha, 0, -alpha, 1 + alpha, -2 * cs, 1 - alpha },
                _ => new[] { 1, -2 * cs, 1, 1 + alpha, -2 * cs, 1 - alpha },
            };
            return Response(new List<double[]> { s });
        }

        private static Complex[] HLPFresponse(int side, int eqType, double freq)
        {
            // The type -1 that EQbandParam gives a bypassed HPF/LPF is caught here, so that filter
            // draws flat.
            if (eqType < 0 || eqType >= FilterTypeNames.Length || freq <= 0)
            {
                return null;
            }
            var sections = new List<double[]>();
            if (eqType < 8) // Butterworth of order 1..8
            {
                // Example: eqType 3 is order 4, which gives two second-order sections.
                AddButterworth(sections, side, eqType + 1, freq);
            }
            else if (eqType < 12) // Linkwitz-Riley of order 2..8: a Butterworth of half the order, twice
            {
                // eqType - 7 maps 8..11 to Butterworth orders 1..4. For example, eqType 9 cascades
                // two 2nd-order Butterworths into a 4th-order, 24 dB/oct Linkwitz-Riley.
                AddButterworth(sections, side, eqType - 7, freq);
                AddButterworth(sections, side, eqType - 7, freq);
            }
            else // Bessel of order 2..8
            {
                // eqType 12 reads Bessel[0], which is order 2, and eqType 18 reads Bessel[6],
                // which is order 8.
                foreach (var (f, q) in Bessel[eqType - 12])
                {
                    // A low-pass section is raised by the factor, while a high-pass section, being
                    // the frequency mirror, is lowered by it.
                    double f0 = side == 1 ? freq * f : freq / f;
                    sections.Add(q == 0 ? Pass1(side, f0) : Pass2(side, f0, q));
                }
            }
            return Response(sections);
        }

        private static void AddButterworth(List<double[]> sections, int side, int order, double freq)
        {
            // Each pole pair gets Q = 1 / (2 sin((2k - 1) pi / 2n)). For order 2 this gives 0.707;
            // for order 4 it gives 1.307 and 0.541.
            for (int k = 1; k <= order / 2; k++)
            {
                sections.Add(Pass2(side, freq, 1 / (2 * Math.Sin((2 * k - 1) * Math.PI / (2 * order)))));
            }
            // Odd orders add one first-order section for the real pole.
            if (order % 2 == 1)
            {
                sections.Add(Pass1(side, freq));
            }
        }

        // side 0 = high-pass, 1 = low-pass; coefficients b0, b1, b2, a0, a1, a2
        private static double[] Pass2(int side, double freq, double q)
        {
            double w = 2 * Math.PI * Math.Min(freq, 0.49 * SampleRate) / SampleRate;
            double cs = Math.Cos(w), alpha = Math.Sin(w) / (2 * q);
            // The numerator b, 2b, b puts the low-pass zeros at Nyquist, and b, -2b, b puts the
            // high-pass zeros at DC.
            double b = side == 1 ? (1 - cs) / 2 : (1 + cs) / 2;
            return new[] { b, side == 1 ? 2 * b : -2 * b, b, 1 + alpha, -2 * cs, 1 - alpha };
        }

        private static double[] Pass1(int side, double freq)
        {
            // This is a first-order bilinear section with prewarped k = tan(pi f / fs). b2 and a2
            // are 0, so Response's z2 terms vanish. The low pass is exactly 1 at DC: (k + k) / (1
            // + k + k - 1).
            double k = Math.Tan(Math.PI * Math.Min(freq, 0.49 * SampleRate) / SampleRate);
            return side == 1 ? new[] { k, k, 0, 1 + k, k - 1, 0 } : new[] { 1, -1, 0, 1 + k, k - 1, 0 };
        }

        private static Complex[] Response(List<double[]> sections)
        {
            var h = new Complex[PointNum];
            for (int x = 0; x < PointNum; x++)
            {
                // z1 is z^-1 on the unit circle at this point's frequency, and multiplying the
                // section ratios cascades them.
                Complex z1 = Complex.FromPolarCoordinates(1, -2 * Math.PI * PointFreq[x] / SampleRate);
                Complex z2 = z1 * z1;
                Complex v = Complex.One;
                foreach (var s in sections)
                {
                    v *= (s[0] + s[1] * z1 + s[2] * z2) / (s[3] + s[4] * z1 + s[5] * z2);
                }
                h[x] = v;
            }
            return h;
        }

        // Zero-padded FFT of the impulse (at least 16384 points), read at each graph point by linear interpolation
        private static Complex[] FIRresponse(double[] impulse, int sampleRate)
        {
            if (impulse == null || impulse.Length == 0 || sampleRate <= 0)
            {
                return null;
            }
            // FFT needs a power of two, so n doubles from 16384 until it holds the impulse; for
            // example, 20000 taps use 32768.
            int n = 16384;
            while (n < impulse.Length)
            {
                n <<= 1;
            }
            var spec = new Complex[n];
            for (int i = 0; i < impulse.Length; i++)
            {
                spec[i] = impulse[i];
            }
            FFT(spec);
            var h = new Complex[PointNum];
            for (int x = 0; x < PointNum; x++)
            {
                // For example, with n = 16384 at 48 kHz, 1000 Hz falls on bin 341.33 and mixes
                // bins 341 and 342. The clamp to n / 2 keeps points above Nyquist at the last bin,
                // where t is 0, so spec[i + 1] is never read past it.
                double bin = Math.Min(PointFreq[x] * n / sampleRate, n / 2);
                int i = (int)bin;
                double t = bin - i;
                h[x] = t == 0 ? spec[i] : spec[i] * (1 - t) + spec[i + 1] * t;
            }
            return h;
        }

        // In-place radix-2 FFT; a.Length is a power of two
        private static void FFT(Complex[] a)
        {
            int n = a.Length;
            // This is the bit-reversal reordering: j is i with its bits reversed, kept up to date
            // by a reversed increment that clears top bits until it hits a zero bit.
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j ^= bit;
                if (i < j)
                {
                    (a[i], a[j]) = (a[j], a[i]);
                }
            }
            // The butterfly stages double len each pass, with twiddle steps e^(-2 pi i / len).
            for (int len = 2; len <= n; len <<= 1)
            {
                Complex wl = Complex.FromPolarCoordinates(1, -2 * Math.PI / len);
                for (int i = 0; i < n; i += len)
                {
                    Complex w = Complex.One;
                    for (int k = 0; k < len / 2; k++)
                    {
                        Complex u = a[i + k], v = a[i + k + len / 2] * w;
                        a[i + k] = u + v;
                        a[i + k + len / 2] = u - v;
                        w *= wl;
                    }
                }
            }
        }

        private static double[] Magnitude(Complex[] h)
        {
            var r = new double[PointNum];
            if (h != null)
            {
                for (int x = 0; x < PointNum; x++)
                {
                    // The 1e-6 floor turns zeros, such as a notch centre or a high pass at DC,
                    // into -120 dB instead of taking the log of 0.
                    r[x] = 20 * Math.Log10(Math.Max(h[x].Magnitude, 1e-6));
                }
            }
            return r;
        }

        private static double[] Phase(Complex[] h)
        {
            var r = new double[PointNum];
            if (h != null)
            {
                for (int x = 0; x < PointNum; x++)
                {
                    // Complex.Phase lies in -pi..pi, so the result spans -36..36.
                    r[x] = h[x].Phase * 180 / Math.PI * PhaseScale;
                }
            }
            return r;
        }
    }
}
