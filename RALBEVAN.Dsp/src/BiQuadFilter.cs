/*
 * Builds biquad filter coefficient sets from the audio EQ cookbook designs, computes their
 * magnitude response in decibels, and moves a filter from one sample rate to another. Each static
 * builder works out w0, alpha and A from its parameters. It divides the other five coefficients by
 * a0 and stores a1 and a2 negated. Transform and Compare both read the coefficients in that form.
 * ChangeSamplingRate finds the builder and parameters that reproduce a given filter by a
 * brute-force grid search through the Is* helpers and Compare, then calls that builder again with
 * the new rate.
 */
using System;
namespace RALBEVAN.Dsp
{
	/// <summary>
	/// The constructor is private, so instances come only from the static builders or
	/// FromCoefficients; after that the public coefficients can be edited directly.
	/// </summary>
	public class BiQuadFilter{

		#region 常數
		//頻率範圍
		const double CUTOFF_FREQ_MIN = 10; //多少就夠了是20hz
		/// <summary>
		/// Frequency grid for the Is* helpers: each step adds INC decades, so each step multiplies
		/// by 10^0.001 (about 1.0023). That gives roughly 3300 points from 10 Hz to 20 kHz.
		/// </summary>
		const double CUTOFF_FREQ_MAX = 20000;
		const double CUTOFF_FREQ_INC = 0.001;
		//
		const double CENTRE_FREQ_MIN = 10;
		const double CENTRE_FREQ_MAX = 20000;
		const double CENTRE_FREQ_INC = 0.001;

		/// <summary>
		/// Gain grid runs from 0 to 10 dB in 0.1 dB steps, about 101 values; negative gains are
		/// never tried.
		/// </summary>
		const double GAIN_MIN = 0;
		const double GAIN_MAX = 10;
		const double GAIN_INC = 0.1;

		/// <summary>
		/// Q grid runs from 0 to 2 in 0.01 steps. A Q of 0 makes alpha infinite in PeakingEQ,
		/// HighPassFilter and LowPassFilter, which makes a2 NaN, so Compare rejects it.
		/// </summary>
		const double Q_MIN = 0;
		const double Q_MAX = 2;
		const double Q_INC = 0.01;
		#endregion

		#region 參數
		/// <summary>
		/// Neither Transform nor Compare reads a0; the builders only use it to divide the other
		/// coefficients.
		/// </summary>
		double a0;
		/// <summary>
		/// a1 and a2 hold the cookbook feedback terms divided by a0 and negated, which is why
		/// Transform builds its denominator from 1, -a1 and -a2.
		/// </summary>
		public double a1;
		public double a2;
		public double b0;
		public double b1;
		public double b2;
		
		/// <summary>
		/// Intermediate design values from the builder that made this instance. Only PeakingEQ sets
		/// sinw0, and HighPassFilter and LowPassFilter leave A at zero.
		/// </summary>
		double w0; //Cw0 = centerFreq , fc= cutofffreq , f0=平坦頻率 ,高 通f0=0
		double cosw0;
		double sinw0;
		double alpha;
		double A;
		/// <summary>
		/// Transform uses this rate in Hz to turn each input frequency into radians per sample.
		/// </summary>
		float SampleRate;
		#endregion

