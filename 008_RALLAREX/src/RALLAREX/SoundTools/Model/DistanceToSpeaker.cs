namespace RALLAREX.SoundTools.Model
{
    /// <summary>
    /// One speaker's distances in a system layout.
    /// </summary>
    public class DistanceToSpeaker
    {
        public double DistanceToChair { get; set; }
        public double DistanceToWall { get; set; }
        public double DistanceToCorner { get; set; }
    }
}
