/*
 * Holds upper and lower bounds for the EqCustomFilter frequency and gain values; nothing here
 * checks that the minimum stays below the maximum.
 */
namespace RALLAREX.SoundTools.Model
{
    public class ValueLimits
    {
        public double EqCustomFilterFreqMaximum { get; set; }
        public double EqCustomFilterFreqMinimum { get; set; }
        public double EqCustomFilterGainMaximum { get; set; }
        public double EqCustomFilterGainMinimum { get; set; }
    }
}
