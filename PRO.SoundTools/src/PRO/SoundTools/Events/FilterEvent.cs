/*
 * Holds a filter key with paired arrays of frequencies and responses.
 */
namespace PRO.SoundTools.Events
{
    public class FilterEvent
    {
        public string FilterKey;
        public float[] Frequencies;
        public float[] Responses;
    }
}