		#region 頻率響應
		/// <summary>
		/// Reads inBuffer as frequencies in Hz and writes the magnitude response in dB at each one
		/// into outBuffer, rounded to 4 decimals. outBuffer must be at least as long as inBuffer.
		/// </summary>
		public void Transform(float[] inBuffer, float[] outBuffer)
		{
			//https://www.eetimes.com/document.asp?doc_id=1275462 <-----非常重要
			//https://math.stackexchange.com/questions/2493652/how-to-compute-the-phase-response-of-an-iir-biquad-filter
			// scipy.signal.sosfreqz <-----
            double freq_in;
			for (int i = 0; i < inBuffer.Length; ++i)
			{
				// Normalized angular frequency; for example, 1000 Hz at a 48000 Hz rate gives
				// about 0.1309 rad per sample.
				freq_in = 2f * Math.PI * inBuffer[i] / SampleRate;
                // phi = 4*sin^2(w/2), which lets the squared magnitude be written as polynomials
                // in phi with no complex arithmetic.
                double ddd = 4 * Math.Pow(Math.Sin(freq_in / 2), 2);
                // Takes 10*log10 of the squared numerator and denominator magnitudes. At 0 Hz phi
                // is 0, so this reduces to 20*log10(|b0+b1+b2| / |1-a1-a2|), the DC gain. For the
                // high-pass builders b0+b1+b2 is 0, so the result there is negative infinity.
                outBuffer[i] = (float)Math.Round(10 * Math.Log10(Math.Pow(b0 + b1 + b2,2) + ((b0 * b2 * ddd) - ((b1 * (b0 + b2)) + 4*b0*b2)) * ddd) - 10 * Math.Log10(Math.Pow(1 -a1 - a2, 2) + ((1 * -a2* ddd) - ((-a1 * (1 - a2)) + 4*-a2)) * ddd), 4);
            }

		}
		#endregion

		#region 算子

		/// <summary>
		/// Stores the six values exactly as given, with no normalization. Callers pass a1 and a2
		/// already divided by a0 and negated, the form the builders leave them in.
		/// </summary>
		public static BiQuadFilter FromCoefficients(float sampleRate, double b0, double b1, double b2, double a0, double a1, double a2)
		{
			BiQuadFilter filter = new BiQuadFilter();
			filter.SampleRate = sampleRate;
			filter.a0 = a0;
			filter.a1 = a1;
			filter.a2 = a2;
			filter.b0 = b0;
			filter.b1 = b1;
			filter.b2 = b2;
			return filter;
		}

		/// <summary>
		/// Tests the filter types in a fixed order at fromSamplingRate and rebuilds the first match
		/// at ToSamplingRate. The peaking and shelf searches can each visit about 3300 × 201 × 101,
		/// roughly 67 million candidate filters.
		/// </summary>
		public static BiQuadFilter ChangeSamplingRate(int fromSamplingRate, int ToSamplingRate, BiQuadFilter fromBiQuad)
		{
			double fq = 0;
			double q = 0;
			double dbGain = 0;
			BiQuadFilter transBiQuad = null;

			// Order settles ties: a filter that two builders can reproduce is rebuilt with the
			// earlier one. The values found are cast to float before rebuilding.
			if (IsPeaking(fromBiQuad, (double)fromSamplingRate, out fq, out q, out dbGain))
				transBiQuad = PeakingEQ(ToSamplingRate, (float)fq, (float)q, (float)dbGain);
			else if (IsButterworthHighPassFilter(fromBiQuad, (double)fromSamplingRate, out fq, out dbGain))
				transBiQuad = ButterworthHighPassFilter(ToSamplingRate, (float)fq, (float)dbGain);
			else if (IsButterworthLowPassFilter(fromBiQuad, (double)fromSamplingRate, out fq, out dbGain))
				transBiQuad = ButterworthLowPassFilter(ToSamplingRate, (float)fq, (float)dbGain);
			else if (IsHighPassFilter(fromBiQuad, (double)fromSamplingRate, out fq, out q))
				transBiQuad = HighPassFilter(ToSamplingRate, (float)fq, (float)q);
			else if (IsLowPassFilter(fromBiQuad, (double)fromSamplingRate, out fq, out q))
				transBiQuad = LowPassFilter(ToSamplingRate, (float)fq, (float)q);
			else if (IsHighShelfFilter(fromBiQuad, (double)fromSamplingRate, out fq, out q, out dbGain))
				transBiQuad = HighShelfFilter(ToSamplingRate, (float)fq, (float)dbGain,(float)q);
			else if (IsLowShelfFilter(fromBiQuad, (double)fromSamplingRate, out fq, out q, out dbGain))
				transBiQuad = LowShelfFilter(ToSamplingRate, (float)fq, (float)dbGain, (float)q);

			// Stays null when every test fails, for example for a peaking filter with negative
			// gain.
			return transBiQuad;
		}


