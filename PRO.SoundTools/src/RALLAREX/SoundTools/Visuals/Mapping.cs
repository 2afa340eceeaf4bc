/*
 * Converts between a normalized slider or plot position and a value range, in both directions.
 * Log10Mapping spaces values logarithmically and LinearMapping spaces them evenly. The plain
 * methods clamp the position to 0..1, while the NoClip variants allow positions outside that span.
 * XYMapping pairs one mapping per axis.
 */
using System;

namespace RALLAREX.SoundTools.Visuals
{
    public abstract class PositionMapping
    {
        public double Maximum;
        public double Minimum;

        public abstract double PositionToValue(double position);
        public abstract double PositionToValueNoClip(double position);
        public abstract double ValueToPosition(double db);
        public abstract double ValueToPositionNoClip(double db);

        /// <summary>
        /// Restricts a normalized position to 0..1, so 1.3 becomes 1 and -0.2 becomes 0.
        /// </summary>
        protected double Clamp(double v)
        {
            return Math.Max(0, Math.Min(1, v));
        }
    }

    public class Log10Mapping : PositionMapping
    {
        private readonly double _ratio;

        public Log10Mapping(double min, double max)
        {
            Minimum = min;
            Maximum = max;
            // Number of decades between min and max. Both must be positive and differ for the
            // divisions below to be meaningful.
            _ratio = Math.Log10(max / min);
        }

        public override double PositionToValue(double position)
        {
            // With min 20 and max 20000, position 0.5 gives 20 × 1000^0.5 ≈ 632.5.
            return Minimum * Math.Pow(Maximum / Minimum, Clamp(position));
        }

        public override double PositionToValueNoClip(double position)
        {
            return Minimum * Math.Pow(Maximum / Minimum, position);
        }

        public override double ValueToPosition(double value)
        {
            // With min 20 and max 20000 (ratio 3), value 200 gives log10(10) / 3 ≈ 0.333.
            return Clamp(Math.Log10(value / Minimum) / _ratio);
        }

        public override double ValueToPositionNoClip(double value)
        {
            return Math.Log10(value / Minimum) / _ratio;
        }
    }

    public class LinearMapping : PositionMapping
    {
        private readonly double _range;

        public LinearMapping(double min, double max)
        {
            Minimum = min;
            Maximum = max;
            _range = max - min;
        }

        public override double PositionToValue(double position)
        {
            // With min -10 and max 10 (range 20), position 0.25 gives 0.25 × 20 − 10 = −5.
            return Clamp(position) * _range + Minimum;
        }

        public override double PositionToValueNoClip(double position)
        {
            return position * _range + Minimum;
        }

        public override double ValueToPosition(double value)
        {
            // Result is the fraction of the range, so value 0 in −10..10 maps to 0.5.
            return Clamp((value - Minimum) / _range);
        }

        public override double ValueToPositionNoClip(double value)
        {
            return (value - Minimum) / _range;
        }
    }

    /// <summary>
    /// Pairs independent horizontal and vertical mappings, so each axis can be linear or
    /// logarithmic on its own.
    /// </summary>
    public class XYMapping
    {
        public PositionMapping X;
        public PositionMapping Y;

        public XYMapping(PositionMapping x, PositionMapping y)
        {
            X = x;
            Y = y;
        }
    }
}
