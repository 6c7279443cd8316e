/*
 * View models for editing a file's embedded pictures: EditApicVm keeps a list of EditApicItem
 * rows, each backed by an image file on disk, and offers commands to add, paste, download, edit,
 * view, export and remove them. Populate fills the list from picture frames, writing a frame to
 * disk when it has no existing local file, and reads each image's pixel size. Pictures added
 * through the commands are first copied or written into the temp folder, so ClearPictures, which
 * deletes each row's file, does not remove the user's chosen originals. Images that fail to decode
 * are skipped without a message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media.Imaging;
using Helium.App.Dialogs;
using HeliumAudioConverter.Helpers;
using Telerik.Windows.Controls;
using ZalreLia.Abstractions.Helpers;
using ZalreLia.Abstractions.Types;

namespace Helium.App.Features.Editing
{
    /// <summary>
    /// One picture row. Width and Height are set once before the row is added and raise no change
    /// notifications, so PictureSize is built from them as read, e.g. 600 and 400 give "600*400
    /// pixels".
    /// </summary>
    public class EditApicItem : ViewModelBase
    {
        #region Variables

        private string filename;
        private string description;
        private IMPictureTypes pictureType;
        private string pictureTypeString;

        #endregion

        #region Properties

        public string Filename {
            get => filename;
            set {
                filename = value;
                OnPropertyChanged(()=>Filename);
            }
        }

        public string Description {
            get => description;
            set {
                description = value;
                OnPropertyChanged(()=>Description);
            }
        }

        /// <summary>
        /// Setting the type also refreshes its display name through PictureTypeString, so bindings
        /// to either stay in step.
        /// </summary>
        public IMPictureTypes PictureType {
            get => pictureType;
            set {
                pictureType = value;
                PictureTypeString = TagHelpers.PictureTypeDisplayName(pictureType);
                OnPropertyChanged(()=>PictureType);
            }
        }

        public string PictureTypeString {
            get => pictureTypeString;
            set {
                pictureTypeString = value;
                OnPropertyChanged(()=>PictureTypeString);
            }
        }

        public int Width { get; set; }
        public int Height { get; set; }

        public string PictureSize {
            get {
                return $"{Width}*{Height} pixels";
            }
        }
        #endregion
    }


    public class EditApicVm : ViewModelBase
    {
        #region Variables
        private string _sourceFile;
        private string _album;
        private string _artist;
        private AudioFileTypes _fileType;
        private ObservableCollection<EditApicItem> pictures = new ObservableCollection<EditApicItem>();
        private EditApicItem _selectedItem;
        #endregion

        #region Constructors
        public EditApicVm()
        {
            AddPictureCommand = new RelayCommand(addPictureExecute);
            // Edit, delete, save and view require a selected row; add, paste and download are
            // given no condition.
            EditPictureCommand = new RelayCommand(editPictureExecute, () => SelectedItem != null);
            DeletePictureCommand = new RelayCommand(deletePictureExecute, () => SelectedItem != null);
            SavePictureCommand = new RelayCommand(savePictureExecute, () => SelectedItem != null);
            ViewOriginalCommand = new RelayCommand(
                o =>
                {
                    GeneralAppHelpers.OpenDefaultApp(SelectedItem.Filename);
                }, () => SelectedItem != null);
            PastePictureCommand = new RelayCommand(pastePictureExecute);
            DownloadPictureCommand = new RelayCommand(downloadPictureExecute);
        }

        #endregion

        #region Properties

        public ObservableCollection<EditApicItem> Pictures {
            get => pictures;
            set {
                pictures = value;
                OnPropertyChanged(() => Pictures);
            }
        }

        public RelayCommand AddPictureCommand { get; }
        public RelayCommand EditPictureCommand { get; }
        public RelayCommand PastePictureCommand { get; }
        public RelayCommand DeletePictureCommand { get; }
        public RelayCommand ViewOriginalCommand { get; }
        public RelayCommand SavePictureCommand { get; }
        public RelayCommand DownloadPictureCommand { get; }

        public EditApicItem SelectedItem {
            get => _selectedItem;
            set {
                _selectedItem = value;
                OnPropertyChanged(()=>SelectedItem);
            }
        }
        /// <summary>
        /// Plain property with no notification; deletion removes by this index rather than by
        /// SelectedItem, so both must refer to the same row.
        /// </summary>
        public int SelectedIndex { get; set; }
        #endregion

        #region Functions
        /// <summary>
        /// Deletes the file behind each row, ignoring IO errors, but leaves the rows in the list;
        /// Populate empties the list right after calling this.
        /// </summary>
        public void ClearPictures()
        {
            if (pictures != null) {
                foreach (EditApicItem apicFile in pictures) {
                    if (File.Exists(apicFile.Filename)) {
                        try {
                            File.Delete(apicFile.Filename);
                        }
                        catch (IOException) {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: the old rows' files are deleted before the list is cleared, because
        /// afterwards their paths are gone. A null frame list leaves an empty list.
        /// </summary>
        public void Populate(List<IMPictureFrame> frames, AudioFileTypes fileType, string sourceFile, string album,
            string artist)
        {
            _album = album;
            _artist = artist;

            ClearPictures();
            _fileType = fileType;
            _sourceFile = sourceFile;
            Pictures.Clear();
            if (frames == null) {
                return;
            }

            foreach (var frame in frames)
            {
                try {
                    EditApicItem vm = new EditApicItem();
                    if (File.Exists(frame.LocalFile)) {
                        vm.Filename = frame.LocalFile;
                    } else {
                        // A frame without an existing local file is written out by SaveToFile, and
                        // the returned path backs the row.
                        vm.Filename = frame.SaveToFile("");
                    }

                    vm.Description = frame.Description;

                    // A failing PictureType read falls back to Other instead of dropping the
                    // picture.
                    try {
                        vm.PictureType = frame.PictureType;
                    }
                    catch {
                        vm.PictureType = IMPictureTypes.Other;
                    }

                    // OnLoad caches the decoded image in memory when it is created, and
                    // DelayCreation defers decoding until PixelWidth is read.
                    BitmapFrame bitmapFrame =
                        BitmapFrame.Create(new Uri(vm.Filename), BitmapCreateOptions.DelayCreation,
                            BitmapCacheOption.OnLoad);

                    vm.Width = bitmapFrame.PixelWidth;
                    vm.Height = bitmapFrame.PixelHeight;

                    // The row is added last, so any of the caught errors below leaves no partial
                    // row; other exception types propagate to the caller.
                    pictures.Add(vm);
                }
                catch (FileFormatException) { }
                catch (NotSupportedException) { }
                catch (UriFormatException) { }
            }
        }

        /// <summary>
        /// Callers here pass files in the temp folder, which matters because ClearPictures later
        /// deletes each row's file. New pictures start with a placeholder description and type
        /// Other.
        /// </summary>
        public void AddPictureFromFile(string filename)
        {
            EditApicItem vm = new EditApicItem();
            vm.Description = "No description";
            vm.Filename = filename;
            vm.PictureType = IMPictureTypes.Other;

            try {
                BitmapFrame bitmapFrame =
                    BitmapFrame.Create(new Uri(vm.Filename), BitmapCreateOptions.DelayCreation, BitmapCacheOption.OnLoad);

                vm.Width = bitmapFrame.PixelWidth;
                vm.Height = bitmapFrame.PixelHeight;

                pictures.Add(vm);
                OnPropertyChanged(()=>Pictures);
            }
            catch (FileFormatException) { }
            catch (NotSupportedException) { }
            catch (UriFormatException) { }
        }
        #endregion

        private void addPictureExecute(object param)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog {
                Filter = "Pictures|*.jpg;*.jpeg;*.png;*.bmp;*.gif",
                Multiselect = true
            };
            if (dialog.ShowDialog() != true) {
                return;
            }

            foreach (string file in dialog.FileNames) {
                // Each chosen file is copied under a fresh GUID name keeping its extension, e.g.
                // photo.png becomes <guid>.png in the temp folder, so repeated additions of the
                // same file do not collide.
                string copy = Path.Combine(HacGlobal.Instance.TempPath, Guid.NewGuid() + Path.GetExtension(file));
                File.Copy(file, copy);
                AddPictureFromFile(copy);
            }
        }

        private void editPictureExecute(object param)
        {
            // Opens the image with the shell's edit verb for its type; changes land in the file
            // backing the row. Only the process handle is disposed, not the editor.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(SelectedItem.Filename) {
                Verb = "edit",
                UseShellExecute = true
            })?.Dispose();
        }

        private void deletePictureExecute(object param)
        {
            // Removes only the row; its file stays on disk until ClearPictures runs.
            pictures.RemoveAt(SelectedIndex);
            SelectedIndex = -1;

        }

        private void savePictureExecute(object param)
        {
            // Export keeps the source format: the default extension and filter come from the row's
            // file, and an existing target is overwritten.
            string extension = Path.GetExtension(SelectedItem.Filename);
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog {
                DefaultExt = extension,
                Filter = $"*{extension}|*{extension}"
            };
            if (dialog.ShowDialog() == true) {
                File.Copy(SelectedItem.Filename, dialog.FileName, true);
            }
        }

        private void pastePictureExecute(object param)
        {
            if (!System.Windows.Clipboard.ContainsImage()) {
                return;
            }

            // Clipboard images are re-encoded to PNG under a new GUID name in the temp folder.
            string filename = Path.Combine(HacGlobal.Instance.TempPath, Guid.NewGuid() + ".png");
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(System.Windows.Clipboard.GetImage()));
            using (FileStream stream = new FileStream(filename, FileMode.Create)) {
                encoder.Save(stream);
            }

            AddPictureFromFile(filename);
        }

        private void downloadPictureExecute(object param)
        {
            // The clipboard text is used as the URL; the modal window downloads it and leaves
            // LocalFilename empty on failure, in which case nothing is added.
            DownloadFileProgressWindow window = new DownloadFileProgressWindow {
                DownloadUrl = System.Windows.Clipboard.GetText()
            };
            window.ShowDialog();
            if (!string.IsNullOrEmpty(window.LocalFilename)) {
                AddPictureFromFile(window.LocalFilename);
            }
        }


    }
}
