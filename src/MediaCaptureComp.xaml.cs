/*
 * Lets the user pick a video capture device, preview it, take JPEG photos and record MP4 videos
 * into an output folder, then shows a thumbnail of each capture in a preview grid. The constructor
 * starts resolving the output folder as a pending task and fills the device list. Selecting a
 * device shuts down the previous capture object and initializes a new one with a live preview. The
 * photo and video handlers await the folder task, create files named from the current time, and
 * add a thumbnail once each capture finishes. Recording state is simply whether _currentVideo is
 * non-null, and CapturePhoto and CaptureVideo let a host trigger the same handlers when external
 * control is enabled.
 */
using System;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Input;

namespace MediaCaptureComp
{
    public sealed partial class CameraCapturePage : UserControl, IMediaCapturerClass
    {
        private MediaCapture _mediaCap;
        /// <summary>
        /// Kept as a task so the constructor never waits on the folder lookup; TakeAPhoto and
        /// StartVideoRecording await it, so a bad path only surfaces as an error at capture time,
        /// where the click handlers' catch shows it.
        /// </summary>
        private Task<StorageFolder> _outFolder;
        /// <summary>
        /// Set before recording starts and cleared after it stops; isRecording is derived from it,
        /// so it decides whether the video button starts or stops.
        /// </summary>
        private StorageFile _currentVideo;
        private const StreamingCaptureMode CaptureMode = StreamingCaptureMode.AudioAndVideo;
        /// <summary>
        /// Only when this is true do CapturePhoto and CaptureVideo do anything.
        /// </summary>
        private Boolean _externalControl;
        public Boolean isRecording { get { return _currentVideo != null; } }

