/*
 * Message carrying a filter key plus arrays of frequencies and responses.
 */
namespace RALLAREX.SoundTools.Events
{
    public class FilterEvent
    {
        public string FilterKey;
        public float[] Frequencies;
        public float[] Responses;
    }
}
