/*
 * Fills an about window once, in the constructor, with the application version from the executing
 * assembly's file and the local library version from Library.GetLocalVersion. Hyperlinks open
 * their target through the shell, and the close button closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Reflection;
using System.Diagnostics;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries;
using RALBEVAN.RENNEDOR.Library_Objects;

namespace RALLAREX.SoundTools.Design.UserControls
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();

            applicationVersionNumber.Text = this.Version;

            speakerLibVersion.Text = this.LibVersion;
        }

        private string Version
        {
            get
            {
                Assembly assembly = Assembly.GetExecutingAssembly();

                FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);

                return string.Format("Application Version: v{0}.{1}", fileVersion.FileMajorPart, fileVersion.FileMinorPart);
            }
        }

        private string LibVersion
        {
            get
            {
                LibraryVersionInformation version = Library.GetLocalVersion();

                // With no local version information the field is left blank instead of showing a
                // label without a number.
                if (version == null)
                    return "";

                return string.Format("Speaker Program Library Version: v{0}", version.Version);
            }
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink hL = sender as Hyperlink;
            if (hL != null)
            {
                // UseShellExecute lets the operating system open the URI with its default handler;
                // without it Process.Start would try to run the URI as a program.
                Process.Start(new ProcessStartInfo(hL.NavigateUri.ToString()) { UseShellExecute = true });
            }

        }
    }
}
