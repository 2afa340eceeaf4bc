/*
 * Sets up an about dialog. The constructor loads a packed splash image, fills in the company text
 * and hyperlink, pins several elements with fixed bottom margins, and fills two version text
 * blocks from the Version and LibVersion properties. Version reads the file version of the
 * executing assembly. LibVersion asks Library for the locally installed library version. Clicking
 * the hyperlink opens its target through the shell, and the close button closes the window.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries;

namespace RALLAREX.SoundTools.Design.UserControls
{
	public partial class SoundToolsAbout : Window
	{
		public SoundToolsAbout()
		{
			InitializeComponent();
            Char c = (Char)169;
            
		    // A BitmapImage only applies properties such as UriSource that are set between
		    // BeginInit and EndInit.
		    BitmapImage bmimage = new BitmapImage();
            bmimage.BeginInit();
            bmimage.UriSource = new System.Uri("pack://application:,,,/PRO.SoundTools;component/Resources/PRO_Configurator_splash.png");
            bmimage.EndInit();
            image1.Source = bmimage;

		    companyInfoText.Text = c + " 2019-2020 Example Company, LLC\nTel: 555-010-0199";
            companyHyperLinkText.Text = "www.company.example";
            companyHyperLink.NavigateUri = new System.Uri("http://www.company.example");
            applicationVersionNumber.Margin = new Thickness(0, 0, 0, 232);

            applicationVersionNumber.Margin = new Thickness(0, 0, 0, 232);
            buttonClose.Margin = new Thickness(0, 0, 0, 83);
            hyperLinkBlock.Margin = new Thickness(0, 0, 0, 48);
            companyInfoText.Margin = new Thickness(0, 0, 0, 129);


            applicationVersionNumber.Text = Version;

            speakerLibVersion.Text = LibVersion;
		}

        private string Version
		{
			get
			{
				var assemblyInfo = Assembly.GetExecutingAssembly();
				var versionInfo = FileVersionInfo.GetVersionInfo(assemblyInfo.Location);

				return string.Format("Application Version: v{0}.{1}.{2}", versionInfo.FileMajorPart, versionInfo.FileMinorPart, versionInfo.FileBuildPart);
			}
		}

        private string LibVersion
        {
            get
            {
                LibraryVersionInformation info =  Library.GetLocalVersion();
                // When no local library version is found, the text block is left blank instead of
                // showing a version.
                if (info == null)
                {
                    return "";
                }

                return string.Format("Speaker Program Library Version: v{0}", info.Version);
            }
        }
		private void buttonClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			// A sender that is not a Hyperlink is ignored.
			var link = sender as System.Windows.Documents.Hyperlink;
            // With UseShellExecute set, the operating system hands the URL to its registered
            // handler instead of trying to run it as an executable.
            if (link != null)
                Process.Start(new ProcessStartInfo(link.NavigateUri.ToString()) { UseShellExecute = true });
		}
	}
}