		//ButterworthLow Pass 
		//http://www.musicdsp.org/files/Audio-EQ-Cookbook.txt

		public static BiQuadFilter ButterworthLowPassFilter(float sampleRate, float cutoffFrequency,float dbGain)
		{
            // Low-pass with Q fixed at 1/sqrt(2) and all b terms scaled by A. Tracing DC: b0+b1+b2
            // = 2(1-cos w0)A/a0 and 1-a1-a2 = 2(1-cos w0)/a0, so the DC gain is exactly A. A
            // dbGain of 6 gives A ≈ 1.995.
            BiQuadFilter filter = new BiQuadFilter();
			filter.SampleRate = sampleRate;
			//alpha = sin(w0)/(2*Q)                                       (case: Q = sqrt(2)/2)
			//    b0 =  (1 - cos(w0))*(A/2)
			//    b1 =   (1 - cos(w0))*A
			//    b2 =   (1 - cos(w0))*(A/2)
			//    a0 =  1 + alpha / A 
			//    a1 =   -2*cos(w0)
			//    a2 = 1 - alpha/A
			filter.w0 = 2 * Math.PI * cutoffFrequency / sampleRate;  // w = [2*pi*f/Fs] and foreprint let center is 1000. 
			filter.cosw0 = Math.Cos(filter.w0);
			// The divisor 2*(1/sqrt 2) is 2Q with Q = 1/sqrt(2).
			filter.alpha = Math.Sin(filter.w0) / (2 * ((1 / Math.Sqrt(2))));


			// Converts dB to an amplitude ratio, 10^(dB/20): 0 dB gives 1 and 20 dB gives 10.
			filter.A = Math.Pow(10, dbGain / 20); //gain(db)= 20log10(A1/a2)

			// a0 and a2 use alpha/A, so the gain changes the damping as well as the level.
			filter.a0 = 1 + filter.alpha / filter.A;
			// Dividing by a0 normalizes, and the leading minus puts a1 and a2 into the stored sign
			// convention.
			filter.a1 = -(-2 * filter.cosw0) / filter.a0;
			filter.a2 = -(1 - filter.alpha / filter.A) / filter.a0;
			filter.b0 = (1 - filter.cosw0) * filter.A / 2 / filter.a0;
			filter.b1 = (1 - filter.cosw0) * filter.A / filter.a0;
			filter.b2 = (1 - filter.cosw0) * filter.A / 2 / filter.a0;
			return filter;
		}

		//ButterworthHigh Pass
		//http://www.musicdsp.org/files/Audio-EQ-Cookbook.txt
		public static BiQuadFilter ButterworthHighPassFilter(float sampleRate, float cutoffFrequency, float dbGain)
		{
            // Q is 1/sqrt(2) and a0 is 1 + alpha; the three b terms are multiplied by A, which
            // lifts the whole response by dbGain dB.
            BiQuadFilter filter = new BiQuadFilter();
			filter.SampleRate = sampleRate;
			//alpha = sin(w0)/(2*Q)                                       (case: Q = sqrt(2)/2)
			//    b0 =  (1 + cos(w0))/2
			//    b1 =  -(1 + cos(w0))
			//    b2 =   (1 + cos(w0))/2
			//    a0 =   1 + alpha
			//    a1 =  -2*cos(w0)
			//    a2 =   1 - alpha
			filter.w0 = 2 * Math.PI * cutoffFrequency / sampleRate;  // w = [2*pi*f/Fs] and f is 20 hz
			filter.cosw0 = Math.Cos(filter.w0);
			filter.alpha = Math.Sin(filter.w0) / (2 * ((1 / Math.Sqrt(2))));


			filter.A = Math.Pow(10, dbGain / 20); //gain(db)= 20log10(A1/a2)

			filter.a0 = 1 + filter.alpha;
			filter.a1 = -(-2 * filter.cosw0) / filter.a0;
			filter.a2 = -(1 - filter.alpha) / filter.a0;
			filter.b0 = (1 + filter.cosw0) * filter.A / 2 / filter.a0;
			filter.b1 = -((1 + filter.cosw0) * filter.A) / filter.a0;
			filter.b2 = (1 + filter.cosw0) * filter.A / 2 / filter.a0;
			return filter;
		}


