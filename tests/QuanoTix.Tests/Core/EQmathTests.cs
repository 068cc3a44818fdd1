/*
 * Checks the curves EQfftCalculate produces for the EQ graph: peaking and shelving bands and
 * crossover filters in dB, plus FIR magnitude and phase computed from an impulse. The tests read
 * each curve at chosen frequencies through At, which maps a frequency onto a log axis whose 1024
 * steps run from 1 Hz to 24 kHz. Hz maps an index back to a frequency.
 */
using DSPcore.lib.Calculate;

namespace QuanoTix.Tests.Core;

public class EQmathTests
{
    private readonly EQfftCalculate calc = new();

    // the graph point nearest a frequency
    private static int At(double hz) => (int)Math.Round(Math.Log10(hz) / Math.Log10(24000) * 1024);
    /// <summary>
    /// Inverse of At without rounding, so Hz(At(f)) is the exact frequency of the point nearest f.
    /// </summary>
    private static double Hz(int x) => Math.Pow(10, x / 1024.0 * Math.Log10(24000));

    [Fact]
    public void PeakingBandReadsItsGainAtTheCentreAndFlatTwoDecadesAwayOrBypassed()
    {
        // Gain 6 at 1000 Hz with Q 1 and type 0. With the last argument set to 1, every point is
        // 0.
        var r = calc.calculateEQ_FFT(6, 1000, 1, 0, 0);
        Assert.Equal(1024, r.Length);
        Assert.Equal(6, r[At(1000)], 1);
        Assert.Equal(0, r[At(10)], 1);
        Assert.All(calc.calculateEQ_FFT(6, 1000, 1, 0, 1), v => Assert.Equal(0, v));
    }

    [Theory]
    [InlineData(1, 6, 0)]   // low shelf
    [InlineData(2, 0, 6)]   // high shelf
    public void ShelvesLiftTheirSide(int eqType, double at20Hz, double at20kHz)
    {
        var r = calc.calculateEQ_FFT(6, 1000, 0.7, eqType, 0);
        // Precision 0 compares to the nearest whole dB: full lift on the shelf's side, flat on the
        // other.
        Assert.Equal(at20Hz, r[At(20)], 0);
        Assert.Equal(at20kHz, r[At(20000)], 0);
    }

    [Theory]
    [InlineData(0, 100)]    // high-pass
    [InlineData(1, 10000)]  // low-pass
    public void SecondOrderCrossoverFilterReadsMinus3dBAtCutoffAndMinus40ADecadeAway(int side, double stopHz)
    {
        var r = calc.calculateHLPF_FFT(side, 1, 1000); // Butterworth 12 dB/oct
        Assert.Equal(-3, r[At(1000)], 0);
        Assert.InRange(r[At(stopHz)], -43, -39); // the low-pass is a little steeper near Nyquist
    }

    [Fact]
    public void EveryCrossoverTypePassesItsBandAndMeetsItsCutoffLevel()
    {
        for (int type = 0; type < EQfftCalculate.FilterTypeNames.Length; type++)
        {
            // Linkwitz types must read -6 dB at the cutoff and the others -3 dB, each within 0.2
            // dB.
            bool lr = EQfftCalculate.FilterTypeNames[type].StartsWith("Linkwitz");
            var hp = calc.calculateHLPF_FFT(0, type, 1000);
            var lp = calc.calculateHLPF_FFT(1, type, 1000);
            Assert.InRange(hp[At(1000)], lr ? -6.2 : -3.2, lr ? -5.8 : -2.8);
            Assert.InRange(lp[At(1000)], lr ? -6.2 : -3.2, lr ? -5.8 : -2.8);
            // Far from the cutoff the pass band must be flat: at 20 kHz for the high-pass and at
            // 20 Hz for the low-pass.
            Assert.InRange(hp[At(20000)], -0.2, 0.1);
            Assert.InRange(lp[At(20)], -0.2, 0.1);
        }
        // A type of -1 yields an all-zero curve.
        Assert.All(calc.calculateHLPF_FFT(0, -1, 1000), v => Assert.Equal(0, v)); // bypassed filter
    }

    [Fact]
    public void FirResponseComesFromTheImpulse()
    {
        // A unit impulse at sample 0 is flat, 0 dB at every point.
        Assert.All(calc.calculateFIR_FFT(new double[] { 1, 0, 0, 0 }, 48000), v => Assert.Equal(0, v, 6));
        // one sample of delay at 48 kHz: -45 degrees at 6 kHz, drawn as -45 * 36 / 180
        double hz = Hz(At(6000));
        Assert.Equal(-hz / 48000 * 360 * 0.2, calc.calculateFIR_PHASE(new double[] { 0, 1 }, 48000)[At(6000)], 2);
    }
}
