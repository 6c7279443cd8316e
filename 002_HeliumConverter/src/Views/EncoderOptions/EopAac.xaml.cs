/*
 * Code-behind for the AAC options page: the constructor fills a fixed bitrate list, Populate
 * selects the shared AacBitrate, and SaveSettings writes the selection back to the same settings
 * object.
 */
using System.Windows.Controls;
using Helium.Abstractions.Interfaces;
using Helium.Abstractions.Types;
using HeliumAudioConverter.Bootstrapper;

namespace Helium.App.Views.EncoderOptions
{
    /// <summary>
    /// Interaction logic for EopAac.xaml
    /// </summary>
    public partial class EopAac : Page, IEncoderSettingsPage
    {
        public EopAac()
        {
            InitializeComponent();
            BitrateCb.ItemsSource = new[] { 96, 128, 160, 192, 256, 320 };
        }

        public void Populate(ConversionModes mode)
        {
            BitrateCb.SelectedItem = ServiceLocator.Instance.Resolve<IEncoderSettings>().AacBitrate;
        }

        public void SaveSettings()
        {
            // With nothing selected SelectedItem is not an int, so the stored bitrate is kept.
            if (BitrateCb.SelectedItem is int bitrate) {
                ServiceLocator.Instance.Resolve<IEncoderSettings>().AacBitrate = bitrate;
            }
        }
    }
}