		//http://www.musicdsp.org/files/Audio-EQ-Cookbook.txt
		public static BiQuadFilter PeakingEQ(float sampleRate, float centreFrequency,  float q, float dbGain)
		{
            BiQuadFilter filter = new BiQuadFilter();
			filter.SampleRate = sampleRate;
			//	alpha = sin(w0)/(2*Q)
			//  b0 =   1 + alpha*A
			//  b1 =  -2*cos(w0)
			//  b2 =   1 - alpha*A
			//  a0 =   1 + alpha/A
			//  a1 =  -2*cos(w0)
			//  a2 =   1 - alpha/A


			//w0在1 的時候接近0 , w0--> pi sin = 0 , cos = -1
			filter.w0 = 2 * Math.PI * centreFrequency / sampleRate; 
			filter.cosw0 = Math.Cos(filter.w0);
			filter.sinw0 = Math.Sin(filter.w0);
			filter.alpha = filter.sinw0 / (2f * q);


			// Uses dB/40, so A is the square root of the centre gain ratio: 6 dB gives A ≈ 1.413
			// and a centre gain of A² ≈ 1.995.
			filter.A = Math.Pow(10, dbGain / 40);

			// With dbGain 0, A is 1, so b0 = 1, b1 = -a1 and b2 = -a2; the numerator then equals
			// the denominator and the filter passes the signal unchanged for any frequency and q.
			filter.a0 = 1 + filter.alpha / filter.A;
			filter.a1 = -(-2 * filter.cosw0) / filter.a0;
			filter.a2 = -(1 - filter.alpha / filter.A) / filter.a0;
			filter.b0 = (1 + filter.alpha * filter.A) / filter.a0;
			filter.b1 = -2 * filter.cosw0 / filter.a0;
			filter.b2 = (1 - filter.alpha * filter.A) / filter.a0;
			return filter;
		}


		//http://www.musicdsp.org/files/Audio-EQ-Cookbook.txt
		public static BiQuadFilter HighPassFilter(float sampleRate, float cutoffFrequency, float q)
		{
            // Cookbook high-pass with no gain scaling; A is not set.
            BiQuadFilter filter = new BiQuadFilter();
			filter.SampleRate = sampleRate;
			//alpha = sin(w0)/(2*Q)
			//    b0 =  (1 + cos(w0))/2
			//    b1 =  -(1 + cos(w0))
			//    b2 =   (1 + cos(w0))/2
			//    a0 =   1 + alpha
			//    a1 =  -2*cos(w0)
			//    a2 =   1 - alpha
			filter.w0 = 2 * Math.PI * cutoffFrequency / sampleRate;
			filter.cosw0 = Math.Cos(filter.w0);
			// A q near 1/sqrt(2) gives the same coefficients as ButterworthHighPassFilter at 0 dB.
			filter.alpha = Math.Sin(filter.w0) / (2f * q);


			filter.a0 = 1 + filter.alpha;
			filter.a1 = -(-2 * filter.cosw0) / filter.a0;
			filter.a2 = -(1 - filter.alpha) / filter.a0;
			filter.b0 = (1 + filter.cosw0) / 2 / filter.a0;
			filter.b1 = -(1 + filter.cosw0) / filter.a0;
			filter.b2 = (1 + filter.cosw0) / 2 / filter.a0;

			return filter;
		}

