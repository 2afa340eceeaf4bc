using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Diagnostics;

namespace PRO.SoundTools.Design.UserControls
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen
    {
        public SplashScreen()
        {
            InitializeComponent();
            this.versionNumberText.Text = Version;
        }

        /// <summary>
        /// Shows only the major and minor parts; a file version with major 2 and minor 3 shows as
        /// "v2.3".
        /// </summary>
        private string Version
        {
            get
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                // Read from the executing assembly's file on disk.
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(asm.Location);

                //HACK - for our purposes if drop the third minor number
                return string.Format("v{0}.{1}", fvi.FileMajorPart, fvi.FileMinorPart);
            }
        }
    }
}
