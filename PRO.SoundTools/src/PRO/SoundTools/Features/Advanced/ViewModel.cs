/*
 * Backs a per-channel advanced view. It wraps the channel's gain and delay in sub-view-models,
 * builds eight filter view-models paired into four compensation groups, and recomputes a combined
 * frequency-response plot whenever gain, a filter or a group's compensation changes. Mute and
 * pink-noise flags are read from App.AmpInstance at construction and written back to it when their
 * properties are set. The constructor must read the amplifier values and create the inner gain and
 * delay view-models before BindFilterValues, because the bindings wrap those objects and end with
 * a first render. A null channel makes construction return early, leaving every field at its
 * default.
 */
using System;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using PRO.SoundTools.Model;
using RALBEVAN.Dsp;
using RALBEVAN.Framework;
using RALBEVAN.Framework.Commands;
using PRO.SoundTools.Features.Delay;
using PRO.SoundTools.Features.Gain;

namespace PRO.SoundTools.Features.Advanced
{
    public class ViewModel : ViewModelBase
    {
        #region Private vars

        /// <summary>
        /// Sample rate handed to every FilterViewModel. Preset responses are computed with the
        /// first filter's rate, so all curves share this value.
        /// </summary>
        private const int SampleRate = 48000;

        /// <summary>
        /// Four groups, each owning two entries of _Filters. RenderResponses walks this array,
        /// while _FilterGroupsViewModels exposes the same objects to the view.
        /// </summary>
        private FilterGroupViewModel[] _FilterGroups;
        /// <summary>
        /// Eight filters: indexes 2k and 2k+1 belong to group k, and each filter's ColorIndex
        /// equals its index in this array.
        /// </summary>
        private FilterViewModel[] _Filters;

        /// <summary>
        /// Inner gain and delay view-models built from the channel's Gain and Delay.
        /// BindFilterValues wraps them in _Gain and _Delay.
        /// </summary>
        private readonly PRO.SoundTools.Features.Gain.ViewModel _gainViewModel;
        private readonly PRO.SoundTools.Features.Delay.ViewModel _delaViewModel;

        private readonly Model.AudioChannel _Channel;
        private readonly string _Title;

        private GainViewModel _Gain;
        private DelayViewModel _Delay;

        private ObservableCollection<FilterGroupViewModel> _FilterGroupsViewModels;
        private ResponseSeries _Responses;
        /// <summary>
        /// Cached amplifier flags. ValuesFromCurrentAmplifier fills the fields directly, so
        /// construction raises no notification and writes nothing back to the amplifier.
        /// </summary>
        private bool _MuteChannel;
        private bool _PinkNoise;
        #endregion

        #region Constructor

        /// <summary>
        /// With a null channel the early return leaves _Channel, _Title, the groups and Responses
        /// null. Otherwise the amplifier flags are read first, and the inner gain and delay
        /// view-models exist before BindFilterValues needs them.
        /// </summary>
        public ViewModel( Model.AudioChannel channel)
        {
            if (channel == null)
                return;

            _Channel = channel;
            _gainViewModel = new PRO.SoundTools.Features.Gain.ViewModel(_Channel.Gain);
            _delaViewModel = new PRO.SoundTools.Features.Delay.ViewModel(_Channel.Delay);
            ValuesFromCurrentAmplifier();
            BindFilterValues();
            // Uses the channel's Index; for example, index 3 gives "CHANNEL 3".
            _Title = string.Format("CHANNEL {0}", _Channel.Index);
        }

        public string Title
        {
            get { return _Title; }
        }

        #endregion
        #region Filter bindings