		//http://www.musicdsp.org/files/Audio-EQ-Cookbook.txt
		public static BiQuadFilter LowPassFilter(float sampleRate, float cutoffFrequency, float q)
		{
            // Cookbook low-pass; a q near 1/sqrt(2) matches ButterworthLowPassFilter at 0 dB,
            // which is tested first in ChangeSamplingRate.
            BiQuadFilter filter = new BiQuadFilter();
			filter.SampleRate = sampleRate;
			//alpha = sin(w0)/(2*Q)
			//    b0 =  (1 - cos(w0))/2
			//    b1 =   1 - cos(w0)
			//    b2 =  (1 - cos(w0))/2
			//    a0 =   1 + alpha
			//    a1 =  -2*cos(w0)
			//    a2 =   1 - alpha
			filter.w0 = 2 * Math.PI * cutoffFrequency / sampleRate;
			filter.cosw0 = Math.Cos(filter.w0);
			filter.alpha = Math.Sin(filter.w0) / (2f * q);

			filter.a0 = 1 + filter.alpha;
			filter.a1 = -(-2 * filter.cosw0) / filter.a0;
			filter.a2 = -(1 - filter.alpha) / filter.a0;
			filter.b0 = (1 - filter.cosw0) / 2 / filter.a0;
			filter.b1 = (1 - filter.cosw0) / filter.a0;
			filter.b2 = (1 - filter.cosw0) / 2 / filter.a0;

			return filter;
		}

		//http://www.musicdsp.org/files/Audio-EQ-Cookbook.txt 無法保證QFactor 正常
		public static BiQuadFilter HighShelfFilter(float sampleRate, float cutoffFrequency, float dbGain, float q)
		{
			// The q argument is overwritten, so every high shelf uses q = 0.707 whatever the
			// caller passes.
			q = 0.707f; //不然轉換會有問題 配合原文為true

			BiQuadFilter filter = new BiQuadFilter();
			filter.SampleRate = sampleRate;
			//    A     = 10^(dbGain/40)     
			//    alpha = sin(w0)/2 * sqrt(1/Q)   //這
			//    a0 =    (A+1) - (A-1)*cos(w0) + 2*sqrt(A)*alpha
			//    a1 =    2*((A-1) - (A+1)*cos(w0))
			//    a2 =     (A+1) - (A-1)*cos(w0) - 2*sqrt(A)*alpha
			//    b0 =    A*((A+1) + (A-1)*cos(w0) + 2*sqrt(A)*alpha)
			//    b1 = -2*A*((A-1) + (A+1)*cos(w0)                  )
			//    b2 =    A*((A+1) + (A-1)*cos(w0) - 2*sqrt(A)*alpha)

			filter.w0 = 2 * Math.PI * cutoffFrequency / sampleRate;
			filter.cosw0 = Math.Cos(filter.w0);
			filter.alpha = Math.Sin(filter.w0) / (2f * q);
			// dB/40 as in PeakingEQ: the shelf reaches A² of gain at high frequencies, so 6 dB
			// gives A ≈ 1.413.
			filter.A = Math.Pow(10, dbGain / 40);

			filter.a0 = (filter.A + 1) - (filter.A - 1) * filter.cosw0 + 2 * Math.Sqrt(filter.A) * filter.alpha;
			// Each term is divided by a0, with a1 and a2 negated as in the other builders.
			filter.a1 = -(2 * ((filter.A - 1) - (filter.A + 1) * filter.cosw0)) / filter.a0;
			filter.a2 = -((filter.A + 1) - (filter.A - 1) * filter.cosw0 - 2 * Math.Sqrt(filter.A) * filter.alpha) / filter.a0;
			filter.b0 = filter.A * ((filter.A + 1) + (filter.A - 1) * filter.cosw0 + 2 * Math.Sqrt(filter.A) * filter.alpha) / filter.a0;
			filter.b1 = -2 * filter.A * ((filter.A - 1) + (filter.A + 1) * filter.cosw0) / filter.a0;
			filter.b2 = filter.A * ((filter.A + 1) + (filter.A - 1) * filter.cosw0 - 2 * Math.Sqrt(filter.A) * filter.alpha) / filter.a0;

			return filter;

		}


