/*
 * Code-behind for the WMA options page: the constructor fills a fixed bitrate list, Populate
 * selects the shared WmaBitrate, and SaveSettings writes the selected item back.
 */
using System.Windows.Controls;
using Helium.Abstractions.Interfaces;
using HeliumAudioConverter.Bootstrapper;

namespace Helium.App.Views.EncoderOptions
{
    /// <summary>
    /// Interaction logic for EopWma.xaml
    /// </summary>
    public partial class EopWma : Page, IEncoderSettingsPage
    {
        public EopWma()
        {
            InitializeComponent();
            BitrateCb.ItemsSource = new[] { 64, 96, 128, 160, 192, 256, 320 };
        }

        public void Populate()
        {
            BitrateCb.SelectedItem = ServiceLocator.Instance.Resolve<IEncoderSettings>().WmaBitrate;
        }

        public void SaveSettings()
        {
            // A missing selection leaves the stored bitrate unchanged.
            if (BitrateCb.SelectedItem is int bitrate) {
                ServiceLocator.Instance.Resolve<IEncoderSettings>().WmaBitrate = bitrate;
            }
        }
    }
}
