/*
 * Holds the settings of one biquad EQ stage and writes its five coefficients into the EQ1 or EQ2
 * slot of a Compensation object. The FilterType, Frequency, Q, Boost and ByPass setters each call
 * UpdateCoefficients, which builds a BiQuadFilter at 96000 Hz and copies its gains into the slot.
 * A1 to B2 read those slot values back. Bypass and the None type both write identity coefficients.
 * IsModified records parameter edits for callers to inspect.
 */
using RALLAREX.SoundTools.Features.Advanced;
using RALBEVAN.Dsp;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;
using FilterType = RALLAREX.SoundTools.Features.Advanced.FilterViewModel.FilterType;

namespace RALLAREX.SoundTools.Model
{
    public class ChannelCustomEQFilter
    {
        #region Private
        /// <summary>
        /// Starts at the enum's default value and takes effect only once a setter runs, because the
        /// constructor computes nothing.
        /// </summary>
        private FilterType _FilterType;
        /// <summary>
        /// Initial parameters used until a setter changes them: 100 Hz, Q 0.71 and no boost.
        /// </summary>
        private float _Frequency = 100f;
        private float _Q = 0.71f;
        private float _Boost = 0;
        private bool _byPass;
        private Compensation _LibraryCompensation;
        /// <summary>
        /// Every accessor treats 1 as EQ1 and any other value as EQ2, so 2, 0 or 3 all address the
        /// second slot.
        /// </summary>
        private int _EqNumber = 1;
        #endregion

        /// <summary>
        /// Set by the ByPass, Frequency, Q and Boost setters when their value changes. The
        /// FilterType setter leaves it alone, and nothing here clears it.
        /// </summary>
        public bool IsModified { get; set; }

        /// <summary>
        /// Leaves the slot's coefficients untouched, so A1 to B2 return whatever the compensation
        /// already held until the first setter runs.
        /// </summary>
        public ChannelCustomEQFilter(ref Compensation libraryCompensation,int eqNumber)
        {
            _LibraryCompensation = libraryCompensation;
            _EqNumber = eqNumber;
            IsModified = false;
        }

        /// <summary>
        /// Rebuilds the slot from the current type and parameters. When bypassed, it computes and
        /// writes them first and then overwrites them with identity values. The parameters
        /// therefore keep their new values while bypassed and come back once ByPass is cleared.
        /// </summary>
        private void UpdateCoefficients()
        {
            // Assume the sample rate is 96000 for now
            BiQuadFilter newFilter = null;
            switch (_FilterType)
            {
                case FilterType.PeakEQ:
                    newFilter = BiQuadFilter.PeakingEQ(96000, _Frequency, _Q, _Boost);
                    break;
                case FilterType.LowPass:
                    // The Butterworth variants get 0 as the third argument, so _Q affects only
                    // PeakEQ and the general low and high passes.
                    newFilter = BiQuadFilter.ButterworthLowPassFilter(96000, _Frequency, 0);
                    break;
                case FilterType.HighPass:
                    newFilter = BiQuadFilter.ButterworthHighPassFilter(96000, _Frequency, 0);
                    break;
                case FilterType.GeneralHighPass:
                    newFilter = BiQuadFilter.HighPassFilter(96000, _Frequency, _Q);
                    break;
                case FilterType.GeneralLowPass:
                    newFilter = BiQuadFilter.LowPassFilter(96000, _Frequency, _Q);
                    break;
                case FilterType.ToneHighShelf:
                    // The shelves use Boost with a fixed last argument of 0.707 instead of _Q.
                    newFilter = BiQuadFilter.HighShelfFilter(96000, _Frequency,_Boost,0.707f);
                    break;
                case FilterType.ToneLowShelf:
                    newFilter = BiQuadFilter.LowShelfFilter(96000,_Frequency,_Boost,0.707f);
                    break;
                case FilterType.None:
                    break;
            }

            // A null filter, which comes from None or any unlisted type, falls back to b0 = 1 and
            // all other gains 0, so the stage passes the signal unchanged.
            if (newFilter != null)
            {
                if (_EqNumber == 1)
                {
                    _LibraryCompensation.EQ1.FeedbackGain1 = newFilter.a1;
                    _LibraryCompensation.EQ1.FeedbackGain2 = newFilter.a2;
                    _LibraryCompensation.EQ1.FeedforwardGain0 = newFilter.b0;
                    _LibraryCompensation.EQ1.FeedforwardGain1 = newFilter.b1;
                    _LibraryCompensation.EQ1.FeedforwardGain2 = newFilter.b2;
                }
                else
                {
                    _LibraryCompensation.EQ2.FeedbackGain1 = newFilter.a1;
                    _LibraryCompensation.EQ2.FeedbackGain2 = newFilter.a2;
                    _LibraryCompensation.EQ2.FeedforwardGain0 = newFilter.b0;
                    _LibraryCompensation.EQ2.FeedforwardGain1 = newFilter.b1;
                    _LibraryCompensation.EQ2.FeedforwardGain2 = newFilter.b2;
                }
            }
            else
            {
                if (_EqNumber == 1)
                {
                    _LibraryCompensation.EQ1.FeedbackGain1 = 0;
                    _LibraryCompensation.EQ1.FeedbackGain2 = 0;
                    _LibraryCompensation.EQ1.FeedforwardGain0 = 1;
                    _LibraryCompensation.EQ1.FeedforwardGain1 = 0;
                    _LibraryCompensation.EQ1.FeedforwardGain2 = 0;
                }
                else
                {
                    _LibraryCompensation.EQ2.FeedbackGain1 = 0;
                    _LibraryCompensation.EQ2.FeedbackGain2 = 0;
                    _LibraryCompensation.EQ2.FeedforwardGain0 = 1;
                    _LibraryCompensation.EQ2.FeedforwardGain1 = 0;
                    _LibraryCompensation.EQ2.FeedforwardGain2 = 0;
                }
            }

            // Preserve any byPass
            if(_byPass)
                SetFilterToBypass();
        }

