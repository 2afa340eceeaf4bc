/*
 * Holds one curve: Frequencies and Responses are read by shared index, and PlotCurve defaults to
 * true.
 */
namespace RALLAREX.SoundTools.Model
{
    public class ResponseSet
    {

        public float[] Frequencies;
        public float[] Responses;
        public int ColorIndex;
        public bool PlotCurve = true;

        public ResponseSet()
        {
        
        }
    }
}
