namespace RALLAREX.SoundTools.Model
{
    /// <summary>
    /// One speaker's distances in a system layout; -1 until set (an absent speaker keeps -1).
    /// </summary>
    public class DistanceToSpeaker
    {
        public double DistanceToChair { get; set; } = -1;
        public double DistanceToWall { get; set; } = -1;
        public double DistanceToCorner { get; set; } = -1;
    }
}