		//http://www.musicdsp.org/files/Audio-EQ-Cookbook.txt
		public static BiQuadFilter LowShelfFilter(float sampleRate, float cutoffFrequency, float dbGain, float q)
		{
			// The q argument is overwritten here too, so every low shelf uses q = 0.707.
			q = 0.707f; //不然轉換會有問題 配合原文為true


			BiQuadFilter filter = new BiQuadFilter();
			filter.SampleRate = sampleRate;
			//    A     = 10^(dbGain/40)     
			//    alpha = sin(w0)/2 * sqrt(1/Q)   //這在剛剛已
			//    a0 =         (A+1) + (A-1)*cos(w0) + 2*sqrt(A)*alpha
			//    a1 =   -2*( (A-1) + (A+1)*cos(w0)                   )
			//    a2 =         (A+1) + (A-1)*cos(w0) - 2*sqrt(A)*alpha
			//    b0 =    A*( (A+1) - (A-1)*cos(w0) + 2*sqrt(A)*alpha )
			//    b1 =  2*A*( (A-1) - (A+1)*cos(w0)                   )
			//    b2 =    A*( (A+1) - (A-1)*cos(w0) - 2*sqrt(A)*alpha )


			filter.w0 = 2 * Math.PI * cutoffFrequency / sampleRate;
			filter.cosw0 = Math.Cos(filter.w0);
			filter.alpha = Math.Sin(filter.w0) / (2f * q);
			filter.A = Math.Pow(10, dbGain / 40);

			// Mirrors the high shelf with the signs of the cos(w0) terms swapped, so the A² gain
			// applies at low frequencies.
			filter.a0 = (filter.A + 1) + (filter.A - 1) * filter.cosw0 + 2 * Math.Sqrt(filter.A) * filter.alpha;
			filter.a1 = -(-2 * ((filter.A - 1) + (filter.A + 1) * filter.cosw0)) / filter.a0;
			filter.a2 = -((filter.A + 1) + (filter.A - 1) * filter.cosw0 - 2 * Math.Sqrt(filter.A) * filter.alpha) / filter.a0;
			filter.b0 = filter.A * ((filter.A + 1) - (filter.A - 1) * filter.cosw0 + 2 * Math.Sqrt(filter.A) * filter.alpha) / filter.a0;
			filter.b1 = 2 * filter.A * ((filter.A - 1) - (filter.A + 1) * filter.cosw0) / filter.a0;
			filter.b2 = filter.A * ((filter.A + 1) - (filter.A - 1) * filter.cosw0 - 2 * Math.Sqrt(filter.A) * filter.alpha) / filter.a0;

			return filter;
		}


		#endregion

		#region 私

		/// <summary>
		/// Fields keep their defaults until a static builder or FromCoefficients fills them.
		/// </summary>
		private BiQuadFilter() //這邊到不出來 和怎麼呼叫它 因為IsPeaking
		{
			// Do nothing
		}


		/// <summary>
		/// Searches frequency outermost, then q, then gain, and returns the first triple whose
		/// PeakingEQ coefficients match target within Compare's tolerance. On success the outs are
		/// rounded to 7 decimals; on failure they hold the values left after the loops passed their
		/// limits.
		/// </summary>
		private static bool IsPeaking(BiQuadFilter target, double sampleFreq, out double freq, out double q, out double gain)
		{
			bool result = false;
			freq = 0;
			q = 0;
			gain = 0;

			// Log-spaced steps: each pass multiplies freq by 10^0.001, so 1000 becomes about
			// 1002.305.
			for (freq = CENTRE_FREQ_MIN; freq <= CENTRE_FREQ_MAX; freq = Math.Pow(10, Math.Log10(freq) + CENTRE_FREQ_INC)) //freq台道小數之後距離7會出問題(some thing with very small value will going to come into chaos)
			{
				// q and gain grow by repeated addition, so they drift slightly from exact
				// multiples of the step; the rounding after a match trims that drift.
				for (q = Q_MIN; q <= Q_MAX; q += Q_INC)
				{
					for (gain = GAIN_MIN; gain <= GAIN_MAX; gain += GAIN_INC)
					{
						// sampleFreq and every parameter go through float, the same precision
						// ChangeSamplingRate uses when it rebuilds.
						BiQuadFilter proposed = PeakingEQ((float)sampleFreq, (float)freq, (float)q, (float)gain);
						if (Compare(target, proposed))
						{
							freq = Math.Round(freq, 7);
							gain = Math.Round(gain, 7);
							q = Math.Round(q, 7);
							result = true;
							// This break leaves only the gain loop; the result checks below leave
							// the q and freq loops with the matched values kept.
							break;
						}
					}
					if (result == true) { break; }
				}
				if (result == true) { break; }
			}
			return result;
		}

