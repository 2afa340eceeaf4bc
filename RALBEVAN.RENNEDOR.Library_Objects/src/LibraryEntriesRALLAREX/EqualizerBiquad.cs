/*
 * Exposes one biquad's five coefficients as read/write properties over a shared BaseObject, where
 * each equalizer takes five consecutive slots. Each property passes a fixed index from 1 to 5, and
 * GetCoefficient and SetCoefficient turn it into the slot (eqNumber - 1) * 5 + index - 1. Within a
 * block, the slots run FeedforwardGain2, FeedforwardGain1, FeedforwardGain0, FeedbackGain2,
 * FeedbackGain1.
 */
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;

namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX
{
    public class EqualizerBiquad
    {
        private int _eqNumber;
        private BaseObject _compensationBase;

        /// <summary>
        /// eqNumber is one-based; the stored BaseObject is shared, so setters write straight into
        /// the caller's object.
        /// </summary>
        public EqualizerBiquad(ref BaseObject compensationBase, int eqNumber)
        {
            _eqNumber = eqNumber;
            _compensationBase = compensationBase;
        }

        public double FeedforwardGain0
        {
            get
            {
                return GetCoefficient(3);
            }
            set
            {
                SetCoefficient(3, value);
            }
        }

        public double FeedforwardGain1
        {
            get
            {
                return GetCoefficient(2);
            }
            set
            {
                SetCoefficient(2, value);
            }
        }

        public double FeedforwardGain2
        {
            get
            {
                return GetCoefficient(1);
            }
            set
            {
                SetCoefficient(1, value);
            }
        }

        public double FeedbackGain1
        {
            get
            {
                return GetCoefficient(5);
            }
            set
            {
                SetCoefficient(5, value);
            }
        }

        public double FeedbackGain2
        {
            get
            {
                return GetCoefficient(4);
            }
            set
            {
                SetCoefficient(4, value);
            }
        }

        private double GetCoefficient(int index)
        {
            // For example, eqNumber 2 and FeedforwardGain0 (index 3) give start 5, so slot 5 + 3 -
            // 1 = 7.
            int parameterRamStart = ((_eqNumber - 1) * 5);
            return _compensationBase.GetValueRallarex(parameterRamStart + index - 1);
        }

        private void SetCoefficient(int index, double value)
        {
            int parameterRamStart = ((_eqNumber - 1) * 5);
            _compensationBase.SetValueRallarex(parameterRamStart + index - 1, value);
        }
    }
}
