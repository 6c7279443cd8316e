/*
 * Code-behind for the Ogg options page: Populate sets the LevelSl slider from the shared
 * OggQuality, and SaveSettings stores the slider value truncated to an int.
 */
using System.Windows.Controls;
using Helium.Abstractions.Interfaces;
using HeliumAudioConverter.Bootstrapper;

namespace Helium.App.Views.EncoderOptions
{
    /// <summary>
    /// Interaction logic for EopOgg.xaml
    /// </summary>
    public partial class EopOgg : Page, IEncoderSettingsPage
    {
        public EopOgg()
        {
            InitializeComponent();
        }

        public void Populate(bool syncMode)
        {
            LevelSl.Value = ServiceLocator.Instance.Resolve<IEncoderSettings>().OggQuality;
        }

        public void SaveSettings()
        {
            ServiceLocator.Instance.Resolve<IEncoderSettings>().OggQuality = (int)LevelSl.Value;
        }
    }
}
