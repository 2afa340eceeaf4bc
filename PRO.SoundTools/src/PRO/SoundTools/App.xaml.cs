/*
 * Starts the application: reads optional PASSWORD=, PRO= and ADMIN= arguments, shows a splash
 * screen while the speaker library is checked and updated, and decides Pro and admin mode by
 * matching the given product code against the library's current or temporary password. It then
 * sets the equalizer limits for that mode and creates the main view model and window. The two are
 * linked so that a close request from the view model closes the window, and closing the window
 * shuts the amplifier connection. The static IsPro and ValueLimits are set before any view model
 * is built, because filter view models read them.
 */
using System;
using System.Windows;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Threading;
using System.Reactive.Subjects;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALLAREX.SoundTools.Model;
using RALLAREX.SoundTools.Visuals;
using RALBEVAN.Framework;
using RALBEVAN.Events;
using RALLAREX.SoundTools;
using RALLAREX.SoundTools.Features.Main;
using RALLAREX.SoundTools.Design.UserControls;
using System.Timers;
using System.Windows.Media.Imaging;


namespace RALLAREX.SoundTools
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static bool RestToFactoryOnConnect = false;
        /// <summary>
        /// Set during startup; true only when ADMIN=true was passed and the product code matched
        /// one of the library passwords.
        /// </summary>
        public static bool IsAdmin = false;

        /// <summary>
        /// Starts true, but OnStartup reassigns it on every path before any view model exists.
        /// </summary>
        public static bool IsPro = true;
        protected Features.Main.ViewModel mDataView;
        protected Features.Main.View mMainView;
        protected System.EventHandler mEventHandler;
        /// <summary>
        /// Set when the view model asks to close, just before the window is closed.
        /// </summary>
        protected bool mHasWindowClosed;
        public static Amplifier AmpInstance;
        /// <summary>
        /// Shared limits read by the min and max properties of the filter view models; assigned in
        /// OnStartup before the main view model is created.
        /// </summary>
        public static ValueLimits ValueLimits;


        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            string uProductCode = "";
            bool uIsProSpecified = false;
            bool uIsAdmin = false;

            // Arguments are parsed only when exactly two or three are given; with any other count
            // Pro stays off.
            if (e.Args.Length != 2 && e.Args.Length != 3)
            {
                // No command line argument 
                IsPro = false;
            }
            else
            {
                // Parse command line argument 
                string pArg;

                for (int i = 0; i < e.Args.Length; i++)
                {
                    pArg = e.Args[i];

                    // Keys match case-insensitively anywhere in an argument, and the value is
                    // everything after the key. For example "pro=True" upper-cases to "PRO=TRUE",
                    // the key is found at index 0, and Substring(4) gives "True", which counts as
                    // true. A later argument holding the same key overwrites the earlier value.
                    int pIndex = pArg.ToUpper().IndexOf("PASSWORD=");
                    if (pIndex > -1)
                        uProductCode = pArg.Substring(pIndex + 9);

                    pIndex = pArg.ToUpper().IndexOf("PRO=");
                    if (pIndex > -1)
                    {
                        string pFlag = pArg.Substring(pIndex + 4);
                        uIsProSpecified = pFlag.ToUpper() == "TRUE";
                    }
                    pIndex = pArg.ToUpper().IndexOf("ADMIN=");
                    if (pIndex > -1)
                    {
                        string pAdmin = pArg.Substring(pIndex + 6);
                        uIsAdmin = pAdmin.ToUpper() == "TRUE";
                    }
                }
            }

            Library uLibrary = new Library();

            Design.UserControls.SplashScreen pSplash = new Design.UserControls.SplashScreen();

            // The splash image follows the requested Pro flag, before the product code has been
            // checked.
            BitmapImage uBitmapImage2 = new BitmapImage();
            uBitmapImage2.BeginInit();
            if (uIsProSpecified)
                uBitmapImage2.UriSource = new Uri("pack://application:,,,/PRO.SoundTools;component/Resources/SoundTools_Premium_splash_Final.png");
            else
                uBitmapImage2.UriSource = new Uri("pack://application:,,,/PRO.SoundTools;component/Resources/PROsplash_final.png");
            uBitmapImage2.EndInit();
            pSplash.image1.Source = uBitmapImage2;
            pSplash.Show();

            pSplash.statusText.Text = "Checking for SoundTools updates...";
            // The library is updated only when Init succeeds and reports it is old; otherwise
            // startup continues with the library as it is.
            if (uLibrary.Init())
            {
                if (uLibrary.IsOld)
                {
                    pSplash.statusText.Text = "Updating SoundTools speaker program files...";
                    uLibrary.UpdateLibrary();
                }
            }

            string uPass1 = uLibrary.CurrentLibrayProPassword;
            string uPass2 = uLibrary.TempCurrentLibrayProPassword;

            // Pro mode needs both PRO=true and a product code equal to the current password or,
            // failing that, to the temporary one.
            if (uIsProSpecified)
            {
                IsPro = uPass1 == uProductCode;
                if (IsPro == false)
                    IsPro = uPass2 == uProductCode;
            }
            else
                IsPro = false;

            uIsProSpecified = IsPro;

            // Admin is checked the same way but independently of Pro, so admin can be on while Pro
            // is off.
            if (uIsAdmin)
            {
                IsAdmin = uPass1 == uProductCode;
                if (IsAdmin == false)
                   IsAdmin = uPass2 == uProductCode;
            }
            else
                IsAdmin = false;

            ValueLimits = new ValueLimits();
            // Pro allows custom filters from 10 to 22000 Hz with gain up to 30; basic mode narrows
            // frequency to 20 to 300 Hz and gain to 6, with -80 as the gain floor in both.
            if (IsPro)
            {
                ValueLimits.EqCustomFilterFreqMaximum = 22000;
                ValueLimits.EqCustomFilterFreqMinimum = 10;
            }
            else // default to basic
            {
                ValueLimits.EqCustomFilterFreqMaximum = 300;
                ValueLimits.EqCustomFilterFreqMinimum = 20;
            }

            if (IsPro)
            {
                ValueLimits.EqCustomFilterGainMaximum = 30;
                ValueLimits.EqCustomFilterGainMinimum = -80;
            }
            else // default to basic
            {
                ValueLimits.EqCustomFilterGainMaximum = 6;
                ValueLimits.EqCustomFilterGainMinimum = -80;
            }

            mDataView = new Features.Main.ViewModel();
            mMainView = new RALLAREX.SoundTools.Features.Main.View();

            mMainView.Closing += OnViewClosing;

            // On a close request the flag is set and the handler detached so a repeated request
            // does nothing more; closing the window then raises Closing, which closes the
            // amplifier connection.
            mEventHandler = (sender, e2) =>
            {
                mHasWindowClosed = true;
                CleanupViewModel();
                CloseMainView();
            };

            mDataView.RequestClose += mEventHandler;
            mDataView.PropertyChanged += (a, b) =>
            {
            };

            pSplash.statusText.Text = "Looking for amplifiers...";
            // The data context is assigned before Show, so bindings resolve as the window first
            // appears.
            mMainView.DataContext = mDataView;
            mMainView.Show();
            // The view model owns its dialogs with the shown main window. The window's Loaded
            // handler then calls Init, which runs after this method, with both already set.
            mDataView._mainView = mMainView;
            mDataView.ViewWindow = mMainView;
            // Delegates are attached only when an amplifier is already present at this point.
            if (mDataView.CurrentAmplifier != null)
                mDataView.CurrentAmplifier.AttachDelegates();

            // Any exception from closing the splash is swallowed, so startup still finishes with
            // the main window open.
            try
            {
                pSplash.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs for every close of the main window, whether the user started it or the view model's
        /// close request did.
        /// </summary>
        void OnViewClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            mDataView.CloseAmpliferConnection();
        }

        protected void CleanupViewModel()
        {
            mDataView.RequestClose -= mEventHandler;
        }

        protected void CloseMainView()
        {
            mMainView.Close();
        }

        delegate void UpdateTheDevice();
        /// <summary>
        /// Shutdown goes through the application's dispatcher with Invoke, so a caller on another
        /// thread waits until it has run on the UI thread.
        /// </summary>
        private void CloseTheApp()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                delegate()
                                {
                                    Application.Current.Shutdown();
                                }
                            ));
        }
    }
}
