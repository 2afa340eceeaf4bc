/*
 * Holds the state behind one amplifier output's advanced settings: the output's gain, delay, eight
 * EQ filter slots in four compensation groups, and a plotted frequency response. Construction
 * first copies mute and pink-noise state from the shared amplifier instance. It then wraps gain
 * and delay, builds the filters and groups, and renders the response once. After that, changes to
 * gain, to any filter, or to a group's selected compensation all call RenderResponses. That method
 * rebuilds the whole ResponseSeries and publishes it through Responses, while the mute and
 * pink-noise setters write straight back to the shared amplifier instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALBEVAN.Framework;
using RALBEVAN.Dsp;
using System.Collections.ObjectModel;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALLAREX.SoundTools.Model;


namespace RALLAREX.SoundTools.Features.Advanced
{
    /// <summary>
    /// Relies on App.AmpInstance being available, since construction and the mute and pink-noise
    /// setters read or write it directly.
    /// </summary>
    public class ViewModel : ViewModelBase
    {

        // Shared sample rate for the filters..
        const int SampleRate = 96000;
        /// <summary>
        /// The four groups in fixed order 1 to 4; RenderResponses walks this array rather than the
        /// observable collection, which holds the same instances.
        /// </summary>
        FilterGroupViewModel[] _FilterGroups;
        /// <summary>
        /// Eight slots, two per group: slot i belongs to group i/2 + 1, so slots 4 and 5 are the
        /// pair handed to group 3.
        /// </summary>
        FilterViewModel[] _Filters;

        /// <summary>
        /// Inner gain and delay view models over the channel's own objects; they must exist before
        /// BindFilterValues wraps them.
        /// </summary>
        private readonly Gain.ViewModel _gainViewModel;
        private readonly Delay.ViewModel _delaViewModel;


        private readonly AudioChannel _Channel;
        private readonly string _Title;
        private GainViewModel _Gain;

        private DelayViewModel _Delay;

        private ObservableCollection<FilterGroupViewModel> _FilterGroupsViewModels;

        private ResponseSeries _Responses;

        /// <summary>
        /// Filled by ValuesFromCurrentAmplifier straight into the fields, so loading them raises no
        /// notifications and writes nothing back to the amplifier.
        /// </summary>
        private bool _MuteChannel;
        private bool _PinkNoise;

        public ViewModel(AudioChannel channel)
        {
            // With a null channel the constructor returns at once, so no gain, delay, filters,
            // groups, responses or title are set up.
            if (channel == null) return;

            _Channel = channel;

            // Created before BindFilterValues because that method wraps these two objects in
            // GainViewModel and DelayViewModel.
            _gainViewModel = new Gain.ViewModel(_Channel.Gain);

            _delaViewModel = new Delay.ViewModel(_Channel.Delay);

            // Runs before the filters are built; it only touches the mute and pink-noise fields,
            // which the rendering never reads.
            ValuesFromCurrentAmplifier();
            
            BindFilterValues();

            // For example, a channel with Index 3 gets the title "OUTPUT 3".
            _Title = string.Format("OUTPUT {0}", _Channel.Index);
        }

        public string Title
        {
            get { return _Title; }
        }

        private void BindFilterValues()
        {
            // Gain changes re-render because every ResponseSeries carries the current gain value
            // alongside the curves.
            _Gain = new GainViewModel(_gainViewModel)
            {
                OnDataChanged = () => RenderResponses()
            };
            // No change callback here, since delay plays no part in the plotted response.
            _Delay = new DelayViewModel(_delaViewModel);

            // The eq's need to know the library index to access the correct library.entry.f{value]
            _Filters = new FilterViewModel[] {
                new FilterViewModel(_Channel.Index, "Group0/EQ1", SampleRate) { LibraryObjectType = Library.LibraryObjectTypes.Compensation, ColorIndex = 0, OnDataChanged = () => RenderResponses() },
                new FilterViewModel(_Channel.Index, "Group0/EQ2", SampleRate) { LibraryObjectType = Library.LibraryObjectTypes.Compensation, ColorIndex = 1, OnDataChanged = () => RenderResponses() },
                new FilterViewModel(_Channel.Index, "Group1/EQ1", SampleRate) { LibraryObjectType = Library.LibraryObjectTypes.CompensationInstaller1, ColorIndex = 2, OnDataChanged = () => RenderResponses() },
                new FilterViewModel(_Channel.Index, "Group1/EQ2", SampleRate) { LibraryObjectType = Library.LibraryObjectTypes.CompensationInstaller1, ColorIndex = 3, OnDataChanged = () => RenderResponses() },

                new FilterViewModel(_Channel.Index, "Group2/EQ1", SampleRate) { LibraryObjectType = Library.LibraryObjectTypes.CompensationInstaller2, ColorIndex = 4, OnDataChanged = () => RenderResponses() },
                new FilterViewModel(_Channel.Index, "Group2/EQ2", SampleRate) { LibraryObjectType = Library.LibraryObjectTypes.CompensationInstaller2, ColorIndex = 5, OnDataChanged = () => RenderResponses() },
                new FilterViewModel(_Channel.Index, "Group3/EQ1", SampleRate) { LibraryObjectType = Library.LibraryObjectTypes.CompensationInstaller3, ColorIndex = 6, OnDataChanged = () => RenderResponses() },
                new FilterViewModel(_Channel.Index, "Group3/EQ2", SampleRate) { LibraryObjectType = Library.LibraryObjectTypes.CompensationInstaller3, ColorIndex = 7, OnDataChanged = () => RenderResponses() },
            };

            // Each group gets a 1-based group number, its two filter slots and the compensation
            // list loaded for the matching 0-based index, so group 1 uses list 0 and slots 0 and
            // 1.
            _FilterGroups = new FilterGroupViewModel[]{
                new FilterGroupViewModel(_Channel.Index, 1, _Filters[0], _Filters[1], ChannelCompensation.LoadCompensations(0)) 
                {
                    // The group starts from the compensation and custom settings already stored on
                    // the channel.
                    CustomCompensation = _Channel.CompensationCustom,
                    SelectedCompensation = _Channel.Compensation,
                    CompensationChangedCommand = (x) => {
                        // The channel records the new selection first; the plot is then rebuilt
                        // from the groups' SelectedCompensation values.
                        _Channel.SetCurrentCompensation(x);
                        RenderResponses();
                    }

                },
                new FilterGroupViewModel(_Channel.Index, 2, _Filters[2], _Filters[3], ChannelCompensation.LoadCompensations(1)) 
                {
                    CustomCompensation = _Channel.CompensationCustomInstaller1,
                    SelectedCompensation = _Channel.CompensationInstaller1,
                    CompensationChangedCommand = (x) => {
                        _Channel.SetCurrentCompensationInstaller1(x);
                        RenderResponses();
                    }
                },
                new FilterGroupViewModel(_Channel.Index, 3, _Filters[4], _Filters[5], ChannelCompensation.LoadCompensations(2)) 
                {
                    CustomCompensation = _Channel.CompensationCustomInstaller2,
                    SelectedCompensation = _Channel.CompensationInstaller2,
                    CompensationChangedCommand = (x) => {
                        _Channel.SetCurrentCompensationInstaller2(x);
                        RenderResponses();
                    }
                },
                new FilterGroupViewModel(_Channel.Index, 4, _Filters[6], _Filters[7], ChannelCompensation.LoadCompensations(3)) 
                {
                    CustomCompensation = _Channel.CompensationCustomInstaller3,
                    SelectedCompensation = _Channel.CompensationInstaller3,
                    CompensationChangedCommand = (x) => {
                        _Channel.SetCurrentCompensationInstaller3(x);
                        RenderResponses();
                    }
                },
            };
            // Exposes the same four group instances for binding; adding them in array order keeps
            // the view in group 1 to 4 order.
            _FilterGroupsViewModels = new ObservableCollection<FilterGroupViewModel>();
            foreach (var c in _FilterGroups)
            {
                _FilterGroupsViewModels.Add(c);
            }


            // The first render needs both _Gain and _FilterGroups, which is why it comes last in
            // this method.
            RenderResponses();

        }

        /// <summary>
        /// Builds a fresh ResponseSeries on every call: each group whose selection is not "none"
        /// adds curves, either two from its preset EQ coefficients or one per active filter slot,
        /// all sampled on the same frequency grid.
        /// </summary>
        private void RenderResponses()
        {
            ResponseSeries responses = new ResponseSeries()
            {
                Gain = _Gain.Gain,
                Responses = new List<ResponseSet>()
            };

            // A linear grid of 24000 points in 1 Hz steps: index 0 is 10 Hz, index 1 is 11 Hz and
            // index 23999 is 10 + 23999 = 24009 Hz.
            float[] frequencies = new float[24000];
            float lastFrequency = frequencies[0] = 10; // 10 Hz.
            for (int i = 1; i < frequencies.Length; i++)
            {
                lastFrequency += 1; // 10 - 24009.
                frequencies[i] = lastFrequency;
            }

            // Start with the compensation..
            var compensations = from g in _FilterGroups
                                where !g.SelectedCompensation.Key.ToLower().Contains("none")
                                select g;

            // Keys are matched case-insensitively by substring. A key such as "Custom A" takes the
            // filter-slot branch, any other key not containing "none" takes the preset branch, and
            // a key containing "none" adds no curves for that group.
            foreach (var c in compensations.ToList())
            {
                // Customisable filters are handled by the filter viewmodels.
                if (!c.SelectedCompensation.Key.ToLower().Contains("custom") && !c.SelectedCompensation.Key.ToLower().Contains("none"))
                {
                    // The preset path plots the stored EQ1 and EQ2 biquads of the selected
                    // compensation as two separate curves, each in its own array.
                    float[] response = new float[24000];

                    // The rate comes from the group's first filter, which was built with the
                    // shared SampleRate, and it is used for both preset biquads.
                    float sampleRate = c.FirstFilter.SampleRate;

                    RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.EqualizerBiquad eq = c.SelectedCompensation.EQ1;

                    // The stored feedforward and feedback gains are passed in biquad order with
                    // the leading feedback coefficient fixed at 1, and the filter is evaluated at
                    // every grid frequency into response.
                    var f = BiQuadFilter.FromCoefficients(sampleRate, eq.FeedforwardGain0, eq.FeedforwardGain1, eq.FeedforwardGain2, 1, eq.FeedbackGain1, eq.FeedbackGain2);
                    f.Transform(frequencies, response);

                    // All sets share the one frequencies array rather than copies, and preset
                    // curves are drawn in the colours of the group's two filter slots.
                    responses.Responses.Add(new ResponseSet()
                    {
                        Frequencies = frequencies,
                        Responses = response,
                        ColorIndex = c.FirstFilter.ColorIndex,
                        PlotCurve = false
                    });


                    // A separate array is needed because the first array is already referenced by
                    // the ResponseSet added above.
                    float[] response2 = new float[24000];

                    eq = c.SelectedCompensation.EQ2;
                    var f2 = BiQuadFilter.FromCoefficients(sampleRate, eq.FeedforwardGain0, eq.FeedforwardGain1, eq.FeedforwardGain2, 1, eq.FeedbackGain1, eq.FeedbackGain2);
                    f2.Transform(frequencies, response2);

                    responses.Responses.Add(new ResponseSet()
                    {
                        Frequencies = frequencies,
                        Responses = response2,
                        ColorIndex = c.SecondFilter.ColorIndex,
                        PlotCurve = false
                    });



                }
                else
                {
                    // Only slots with a filter type chosen and bypass off produce a curve, so a
                    // group with both slots bypassed adds nothing to the plot.
                    IEnumerable<FilterViewModel> activeFilters = from f in c.Filters
                                                                 where f.SelectedFilterType != FilterViewModel.FilterType.None && f.Bypass == false
                                                                 select f;

                    foreach (FilterViewModel filter in activeFilters)
                    {
                        float[] response = new float[24000];

                        // Each filter type builds its biquad from different slot values, and a
                        // type not listed here adds no curve.
                        switch (filter.SelectedFilterType)
                        {
                            case FilterViewModel.FilterType.HighPass:
                                BiQuadFilter.ButterworthHighPassFilter(filter.SampleRate, filter.Frequency, 0);

                                // The high-pass curve is evaluated from the coefficients held on
                                // the filter slot itself, not from the slot's frequency.
                                var f1 = BiQuadFilter.FromCoefficients(filter.SampleRate, filter.B0, filter.B1, filter.B2, 1, filter.A1, filter.A2);
                                f1.Transform(frequencies, response);

                                responses.Responses.Add(new ResponseSet()
                                {
                                    Frequencies = frequencies,
                                    Responses = response,
                                    ColorIndex = filter.ColorIndex
                                });
                                break;
                            case FilterViewModel.FilterType.LowPass:
                                // The Butterworth low-pass is built from the slot's frequency
                                // alone, with a fixed third argument of 0.
                                var f2 = BiQuadFilter.ButterworthLowPassFilter(filter.SampleRate, filter.Frequency, 0);
                                f2.Transform(frequencies, response);

                                responses.Responses.Add(new ResponseSet()
                                {
                                    Frequencies = frequencies,
                                    Responses = response,
                                    ColorIndex = filter.ColorIndex
                                });
                                break;
                            case FilterViewModel.FilterType.PeakEQ:
                                // Peaking EQ takes Q before Boost, whereas the shelf filters below
                                // take Boost before Q.
                                var f3 = BiQuadFilter.PeakingEQ(filter.SampleRate, filter.Frequency, filter.Q, filter.Boost);
                                f3.Transform(frequencies, response);

                                responses.Responses.Add(new ResponseSet()
                                {
                                    Frequencies = frequencies,
                                    Responses = response,
                                    ColorIndex = filter.ColorIndex
                                });
                                break;
                            case FilterViewModel.FilterType.GeneralHighPass:
                                // The general high-pass and low-pass variants use the slot's Q,
                                // unlike the Butterworth low-pass above.
                                var f4 = BiQuadFilter.HighPassFilter(filter.SampleRate, filter.Frequency, filter.Q);
                                f4.Transform(frequencies, response);

                                responses.Responses.Add(new ResponseSet()
                                {
                                    Frequencies = frequencies,
                                    Responses = response,
                                    ColorIndex = filter.ColorIndex
                                });
                                break;
                            case FilterViewModel.FilterType.GeneralLowPass:
                                var f5 = BiQuadFilter.LowPassFilter(filter.SampleRate, filter.Frequency, filter.Q);
                                f5.Transform(frequencies, response);

                                responses.Responses.Add(new ResponseSet()
                                {
                                    Frequencies = frequencies,
                                    Responses = response,
                                    ColorIndex = filter.ColorIndex
                                });
                                break;
                            case FilterViewModel.FilterType.ToneHighShelf:
                                // Shelving filters take the boost as their third argument and Q as
                                // the fourth.
                                var f6 = BiQuadFilter.HighShelfFilter(filter.SampleRate, filter.Frequency, filter.Boost, filter.Q);
                                f6.Transform(frequencies, response);

                                responses.Responses.Add(new ResponseSet()
                                {
                                    Frequencies = frequencies,
                                    Responses = response,
                                    ColorIndex = filter.ColorIndex
                                });
                                break;
                            case FilterViewModel.FilterType.ToneLowShelf:
                                var f7 = BiQuadFilter.LowShelfFilter(filter.SampleRate, filter.Frequency, filter.Boost, filter.Q);
                                f7.Transform(frequencies, response);

                                responses.Responses.Add(new ResponseSet()
                                {
                                    Frequencies = frequencies,
                                    Responses = response,
                                    ColorIndex = filter.ColorIndex
                                });
                                break;
                        }
                    }
                }
            }
            // Publishing through the property raises the "Responses" change notification, so the
            // view redraws the whole series at once.
            this.Responses = responses;
        }

        /// <summary>
        /// Walks the observable collection, whose groups match the array in order 1 to 4.
        /// </summary>
        public void OnViewLoaded()
        {
            // Call the ViewLoaded method on each filter group - pushes the initial values
            // out to the specific channel/group
            foreach (FilterGroupViewModel group in _FilterGroupsViewModels)
            {
                group.ViewLoaded();
            }

        }

        public AudioChannel Channel
        {
            get { return _Channel; }
        }

        public GainViewModel Gain
        {
            // Replacing the gain or delay view model does not re-render or notify; the render
            // callback lives only on the instance built in BindFilterValues.
            get { return _Gain; }
            set { _Gain = value; }
        }

        public DelayViewModel Delay
        {
            get { return _Delay; }
            set { _Delay = value; }
        }

        public ObservableCollection<FilterGroupViewModel> FilterGroupsViewModels
        {
            get { return _FilterGroupsViewModels; }
        }

        public ResponseSeries Responses
        {
            get { return _Responses; }
            // Every assignment notifies, even of an identical series.
            set { _Responses = value; Signal("Responses"); }
        }

        public bool MuteChannel
        {
            get { return _MuteChannel; }
            set
            {
                // Setting the same value returns early, so it neither notifies nor writes to the
                // amplifier again.
                if (_MuteChannel == value) return;
                _MuteChannel = value;
                Signal("MuteChannel");
                // Runs after the field is updated, because OnMuteChanged reads the property to get
                // the new value.
                OnMuteChanged();

            }
        }

        private void OnMuteChanged()
        {
            // Channel indices 1 to 8 map to the amplifier's per-channel mute flags; any other
            // index is ignored.
            switch (_Channel.Index)
            {
                case 1: App.AmpInstance.MuteChannel1 = MuteChannel; return;
                case 2: App.AmpInstance.MuteChannel2 = MuteChannel; return;
                case 3: App.AmpInstance.MuteChannel3 = MuteChannel; return;
                case 4: App.AmpInstance.MuteChannel4 = MuteChannel; return;
                case 5: App.AmpInstance.MuteChannel5 = MuteChannel; return;
                case 6: App.AmpInstance.MuteChannel6 = MuteChannel; return;
                case 7: App.AmpInstance.MuteChannel7 = MuteChannel; return;
                case 8: App.AmpInstance.MuteChannel8 = MuteChannel; return;
            }
        }
        /// <summary>
        /// Reads without going through the property setters, so construction does not echo values
        /// back to the amplifier.
        /// </summary>
        private void ValuesFromCurrentAmplifier()
        {

            // Pink noise is read for every index, including those outside 1 to 8.
            _PinkNoise = App.AmpInstance.PinkNoise;

            // Mute is set only for indices 1 to 8; any other index leaves it false.
            switch (_Channel.Index)
            {
                case 1: _MuteChannel = App.AmpInstance.MuteChannel1; return;
                case 2: _MuteChannel = App.AmpInstance.MuteChannel2; return;
                case 3: _MuteChannel = App.AmpInstance.MuteChannel3; return;
                case 4: _MuteChannel = App.AmpInstance.MuteChannel4; return;
                case 5: _MuteChannel = App.AmpInstance.MuteChannel5; return;
                case 6: _MuteChannel = App.AmpInstance.MuteChannel6; return;
                case 7: _MuteChannel = App.AmpInstance.MuteChannel7; return;
                case 8: _MuteChannel = App.AmpInstance.MuteChannel8; return;
            }
        }

        public bool PinkNoise
        {
            get { return _PinkNoise; }
            set
            {
                // Unlike MuteChannel there is no equality check, so each assignment notifies and
                // writes to the amplifier even when unchanged.
                _PinkNoise = value;
                Signal("PinkNoise");

                // The write happens after the notification, so the property already holds the new
                // value when the amplifier is updated.
                App.AmpInstance.PinkNoise = value;


            }
        }

    }
}