        public CameraCapturePage(string outFolder, Boolean ExternalControl)
        {
            _currentVideo = null;
            _externalControl = ExternalControl;
            // A null or empty path falls back to the user's Pictures folder.
            if (outFolder == null || outFolder.Length == 0)
            {
                outFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }
            SetOutputFolder(outFolder);
            this.InitializeComponent();
            // InitUI is async void, so the constructor returns before the device list is filled.
            InitUI();
        }
        private async void InitUI()
        {
            this.btnPhotoCap.Visibility = Visibility.Visible;
            this.btnVideoCap.Visibility = Visibility.Visible;
            this.btnVideoCap_stop.Visibility = Visibility.Collapsed;
            await SetDeviceList();
        }
        private async Task SetDeviceList()
        {
            DeviceInformationCollection videoCaptureDevices = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
            this.lstDevices.ItemsSource = videoCaptureDevices;
            // The first device is selected automatically only when there is at least one device
            // and nothing is selected yet.
            if (this.lstDevices.Items.Count > 0 && this.lstDevices.SelectedIndex < 0)
            {
                this.lstDevices.SelectedIndex = 0;
            }
        }
        private void SetOutputFolder(string outFolder)
        {
            _outFolder = StorageFolder.GetFolderFromPathAsync(outFolder).AsTask();
        }
        private async void NewMediaCap()
        {
            if (lstDevices.SelectedIndex < 0)
            {
                MessBox("No Selected Devices.", "Initialization Error");
                return;
            }
            //Set up stream capture
            _mediaCap = new MediaCapture();
            // The selected item can be cast to DeviceInformation because SetDeviceList bound the
            // list to a DeviceInformationCollection; audio is captured along with video.
            var settings = new MediaCaptureInitializationSettings
            {
                VideoDeviceId = ((DeviceInformation)lstDevices.SelectedItem).Id,
                StreamingCaptureMode = CaptureMode,
                PhotoCaptureSource = PhotoCaptureSource.Auto
            };
            //Now init and display
            try
            {
                await _mediaCap.InitializeAsync(settings);
                // The preview element gets its source on the UI dispatcher before
                // StartPreviewAsync, so the preview has somewhere to render.
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
                                          () => { CaptureElmnt.Source = _mediaCap; });
                await _mediaCap.StartPreviewAsync();
            }
            catch (UnauthorizedAccessException)
            {
                MessBox("Camera is currently used by another application");
                return;
            }
            catch (Exception Exp1)
            {
                MessBox($"Initialization Error : {Exp1.Message}");
                return;
            }
        }
        /// <summary>
        /// Async void, so callers continue without waiting for the dialog; a whitespace-only title
        /// counts as no title.
        /// </summary>
        static private async void MessBox(string content, string title = "")
        {
            var messageDialog = title.Trim().Length == 0 ? 
                                new MessageDialog(content) : 
                                new MessageDialog(content, title);
            await messageDialog.ShowAsync();

        }
        //Actions Buttons 
        private async void ButtonPhoto_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons stay disabled until the capture succeeds or fails, so a video cannot
            // start during a photo capture.
            this.btnPhotoCap.IsEnabled = false;
            this.btnVideoCap.IsEnabled = false;
            try
            {
                await TakeAPhoto();
            }
            catch (Exception Exp1)
            {
                MessBox($"Capture Error : {Exp1.Message}");
            }
            this.btnPhotoCap.IsEnabled = true;
            this.btnVideoCap.IsEnabled = true;
        }
        private async Task TakeAPhoto()
        {
            // The file is named from the current tick count plus ".jpg", for example ticks 1000
            // give "1000.jpg"; GenerateUniqueName adds a suffix if that name already exists.
            var mediaFile = await (await _outFolder).CreateFileAsync(DateTime.Now.Ticks.ToString() + ".jpg", CreationCollisionOption.GenerateUniqueName);
            await _mediaCap.CapturePhotoToStorageFileAsync(ImageEncodingProperties.CreateJpeg(), mediaFile);
            await AddPreview(mediaFile);
        }
        private async Task AddPreview(StorageFile mediaFile, Boolean isVideo = false)
        {
            var img = new Image();
            var bitmapImage = new BitmapImage();
            // Requests a 160-pixel thumbnail; the video or picture mode follows isVideo, and
            // Stretch.None later shows it at its own size.
            var thumb = await mediaFile.GetScaledImageAsThumbnailAsync(isVideo ? ThumbnailMode.VideosView : ThumbnailMode.PicturesView, 160, ThumbnailOptions.ResizeThumbnail);
            await bitmapImage.SetSourceAsync(thumb);
            img.Source = bitmapImage;            
            img.Stretch = Stretch.None;
            var Gd = AddIcon(isVideo, img);
            Gd.HorizontalAlignment = HorizontalAlignment.Left;
            Gd.VerticalAlignment = VerticalAlignment.Top;
            grdPreview.Items.Add(Gd);
        }
        /// <summary>
        /// Stacks the image and a 50x50 symbol in one Grid cell, so the icon overlays the
        /// thumbnail's top-left corner.
        /// </summary>
        static private Grid AddIcon(Boolean isVideo, Image img)
        {
            var Gd = new Grid();
            Gd.Children.Add(img);
            SymbolIcon icon = new SymbolIcon(isVideo ? Symbol.Video : Symbol.Pictures)
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Height = 50,
                Width = 50
            };
            Gd.Children.Add(icon);
            return Gd;
        }
        private async void ButtonVideo_Click(object sender, RoutedEventArgs e)
            {
                // Toggles: a second click stops the recording the first click started; the photo
                // button stays disabled while recording.
                if (isRecording)
                {
                    await StopRecordingVideo();
                    this.btnPhotoCap.IsEnabled = true;
                }
                else
                {
                    this.btnPhotoCap.IsEnabled = false;
                    try
                    {
                        await StartVideoRecording();
                    }
                    catch (Exception Exp1)
                    {
                        MessBox($"Capture Error : {Exp1.Message}");
                        // Clearing the file resets isRecording so the next click starts again, and
                        // the start button hidden by StartVideoRecording is shown again.
                        _currentVideo = null;
                        this.btnVideoCap.Visibility = Visibility.Visible;
                        this.btnPhotoCap.IsEnabled = true;
                    }
                }
            }

        private async Task StopRecordingVideo()
        {
            // The stop button is hidden before awaiting StopRecordAsync so it cannot be clicked a
            // second time while stopping.
            this.btnVideoCap_stop.Visibility = Visibility.Collapsed;
            await _mediaCap.StopRecordAsync();
            this.btnVideoCap.Visibility = Visibility.Visible;
            // The thumbnail is built before _currentVideo is cleared, because AddPreview needs the
            // finished file.
            await AddPreview(_currentVideo, true);
            _currentVideo = null;
        }

        private async Task StartVideoRecording()
        {
            this.btnVideoCap.Visibility = Visibility.Collapsed;
            var mediaFile = await (await _outFolder).CreateFileAsync(DateTime.Now.Ticks.ToString() + ".mp4", CreationCollisionOption.GenerateUniqueName);
            // Assigned before recording starts, so if StartRecordToStorageFileAsync throws, the
            // click handler's catch still sees a file to clear.
            _currentVideo = mediaFile;
            await _mediaCap.StartRecordToStorageFileAsync(MediaEncodingProfile.CreateMp4(VideoEncodingQuality.Auto), mediaFile);
            this.btnVideoCap_stop.Visibility = Visibility.Visible;
        }

        //Control for external control
        public void CapturePhoto()
        {
            if (_externalControl)
            {
                // Null sender and arguments are passed; the handlers never read them.
                ButtonPhoto_Click(null, null);
            }
        }

        public void CaptureVideo()
        {
            if (_externalControl)
            {
                ButtonVideo_Click(null, null);
            }
        }
        
        /// <summary>
        /// Stops any active recording and disposes the capture object; the field itself is not
        /// cleared.
        /// </summary>
        public async void ShutDown()
        {
            var mediaCap = _mediaCap;
            if (mediaCap != null)
            {
                if (isRecording)
                {
                    await StopRecordingVideo();
                    this.btnPhotoCap.IsEnabled = true;
                }
                mediaCap.Dispose();
            }
        }

        private void lstDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both calls are async void and not awaited, so NewMediaCap starts as soon as ShutDown
            // reaches its first await.
            ShutDown();
            NewMediaCap();
        }

        private void grdPreview_ItemClick(object sender, ItemClickEventArgs e)
        {
        }

        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            if (grdPreview.Visibility == Visibility.Visible)
            {
                grdPreview.Visibility = Visibility.Collapsed;
                // Row 1 holds the preview grid; a height of 0 star hides it, while 3 star gives it
                // three shares of the space against the other star rows.
                this.CaptureGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Star);
                btnExpand.Visibility = Visibility.Visible;
                btnCollapse.Visibility = Visibility.Collapsed;
            }
            else
            {
                grdPreview.Visibility = Visibility.Visible;
                this.CaptureGrid.RowDefinitions[1].Height = new GridLength(3, GridUnitType.Star);
                btnExpand.Visibility = Visibility.Collapsed;
                btnCollapse.Visibility = Visibility.Visible;
            }
            // The cursor is reset to an arrow because the button under the pointer has just been
            // swapped for its counterpart.
            UpdateCursor(false);
        }
        private void btn_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            UpdateCursor(true);
        }

        private void btn_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            UpdateCursor();
        }
        private void UpdateCursor(bool showHand = false)
        {
            // The cursor id of 0 is passed alongside a standard cursor type.
            Window.Current.CoreWindow.PointerCursor = new CoreCursor(showHand ? CoreCursorType.Hand : CoreCursorType.Arrow, 0);                       
        }
    }
}
