/*
 * Exposes eight commands, one for each of channels 1 to 8, for a window titled DUCKING. Each
 * command is created on its first read and calls OnShowChannelDucking with a fixed number. That
 * method builds a fresh ducking window, gives it a ducking view model over the matching channel of
 * App.AmpInstance, and shows it modally. The constructor only stores the amp and sets the title.
 * The QuickDucking window calls OnViewLoaded once it has loaded.
 */
using System;
using System.Windows.Input;
using RALLAREX.SoundTools.Features.BassManagement;
using RALLAREX.SoundTools.Features.Ducking;
using RALLAREX.SoundTools.Model;
using RALBEVAN.Framework;
using RALBEVAN.Framework.Commands;

namespace RALLAREX.SoundTools.Features.QuickDucking
{
    /// <summary>
    /// Offers one command for each channel from 1 to 8. Each command opens a modal ducking window
    /// for that channel.
    /// </summary>
    public class ViewModel : ViewModelBase
    {
        public IntPtr windowHandle;

        /// <summary>
        /// Set only when a non-null amp is passed; Title exposes it read-only.
        /// </summary>
        readonly string _Title;
        public string Title
        {
            get { return _Title; }
        }

        /// <summary>
        /// Stored by the constructor. The commands read their channels from App.AmpInstance
        /// instead.
        /// </summary>
        readonly Amplifier _amp;

        /// <summary>
        /// A null amp returns early and leaves both _amp and Title null, without throwing.
        /// </summary>
        public ViewModel(Amplifier amp)
        {
            if (amp == null)
            {
                return;
            }

            _amp = amp;
            // string.Format with no placeholders returns its text unchanged, so any non-null amp
            // gives the title DUCKING.
            _Title = string.Format("DUCKING");
        }

        /// <summary>
        /// Backing field for the channel 1 command; it stays null until the property is first read.
        /// </summary>
        private RelayCommand mShowDuckingChannel1Command;

        public ICommand ShowDuckingChannel1Command
        {
            get
            {
               // Each command is created on the first get and then reused, so every binding
               // receives the same instance.
               return mShowDuckingChannel1Command ?? (mShowDuckingChannel1Command = new RelayCommand(cmd =>
               {
                   // The lambda ignores its command parameter, so the channel comes only from the
                   // number written here.
                   OnShowChannelDucking(1); 
               }));
            }
        }

        /// <summary>
        /// Channels 2 to 8 repeat the channel 1 pattern. Each lambda passes its own fixed number.
        /// </summary>
        private RelayCommand mShowDuckingChannel2Command;

        public ICommand ShowDuckingChannel2Command
        {
            get
            {
                return mShowDuckingChannel2Command ?? (mShowDuckingChannel2Command = new RelayCommand(cmd =>
                {
                    OnShowChannelDucking(2);
                }));
            }
        }

        private RelayCommand mShowDuckingChannel3Command;

        public ICommand ShowDuckingChannel3Command
        {
            get
            {
                return mShowDuckingChannel3Command ?? (mShowDuckingChannel3Command = new RelayCommand(cmd =>
                {
                    OnShowChannelDucking(3);
                }));
            }
        }

        private RelayCommand mShowDuckingChannel4Command;

        public ICommand ShowDuckingChannel4Command
        {
            get
            {
                return mShowDuckingChannel4Command ?? (mShowDuckingChannel4Command = new RelayCommand(cmd =>
                {
                    OnShowChannelDucking(4);
                }));
            }
        }

        private RelayCommand mShowDuckingChannel5Command;

        public ICommand ShowDuckingChannel5Command
        {
            get
            {
                return mShowDuckingChannel5Command ?? (mShowDuckingChannel5Command = new RelayCommand(cmd =>
                {
                    OnShowChannelDucking(5);
                }));
            }
        }

        private RelayCommand mShowDuckingChannel6Command;

        public ICommand ShowDuckingChannel6Command
        {
            get
            {
                return mShowDuckingChannel6Command ?? (mShowDuckingChannel6Command = new RelayCommand(cmd =>
                {
                    OnShowChannelDucking(6);
                }));
            }
        }

        private RelayCommand mShowDuckingChannel7Command;

        public ICommand ShowDuckingChannel7Command
        {
            get
            {
                return mShowDuckingChannel7Command ?? (mShowDuckingChannel7Command = new RelayCommand(cmd =>
                {
                    OnShowChannelDucking(7);
                }));
            }
        }

        private RelayCommand mShowDuckingChannel8Command;

        public ICommand ShowDuckingChannel8Command
        {
            get
            {
                return mShowDuckingChannel8Command ?? (mShowDuckingChannel8Command = new RelayCommand(cmd =>
                {
                    OnShowChannelDucking(8);
                }));
            }
        }

        /// <summary>
        /// Holds only the most recent ducking window. Each call replaces it.
        /// </summary>
        RALLAREX.SoundTools.Features.Ducking.View _Ducking;
        /// <summary>
        /// A new ducking window is built on every call. The channel comes from App.AmpInstance, not
        /// from the amp passed to the constructor.
        /// </summary>
        public void OnShowChannelDucking(int chan)
        {
            _Ducking = null;
            // The window is created before the switch, so every branch, including the default,
            // sets its DataContext.
            _Ducking = new RALLAREX.SoundTools.Features.Ducking.View();
            switch (chan)
            {
                case 1:
                    // Command n maps to Channel n. For example, ShowDuckingChannel3Command ends
                    // here with App.AmpInstance.Channel3.
                    _Ducking.DataContext = new RALLAREX.SoundTools.Features.Ducking.ViewModel(App.AmpInstance.Channel1);
                    break;
                case 2:
                    _Ducking.DataContext = new RALLAREX.SoundTools.Features.Ducking.ViewModel(App.AmpInstance.Channel2);
                    break;
                case 3:
                    _Ducking.DataContext = new RALLAREX.SoundTools.Features.Ducking.ViewModel(App.AmpInstance.Channel3);
                    break;
                case 4:
                    _Ducking.DataContext = new RALLAREX.SoundTools.Features.Ducking.ViewModel(App.AmpInstance.Channel4);
                    break;
                case 5:
                    _Ducking.DataContext = new RALLAREX.SoundTools.Features.Ducking.ViewModel(App.AmpInstance.Channel5);
                    break;
                case 6:
                    _Ducking.DataContext = new RALLAREX.SoundTools.Features.Ducking.ViewModel(App.AmpInstance.Channel6);
                    break;
                case 7:
                    _Ducking.DataContext = new RALLAREX.SoundTools.Features.Ducking.ViewModel(App.AmpInstance.Channel7);
                    break;
                case 8:
                    _Ducking.DataContext = new RALLAREX.SoundTools.Features.Ducking.ViewModel(App.AmpInstance.Channel8);
                    break;
                // Any number outside 1 to 8 still opens the window, but with a null channel.
                default:
                    _Ducking.DataContext = new RALLAREX.SoundTools.Features.Ducking.ViewModel(null);
                    break;
            }
            // Keeping the window out of the taskbar means only the owner window appears there.
            // ShowDialog blocks the command until the ducking window closes.
            _Ducking.ShowInTaskbar = false;
            // The DataContext is already set at this point, so the window's bindings see the
            // channel view model as soon as it opens.
            _Ducking.ShowDialog();
        }

        /// <summary>
        /// Called from the QuickDucking window's Loaded handler.
        /// </summary>
        public void OnViewLoaded()
        {
        }
    }
}