		/// <summary>
		/// The same search over frequency and gain for ButterworthLowPassFilter; the first match in
		/// rising frequency, then rising gain, wins.
		/// </summary>
		private static bool IsButterworthLowPassFilter(BiQuadFilter target, double sampleFreq, out double freq, out double gain)
		{
			bool result = false;
			freq = 0;
			gain = 0;
			for (freq = CUTOFF_FREQ_MIN; freq <= CUTOFF_FREQ_MAX; freq = Math.Pow(10, Math.Log10(freq) + CUTOFF_FREQ_INC))
			{
				for (gain = GAIN_MIN; gain <= GAIN_MAX; gain += GAIN_INC)
				{
					BiQuadFilter proposed = ButterworthLowPassFilter((float)sampleFreq, (float)freq, (float)gain);
					if (Compare(target, proposed))
					{
						freq = Math.Round(freq, 7);
						gain = Math.Round(gain, 7);
						result = true;
						break;
					}
				}
				if (result == true) { break; }
			}

			if (result == true) { return true; }
			else { return false; }
		}

		/// <summary>
		/// Mirrors IsButterworthLowPassFilter with ButterworthHighPassFilter.
		/// </summary>
		private static bool IsButterworthHighPassFilter(BiQuadFilter target, double sampleFreq, out double freq, out double gain)
		{
			bool result = false;
			freq = 0;
			gain = 0;
			for (freq = CUTOFF_FREQ_MIN; freq <= CUTOFF_FREQ_MAX; freq = Math.Pow(10, Math.Log10(freq) + CUTOFF_FREQ_INC))
			{
				for (gain = GAIN_MIN; gain <= GAIN_MAX; gain += GAIN_INC)
				{
					BiQuadFilter proposed = ButterworthHighPassFilter((float)sampleFreq, (float)freq, (float)gain);
					if (Compare(target, proposed))
					{
						freq = Math.Round(freq, 7);
						gain = Math.Round(gain, 7);
						result = true;
						break;
					}
				}
				if (result == true) { break; }
			}

			if (result == true) { return true; }
			else { return false; }
		}

		/// <summary>
		/// Searches frequency and q for HighPassFilter. q = 0 never matches (see Q_MIN), so the
		/// first usable q is 0.01.
		/// </summary>
		private static bool IsHighPassFilter(BiQuadFilter target, double sampleFreq, out double freq, out double q)
		{
			bool result = false;
			freq = 0;
			q = 0;
			for (freq = CUTOFF_FREQ_MIN; freq <= CUTOFF_FREQ_MAX; freq = Math.Pow(10, Math.Log10(freq) + CUTOFF_FREQ_INC))
			{
				for (q = Q_MIN; q <= Q_MAX; q += Q_INC)
				{
					BiQuadFilter proposed = HighPassFilter((float)sampleFreq, (float)freq, (float)q);
					if (Compare(target, proposed))
					{
						freq = Math.Round(freq, 7);
						q = Math.Round(q, 7);
						result = true;
						break;
					}
				}
				if (result == true) { break; }
			}

			if (result == true) { return true; }
			else { return false; }
		}