        /// <summary>
        /// Builds the gain and delay wrappers, the eight filters and the four groups, then renders
        /// once. _Gain is assigned first because RenderResponses reads Gain.Gain, and the render
        /// comes last because it walks _FilterGroups.
        /// </summary>
        private void BindFilterValues()
        {
            // A gain change re-renders the plot, so the response series carries the new gain.
            _Gain = new GainViewModel(_gainViewModel)
                {
                    OnDataChanged = () => RenderResponses()
                    
                };
            _Delay = new DelayViewModel(_delaViewModel);

            // Filters are keyed "GroupN/EQM". Each gets the channel index and the shared sample
            // rate, and each re-renders on change.
            _Filters = new[]
                {
                    new FilterViewModel(_Channel.Index, "Group0/EQ1", SampleRate)
                        {
                            LibraryObjectType = RALBEVAN.RENNEDOR.Library_Objects.Library.LibraryObjectTypes.Extended, 
                            ColorIndex = 0, OnDataChanged = () => RenderResponses()
                        },
                    new FilterViewModel(_Channel.Index, "Group0/EQ2", SampleRate)
                        {
                            LibraryObjectType = RALBEVAN.RENNEDOR.Library_Objects.Library.LibraryObjectTypes.Extended, 
                            ColorIndex = 1, OnDataChanged = () => RenderResponses()
                        },
                    new FilterViewModel(_Channel.Index, "Group1/EQ1", SampleRate)
                        {
                            LibraryObjectType = RALBEVAN.RENNEDOR.Library_Objects.Library.LibraryObjectTypes.Installer1, 
                            ColorIndex = 2,  OnDataChanged = () => RenderResponses()
                        },
                    new FilterViewModel(_Channel.Index,"Group1/EQ2",  SampleRate)
                        {
                            LibraryObjectType = RALBEVAN.RENNEDOR.Library_Objects.Library.LibraryObjectTypes.Installer1, 
                            ColorIndex = 3, OnDataChanged = () => RenderResponses()
                        },
                    new FilterViewModel(_Channel.Index, "Group2/EQ1", SampleRate)
                        {
                            LibraryObjectType = RALBEVAN.RENNEDOR.Library_Objects.Library.LibraryObjectTypes.Installer2, 
                            ColorIndex = 4, OnDataChanged = () => RenderResponses()
                        },
                    new FilterViewModel(_Channel.Index, "Group2/EQ2", SampleRate)
                        {
                            LibraryObjectType = RALBEVAN.RENNEDOR.Library_Objects.Library.LibraryObjectTypes.Installer2, 
                            ColorIndex = 5, OnDataChanged = () => RenderResponses()
                        },
                    new FilterViewModel(_Channel.Index, "Group3/EQ1", SampleRate) 
                        {   
                            LibraryObjectType = RALBEVAN.RENNEDOR.Library_Objects.Library.LibraryObjectTypes.Installer3, 
                            ColorIndex = 6, OnDataChanged = () => RenderResponses()
                        },
                    new FilterViewModel(_Channel.Index, "Group3/EQ2", SampleRate) 
                        {   
                            LibraryObjectType = RALBEVAN.RENNEDOR.Library_Objects.Library.LibraryObjectTypes.Installer3, 
                            ColorIndex = 7, OnDataChanged = () => RenderResponses()
                        }
                };

            // Group k takes filters 2k and 2k+1 and the list from LoadCompensations(k). Its custom
            // and selected compensations come from the matching channel properties: no suffix for
            // the first group, Installer1 to Installer3 for the rest.
            _FilterGroups = new[]
                {
                    new FilterGroupViewModel(_Channel.Index, 1, _Filters[0], _Filters[1], ChannelCompensation.LoadCompensations(0))
                        {
                            CustomCompensation = _Channel.CompensationCustom,
                            SelectedCompensation = _Channel.Compensation,
                            CompensationChangedCommand = new Action<string>((x) =>
                                {
                                    // The selection is stored on the channel first, so the render
                                    // that follows sees it.
                                    _Channel.SetCurrentCompensation(x); RenderResponses();
                                })
                        }, //Extended Hearing
                    new FilterGroupViewModel(_Channel.Index, 2, _Filters[2], _Filters[3], ChannelCompensation.LoadCompensations(1))
                        {
                            CustomCompensation = _Channel.CompensationCustomInstaller1,
                            SelectedCompensation = _Channel.CompensationInstaller1,
                            CompensationChangedCommand = new Action<string>((x) =>
                                {
                                    _Channel.SetCurrentCompensationInstaller1(x); RenderResponses();
                                })
                        }, //Installer 1
                    new FilterGroupViewModel(_Channel.Index, 3, _Filters[4], _Filters[5], ChannelCompensation.LoadCompensations(2))
                        {
                            CustomCompensation = _Channel.CompensationCustomInstaller2,
                            SelectedCompensation = _Channel.CompensationInstaller2,
                            CompensationChangedCommand = new Action<string>((x) =>
                                {
                                    _Channel.SetCurrentCompensationInstaller2(x); RenderResponses();
                                })
                        }, //Installer 2
                    new FilterGroupViewModel(_Channel.Index, 4, _Filters[6], _Filters[7], ChannelCompensation.LoadCompensations(3))
                        {
                            CustomCompensation = _Channel.CompensationCustomInstaller3,
                            SelectedCompensation = _Channel.CompensationInstaller3,
                            CompensationChangedCommand = new Action<string>((x) =>
                                {
                                    _Channel.SetCurrentCompensationInstaller3(x); RenderResponses();
                                })
                        } //Installer 3
                };

            // The same four group objects, exposed as an observable collection for binding.
            // OnViewLoaded iterates this collection.
            _FilterGroupsViewModels = new ObservableCollection<FilterGroupViewModel>();
            foreach (FilterGroupViewModel g in _FilterGroups)
                _FilterGroupsViewModels.Add(g);

            RenderResponses();
        }

