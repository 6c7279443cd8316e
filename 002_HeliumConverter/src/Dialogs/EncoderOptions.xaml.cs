/*
 * Hosts one encoder's option page in a frame for a chosen conversion mode, loads the shared
 * encoder settings from a file before that page is filled, and writes them back when the user
 * confirms. Populate must run before saving, since it records the target filename and navigates
 * the frame to the page whose SaveSettings is later called. The page objects live as long as the
 * window, so repeated Populate calls reuse the same instances.
 */
using System.Windows;
using Helium.Abstractions.Interfaces;
using Helium.Abstractions.Types;
using Helium.App.UserControls;
using Helium.App.Views.EncoderOptions;
using HeliumAudioConverter.Bootstrapper;
using HeliumAudioConverter.Classes;
using HeliumAudioConverter.Helpers;
using Telerik.Windows.Controls;

namespace Helium.App.Dialogs
{
    /// <summary>
    /// Interaction logic for EncoderOptions.xaml
    /// </summary>
    public partial class EncoderOptions: ImBaseWindow
    {
        /// <summary>
        /// Aac, M4a and Mp4 use the same page type but each has its own instance; each instance is
        /// told which mode it serves through Populate(mode).
        /// </summary>
        private readonly EopAac aac = new EopAac();
        private readonly EopAac m4a = new EopAac();
        private readonly EopAac mp4 = new EopAac();
        private readonly EopWavPack wavPack = new EopWavPack();
        private readonly EopWma wma = new EopWma();
        private readonly EopMp3 mp3 = new EopMp3();
        private readonly EopOgg ogg = new EopOgg();
        private readonly EopFlac flac = new EopFlac();
        private string _activeFilename;

        public EncoderOptions()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            Frame.NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden;
        }


        /// <summary>
        /// Settings are loaded into the shared IEncoderSettings service first, so the page's
        /// Populate sees the values read from activeFilename. A mode outside the eight listed cases
        /// leaves the frame unchanged. syncMode reaches only the Flac, Mp3, Ogg and WavPack pages.
        /// </summary>
        public void Populate(ConversionModes mode, string activeFilename, bool syncMode = false)
        {
            _activeFilename = activeFilename;

            ServiceLocator.Instance.Resolve<IEncoderSettings>().LoadSettings(activeFilename);

            // The translation decides word order in the title, e.g. "yes" gives "options Mp3",
            // anything else gives "Mp3 options", using the translated word for options.
            if (TranslationHelper.GetString("ReversedTitleOptions", StringCasing.Normal) == "yes") {
                TypeTb.Text = $"{TranslationHelper.GetString("options", StringCasing.Normal)} {mode}";
            }
            else {
                TypeTb.Text = $"{mode} {TranslationHelper.GetString("options", StringCasing.Normal)}";
            }

            switch (mode) {
                case ConversionModes.Flac:
                    flac.Populate(syncMode);
                    Frame.NavigationService.Navigate(flac);
                    break;
                case ConversionModes.Mp3:
                    mp3.Populate(syncMode);
                    Frame.NavigationService.Navigate(mp3);
                    break;
                case ConversionModes.Ogg:
                    ogg.Populate(syncMode);
                    Frame.NavigationService.Navigate(ogg);
                    break;
                case ConversionModes.Wma:
                    wma.Populate();
                    Frame.NavigationService.Navigate(wma);
                    break;
                case ConversionModes.Aac:
                    aac.Populate(mode);
                    Frame.NavigationService.Navigate(aac);
                    break;
                case ConversionModes.WavPack:
                    wavPack.Populate(syncMode);
                    Frame.NavigationService.Navigate(wavPack);
                    break;
                case ConversionModes.M4a:
                    m4a.Populate(mode);
                    Frame.NavigationService.Navigate(m4a);
                    break;
                case ConversionModes.Mp4:
                    mp4.Populate(mode);
                    Frame.NavigationService.Navigate(mp4);
                    break;
            }
        }

        /// <summary>
        /// Saving has two stages: the current page first copies its controls into the shared
        /// settings, then the service writes them to filename. If the first stage throws, the
        /// method returns before writing, so the file is not written from a page that failed to
        /// save. The cast throws if the frame holds no IEncoderSettingsPage.
        /// </summary>
        public void SaveSettings(string filename)
        {
            try {
                ((IEncoderSettingsPage)Frame.NavigationService.Content).SaveSettings();
            }
            catch {
                MessageBox.Show("Unable to save settings");
                return;
            }

            try {
                ServiceLocator.Instance.Resolve<IEncoderSettings>().SaveSettings(filename);
            }
            catch {
                MessageBox.Show("Unable to save settings");
            }
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_activeFilename)) {
                MessageBox.Show("Unable to save settings");
            }
            else {
                SaveSettings(_activeFilename);
            }
            // The window closes whether or not saving succeeded.
            Close();
        }
    }
}
