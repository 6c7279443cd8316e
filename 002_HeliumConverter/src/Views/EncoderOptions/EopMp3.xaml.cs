/*
 * Code-behind for the MP3 options page: the constructor fills a fixed bitrate list, Populate
 * selects the shared Mp3Bitrate, and SaveSettings writes the chosen item back.
 */
using System.Windows.Controls;
using Helium.Abstractions.Interfaces;
using HeliumAudioConverter.Bootstrapper;

namespace Helium.App.Views.EncoderOptions
{
    /// <summary>
    /// Interaction logic for EopMp3.xaml
    /// </summary>
    public partial class EopMp3 : Page, IEncoderSettingsPage
    {
        public EopMp3()
        {
            InitializeComponent();
            BitrateCb.ItemsSource = new[] { 128, 160, 192, 256, 320 };
        }

        public void Populate(bool syncMode)
        {
            BitrateCb.SelectedItem = ServiceLocator.Instance.Resolve<IEncoderSettings>().Mp3Bitrate;
        }

        public void SaveSettings()
        {
            // When no item is selected the stored bitrate stays as it was.
            if (BitrateCb.SelectedItem is int bitrate) {
                ServiceLocator.Instance.Resolve<IEncoderSettings>().Mp3Bitrate = bitrate;
            }
        }
    }
}