        #endregion

        #region Filter render

        /// <summary>
        /// Rebuilds the whole plot and publishes it through Responses. Groups whose selected key
        /// contains "none" are skipped. A preset key draws its stored EQ1 and EQ2 coefficients with
        /// PlotCurve false. A key containing "custom" draws each of the group's active filters from
        /// its own settings.
        /// </summary>
        private void RenderResponses()
        {
            ResponseSeries responses = new ResponseSeries
                {
                    Gain = Gain.Gain, Responses = new List<ResponseSet>()
                };

            // A grid of 24000 points, one per hertz from 10 upward: index i holds 10 + i, so the
            // last value is 24009. Every ResponseSet built in this pass shares this one array.
            float[] frequencies = new float[24000];
            float x_axis = frequencies[0] = 10;
            for (int i = 1; i < 24000; i++)
                frequencies[i] = ++x_axis;

            // The match is case-insensitive through ToLower, so "None" and "NONE" are excluded
            // too.
            IEnumerable<FilterGroupViewModel> groupfilters = _FilterGroups.Where( g => !g.SelectedCompensation.Key.ToLower().Contains("none"));
            foreach (FilterGroupViewModel group in groupfilters.ToList())
            {
                // Only keys containing neither "custom" nor "none" reach this branch; these are
                // library presets whose coefficients are plotted directly.
                if (!group.SelectedCompensation.Key.ToLower().Contains("custom")
                    && !group.SelectedCompensation.Key.ToLower().Contains("none"))
                {
                    float[] resp1 = new float[24000];

                    // Preset coefficients are used with a0 fixed at 1, meaning they are already
                    // normalised. EQ1 uses the first filter's sample rate and color.
                    BiQuadFilter f = BiQuadFilter.FromCoefficients(group.FirstFilter.SampleRate,
                                                                   group.SelectedCompensation.EQ1.b0,
                                                                   group.SelectedCompensation.EQ1.b1,
                                                                   group.SelectedCompensation.EQ1.b2,
                                                                   1d,
                                                                   group.SelectedCompensation.EQ1.a1,
                                                                   group.SelectedCompensation.EQ1.a2);
                    f.Transform(frequencies, resp1);
                    responses.Responses.Add(
                        new ResponseSet
                            {Frequencies = frequencies, Responses = resp1, ColorIndex = group.FirstFilter.ColorIndex, PlotCurve = false});

                    // A fresh array is needed because the ResponseSet added above keeps a
                    // reference to the previous one.
                    resp1 = new float[24000];
                    f = BiQuadFilter.FromCoefficients(group.FirstFilter.SampleRate,
                                                                 group.SelectedCompensation.EQ2.b0,
                                                                 group.SelectedCompensation.EQ2.b1,
                                                                 group.SelectedCompensation.EQ2.b2,
                                                                 1d,
                                                                 group.SelectedCompensation.EQ2.a1,
                                                                 group.SelectedCompensation.EQ2.a2);
                    f.Transform(frequencies, resp1);
                   
                    // EQ2 is drawn in the second filter's color.
                    responses.Responses.Add(new ResponseSet { Frequencies = frequencies, Responses = resp1, ColorIndex = group.SecondFilter.ColorIndex, PlotCurve=false });
                }
                else
                {
                    // Custom path: only filters whose type is not None and that are not bypassed
                    // are drawn, each with its own ColorIndex.
                    IEnumerable<FilterViewModel> filters = group.Filters.Where(f => f.SelectedFilterType != FilterViewModel.FilterType.None && !f.Bypass);
                    foreach (FilterViewModel filter in filters)
                    {
                        float[] resp1 = new float[24000];
                        switch (filter.SelectedFilterType)
                        {
                            case FilterViewModel.FilterType.HighPass:
                                BiQuadFilter.ButterworthHighPassFilter(filter.SampleRate, filter.Frequency);
                                // The high-pass curve is drawn from the filter's stored B0 to A2
                                // coefficients, with a0 set to 1.
                                BiQuadFilter f = BiQuadFilter.FromCoefficients(filter.SampleRate, 
                                                        filter.B0,filter.B1,filter.B2,1d, filter.A1, filter.A2);
                                f.Transform(frequencies, resp1);
                                responses.Responses.Add(new ResponseSet {Frequencies = frequencies, Responses = resp1, ColorIndex = filter.ColorIndex});
                                break;
                            case FilterViewModel.FilterType.LowPass:
                                // The other types rebuild a biquad from frequency, Q and/or boost
                                // at the filter's sample rate.
                                f = BiQuadFilter.ButterworthLowPassFilter(filter.SampleRate, filter.Frequency); 
                                f.Transform(frequencies, resp1);
                                responses.Responses.Add(new ResponseSet { Frequencies = frequencies, Responses = resp1, ColorIndex = filter.ColorIndex });
                                break;
                            case FilterViewModel.FilterType.PeakEQ:
                                f = BiQuadFilter.PeakingEQ(filter.SampleRate, filter.Frequency, filter.Q, filter.Boost);
                                f.Transform(frequencies, resp1);
                                responses.Responses.Add(new ResponseSet {Frequencies = frequencies, Responses = resp1, ColorIndex = filter.ColorIndex});
                                break;
                            case FilterViewModel.FilterType.GeneralHighPass:
                                f = BiQuadFilter.HighPassFilter(filter.SampleRate, filter.Frequency, filter.Q); 
                                f.Transform(frequencies, resp1);
                                responses.Responses.Add(new ResponseSet { Frequencies = frequencies, Responses = resp1, ColorIndex = filter.ColorIndex });
                                break;
                            case FilterViewModel.FilterType.GeneralLowPass:
                                f = BiQuadFilter.LowPassFilter(filter.SampleRate, filter.Frequency, filter.Q); 
                                f.Transform(frequencies, resp1);
                                responses.Responses.Add(new ResponseSet { Frequencies = frequencies, Responses = resp1, ColorIndex = filter.ColorIndex });
                                break;
                            case FilterViewModel.FilterType.ToneHighShelf:
                                // Shelf constructors take boost before Q, while PeakingEQ takes Q
                                // before boost.
                                f = BiQuadFilter.HighShelfFilter(filter.SampleRate, filter.Frequency, filter.Boost, filter.Q); 
                                f.Transform(frequencies, resp1);
                                responses.Responses.Add(new ResponseSet { Frequencies = frequencies, Responses = resp1, ColorIndex = filter.ColorIndex });
                                break;
                            case FilterViewModel.FilterType.ToneLowShelf:
                                f = BiQuadFilter.LowShelfFilter(filter.SampleRate, filter.Frequency, filter.Boost, filter.Q); 
                                f.Transform(frequencies, resp1);
                                responses.Responses.Add(new ResponseSet { Frequencies = frequencies, Responses = resp1, ColorIndex = filter.ColorIndex });
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            // Assigning through the property raises the "Responses" notification, so the plot
            // redraws.
            Responses = responses;
        }

        #endregion

        #region View actions
        /// <summary>
        /// Forwards to each group's ViewLoaded in collection order.
        /// </summary>
        public void OnViewLoaded()
        {
            foreach (FilterGroupViewModel g in _FilterGroupsViewModels)
                g.ViewLoaded();
        }

        #endregion

        #region Properties

        public Model.AudioChannel Channel
        {
            get { return _Channel; }
        }

        /// <summary>
        /// The setters replace the wrapper without signalling. A replacement gain wrapper does not
        /// get the re-render callback that BindFilterValues attaches.
        /// </summary>
        public GainViewModel Gain
        {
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

        /// <summary>
        /// The setter signals on every assignment, even when the same object is assigned again.
        /// </summary>
        public ResponseSeries Responses
        {
            get { return _Responses; }
            set
            {
                _Responses = value;
                Signal("Responses");
            }
        }

        /// <summary>
        /// Only a real change is signalled and pushed to the amplifier.
        /// </summary>
        public bool MuteChannel
        {
            get { return _MuteChannel; }
            set
            {
                if (_MuteChannel == value) return;

                _MuteChannel = value;
                Signal("MuteChannel");
                this.OnMuteChanged();
            }
        }

        /// <summary>
        /// Writes the flag to the amplifier property for channel index 1 to 8. Any other index
        /// changes only the local value.
        /// </summary>
        private void OnMuteChanged()
        {
            switch (_Channel.Index)
            {
                case 1:
                    App.AmpInstance.MuteChannel1 = MuteChannel;
                    break;
                case 2:
                    App.AmpInstance.MuteChannel2 = MuteChannel;
                    break;
                case 3:
                    App.AmpInstance.MuteChannel3 = MuteChannel;
                    break;
                case 4:
                    App.AmpInstance.MuteChannel4 = MuteChannel;
                    break;
                case 5:
                    App.AmpInstance.MuteChannel5 = MuteChannel;
                    break;
                case 6:
                    App.AmpInstance.MuteChannel6 = MuteChannel;
                    break;
                case 7:
                    App.AmpInstance.MuteChannel7 = MuteChannel;
                    break;
                case 8:
                    App.AmpInstance.MuteChannel8 = MuteChannel;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reads the shared pink-noise flag and this channel's mute flag. An index outside 1 to 8
        /// leaves _MuteChannel false.
        /// </summary>
        private void ValuesFromCurrentAmplifier()
        {
            _PinkNoise = App.AmpInstance.PinkNoise;
            switch (_Channel.Index)
            {
                case 1:
                    _MuteChannel = App.AmpInstance.MuteChannel1;
                    break;
                case 2:
                    _MuteChannel = App.AmpInstance.MuteChannel2;
                    break;
                case 3:
                    _MuteChannel = App.AmpInstance.MuteChannel3;
                    break;
                case 4:
                    _MuteChannel = App.AmpInstance.MuteChannel4;
                    break;
                case 5:
                    _MuteChannel = App.AmpInstance.MuteChannel5;
                    break;
                case 6:
                    _MuteChannel = App.AmpInstance.MuteChannel6;
                    break;
                case 7:
                    _MuteChannel = App.AmpInstance.MuteChannel7;
                    break;
                case 8:
                    _MuteChannel = App.AmpInstance.MuteChannel8;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// There is no equality check: every set raises the notification and writes to the
        /// amplifier's single PinkNoise flag, which every channel's view-model reads at
        /// construction.
        /// </summary>
        public bool PinkNoise
        {
            get { return _PinkNoise; }
            set
            {
                _PinkNoise = value;
                Signal("PinkNoise");
                App.AmpInstance.PinkNoise = value;
            }
        }

        #endregion

    }
}
