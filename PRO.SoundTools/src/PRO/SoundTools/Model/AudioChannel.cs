/*
 * Models one amplifier channel as a set of selections, each drawn from its own list: a source, a
 * speaker program and four compensation slots, alongside power, gain, delay and mute objects. Each
 * list is an ObservableCollection wrapped in a ListCollectionView. The view's CurrentChanged
 * handler copies the new current item into the matching property, flags it modified and raises the
 * matching event with the channel Index, so UI selection and the SetCurrent methods go through one
 * path. A channel can be rebuilt from a split comma-separated config record and written back with
 * GetConfigString, which uses the same field positions. The selections also produce fixed-width
 * display rows, DSP parameter object lists and parameter RAM writes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Text;
using System.Globalization;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using static RALBEVAN.RENNEDOR.Library_Objects.Library;
using PowerModule = RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.PowerModule;


namespace RALLAREX.SoundTools.Model
{
    /// <summary>
    /// An Index of 0 marks a channel with no power module, and display, IsModified and
    /// GetConfigString return fixed results for it without reading the selections. IsModified and
    /// GetConfigString treat any Index below 1 that way, while the display strings check only for
    /// 0.
    /// </summary>
    public class AudioChannel
    {
        #region Events

        /// <summary>
        /// Raised from the speaker view's CurrentChanged handler only when the new current item
        /// differs from the previous Speaker; the third argument is this channel's Index.
        /// </summary>
        public event SpeakerProgramChangedEventHandler SpeakerProgramChanged;

        /// <summary>
        /// Raised from the main compensation view's handler under the same change rule as
        /// SpeakerProgramChanged.
        /// </summary>
        public event CompensationChangedEventHandler CompensationChanged;

        /// <summary>
        /// Installer slots 1 to 3 each have their own event, raised only by their own view's
        /// handler when that slot's selection changes.
        /// </summary>
        public event CompensationInstaller1ChangedEventHandler CompensationInstaller1Changed;

        public event CompensationInstaller2ChangedEventHandler CompensationInstaller2Changed;

        public event CompensationInstaller3ChangedEventHandler CompensationInstaller3Changed;

        /// <summary>
        /// Subscriptions live on the event rather than on a view, so they still fire after
        /// UpdateSourceList replaces the source view.
        /// </summary>
        public event SourceModelChangedEventHandler SourceModelChanged;
        #endregion

        #region Private Instance Fields

        /// <summary>
        /// Decides which list SourceModel.LoadSources returns. The config constructor sets this
        /// field directly before InitCollections, so the right list is loaded once without going
        /// through the property setter.
        /// </summary>
        private bool _is8ChannelAmp;

        // Current selected speaker program
        private ListCollectionView m_SpeakerListCollectionView;

        //selected source
        private SourceModel m_Source;

        //Selected speaker
        private SpeakerProgram m_Speaker;

        //selected power model
        private PowerModel m_Power;

        /// <summary>
        /// The entry selected in the main slot, set by the view handler or by the SetCurrent
        /// methods.
        /// </summary>
        private ChannelCompensation m_Compensation;
        /// <summary>
        /// The first entry of Compensations whose trimmed, upper-cased Name is CUSTOM, found in
        /// InitCollections; it stays null if the list has none, and it is independent of which
        /// entry is selected.
        /// </summary>
        private ChannelCompensation m_CompensationCustom;

        /// <summary>
        /// Installer slots 1 to 3 mirror the main slot: each has one selected entry and one CUSTOM
        /// entry, taken from lists loaded with LoadCompensations(1), (2) and (3).
        /// </summary>
        private ChannelCompensation m_CompensationInstaller1;
        private ChannelCompensation m_CompensationCustomInstaller1;
        private ChannelCompensation m_CompensationInstaller2;
        private ChannelCompensation m_CompensationCustomInstaller2;
        private ChannelCompensation m_CompensationInstaller3;
        private ChannelCompensation m_CompensationCustomInstaller3;
       
        /// <summary>
        /// Gain and delay are created with value 0 by the Index and power-module constructors, and
        /// from attrs[1] and attrs[2] by the config constructor.
        /// </summary>
        private ChannelDelay m_Delay;
        private ChannelGain m_Gain;
        /// <summary>
        /// Only the config constructor and the Mute setter assign this, so after the other
        /// constructors it stays null until set.
        /// </summary>
        private ChannelMute m_Mute;

        #endregion

        #region properties

        /// <summary>
        /// Setting this always reloads Sources and replaces SourceListCollectionView, even when the
        /// value is unchanged. The Source property keeps the object it already held, which comes
        /// from the old list, until a source is selected through the new view or a SetCurrentSource
        /// method.
        /// </summary>
        internal Boolean Is8ChannelAmp
        {
            get { return _is8ChannelAmp; }
            set
            {
                _is8ChannelAmp = value;
                UpdateSourceList();
            }
        }

        /// <summary>
        /// Forty spaces: the six-space literal padded to 40. It is the whole standard row when
        /// Index is 0, with no index prefix.
        /// </summary>
        private string noPowerModuleDisplayString
        {
            get
            {
                return "      ".PadRight(40);
            }
        }

        /// <summary>
        /// Nineteen spaces. Prefixed with the index, it gives the 8-channel row for Index 0: "0"
        /// plus 19 spaces, 20 characters, the same width as a bridged row for a one-digit index.
        /// </summary>
        private string noPowerModule8ChanDisplayString
        {
            get
            {
                return "      ".PadRight(19);
            }
        }

        #endregion
        
        #region Speaker

        //a collection of all available speakers
        public ObservableCollection<SpeakerProgram> SpeakerPrograms { get; private set; }

        /// <summary>
        /// Wraps SpeakerPrograms; its current item drives the Speaker property through the handler
        /// wired in InitCollections.
        /// </summary>
        public ListCollectionView SpeakerListCollectionView
        {
            get { return m_SpeakerListCollectionView; }
            private set { m_SpeakerListCollectionView = value; }
        }

        /// <summary>
        /// Does a linear search of the view's source collection for the first ShortKey equal to
        /// Key, using ordinal, case-sensitive string ==. MoveCurrentTo raises CurrentChanged when
        /// the item is not already current, so the handler marks the speaker modified and raises
        /// SpeakerProgramChanged before this returns. The direct assignment afterwards keeps
        /// Speaker set in the case where the item was already current and no event fires. If
        /// nothing matches, it throws ArgumentException.
        /// </summary>
        public SpeakerProgram SetCurrentSpeakerByShortKey(string Key)
        {
            foreach (SpeakerProgram speaker in this.SpeakerListCollectionView.SourceCollection)
            {
                if (speaker.ShortKey == Key)
                {
                    this.SpeakerListCollectionView.MoveCurrentTo(speaker);
                    this.Speaker = speaker;
                    return speaker;
                }
            }
            throw new ArgumentException("Speaker program not found: {0}", Key);
        }

        /// <summary>
        /// Sets This Channels's Speaker Program to the speaker whose Key equals Key.
        /// Throws ArgumentException of Key is inValid.
        /// </summary>
        /// <param name="Key">Key or Name of the desired speaker program.</param>
        /// <returns>A reference to the set speaker.</returns>
        public SpeakerProgram SetCurrentSpeaker(string Key)
        {
            // Makes two passes: every Key is checked before any Name, so a Key match later in the
            // list wins over a Name match earlier. For example, if entry A is named "X" and entry
            // B has Key "X", passing "X" selects B.
            foreach (SpeakerProgram speaker in this.SpeakerListCollectionView.SourceCollection)
            {
                if (speaker.Key == Key)
                {
                    this.SpeakerListCollectionView.MoveCurrentTo(speaker);
                    this.Speaker = speaker;
                    return speaker;
                }
            }
            foreach (SpeakerProgram speaker in this.SpeakerListCollectionView.SourceCollection)
            {
                if (speaker.Name == Key)
                {
                    this.SpeakerListCollectionView.MoveCurrentTo(speaker);
                    this.Speaker = speaker;
                    return speaker;
                }
            }
            throw new ArgumentException("Speaker program not found: {0}", Key);
        }

        #endregion

        #region Compensation
        //a collection of all available compensations
        public ObservableCollection<ChannelCompensation> Compensations { get; private set; }

        public ListCollectionView CompensationListCollectionView { get; private set; }

        /// <summary>
        /// Uses the same search-and-select pattern as the speaker version, on the main compensation
        /// view. The view handler flags the entry and raises CompensationChanged when the selection
        /// actually moves.
        /// </summary>
        public ChannelCompensation SetCurrentCompensationShortKey(string Key)
        {
            foreach (ChannelCompensation compensation in this.CompensationListCollectionView.SourceCollection)
            {
                if (compensation.ShortKey == Key)
                {
                    this.CompensationListCollectionView.MoveCurrentTo(compensation);
                    this.Compensation = compensation;
                    return compensation;
                }
            }

            throw new ArgumentException("Compensation program not found: {0}", Key);
        }


        /// <summary>
        /// Sets This Channels's Compensation Program to the compensation whose Key equals Key.
        /// Throws ArgumentException of Key is inValid.
        /// </summary>
        /// <param name="Key">Key or Name of the desired compensation program.</param>
        /// <returns>A reference to the set compensation.</returns>
        public ChannelCompensation SetCurrentCompensation(string Key)
        {
            // Checks Key across the whole list before trying Name, so Key matches take priority
            // wherever they sit in the list.
            foreach (ChannelCompensation compensation in this.CompensationListCollectionView.SourceCollection)
            {
                if (compensation.Key == Key)
                {
                    this.CompensationListCollectionView.MoveCurrentTo(compensation);
                    this.Compensation = compensation;
                    return compensation;
                }
            }

            foreach (ChannelCompensation compensation in this.CompensationListCollectionView.SourceCollection)
            {
                if (compensation.Name == Key)
                {
                    this.CompensationListCollectionView.MoveCurrentTo(compensation);
                    this.Compensation = compensation;
                    return compensation;
                }
            }

            throw new ArgumentException("Compensation program not found: {0}", Key);
        }

        //a collection of all available compensations
        public ObservableCollection<ChannelCompensation> CompensationsInstaller1 { get; private set; }

        public ListCollectionView CompensationInstaller1ListCollectionView { get; private set; }

        /// <summary>
        /// Looks up installer slot 1 by ShortKey; InitFromConfigXmlAttr calls it with attrs[17].
        /// Selection runs through the slot 1 view, so that view's handler applies.
        /// </summary>
        public ChannelCompensation SetCurrentCompensationInstaller1ShortKey(string Key)
        {
            foreach (ChannelCompensation compensation in CompensationInstaller1ListCollectionView.SourceCollection)
            {
                if (compensation.ShortKey == Key)
                {
                    CompensationInstaller1ListCollectionView.MoveCurrentTo(compensation);
                    CompensationInstaller1 = compensation;
                    return compensation;
                }
            }

            throw new ArgumentException("Compensation 1 program not found: {0}", Key);
        }

        /// <summary>
        /// Sets This Channels's Compensation 1 Program to the compensation whose Key equals Key.
        /// Throws ArgumentException of Key is inValid.
        /// </summary>
        /// <param name="Key">Key or Name of the desired compensation program.</param>
        /// <returns>A reference to the set compensation.</returns>
        public ChannelCompensation SetCurrentCompensationInstaller1(string Key)
        {
            // Same two-pass Key-then-Name lookup as the main slot, on installer slot 1's own list.
            foreach (ChannelCompensation compensation in this.CompensationInstaller1ListCollectionView.SourceCollection)
            {
                if (compensation.Key == Key)
                {
                    this.CompensationInstaller1ListCollectionView.MoveCurrentTo(compensation);
                    this.CompensationInstaller1 = compensation;
                    return compensation;
                }
            }

            foreach (ChannelCompensation compensation in this.CompensationInstaller1ListCollectionView.SourceCollection)
            {
                if (compensation.Name == Key)
                {
                    this.CompensationInstaller1ListCollectionView.MoveCurrentTo(compensation);
                    this.CompensationInstaller1 = compensation;
                    return compensation;
                }
            }

            throw new ArgumentException("Compensation program not found: {0}", Key);
        }



        //a collection of all available compensations
        public ObservableCollection<ChannelCompensation> CompensationsInstaller2 { get; private set; }

        public ListCollectionView CompensationInstaller2ListCollectionView { get; private set; }

        /// <summary>
        /// Looks up installer slot 2 by ShortKey; the config constructor calls it with attrs[28].
        /// </summary>
        public ChannelCompensation SetCurrentCompensationInstaller2ShortKey(string Key)
        {
            foreach (ChannelCompensation compensation in CompensationInstaller2ListCollectionView.SourceCollection)
            {
                if (compensation.ShortKey == Key)
                {
                    CompensationInstaller2ListCollectionView.MoveCurrentTo(compensation);
                    CompensationInstaller2 = compensation;
                    return compensation;
                }
            }

            throw new ArgumentException("Compensation 2 program not found: {0}", Key);
        }

        /// <summary>
        /// Sets This Channels's Compensation 2 Program to the compensation whose Key equals Key.
        /// Throws ArgumentException of Key is inValid.
        /// </summary>
        /// <param name="Key">Key or Name of the desired compensation program.</param>
        /// <returns>A reference to the set compensation.</returns>
        public ChannelCompensation SetCurrentCompensationInstaller2(string Key)
        {
            // Same two-pass Key-then-Name lookup, on installer slot 2's list.
            foreach (ChannelCompensation compensation in this.CompensationInstaller2ListCollectionView.SourceCollection)
            {
                if (compensation.Key == Key)
                {
                    this.CompensationInstaller2ListCollectionView.MoveCurrentTo(compensation);
                    this.CompensationInstaller2 = compensation;
                    return compensation;
                }
            }

            foreach (ChannelCompensation compensation in this.CompensationInstaller2ListCollectionView.SourceCollection)
            {
                if (compensation.Name == Key)
                {
                    this.CompensationInstaller2ListCollectionView.MoveCurrentTo(compensation);
                    this.CompensationInstaller2 = compensation;
                    return compensation;
                }
            }

            throw new ArgumentException("Compensation program not found: {0}", Key);
        }



        //a collection of all available compensations
        public ObservableCollection<ChannelCompensation> CompensationsInstaller3 { get; private set; }

        public ListCollectionView CompensationInstaller3ListCollectionView { get; private set; }

        /// <summary>
        /// Looks up installer slot 3 by ShortKey; the config constructor calls it with attrs[39].
        /// </summary>
        public ChannelCompensation SetCurrentCompensationInstaller3ShorKey(string Key)
        {
            foreach (ChannelCompensation compensation in CompensationInstaller3ListCollectionView.SourceCollection)
            {
                if (compensation.ShortKey == Key)
                {
                    CompensationInstaller3ListCollectionView.MoveCurrentTo(compensation);
                    CompensationInstaller3 = compensation;
                    return compensation;
                }
            }

            throw new ArgumentException("Compensation 3 program not found: {0}", Key);
        }

        /// <summary>
        /// Sets This Channels's Compensation 3 Program to the compensation whose Key equals Key.
        /// Throws ArgumentException of Key is inValid.
        /// </summary>
        /// <param name="Key">Key or Name of the desired compensation program.</param>
        /// <returns>A reference to the set compensation.</returns>
        public ChannelCompensation SetCurrentCompensationInstaller3(string Key)
        {
            // Same two-pass Key-then-Name lookup, on installer slot 3's list.
            foreach (ChannelCompensation compensation in this.CompensationInstaller3ListCollectionView.SourceCollection)
            {
                if (compensation.Key == Key)
                {
                    this.CompensationInstaller3ListCollectionView.MoveCurrentTo(compensation);
                    this.CompensationInstaller3 = compensation;
                    return compensation;
                }
            }

            foreach (ChannelCompensation compensation in this.CompensationInstaller3ListCollectionView.SourceCollection)
            {
                if (compensation.Name == Key)
                {
                    this.CompensationInstaller3ListCollectionView.MoveCurrentTo(compensation);
                    this.CompensationInstaller3 = compensation;
                    return compensation;
                }
            }

            throw new ArgumentException("Compensation program not found: {0}", Key);
        }

        #endregion

        #region Source

        //a collection of all available sources
        public ObservableCollection<SourceModel> Sources
        {
            get;
            private set;
        }

        /// <summary>
        /// Replaced rather than updated each time UpdateSourceList runs, so a reference taken
        /// earlier keeps pointing at the previous view and list.
        /// </summary>
        public ListCollectionView SourceListCollectionView
        {
            get;
            private set;
        }

        /// <summary>
        /// Looks up the source by ShortKey; the config constructor calls it with attrs[3]. It
        /// searches only the list loaded for the current Is8ChannelAmp value.
        /// </summary>
        public SourceModel SetCurrentSourceByShortKet(String shortKey)
        {
            foreach (SourceModel source in this.SourceListCollectionView.SourceCollection)
            {
                if (source.ShortKey == shortKey)
                {
                    this.SourceListCollectionView.MoveCurrentTo(source);
                    this.Source = source;
                    return source;
                }
            }

            throw new ArgumentException("Sources program not found: {0}", shortKey);
        }

        /// <summary>
        /// Sets this channel's source program to source whose Name equals Name.
        /// Throws Argument Exception if Name is invalid.
        /// </summary>
        /// <param name="Name">Name of the desired source.</param>
        /// <returns>A reference to the set source.</returns>
        public SourceModel SetCurrentSource(string Name)
        {
            // Matches on Name only, in a single pass, and the first equal Name wins.
            foreach (SourceModel source in this.SourceListCollectionView.SourceCollection)
            {
                if (source.Name == Name)
                {
                    this.SourceListCollectionView.MoveCurrentTo(source);
                    this.Source = source;
                    return source;
                }
            }
            throw new ArgumentException("Sources program not found: {0}", Name);
        }

        #endregion

        #region Construction

        /// <summary>
        /// Builds the power model from the given module. Index ends at 0 and Mute is not created,
        /// so the Index-0 branches of the display, IsModified and config code apply.
        /// </summary>
        public AudioChannel(PowerModule powerModule)
        {
            Power = PowerModel.CreatePowerModel(powerModule);
            Status = "N/A";
            m_Gain = new ChannelGain(Index, 0);
            m_Delay = new ChannelDelay(Index, 0);
            Index = 0;
            InitCollections();
        }

        /// <summary>
        /// Power and Mute are left null here. IsModified (for Index 1 or more), IsBridged and the
        /// display strings read them, so they must be assigned before those members are used.
        /// </summary>
        public AudioChannel(int Index)
        {
            Status = "N/A";
            m_Gain = new ChannelGain(Index, 0);
            m_Delay = new ChannelDelay(Index, 0);
            this.Index = Index;

            InitCollections();
        }

        /// <summary>
        /// Order matters: InitCollections must build the views before InitFromConfigXmlAttr selects
        /// entries through them. attrs[0] is parsed with NumberStyles.None, which accepts plain
        /// digits only: "3" gives 3, while " 3" or "-1" throws FormatException. Any exception here
        /// fails the whole construction.
        /// </summary>
        public AudioChannel(string[] attrs, bool is8ChannelAmp)
        {
            this.Index = Int32.Parse(attrs[0], NumberStyles.None);
            _is8ChannelAmp = is8ChannelAmp;
            InitCollections();

            ///Custom Values have been read in.
            InitFromConfigXmlAttr(attrs);
            Status = "N/A";
        }

        /// <summary>
        /// Loads each list and wires each view's CurrentChanged handler. The source list comes
        /// last, through UpdateSourceList, which uses whatever Is8ChannelAmp value is already set.
        /// </summary>
        private void InitCollections()
        {

            this.SpeakerPrograms = SpeakerProgram.LoadSpeakerPrograms();

            this.SpeakerListCollectionView = new ListCollectionView(SpeakerPrograms);
            this.SpeakerListCollectionView.CurrentChanged += delegate
            {
                // The change test is computed before the property is overwritten. If it ran after
                // the assignment it would always be false, and neither the modified flag nor the
                // event would ever fire.
                bool speakerHasChanged = this.Speaker != (SpeakerProgram) this.SpeakerListCollectionView.CurrentItem;
                this.Speaker = (SpeakerProgram) this.SpeakerListCollectionView.CurrentItem;
                
                if (speakerHasChanged)
                {
                    Speaker.IsModified = true;
                    if (SpeakerProgramChanged != null)
                    {
                        SpeakerProgramChanged(this, EventArgs.Empty, Index);
                    }
                }
                
            };
            
            
            #region Compensation

            this.Compensations = ChannelCompensation.LoadCompensations();
            foreach (ChannelCompensation compensation in this.Compensations)
            {
                // The match ignores case and surrounding spaces, so " custom " also counts. Only
                // the first match is kept, because the loop breaks there.
                if (compensation.Name.ToUpper().Trim() == "CUSTOM")
                {
                    m_CompensationCustom = compensation;
                    break;
                }
            }
            this.CompensationListCollectionView = new ListCollectionView(Compensations);
            this.CompensationListCollectionView.CurrentChanged += delegate
            {
                bool hasChanged = this.Compensation != (ChannelCompensation)this.CompensationListCollectionView.CurrentItem;
                this.Compensation = (ChannelCompensation)this.CompensationListCollectionView.CurrentItem;
                if (hasChanged)
                {
                    Compensation.IsModified = true;
                    if (CompensationChanged != null)
                    {
                        CompensationChanged(this, EventArgs.Empty, Index);
                    }
                }
            };

            // Each installer slot loads its own list by slot number and gets its own view, CUSTOM
            // entry, handler and event.
            this.CompensationsInstaller1 = ChannelCompensation.LoadCompensations(1);
            foreach (ChannelCompensation compensation in this.CompensationsInstaller1)
            {
                if (compensation.Name.ToUpper().Trim() == "CUSTOM")
                {
                    m_CompensationCustomInstaller1 = compensation;
                    break;
                }
            }
            this.CompensationInstaller1ListCollectionView = new ListCollectionView(CompensationsInstaller1);
            this.CompensationInstaller1ListCollectionView.CurrentChanged += delegate
            {
                bool hasChanged = this.CompensationInstaller1 != (ChannelCompensation)this.CompensationInstaller1ListCollectionView.CurrentItem;
                this.CompensationInstaller1 = (ChannelCompensation)this.CompensationInstaller1ListCollectionView.CurrentItem;
                if (hasChanged)
                {
                    CompensationInstaller1.IsModified = true;
                    if (CompensationInstaller1Changed != null)
                    {
                        CompensationInstaller1Changed(this, EventArgs.Empty, Index);
                    }
                }
            };

            this.CompensationsInstaller2 = ChannelCompensation.LoadCompensations(2);
            foreach (ChannelCompensation compensation in this.CompensationsInstaller2)
            {
                if (compensation.Name.ToUpper().Trim() == "CUSTOM")
                {
                    m_CompensationCustomInstaller2 = compensation;
                    break;
                }
            }
            this.CompensationInstaller2ListCollectionView = new ListCollectionView(CompensationsInstaller2);
            this.CompensationInstaller2ListCollectionView.CurrentChanged += delegate
            {
                bool hasChanged = this.CompensationInstaller2 != (ChannelCompensation)this.CompensationInstaller2ListCollectionView.CurrentItem;
                this.CompensationInstaller2 = (ChannelCompensation)this.CompensationInstaller2ListCollectionView.CurrentItem;
                if (hasChanged)
                {
                    CompensationInstaller2.IsModified = true;
                    if (CompensationInstaller2Changed != null)
                    {
                        CompensationInstaller2Changed(this, EventArgs.Empty, Index);
                    }
                }
            };

            this.CompensationsInstaller3 = ChannelCompensation.LoadCompensations(3);
            foreach (ChannelCompensation compensation in this.CompensationsInstaller3)
            {
                if (compensation.Name.ToUpper().Trim() == "CUSTOM")
                {
                    m_CompensationCustomInstaller3 = compensation;
                    break;
                }
            }
            this.CompensationInstaller3ListCollectionView = new ListCollectionView(CompensationsInstaller3);
            this.CompensationInstaller3ListCollectionView.CurrentChanged += delegate
            {
                bool hasChanged = this.CompensationInstaller3 != (ChannelCompensation)this.CompensationInstaller3ListCollectionView.CurrentItem;
                this.CompensationInstaller3 = (ChannelCompensation)this.CompensationInstaller3ListCollectionView.CurrentItem;
                if (hasChanged)
                {
                    CompensationInstaller3.IsModified = true;
                    if (CompensationInstaller3Changed != null)
                    {
                        CompensationInstaller3Changed(this, EventArgs.Empty, Index);
                    }
                }
            };

            #endregion Compensation

            // Sources are loaded through the same method the Is8ChannelAmp setter uses, so both
            // paths build the source view the same way.
            UpdateSourceList();
        }

        /// <summary>
        /// Each call creates a new Sources list and a new view, then attaches a fresh handler to
        /// that view; it does not touch the Source property.
        /// </summary>
        private void UpdateSourceList()
        {
            Sources = SourceModel.LoadSources(Is8ChannelAmp);
            this.SourceListCollectionView = new ListCollectionView(Sources);
            this.SourceListCollectionView.CurrentChanged += delegate
                                                               {
                                                                   // Same change rule as the other views: the modified
                                                                   // flag and SourceModelChanged apply only when a
                                                                   // different source object becomes current.
                                                                   bool hasChanged =
                                                                       this.Source !=
                                                                       (SourceModel) this.SourceListCollectionView.
                                                                                         CurrentItem;
                                                                   this.Source = (SourceModel)
                                                                                 this.SourceListCollectionView.
                                                                                     CurrentItem;

                                                                   if (hasChanged)
                                                                   {
                                                                       Source.IsModified = true;
                                                                       
                                                                       if (SourceModelChanged != null)
                                                                           SourceModelChanged(this, EventArgs.Empty,
                                                                                              Index);
                                                                   }
                                                               };
        }

        #endregion Construction


        #region Public Properties

        /// <summary>
        /// Returns false when any of the four slots is null. Otherwise it is true unless the main
        /// slot is not named "Custom" and all three installer slots are named "None". So any
        /// installer slot not named "None", or a main slot named exactly "Custom" (case-sensitive),
        /// gives true; for example, main "Custom" with all installers "None" gives true.
        /// </summary>
        public Boolean HasAdvEq
        {
            get
            {
                if (this.Compensation == null)
                { return false; }
                else if (this.CompensationInstaller1 == null)
                {
                    return false;
                }
                else if (this.CompensationInstaller2 == null)
                {
                    return false;
                }
                else if (this.CompensationInstaller3 == null)
                {
                    return false;
                }
                else
                {
                    if (this.Compensation.Name != "Custom" &&
                        this.CompensationInstaller1.Name == "None" &&
                        this.CompensationInstaller2.Name == "None" &&
                        this.CompensationInstaller3.Name == "None")
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Works like HasAdvEq, but a non-zero Delay.MS gives true before the compensation test.
        /// The null checks run first, so a null slot still gives false even with a delay set. The
        /// display rows use it to choose between a space and "~".
        /// </summary>
        public Boolean HasAdvSettingsForDisplay
        {
            get
            {
                if (this.Compensation == null)
                { return false; }
                else if (this.CompensationInstaller1 == null)
                {
                    return false;
                }
                else if (this.CompensationInstaller2 == null)
                {
                    return false;
                }
                else if (this.CompensationInstaller3 == null)
                {
                    return false;
                }
                else
                {
                    if (this.Delay.MS != 0) { return true; }
                    if (this.Compensation.Name != "Custom" &&
                        this.CompensationInstaller1.Name == "None" &&
                        this.CompensationInstaller2.Name == "None" &&
                        this.CompensationInstaller3.Name == "None")
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Adds a non-zero Gain.DB check to HasAdvSettingsForDisplay. Gain is tested before delay,
        /// and both are read only after all four slots are known to be non-null.
        /// </summary>
        public Boolean HasAdvSettings
        {
            get
            {
                if (this.Compensation == null)
                { return false; }
                else if (this.CompensationInstaller1 == null)
                {
                    return false;
                }
                else if (this.CompensationInstaller2 == null)
                {
                    return false;
                }
                else if (this.CompensationInstaller3 == null)
                {
                    return false;
                }
                else
                {
                    if (this.Gain.DB != 0) { return true; }
                    if (this.Delay.MS != 0) { return true; }
                    if (this.Compensation.Name != "Custom" &&
                        this.CompensationInstaller1.Name == "None" &&
                        this.CompensationInstaller2.Name == "None" &&
                        this.CompensationInstaller3.Name == "None")
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Unlike the Has properties, the main slot counts here whenever its Name is not "None".
        /// The result is "Yes" unless all four slots are named "None", and a null slot gives "No".
        /// </summary>
        public String HasEqText
        {
            get
            {
                if (this.Compensation == null)
                { return "No"; }
                else if (this.CompensationInstaller1 == null)
                {
                    return "No";
                }
                else if (this.CompensationInstaller2 == null)
                {
                    return "No";
                }
                else if (this.CompensationInstaller3 == null)
                {
                    return "No";
                }
                else
                {
                    if (this.Compensation.Name == "None" &&
                        this.CompensationInstaller1.Name == "None" &&
                        this.CompensationInstaller2.Name == "None" &&
                        this.CompensationInstaller3.Name == "None")
                    {
                        return "No";
                    }
                }
                return "Yes";
            }
        }

        

        /// <summary>
        /// Plain field access: setting this directly does not move SourceListCollectionView, mark
        /// anything modified or raise SourceModelChanged; the same holds for the other selection
        /// properties below.
        /// </summary>
        public SourceModel Source
        {
            get { return m_Source; }
            set { m_Source = value; }
        }

        public SpeakerProgram Speaker
        {
            get { return m_Speaker; }
            set { m_Speaker = value; }
        }

        public PowerModel Power
        {
            get { return m_Power; }
            set { m_Power = value; }
        }

        public ChannelCompensation Compensation
        {
            get { return m_Compensation; }
            set { m_Compensation = value; }
        }

        public ChannelCompensation CompensationInstaller1
        {
            get { return m_CompensationInstaller1; }
            set { m_CompensationInstaller1 = value; }
        }

        /// <summary>
        /// Set in InitCollections to the list's CUSTOM entry; assigning it does not change the
        /// selected Compensation.
        /// </summary>
        public ChannelCompensation CompensationCustom
        {
            get { return m_CompensationCustom; }
            set { m_CompensationCustom = value; }
        }

        public ChannelCompensation CompensationCustomInstaller1
        {
            get { return m_CompensationCustomInstaller1; }
            set { m_CompensationCustomInstaller1 = value; }
        }
        public ChannelCompensation CompensationInstaller2
        {
            get { return m_CompensationInstaller2; }
            set { m_CompensationInstaller2 = value; }
        }

        public ChannelCompensation CompensationCustomInstaller2
        {
            get { return m_CompensationCustomInstaller2; }
            set { m_CompensationCustomInstaller2 = value; }
        }

        public ChannelCompensation CompensationInstaller3
        {
            get { return m_CompensationInstaller3; }
            set { m_CompensationInstaller3 = value; }
        }

        public ChannelCompensation CompensationCustomInstaller3
        {
            get { return m_CompensationCustomInstaller3; }
            set { m_CompensationCustomInstaller3 = value; }
        }


        public ChannelDelay Delay
        {
            get { return m_Delay; }
            set { m_Delay = value; }
        }

        public ChannelGain Gain
        {
            get { return m_Gain; }
            set { m_Gain = value; }
        }

        /// <summary>
        /// Null after the Index and power-module constructors until assigned here.
        /// </summary>
        public ChannelMute Mute
        {
            get { return m_Mute; }
            set { m_Mute = value; }
        }

        #endregion

        #region Modification

        /// <summary>
        /// True only for Index 3, 5 and 7; it does not consult Power.
        /// </summary>
        public bool IsBridgeable
        {
            get
            {
                if (Index == 3 || Index == 5 || Index == 7)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Reads and writes Power.IsBriged directly, so Power must be set. The 8-channel rows test
        /// this for every non-zero Index before checking for 4, 6 or 8.
        /// </summary>
        public bool IsBridged
        {
            get
            {
                return Power.IsBriged;
            }
            set
            {
                Power.IsBriged = value;
            }
        }

        /// <summary>
        /// Picks the starred row while any part is modified. For Index below 1, IsModified is
        /// false, so the plain row is used.
        /// </summary>
        public string Amp8ChanDisplayUsingIsModifiedString
        {
            get
            {
                return IsModified ? getAmp8ChanDisplayDirtyString() : getAmp8ChanDisplayString();
            }
        }

        /// <summary>
        /// Same choice as the 8-channel version, between the starred and plain standard rows.
        /// </summary>
        public string AmpDisplayUsingIsModifiedString
        {
            get
            {
                return IsModified ? getAmpDisplayDirtyString() : getAmpDisplayString();
            }
        }

        /// <summary>
        /// Always returns the unstarred row, whatever IsModified reports.
        /// </summary>
        public string Amp8ChanDisplayString
        {
            get
            {
                return getAmp8ChanDisplayString();
            }
        }

        public string AmpDisplayString
        {
            get
            {
                return getAmpDisplayString();
            }
        }

        /// <summary>
        /// Truncates text to length, right-aligns it in a field of (length + text length) / 2, then
        /// left-aligns that result in a field of length. Example: length 19 with the 17-character
        /// bridged text gives (19+17)/2 = 18, so one leading space; padding to 19 then adds one
        /// trailing space. Integer division puts any odd leftover space on the right.
        /// </summary>
        private string CenterAndPad(string text, int length)
        {   
            // A negative alignment in a composite format item left-aligns the value, padding it on
            // the right.
            var paddingString = "{0," + (-1 * length).ToString() + "}";
            var textLeft = (text.Length > length) ? text.Substring(0, length) : text;
            var centerString = String.Format("{0," + ((length + textLeft.Length) / 2).ToString() + "}", textLeft); 
            string  paddedResult = String.Format(paddingString, centerString);
            return paddedResult;
        }

        /// <summary>
        /// Same layout as getAmp8ChanDisplayString, but with "*" after the index instead of a
        /// space. Example: Index 2, not muted, no advanced settings, source short name "A" and
        /// speaker "B" gives "2*A B"; with a delay set it becomes "2*A~B". Muted rows show " MUTE"
        /// in place of the source name.
        /// </summary>
        private string getAmp8ChanDisplayDirtyString()
        {
            string result = "";
            if (Index == 0)
            {
                result = Index + noPowerModule8ChanDisplayString;
            }
            else if (IsBridged && (Index == 4 || Index == 6 || Index == 8))
            {
                result = Index + CenterAndPad("-----BRIDGED-----", 19);
            }
            else
            {
                if (!Mute.IsMuteOn)
                {
                    if (!HasAdvSettingsForDisplay)
                    {
                        result = Index + "*" + Source.ShortName + " " + Speaker.ShortName;
                    }
                    else
                    {
                        result = Index + "*" + Source.ShortName + "~" + Speaker.ShortName;
                    }
                }
                else
                {
                    if (!HasAdvSettingsForDisplay)
                    {
                        result = Index + "*" + " MUTE" + " " + Speaker.ShortName;
                    }
                    else
                    {
                        result = Index + "*" + " MUTE" + "~" + Speaker.ShortName;
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Standard row with "*" between power, source and speaker instead of spaces. The
        /// compensation name is followed by "~" when HasAdvSettingsForDisplay is true, else by a
        /// space, and then by the gain short name or " MUTE". Index 0 returns the 40-space row, and
        /// bridging is not checked here.
        /// </summary>
        private string getAmpDisplayDirtyString()
        {
            string result = "";
            if (Index == 0)
            {
                result = noPowerModuleDisplayString;
            }
            else
            {
                if (!Mute.IsMuteOn)
                {
                    if (!HasAdvSettingsForDisplay)
                    {
                        result = Power.ShortName + "*" + Source.ShortName + "*" + Speaker.ShortName + " " + Compensation.ShortName + " " + Gain.ShortName;
                    }
                    else
                    {
                        result = Power.ShortName + "*" + Source.ShortName + "*" + Speaker.ShortName + " " + Compensation.ShortName + "~" + Gain.ShortName;
                    }
                }
                else
                {
                    if (!HasAdvSettingsForDisplay)
                    {
                        result = Power.ShortName + "*" + Source.ShortName + "*" + Speaker.ShortName + " " + Compensation.ShortName + " " + " MUTE";
                    }
                    else
                    {
                        result = Power.ShortName + "*" + Source.ShortName + "*" + Speaker.ShortName + " " + Compensation.ShortName + "~" + " MUTE";
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Index 0 gives "0" plus 19 spaces. Index 4, 6 or 8 with IsBridged gives the index
        /// followed by the bridged text centred in 19 characters. Otherwise Mute is read first, and
        /// Mute, Source and Speaker must be non-null.
        /// </summary>
        private string getAmp8ChanDisplayString()
        {
            string result = "";
            if (Index == 0)
            {
                result = Index + noPowerModule8ChanDisplayString;
            }
            else if (IsBridged && (Index == 4 || Index == 6 || Index == 8))
            {
                result = Index + CenterAndPad("-----BRIDGED-----", 19);
            }
            else
            {
                if (!Mute.IsMuteOn)
                {
                    if (!HasAdvSettingsForDisplay)
                    {
                        result = Index + " " + Source.ShortName + " " + Speaker.ShortName;
                    }
                    else
                    {
                        result = Index + " " + Source.ShortName + "~" + Speaker.ShortName;
                    }
                }
                else
                {
                    if (!HasAdvSettingsForDisplay)
                    {
                        result = Index + " " + " MUTE" + " " + Speaker.ShortName;
                    }
                    else
                    {
                        result = Index + " " + " MUTE" + "~" + Speaker.ShortName;
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Joins the fields with single spaces in the order power, source, speaker, compensation,
        /// then gain or " MUTE"; the separator before the last field becomes "~" when
        /// HasAdvSettingsForDisplay is true. Example: "P S K C G"; muted with a delay set, "P S K
        /// C~ MUTE". Muted rows keep the source name, unlike the 8-channel row.
        /// </summary>
        private string getAmpDisplayString()
        {
            string result = "";
            if (Index == 0)
            {
                result = noPowerModuleDisplayString;
            }
            else
            {
                if (!Mute.IsMuteOn)
                {
                    if (!HasAdvSettingsForDisplay)
                    {
                        result = Power.ShortName + " " + Source.ShortName + " " + Speaker.ShortName + " " + Compensation.ShortName + " " + Gain.ShortName;
                    }
                    else
                    {
                        result = Power.ShortName + " " + Source.ShortName + " " + Speaker.ShortName + " " + Compensation.ShortName + "~" + Gain.ShortName;
                    }
                }
                else
                {
                    if (!HasAdvSettingsForDisplay)
                    {
                        result = Power.ShortName + " " + Source.ShortName + " " + Speaker.ShortName + " " + Compensation.ShortName + " " + " MUTE";
                    }
                    else
                    {
                        result = Power.ShortName + " " + Source.ShortName + " " + Speaker.ShortName + " " + Compensation.ShortName + "~" + " MUTE";
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not this configuration has unsaved modifications.
        /// </summary>
        public bool IsModified
        {
            get
            {
                // An Index below 1 short-circuits to false, so a channel without a power module
                // never counts as modified and its parts are not read.
                if (Index < 1)
                {
                    return false;
                }
                // Any modified part makes the channel modified. The || stops at the first true, so
                // later parts are read only when earlier ones are clean, and a null part reached
                // here throws NullReferenceException.
                return
                    (Power.IsModified ||
                    Source.IsModified ||
                    Speaker.IsModified ||
                    Compensation.IsModified ||
                    CompensationInstaller1.IsModified ||
                    CompensationInstaller2.IsModified ||
                    CompensationInstaller3.IsModified ||
                    Gain.IsModified ||
                    Mute.IsModified ||
                    Delay.IsModified);

            }

            // Pushes the value to every non-null part, regardless of Index. Setting false clears
            // all of their flags, and setting true marks them all.
            set
            {
                if (Source != null)
                {
                    Source.IsModified = value;
                }
                if (Compensation != null)
                {
                    Compensation.IsModified = value;
                }
                if (CompensationInstaller1 != null)
                {
                    CompensationInstaller1.IsModified = value;
                }
                if (CompensationInstaller2 != null)
                {
                    CompensationInstaller2.IsModified = value;
                }
                if (CompensationInstaller3 != null)
                {
                    CompensationInstaller3.IsModified = value;
                }
                if (Power != null)
                {
                    Power.IsModified = value;
                }
                if (Speaker != null)
                {
                    Speaker.IsModified = value;
                }
                if (Gain != null)
                {
                    Gain.IsModified = value;
                }
                if (Mute != null)
                {
                    Mute.IsModified = value;
                }
                if (Delay != null)
                {
                    Delay.IsModified = value;
                }
            }
        }

        #endregion

        #region XML Config Support
        /// <summary>
        /// Reads the layout GetConfigString writes: 0 index, 1 gain, 2 delay, 3 source short key, 4
        /// speaker short key, 5 mute. Then come four compensation groups starting at 6, 17, 28 and
        /// 39, eleven fields apart, each a short key followed by that slot's custom data. attrs
        /// needs at least 40 entries, plus whatever the last custom read takes.
        /// </summary>
        private void InitFromConfigXmlAttr(string[] attrs)
        {
            // Parsed with the invariant culture, the same culture GetConfigString writes with.
            this.m_Gain = new ChannelGain(this.Index, double.Parse(attrs[1], CultureInfo.InvariantCulture));
            this.m_Delay = new ChannelDelay(this.Index, double.Parse(attrs[2], CultureInfo.InvariantCulture));

            // Selections go through the views, so an entry that was not already current in its
            // view gets flagged modified by the view handler, and a freshly loaded channel can
            // report IsModified true.
            this.SetCurrentSourceByShortKet(attrs[3]);
            this.SetCurrentSpeakerByShortKey(attrs[4]);

            // bool.Parse accepts "True" or "False" in any case, which matches bool.ToString
            // output; any other text throws FormatException.
            this.m_Mute = new ChannelMute(bool.Parse(attrs[5]));

            //Init the four EQ slots///

            //Eq 1
            this.SetCurrentCompensationShortKey(attrs[6]);
            // The name test is case-insensitive through ToLower. Custom values are read only for a
            // custom entry, starting right after its short key; otherwise those fields are
            // skipped.
            if (Compensation.Name.ToLower() == "custom")
            {
                Compensation.InitFromConfigXmlAttr(attrs, 7);
            }

            //Eq 2
            SetCurrentCompensationInstaller1ShortKey(attrs[17]);
            if (this.CompensationInstaller1.Name.ToLower() == "custom")
            {
                this.CompensationInstaller1.InitFromConfigXmlAttr(attrs, 18);
            }
            //Eq 3

            SetCurrentCompensationInstaller2ShortKey(attrs[28]);
            if (this.CompensationInstaller2.Name.ToLower() == "custom")
            {
                this.CompensationInstaller2.InitFromConfigXmlAttr(attrs, 29);
            }
            //Eq 4
            this.SetCurrentCompensationInstaller3ShorKey(attrs[39]);
            if (this.CompensationInstaller3.Name.ToLower() == "custom")
            {
                this.CompensationInstaller3.InitFromConfigXmlAttr(attrs, 40);
            }
        }

        /// <summary>
        /// Writes fields in the order InitFromConfigXmlAttr reads them. Numbers use the invariant
        /// culture, so a comma-decimal culture cannot add a separator inside a field: a gain of
        /// -3.5 is written "-3.5", never "-3,5". Each compensation appends its own group, and no
        /// separator is added here between groups.
        /// </summary>
        public String GetConfigString()
        {
            StringBuilder output = new StringBuilder();

            // Channels with an Index below 1 get a fixed record laid out in the same field
            // positions, written without reading any part of the channel.
            if (Index < 1)
            {
                return "0,0,0,1.1.0,1.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,";
            }

            output.Append(Index.ToString() + ",");
            output.Append(Gain.DB.ToString(CultureInfo.InvariantCulture) + ",");
            output.Append(Delay.MS.ToString(CultureInfo.InvariantCulture) + ",");

            output.Append(Source.ShortKey + ",");
            output.Append(Speaker.ShortKey + ",");

            // bool.ToString gives "True" or "False", which bool.Parse reads back in
            // InitFromConfigXmlAttr.
            output.Append(Mute.IsMuteOn.ToString() + ",");

            output.Append(Compensation.GetConfigString());
            output.Append(CompensationInstaller1.GetConfigString());
            output.Append(CompensationInstaller2.GetConfigString());
            output.Append(CompensationInstaller3.GetConfigString());

            return output.ToString();
        }

        #endregion

        #region DSP Support
        /// <summary>
        /// Returns the parameter objects for one DSP block. The four compensations come from the
        /// four slots in order, the speaker's (which takes the channel index), the source's, the
        /// power module's, and the gain, delay and mute objects. Any other type returns null.
        /// </summary>
        public List<BaseObject> OneObjectToDSPData(LibraryObjectTypes objectType)
        {
            // Stays null for types without a case. Each case calls the selected object directly,
            // so a null selection throws NullReferenceException.
            List<BaseObject> Objects = null;
            switch (objectType)
            {
                case LibraryObjectTypes.Compensation:
                    Objects = this.Compensation.GetBaseObjectList();
                    break;
                case LibraryObjectTypes.CompensationInstaller1:
                    Objects = this.CompensationInstaller1.GetBaseObjectList();
                    break;
                case LibraryObjectTypes.CompensationInstaller2:
                    Objects = this.CompensationInstaller2.GetBaseObjectList();
                    break;

                case LibraryObjectTypes.CompensationInstaller3:
                    Objects = this.CompensationInstaller3.GetBaseObjectList();
                    break;

                case LibraryObjectTypes.Speaker:
                    // Only the speaker builds its list with the channel Index.
                    Objects = this.Speaker.GetBaseObjectList(this.Index);
                    break;

                case LibraryObjectTypes.SourceSelection:
                    Objects = this.Source.GetBaseObjectList();
                    break;
                case LibraryObjectTypes.PowerModule:
                    Objects = this.Power.GetBaseObjectList();
                    break;
                case LibraryObjectTypes.Gain:
                    Objects = this.Gain.GetBaseObjectList();
                    break;
                case LibraryObjectTypes.Delay:
                    Objects = this.Delay.GetBaseObjectList();
                    break;
                case LibraryObjectTypes.Mute:
                    Objects = this.Mute.GetBaseObjectList();
                    break;
                default:
                    break;
            }
            return Objects;
        }

        /// <summary>
        /// Replaces the ParameterRAM Values with this channels objects.
        /// </summary>
        /// <param name="channelNumber">The channel number.</param>
        /// <param name="parameterRam">Reference to the cannel level ParmetersRAM struct.</param>
        public void ReplaceParameterRamValues(int channelNumber, ref BaseParameterRAM parameterRam)
        {
            // Channel numbers below 1 write nothing. The check uses the argument, not Index, so a
            // caller may pass a number different from this channel's own.
            if (channelNumber < 1)
            {
                //nothing to do here.
                return;
            }

            // A failure in any of these reaches the caller. Earlier writes stay applied and later
            // ones are skipped; for example, a null CompensationInstaller2 leaves gain, mute and
            // delay unwritten.
            this.Speaker.ReplaceParameterRamValues(channelNumber, ref parameterRam);
            this.Power.ReplaceParameterRamValues(channelNumber, ref parameterRam);
            this.Source.ReplaceParameterRamValues(channelNumber, ref parameterRam);
            this.Compensation.ReplaceParameterRamValues(channelNumber, ref parameterRam);

            this.CompensationInstaller1.ReplaceParameterRamValues(channelNumber, ref parameterRam);
            this.CompensationInstaller2.ReplaceParameterRamValues(channelNumber, ref parameterRam);
            this.CompensationInstaller3.ReplaceParameterRamValues(channelNumber, ref parameterRam);
            // Gain, mute and delay are written last, after all four compensation slots.
            this.Gain.ReplaceParameterRamValues(channelNumber, ref parameterRam);
            this.Mute.ReplaceParameterRamValues(channelNumber, ref parameterRam);
            this.Delay.ReplaceParameterRamValues(channelNumber, ref parameterRam);  
        }
        #endregion

        /// <summary>
        /// Every constructor sets this to "N/A", and nothing in this class changes it afterwards.
        /// </summary>
        public virtual string Status { get; set; }

        /// <summary>
        /// Feeds the event arguments, bridging, the Index-0 display rows, the below-1 checks in
        /// IsModified and GetConfigString, and the speaker's DSP objects. Changing it later does
        /// not rebuild Gain or Delay, which received an index when they were created.
        /// </summary>
        public virtual int Index { get; set; }
   }
}
