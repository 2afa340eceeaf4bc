/*
 * Checks BiQuadFilter's designs and its coefficient handling by reading each filter's magnitude
 * response in dB at chosen frequencies. One test checks that each factory gives its nominal gain
 * where it should and little elsewhere. The other checks that rebuilding a filter from stored
 * coefficients, and then moving it from 48 kHz to 96 kHz, keeps the response.
 */
using RALBEVAN.Dsp;
using Xunit;

public class DspTests
{
    /// <summary>
    /// Transform writes one dB value for each entry of freqs, so the result lines up index by index
    /// with the frequencies passed.
    /// </summary>
    static float[] Response(BiQuadFilter f, params float[] freqs)
    {
        var db = new float[freqs.Length];
        f.Transform(freqs, db);
        return db;
    }

    [Fact]
    public void DesignedFiltersGiveTheirGainAtTheirFrequency()
    {
        var peak = Response(BiQuadFilter.PeakingEQ(48000, 1000, 1.5f, 6), 1000, 10, 20000);
        Assert.Equal(6, peak[0], 2);
        Assert.Equal(0, peak[1], 1);
        Assert.Equal(0, peak[2], 1);

        var lp = Response(BiQuadFilter.ButterworthLowPassFilter(48000, 1000, 0), 10, 1000, 10000);
        Assert.Equal(0, lp[0], 2);
        // At its corner frequency a Butterworth low-pass is at half power: 10·log10(0.5) ≈ -3.01
        // dB. The Q 0.7071 high-pass below meets the same figure at its corner.
        Assert.Equal(-3.01, lp[1], 2);
        Assert.True(lp[2] < -35);

        var hp = Response(BiQuadFilter.HighPassFilter(48000, 1000, 0.7071f), 20000, 1000, 100);
        Assert.Equal(0, hp[0], 1);
        Assert.Equal(-3.01, hp[1], 2);
        Assert.True(hp[2] < -35);

        var shelf = Response(BiQuadFilter.LowShelfFilter(48000, 200, 6, 0.707f), 10, 20000);
        Assert.Equal(6, shelf[0], 1);
        Assert.Equal(0, shelf[1], 1);
        Assert.Equal(6, Response(BiQuadFilter.HighShelfFilter(48000, 2000, 6, 0.707f), 20000)[0], 1);
    }

    [Fact]
    public void FromCoefficientsAndChangeSamplingRateKeepTheResponse()
    {
        float[] freqs = { 20, 100, 150, 1000, 10000 };
        var eq = BiQuadFilter.PeakingEQ(48000, 150, 1.5f, 6);
        var expected = Response(eq, freqs);

        // As Speaker.cs reads a stored stage: a0 = 1, a1 and a2 in the factories' negated form.
        var stored = BiQuadFilter.FromCoefficients(48000, eq.b0, eq.b1, eq.b2, 1, eq.a1, eq.a2);
        Assert.Equal(expected, Response(stored, freqs));

        var at96k = BiQuadFilter.ChangeSamplingRate(48000, 96000, stored);
        Assert.NotNull(at96k);
        var got = Response(at96k, freqs);
        for (int i = 0; i < freqs.Length; i++)
            Assert.Equal(expected[i], got[i], 1);
        // The response agrees within 0.1 dB while b1 differs at three decimals, so
        // ChangeSamplingRate gave new coefficients, not the old ones.
        Assert.NotEqual(eq.b1, at96k.b1, 3);
    }
}
