/*
 * View model for one custom equalizer filter of a channel, bound to a ChannelCustomEQFilter that
 * must be assigned through Filter before any model-backed property is read. Each editable setter
 * writes to the model only when the new value differs, raises its change notice and calls
 * ValueChanged. ValueChanged refreshes the enable flags, sends a compensation update to
 * App.AmpInstance once SetViewLoaded has been called, and then invokes the OnDataChanged callback.
 * The selectable filter names are built once in the constructor, with four extra types only in Pro
 * mode, and all limits come from App.ValueLimits.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using RALBEVAN.Events;
using RALBEVAN.Framework;
using System.Collections.Concurrent;
using RALBEVAN.Devices;
using RALBEVAN.RENNEDOR.Library_Objects;
using System.Timers;
using RALLAREX.SoundTools.Features.Main;
using RALLAREX.SoundTools;
using RALLAREX.SoundTools.Features.Advanced;
using static RALLAREX.SoundTools.Features.Advanced.FilterViewModel;
using static RALBEVAN.RENNEDOR.Library_Objects.Library;
using RALLAREX.SoundTools.Model;
using RALLAREX.SoundTools.Visuals;
using RALBEVAN.Dsp;

namespace RALLAREX.SoundTools.Features.Advanced
{
    /// <summary>
    /// View model of a single custom equalizer filter of a channel.
    /// </summary>
    public class FilterViewModel : ViewModelBase, IEventTarget
    {
        /// <summary>
        /// None leaves the filter's controls disabled; the other types decide which of frequency,
        /// boost and Q can be edited.
        /// </summary>
        public enum FilterType
        {
            None, PeakEQ, LowPass, HighPass, ToneLowShelf, ToneHighShelf, GeneralHighPass, GeneralLowPass
        }

        /// <summary>
        /// Starts as an empty delegate, so raising Disposed never needs a null check.
        /// </summary>
        private Action gDisposed = () => { };
        public event Action Disposed
        {
            // Handlers are combined without a lock. The current delegate is read, a combined one
            // is built, and CompareExchange stores it only if the field is unchanged; if another
            // thread changed it first, the loop retries with the newer value.
            add { Action pHandler = gDisposed; Action pStartValue; do { pStartValue = pHandler; Action pNewValue = (Action)Delegate.Combine(pStartValue, value); pHandler = System.Threading.Interlocked.CompareExchange(ref gDisposed, pNewValue, pStartValue); } while (pHandler != pStartValue); }
            // Removal uses the same retry loop with Delegate.Remove.
            remove { Action pHandler = gDisposed; Action pStartValue; do { pStartValue = pHandler; Action pNewValue = (Action)Delegate.Remove(pStartValue, value); pHandler = System.Threading.Interlocked.CompareExchange(ref gDisposed, pNewValue, pStartValue); } while (pHandler != pStartValue); }
        }

        #region Fields
        // Special filter type map collection where the sorting is taken care of.
        private readonly IDictionary<string, FilterType> _FilterTypeMap = new SortedDictionary<string, FilterType>();

        // A list containing the filter names that will appear in the drop down combo box.
        private readonly List<string> _FilterNames = new List<string>();

        /// <summary>
        /// Fixed at construction and exposed only through SampleRate.
        /// </summary>
        private readonly float _SampleRate;
        private readonly string _FilterKey;
        private readonly int _ChannelNumber;

        /// <summary>
        /// False until SetViewLoaded; before that, edits update only the model and the callback,
        /// not the amplifier.
        /// </summary>
        private bool _IsViewLoaded;
        private Library.LibraryObjectTypes _LibraryObjectType;
        private RALLAREX.SoundTools.Model.ChannelCustomEQFilter _Filter;
        private bool _IsEnabled;
        /// <summary>
        /// Index into CustomColors.Brushes used by StrokeColor; it must be in range of that
        /// collection while the filter is enabled.
        /// </summary>
        private int _ColorIndex = 0;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the view model of a filter of the given channel.
        /// </summary>
        public FilterViewModel(int channelNumber, string filterKey, float sampleRate)
        {
            _FilterKey = filterKey;
            _SampleRate = sampleRate;
            _ChannelNumber = channelNumber;
            _IsViewLoaded = false;

            SetDefaults();
        }
        #endregion
        /// <summary>
        /// ValueChanged invokes this without a check, so it must be assigned before any value is
        /// edited.
        /// </summary>
        private System.Action _OnDataChanged;

        #region Methods
        private void SetDefaults()
        {
            // The four basic types are always offered; the Pro-only types depend on App.IsPro,
            // which startup has already decided.
            AddFilter("None", FilterType.None);
            AddFilter("Peaking EQ", FilterType.PeakEQ);
            AddFilter("Low Pass", FilterType.LowPass);
            AddFilter("High Pass", FilterType.HighPass);
            if (App.IsPro)
            {
                AddFilter("Low Shelf", FilterType.ToneLowShelf);
                AddFilter("High Shelf", FilterType.ToneHighShelf);
                AddFilter("Gen High Pass", FilterType.GeneralHighPass);
                AddFilter("Gen Low Pass", FilterType.GeneralLowPass);
            }

           
            // Going through the properties rather than the fields raises their change notices as
            // well.
            IsEnabled = false;
            LibraryObjectType = LibraryObjectTypes.None;
        }

        public LibraryObjectTypes LibraryObjectType
        {
            get { return _LibraryObjectType; }
            set { _LibraryObjectType = value; Signal("LibraryObjectType"); }
        }

        public ChannelCustomEQFilter Filter
        {
            get { return _Filter; }
            set { _Filter = value; Signal("Filter"); }
        }

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value;
                // Each listed property combines its own state with IsEnabled, so all of them are
                // announced again when it changes.
                Signal("IsEnabled", "EnableFrequency", "EnableBoost", "EnableQ", "StrokeColor", "ByPassLed");
            }
        }


        public double FrequencyMax
        {
            get { return App.ValueLimits.EqCustomFilterFreqMaximum; }
        }


        public double FrequencyMin
        {
            get { return App.ValueLimits.EqCustomFilterFreqMinimum; }
        }

        public double GainMax
        {
            get { return App.ValueLimits.EqCustomFilterGainMaximum; }
        }

        public double GainMin
        {
            get { return App.ValueLimits.EqCustomFilterGainMinimum; }
        }

        public bool Bypass
        {
            get { return _Filter.ByPass; }
            set
            {
                // Only a real change goes on to ValueChanged, so setting the same value again
                // sends nothing to the amplifier.
                if (_Filter.ByPass != value)
                {
                    _Filter.ByPass = value;
                    Signal("Bypass", "ByPassLed");
                    ValueChanged();
                }
            }
        }

        public bool ByPassLed
        {
            // Lit only when the filter is both bypassed and enabled; a bypassed but disabled
            // filter shows it off.
            get { return _Filter.ByPass && IsEnabled; }
        }

        public float Frequency
        {
            get { return _Filter.Frequency; }
            set
            {
                // Floats are compared exactly, so any difference, however small, counts as a
                // change and triggers an amplifier update.
                if (_Filter.Frequency != value)
                {
                    _Filter.Frequency = value;
                    Signal("Frequency");
                    ValueChanged();
                }
            }
        }

        public float Q
        {
            get { return _Filter.Q; }
            set
            {
                if (_Filter.Q != value)
                {
                    _Filter.Q = value;
                    Signal("Q");
                    ValueChanged();
                }
            }
        }

        /// <summary>
        /// Example: an enabled LowPass filter gives EnableFrequency true while EnableBoost and
        /// EnableQ are false; switching to PeakEQ makes all three true.
        /// </summary>
        public bool EnableFrequency { get { return _Filter.FilterType != FilterType.None && IsEnabled; } }

        public bool EnableBoost
        {
            // Boost applies to peaking and to both shelf types.
            get { return (_Filter.FilterType == FilterType.PeakEQ || _Filter.FilterType == FilterType.ToneHighShelf || _Filter.FilterType == FilterType.ToneLowShelf) && IsEnabled; }
        }

        public bool EnableQ
        {
            // Q applies to peaking and the two general pass types; plain low and high pass offer
            // none.
            get { return (_Filter.FilterType == FilterType.PeakEQ || _Filter.FilterType == FilterType.GeneralHighPass || Filter.FilterType == FilterType.GeneralLowPass) && IsEnabled; }
        }

        public float Boost
        {
            get { return _Filter.Boost; }
            set
            {
                if (_Filter.Boost != value)
                {
                    _Filter.Boost = value;
                    Signal("Boost");
                    ValueChanged();
                }
            }
        }

        public FilterType SelectedFilterType
        {
            get { return _Filter.FilterType; }
            set
            {
                if (_Filter.FilterType != value)
                {
                    // ValueChanged then announces the three enable flags again, since they depend
                    // on the type.
                    _Filter.FilterType = value;
                    ValueChanged();
                }
            }
        }

        /// <summary>
        /// The biquad coefficients are read straight from the model; this class never writes them.
        /// </summary>
        public double A0 { get { return _Filter.A0; } }

        public double A1 { get { return _Filter.A1; } }

        public double A2 { get { return _Filter.A2; } }

        public double B0 { get { return _Filter.B0; } }

        public double B1 { get { return _Filter.B1; } }

        public double B2 { get { return _Filter.B2; } }

        /// <summary>
        /// While disabled, a new transparent brush is returned, so nothing shows in that stroke;
        /// enabled filters take their colour from CustomColors.Brushes by ColorIndex.
        /// </summary>
        public System.Windows.Media.SolidColorBrush StrokeColor { get { if (IsEnabled) return CustomColors.Brushes[ColorIndex]; else return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent); } }

        public int ColorIndex
        {
            get { return _ColorIndex; }
            set { _ColorIndex = value; Signal("ColorIndex"); }
        }

        public float SampleRate { get { return _SampleRate; } }

        public System.Action OnDataChanged { get => _OnDataChanged; set => _OnDataChanged = value; }

        /// <summary>
        /// Signals that the user has changed a value of the filter.
        /// </summary>
        public void ValueChanged()
        {
            // The enable flags are refreshed first, because a type change alters them.
            Signal("EnableBoost", "EnableQ", "EnableFrequency");

            if (_IsViewLoaded)
            {
                // UpdateCompensation receives the channel number given at construction and the
                // current LibraryObjectType.
                App.AmpInstance.UpdateCompensation(_ChannelNumber, _LibraryObjectType);
            }

            OnDataChanged();
        }

        /// <summary>
        /// Marks the view as loaded, so that value changes are sent to the amplifier.
        /// </summary>
        public void SetViewLoaded()
        {
            _IsViewLoaded = true;
        }

        private void Publish(BiQuadFilter biQuad)
        {
            // The grid runs in 1 Hz steps from 10 Hz: frequencies[0] is 10, frequencies[1] is 11
            // and frequencies[23999] is 24009. Transform gets this grid and a response array of
            // the same length.
            float[] frequencies = new float[24000];
            float[] responses = new float[24000];

            float lFrequency = frequencies[0] = 10.0F;

            for (int lIndex = 1; lIndex < 24000; lIndex++) frequencies[lIndex] = lFrequency = lFrequency + 1.0F;

            biQuad.Transform(frequencies, responses);
        }

        /// <summary>
        /// Adds a new filter to the list of selectable filters.
        /// </summary>
        /// <param name="filterName">Name of the filter to be added.</param>
        /// <param name="filterType">Type of the filter.</param>
        private void AddFilter(string filterName, FilterType filterType)
        {
            // Names go into the list in call order, while the sorted map turns a name back into
            // its type. A repeated name makes the map's Add throw ArgumentException.
            _FilterNames.Add(filterName);
            _FilterTypeMap.Add(filterName, filterType);
        }

        public List<string> FilterNames
        {
            // Returns the list itself, so changes a caller makes to it appear here as well.
            get { return _FilterNames; }
        }

        public IDictionary<string, FilterType> FilterTypeMap
        {
            get { return _FilterTypeMap; }
        }
        #endregion
    }
}
