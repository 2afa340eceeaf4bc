/*
 * A window that loads two images and its icon from the PRO.SoundTools assembly resources through
 * pack URIs. When it loads, it hands control to the ViewModel held in DataContext. That
 * DataContext must be assigned before the Loaded event fires.
 */
using RALLAREX.SoundTools.Features.Advanced;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;


namespace RALLAREX.SoundTools.Features.Advanced
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View : Window
    {

        public View()
        {
            InitializeComponent();

            //////Set logos form resources
            var ampImage = new BitmapImage();
            var titleImage = new BitmapImage();
            // UriSource must be set between BeginInit and EndInit, because a BitmapImage cannot be
            // changed after EndInit.
            ampImage.BeginInit();
            titleImage.BeginInit();
            ampImage.UriSource = new Uri("pack://application:,,,/PRO.SoundTools;component/Resources/AmpOn.png");
            titleImage.UriSource = new Uri("pack://application:,,,/PRO.SoundTools;component/Resources/PRO_Configurator_logo_no_PRO.png");
            ampImage.EndInit();
            titleImage.EndInit();
            imageAmp.Source = ampImage;
            imageTitle.Source = titleImage;

            Uri iconUri = new Uri("pack://application:,,,/PRO.SoundTools;component/BlueWindow32x32.ico.", UriKind.RelativeOrAbsolute);

            // BitmapFrame decodes the icon resource into an image source that Window.Icon accepts.
            this.Icon = BitmapFrame.Create(iconUri);
        }

        /// <summary>
        /// The cast throws if DataContext is null or is not the Advanced ViewModel.
        /// </summary>
        private void _ParentView_Loaded(object sender, RoutedEventArgs e)
        {
            ((ViewModel)DataContext).OnViewLoaded();
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