		/// <summary>
		/// Mirrors IsHighPassFilter with LowPassFilter.
		/// </summary>
		private static bool IsLowPassFilter(BiQuadFilter target, double sampleFreq, out double freq, out double q)
		{
			bool result = false;
			freq = 0;
			q = 0;
			for (freq = CUTOFF_FREQ_MIN; freq <= CUTOFF_FREQ_MAX; freq = Math.Pow(10, Math.Log10(freq) + CUTOFF_FREQ_INC))
			{
				for (q = Q_MIN; q <= Q_MAX; q += Q_INC)
				{
					BiQuadFilter proposed = LowPassFilter((float)sampleFreq, (float)freq, (float)q);
					if (Compare(target, proposed))
					{
						freq = Math.Round(freq, 7);
						q = Math.Round(q, 7);
						result = true;
						break;
					}
				}
				if (result == true) { break; }
			}

			if (result == true) { return true; }
			else { return false; }
		}

		/// <summary>
		/// HighShelfFilter overrides q, so all q values at a given frequency and gain build
		/// identical coefficients. A match is therefore found at the first q, Q_MIN, so q comes
		/// back as 0. A frequency with no match repeats the same gain sweep for every q value.
		/// </summary>
		private static bool IsHighShelfFilter(BiQuadFilter target, double sampleFreq, out double freq, out double q, out double gain)
		{
			bool result = false;
			freq = 0;
			q = 0;
			gain = 0;
			for (freq = CUTOFF_FREQ_MIN; freq <= CUTOFF_FREQ_MAX; freq = Math.Pow(10, Math.Log10(freq) + CUTOFF_FREQ_INC))
			{
				for (q = Q_MIN; q <= Q_MAX; q += Q_INC)
				{
					for (gain = GAIN_MIN; gain <= GAIN_MAX; gain += GAIN_INC)
					{
						BiQuadFilter proposed = HighShelfFilter((float)sampleFreq, (float)freq, (float)gain, (float)q);
						if (Compare(target, proposed))
						{
							freq = Math.Round(freq, 7);
							gain = Math.Round(gain, 7);
							q = Math.Round(q, 7);
							result = true;
							break;
						}
					}
					if (result == true) { break; }
				}
				if (result == true) { break; }
			}

			if (result == true) { return true; }
			else { return false; }
		}

		/// <summary>
		/// Same search with LowShelfFilter; the same q override makes the returned q 0 on a match.
		/// </summary>
		private static bool IsLowShelfFilter(BiQuadFilter target, double sampleFreq, out double freq, out double q, out double gain)
		{
			bool result = false;
			freq = 0;
			q = 0;
			gain = 0;
			for (freq = CUTOFF_FREQ_MIN; freq <= CUTOFF_FREQ_MAX; freq = Math.Pow(10, Math.Log10(freq) + CUTOFF_FREQ_INC))
			{
				for (q = Q_MIN; q <= Q_MAX; q += Q_INC)
				{
					for (gain = GAIN_MIN; gain <= GAIN_MAX; gain += GAIN_INC)
					{
						BiQuadFilter proposed = LowShelfFilter((float)sampleFreq, (float)freq, (float)gain, (float)q);
						if (Compare(target, proposed))
						{
							freq = Math.Round(freq, 7);
							gain = Math.Round(gain, 7);
							q = Math.Round(q, 7);
							result = true;
							break;
						}
					}
					if (result == true) { break; }
				}
				if (result == true) { break; }
			}

			if (result == true) { return true; }
			else { return false; }
		}

		/// <summary>
		/// Uses an absolute tolerance on the five normalized coefficients and skips a0, which the
		/// builders have already divided out. Any NaN difference makes the result false.
		/// </summary>
		private static bool Compare(BiQuadFilter target, BiQuadFilter proposed)
		{
			// The limit is absolute, so an a1 near 2, as with low cutoffs, must agree to about
			// five significant digits.
			float CompareSensitivity = 0.00001f;
			return (Math.Abs(target.a1 - proposed.a1) < CompareSensitivity &&
					Math.Abs(target.a2 - proposed.a2) < CompareSensitivity &&
					Math.Abs(target.b0 - proposed.b0) < CompareSensitivity &&
					Math.Abs(target.b1 - proposed.b1) < CompareSensitivity &&
					Math.Abs(target.b2 - proposed.b2) < CompareSensitivity);
		}
		#endregion
	}
}
