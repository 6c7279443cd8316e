/*
 * Code-behind for the FLAC options page: Populate moves the LevelSl slider to the shared
 * FlacCompressionLevel, and SaveSettings stores the slider back.
 */
using System.Windows.Controls;
using Helium.Abstractions.Interfaces;
using HeliumAudioConverter.Bootstrapper;

namespace Helium.App.Views.EncoderOptions
{
    /// <summary>
    /// Interaction logic for EopFlac.xaml
    /// </summary>
    public partial class EopFlac : Page, IEncoderSettingsPage
    {
        public EopFlac()
        {
            InitializeComponent();
        }

        public void Populate(bool syncMode)
        {
            LevelSl.Value = ServiceLocator.Instance.Resolve<IEncoderSettings>().FlacCompressionLevel;
        }

        public void SaveSettings()
        {
            // The cast truncates, so a slider at 5.7 saves 5.
            ServiceLocator.Instance.Resolve<IEncoderSettings>().FlacCompressionLevel = (int)LevelSl.Value;
        }
    }
}
