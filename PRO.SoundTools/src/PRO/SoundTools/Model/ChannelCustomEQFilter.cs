/*
 * Holds the settings of one custom EQ slot (type, frequency, Q, boost, bypass) and turns them into
 * normalised biquad coefficients in either EQ1 or EQ2 of a Compensation. Each setter recomputes
 * through UpdateCoefficients, which always uses 48 kHz. A None type or bypass writes identity
 * coefficients, so the slot passes the signal unchanged. The A and B properties read whatever the
 * chosen slot currently holds, so before any setter runs they show the compensation's existing
 * values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RALBEVAN.Dsp;
using RALBEVAN.Framework;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries;
using PRO.SoundTools.Features.Advanced;

namespace PRO.SoundTools.Model
{
    public class ChannelCustomEQFilter
    {
        #region variables

        /// <summary>
        /// Defaults: 100 Hz, Q 0.71, boost 0, not bypassed. The type starts at the enum's default
        /// value.
        /// </summary>
        private FilterViewModel.FilterType _FilterType;
        private float _Frequency = 100f;
        private float _Boost;
        private float _Q=0.71f;
        private bool _byPass;

        /// <summary>
        /// The compensation whose EQ1 or EQ2 coefficients this object overwrites.
        /// </summary>
        private Compensation _LibraryCompensation;

        /// <summary>
        /// Set true whenever ByPass, Frequency, Q or Boost actually changes. Only the constructor
        /// or an outside write sets it back to false.
        /// </summary>
        public Boolean IsModified { get; set; }
    
        private int _EqNumber = 1; //Only 1 or 2 used for now


        #endregion
        #region constructor

        /// <summary>
        /// Computes no coefficients; the slot keeps its existing values until a property setter
        /// runs.
        /// </summary>
        public ChannelCustomEQFilter(ref Compensation  libraryCompensation, int eqNumber)
        {
            _LibraryCompensation = libraryCompensation;
            _EqNumber = eqNumber;
            IsModified = false;
        }

        #endregion

        #region helper methods
        /// <summary>
        /// Builds a biquad for the current type at a fixed 48000 Hz and copies a1, a2, b0, b1 and
        /// b2 into the chosen slot. _EqNumber 1 selects EQ1 and any other value selects EQ2. Shelf
        /// filters use a fixed 0.707 instead of _Q. A null result (type None) writes identity
        /// coefficients instead.
        /// </summary>
        private void UpdateCoefficients()
        {
            BiQuadFilter f = null;
            
            
            switch (_FilterType)
            {
                case FilterViewModel.FilterType.PeakEQ:
                    f = BiQuadFilter.PeakingEQ(48000f, _Frequency, _Q, _Boost);
                    break;
                case FilterViewModel.FilterType.LowPass:
                    f = BiQuadFilter.ButterworthLowPassFilter(48000f, _Frequency);
                    break;
                case FilterViewModel.FilterType.HighPass:
                    f = BiQuadFilter.ButterworthHighPassFilter(48000f, _Frequency); 
                    break;
                case FilterViewModel.FilterType.GeneralHighPass:
                    f = BiQuadFilter.HighPassFilter(48000f, _Frequency, _Q);
                    break;
                case FilterViewModel.FilterType.GeneralLowPass:
                    f = BiQuadFilter.LowPassFilter(48000f, _Frequency, _Q);
                    break;
                case FilterViewModel.FilterType.ToneHighShelf:
                    f = BiQuadFilter.HighShelfFilter(48000f, _Frequency, _Boost, 0.707f);
                    break;
                case FilterViewModel.FilterType.ToneLowShelf:
                    f = BiQuadFilter.LowShelfFilter(48000f, _Frequency, _Boost, 0.707f);
                    break;
                case FilterViewModel.FilterType.None:
                    break;
            }

            if (f != null)
            {
                if (_EqNumber == 1)
                {
                    _LibraryCompensation.EQ1.a1 = f.a1;
                    _LibraryCompensation.EQ1.a2 = f.a2;
                    _LibraryCompensation.EQ1.b0 = f.b0;
                    _LibraryCompensation.EQ1.b1 = f.b1;
                    _LibraryCompensation.EQ1.b2 = f.b2;
                }
                else
                {
                    _LibraryCompensation.EQ2.a1 = f.a1;
                    _LibraryCompensation.EQ2.a2 = f.a2;
                    _LibraryCompensation.EQ2.b0 = f.b0;
                    _LibraryCompensation.EQ2.b1 = f.b1;
                    _LibraryCompensation.EQ2.b2 = f.b2;
                }
            }
            else // if the filter type or values are invalid, set the filter to bypass
            {
                if (_EqNumber == 1)
                {
                    _LibraryCompensation.EQ1.a1 = 0;
                    _LibraryCompensation.EQ1.a2 = 0;
                    _LibraryCompensation.EQ1.b0 = 1;
                    _LibraryCompensation.EQ1.b1 = 0;
                    _LibraryCompensation.EQ1.b2 = 0;
                }
                else
                {
                    _LibraryCompensation.EQ2.a1 = 0;
                    _LibraryCompensation.EQ2.a2 = 0;
                    _LibraryCompensation.EQ2.b0 = 1;
                    _LibraryCompensation.EQ2.b1 = 0;
                    _LibraryCompensation.EQ2.b2 = 0;
                }
            }

            // Handle the FilterViewModel._ByPass setting (which might be overridden by the above)
            if (_byPass)
                SetFilterToBypass();
        }

        #endregion

        #region Properties
      
        /// <summary>
        /// Always 1, because the coefficients are stored normalised by a0; the advanced view
        /// likewise passes 1d as a0 when plotting presets.
        /// </summary>
        public double A0
        {
            get { return 1; }
        }

        /// <summary>
        /// The coefficient getters read the chosen slot each time; nothing is cached here.
        /// </summary>
        public double A1
        {
            get { return _EqNumber == 1 ? _LibraryCompensation.EQ1.a1 : _LibraryCompensation.EQ2.a1; }
        }

        public double A2
        {
            get { return _EqNumber == 1 ? _LibraryCompensation.EQ1.a2 : _LibraryCompensation.EQ2.a2; }
        }

        public double B0
        {
            get { return _EqNumber == 1 ? _LibraryCompensation.EQ1.b0 : _LibraryCompensation.EQ2.b0; }
        }

        public double B1
        {
            get { return _EqNumber == 1 ? _LibraryCompensation.EQ1.b1 : _LibraryCompensation.EQ2.b1; }
        }

        public double B2
        {
            get { return _EqNumber == 1 ? _LibraryCompensation.EQ1.b2 : _LibraryCompensation.EQ2.b2; }
        }

        /// <summary>
        /// Has no equality check and leaves IsModified unchanged. Every set recomputes, and setting
        /// None writes identity coefficients.
        /// </summary>
        public FilterViewModel.FilterType FilterType
        {
            get { return _FilterType; }
            set
            {
                _FilterType = value;
                UpdateCoefficients();
            }
        }

        /// <summary>
        /// Identity biquad: b0 = 1 with a1, a2, b1 and b2 at zero gives y[n] = x[n].
        /// </summary>
        private void SetFilterToBypass()
        {
            if (_EqNumber == 1)
            {
                _LibraryCompensation.EQ1.a1 = 0;
                _LibraryCompensation.EQ1.a2 = 0;
                _LibraryCompensation.EQ1.b0 = 1;
                _LibraryCompensation.EQ1.b1 = 0;
                _LibraryCompensation.EQ1.b2 = 0;
            }
            else
            {
                _LibraryCompensation.EQ2.a1 = 0;
                _LibraryCompensation.EQ2.a2 = 0;
                _LibraryCompensation.EQ2.b0 = 1;
                _LibraryCompensation.EQ2.b1 = 0;
                _LibraryCompensation.EQ2.b2 = 0;
            }
        }

        /// <summary>
        /// Turning bypass off recomputes from the kept type, frequency, Q and boost, so the
        /// settings survive a bypass.
        /// </summary>
        public bool ByPass
        {
            get { return _byPass; }
            set
            {
                if (_byPass == value) return;

                _byPass = value;

                if (_byPass)
                    SetFilterToBypass();
                else
                    UpdateCoefficients();

                IsModified = true;
            }
        }

        /// <summary>
        /// While bypassed, edits still run UpdateCoefficients, which re-applies bypass at its end,
        /// so the stored coefficients stay identity until ByPass is cleared.
        /// </summary>
        public float Frequency
        {
            get { return _Frequency; }
            set
            {
                if (_Frequency == value) return;

                _Frequency = value;
                UpdateCoefficients();
                 IsModified = true;
            }
        }

        /// <summary>
        /// Uses an exact float comparison: only a different value recomputes and marks the filter
        /// modified. Q has no effect on the shelf, Butterworth or None types.
        /// </summary>
        public float Q
        {
            get { return _Q; }
            set
            {
                if (_Q == value) return;

                _Q = value;
                UpdateCoefficients();
                IsModified = true;
            }
        }

        /// <summary>
        /// Boost only affects PeakEQ and the two shelf types.
        /// </summary>
        public float Boost
        {
            get { return _Boost; }
            set
            {
                if (_Boost == value) return;

                _Boost = value;
                UpdateCoefficients();
                 IsModified = true;
            }
        }

        #endregion
    }
}