        /// <summary>
        /// a0 is not stored in the slot and is always reported as 1.
        /// </summary>
        public double A0 {
            get
            {
                return 1;
            }
        }
        /// <summary>
        /// Reads back the last written value, which is an identity coefficient while bypassed or
        /// set to None.
        /// </summary>
        public double A1 {
            get
            {
                if (_EqNumber == 1)
                    return _LibraryCompensation.EQ1.FeedbackGain1;
                else
                    return _LibraryCompensation.EQ2.FeedbackGain1;
            }
        }

        public double A2 
        {
            get
            {
                if (_EqNumber == 1)
                    return _LibraryCompensation.EQ1.FeedbackGain2;
                else
                    return _LibraryCompensation.EQ2.FeedbackGain2;
            }
        }

        public double B0 
        {
            get
            {
                if (_EqNumber == 1)
                    return _LibraryCompensation.EQ1.FeedforwardGain0;
                else
                    return _LibraryCompensation.EQ2.FeedforwardGain0;
            }
        }

        public double B1 
        {
            get
            {
                if (_EqNumber == 1)
                    return _LibraryCompensation.EQ1.FeedforwardGain1;
                else
                    return _LibraryCompensation.EQ2.FeedforwardGain1;
            }
        }

        public double B2 
        {
            get
            {
                if (_EqNumber == 1)
                    return _LibraryCompensation.EQ1.FeedforwardGain2;
                else
                    return _LibraryCompensation.EQ2.FeedforwardGain2;
            }
        }


        /// <summary>
        /// The setter always recomputes, even when the same type is assigned again, and it does not
        /// mark IsModified.
        /// </summary>
        public FilterType FilterType
        {
            get
            {
                return _FilterType;
            }
            set
            {
                _FilterType = value;
                UpdateCoefficients();
            }
        }


        /// <summary>
        /// Identity biquad: with b0 at 1 and every other gain at 0, each output sample equals its
        /// input sample.
        /// </summary>
        private void SetFilterToBypass()
        {
            if (_EqNumber == 1)
            {
                _LibraryCompensation.EQ1.FeedbackGain1 = 0;
                _LibraryCompensation.EQ1.FeedbackGain2 = 0;
                _LibraryCompensation.EQ1.FeedforwardGain0 = 1;
                _LibraryCompensation.EQ1.FeedforwardGain1 = 0;
                _LibraryCompensation.EQ1.FeedforwardGain2 = 0;
            }
            else
            {
                _LibraryCompensation.EQ2.FeedbackGain1 = 0;
                _LibraryCompensation.EQ2.FeedbackGain2 = 0;
                _LibraryCompensation.EQ2.FeedforwardGain0 = 1;
                _LibraryCompensation.EQ2.FeedforwardGain1 = 0;
                _LibraryCompensation.EQ2.FeedforwardGain2 = 0;
            }
        }

        /// <summary>
        /// An unchanged value returns early. Enabling writes identity coefficients, and disabling
        /// recomputes them from the stored type and parameters.
        /// </summary>
        public bool ByPass
        {
            get
            {
                return _byPass;
            }
            set
            {
                if (_byPass == value)
                    return;

                _byPass = value;
                if (_byPass)
                {
                    SetFilterToBypass();
                }
                else
                {
                    UpdateCoefficients();
                    
                }
                IsModified = true;
            }
        }

        public float Frequency
        {
            get { return _Frequency; }
            // Example: with PeakEQ on slot 1, raising 100 to 1000 writes PeakingEQ(96000, 1000,
            // 0.71, 0) into EQ1 and sets IsModified. Assigning 1000 again compares exactly equal
            // and does nothing.
            set
            {
                if (_Frequency == value)
                    return;
                _Frequency = value;
                UpdateCoefficients();
                IsModified = true;
            }
        }

        public float Q
        {
            get { return _Q; }
            set
            {
                if (_Q == value)
                    return;
                _Q = value;
                UpdateCoefficients();
                IsModified = true;
            }
        }


        /// <summary>
        /// Boost only reaches PeakEQ and the two shelves. For the other types a change still
        /// recomputes and marks the filter modified, but the inputs to the filter call stay the
        /// same.
        /// </summary>
        public float Boost
        {
            get { return _Boost; }
            set
            {
                if (_Boost == value)
                    return;
                _Boost = value;
                UpdateCoefficients();
                IsModified = true;
            }
        }

    }
}
