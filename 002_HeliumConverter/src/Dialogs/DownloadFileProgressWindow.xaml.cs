/*
 * Downloads the file at DownloadUrl into the app's temp folder while a modal progress bar tracks
 * it, then closes itself. The caller sets DownloadUrl before showing the window and reads
 * LocalFilename afterwards: it holds the downloaded path on success and is set to empty on
 * failure.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using HeliumAudioConverter.Helpers;
using Telerik.Windows.Controls;

namespace Helium.App.Dialogs
{
    /// <summary>
    /// Interaction logic for DownloadFileProgressWindow.xaml
    /// </summary>
    public partial class DownloadFileProgressWindow : RadWindow
    {
        public DownloadFileProgressWindow()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
        }

        public string DownloadUrl { get; set; }


        public string LocalFilename { get; set; }


        /// <summary>
        /// Runs on load, so DownloadUrl must already be set. The local name is the URL's last path
        /// segment, e.g. a URL ending in /cover.jpg gives TempPath\cover.jpg.
        /// </summary>
        private async void DownloadFileProgressWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            WebClient wc = new WebClient();
            wc.DownloadProgressChanged += (o, args) =>
            {
                ProgressBar.Value = args.ProgressPercentage;
            };

            wc.DownloadFileCompleted += (o, args) =>
            {
                Close();
            };

            LocalFilename = Path.Combine(HacGlobal.Instance.TempPath, Path.GetFileName(DownloadUrl));

            // A leftover file of the same name is removed first; a failed delete is ignored.
            if (File.Exists(LocalFilename)) {
                try {
                    File.Delete(LocalFilename);
                }
                catch {
                }
            }

            try {
                await wc.DownloadFileTaskAsync(new Uri(DownloadUrl), LocalFilename);
            }
            catch {
                // An empty name tells the caller that nothing usable was downloaded.
                LocalFilename = string.Empty;
                MessageBox.Show("Could not download update, try again later.");
            }
            finally {
                wc.Dispose();
            }
        }
    }
}
