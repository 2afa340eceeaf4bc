/*
 * Splash window that shows the running assembly's file version as "v{major}.{minor}" in its
 * version text once its XAML components are built.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace RALLAREX.SoundTools.Design.UserControls
{
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            InitializeComponent();
            versionNumberText.Text = Version;
        }

        private string Version
        {
            get
            {
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                var myFileVersionInfo = FileVersionInfo.GetVersionInfo(executingAssembly.Location);
                return string.Format("v{0}.{1}", myFileVersionInfo.FileMajorPart, myFileVersionInfo.FileMinorPart);
            }
        }
    }
}
