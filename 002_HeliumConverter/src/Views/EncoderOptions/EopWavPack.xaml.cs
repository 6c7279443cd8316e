/*
 * Code-behind for the WavPack options page: Populate sets the LevelSl slider from the shared
 * WavPackCompressionLevel, and SaveSettings stores it truncated to an int.
 */
using System.Windows.Controls;
using Helium.Abstractions.Interfaces;
using HeliumAudioConverter.Bootstrapper;

namespace Helium.App.Views.EncoderOptions
{
    /// <summary>
    /// Interaction logic for EopWavPack.xaml
    /// </summary>
    public partial class EopWavPack : Page, IEncoderSettingsPage
    {
        public EopWavPack()
        {
            InitializeComponent();
        }

        public void Populate(bool syncMode)
        {
            LevelSl.Value = ServiceLocator.Instance.Resolve<IEncoderSettings>().WavPackCompressionLevel;
        }

        public void SaveSettings()
        {
            ServiceLocator.Instance.Resolve<IEncoderSettings>().WavPackCompressionLevel = (int)LevelSl.Value;
        }
    }
}
