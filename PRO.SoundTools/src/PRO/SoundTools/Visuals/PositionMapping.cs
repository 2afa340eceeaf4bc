/*
 * Converts between a normalized position, where 0 is Minimum and 1 is Maximum, and a value on
 * either a logarithmic or a linear scale. Each mapping has clipped methods, which clamp the
 * position into 0..1, and NoClip methods, which extrapolate beyond the ends. XYMapping pairs one
 * mapping per axis.
 */
using System;

namespace PRO.SoundTools.Visuals
{
    public abstract class PositionMapping
    {
        public double Maximum;
        public double Minimum;
        /// <summary>
        /// Bounds a position to 0..1, so 1.3 becomes 1 and -0.2 becomes 0.
        /// </summary>
        protected double Clamp(double v) => Math.Max(0, Math.Min(1.0, v));

        public abstract double PositionToValue(double position);

        public abstract double PositionToValueNoClip(double position);

        public abstract double ValueToPosition(double db);

        public abstract double ValueToPositionNoClip(double db);
    }

    public class Log10Mapping : PositionMapping
    {
        private readonly double _ratio;

        public Log10Mapping(double min, double max)
        {
            Minimum = min;
            Maximum = max;
            // Number of decades the range spans, computed once here; for 20 and 20000 it is 3.
            _ratio = Math.Log10(max / min);
        }

        public override double PositionToValue(double position)
        {
            // Geometric interpolation: with 20 and 20000, position 0.5 gives 20 * 1000^0.5, about
            // 632.
            return Minimum * Math.Pow(Maximum / Minimum, Clamp(position));
        }

        public override double PositionToValueNoClip(double position)
        {
            return Minimum * Math.Pow(Maximum / Minimum, position);
        }

        public override double ValueToPosition(double value)
        {
            // Inverse of PositionToValue: with 20 and 20000, the value 200 gives log10(10) / 3,
            // about 0.333.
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
            // With -60 and 0, position 0.25 gives 0.25 * 60 - 60 = -45.
            return Clamp(position) * _range + Minimum;
        }

        public override double PositionToValueNoClip(double position)
        {
            return position * _range + Minimum;
        }

        public override double ValueToPosition(double value)
        {
            return Clamp((value - Minimum) / _range);
        }

        public override double ValueToPositionNoClip(double value)
        {
            return (value - Minimum) / _range;
        }
    }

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
