using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MediaCaptureComp;
using Windows.Devices.Enumeration;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Xunit;

public class CameraCapturePageTests : IDisposable
{
    /// <summary>
    /// Each test gets its own instance and so its own folder, which Dispose deletes with everything
    /// in it.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private readonly StringWriter _shown = new();

    public CameraCapturePageTests() => Console.SetOut(_shown);

    public void Dispose() => Directory.Delete(_folder, true);

    private CameraCapturePage Open(bool externalControl, params string[] cameras)
    {
        DeviceInformation.VideoCaptureDevices.Clear();
        // New GUID ids keep these cameras distinct from cameras still held in the static
        // HeldDevices by pages of earlier tests.
        DeviceInformation.VideoCaptureDevices.AddRange(cameras.Select(n => new DeviceInformation { Id = Guid.NewGuid().ToString(), Name = n }));
        return new CameraCapturePage(_folder, externalControl);
    }

    /// <summary>
    /// The fields exist because LoadComponent fills each x:Name field of the page, and a misspelt
    /// name fails here with a null reference.
    /// </summary>
    private static T Get<T>(CameraCapturePage page, string name) => (T)typeof(CameraCapturePage).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);

    private static void Click(CameraCapturePage page, string name) => Get<Button>(page, name).Click(null, new RoutedEventArgs());

    /// <summary>
    /// A tile is a Grid whose first child is an Image and second a SymbolIcon; a tile whose Image
    /// has no source yields default(Symbol), which is Symbol.Pictures.
    /// </summary>
    private static Symbol[] Tiles(CameraCapturePage page) => Get<GridView>(page, "grdPreview").Items.Cast<Grid>().Select(g => g.Children[0] is Image { Source: not null } ? ((SymbolIcon)g.Children[1]).Symbol : default).ToArray();

    private string[] Files(string pattern) => Directory.GetFiles(_folder, pattern);

    [Fact]
    public void OpensOnTheCamerasAndPreviewsTheFirst()
    {
        var page = Open(false, "Front", "Back");
        var devices = Get<ComboBox>(page, "lstDevices");
        Assert.Equal(new[] { "Front", "Back" }, devices.Items.Cast<DeviceInformation>().Select(d => d.Name));
        Assert.Equal(0, devices.SelectedIndex);
        Assert.NotNull(Get<CaptureElement>(page, "CaptureElmnt").Source);
    }

    [Fact]
    public void PhotoByClickAndByExternalControl()
    {
        var page = Open(true, "Front");
        Click(page, "btnPhotoCap");
        page.CapturePhoto();
        // Both photos can get the same number-only name, so CreateFileAsync renames the second
        // one, for example 123.jpg and then 123 (2).jpg.
        Assert.All(Files("*"), f => Assert.Matches(@"^\d+( \(2\))?\.jpg$", Path.GetFileName(f)));
        Assert.Equal(2, Files("*").Length);
        Assert.Equal(new[] { Symbol.Pictures, Symbol.Pictures }, Tiles(page));
        Assert.True(Get<Button>(page, "btnPhotoCap").IsEnabled && Get<Button>(page, "btnVideoCap").IsEnabled);
    }

    [Fact]
    public void VideoByClickAndByExternalControl()
    {
        var page = Open(true, "Front");
        object State() => (page.isRecording, Get<Button>(page, "btnVideoCap").Visibility, Get<Button>(page, "btnVideoCap_stop").Visibility, Get<Button>(page, "btnPhotoCap").IsEnabled);
        Click(page, "btnVideoCap");
        Assert.Equal((true, Visibility.Collapsed, Visibility.Visible, false), State());
        Click(page, "btnVideoCap_stop");
        Assert.Equal((false, Visibility.Visible, Visibility.Collapsed, true), State());
        page.CaptureVideo();
        Assert.True(page.isRecording);
        page.CaptureVideo();
        Assert.Equal(2, Files("*.mp4").Length);
        Assert.Equal(new[] { Symbol.Video, Symbol.Video }, Tiles(page));
    }

    [Fact]
    public void WithoutExternalControlTheHostCannotCapture()
    {
        var page = Open(false, "Front");
        page.CapturePhoto();
        page.CaptureVideo();
        Assert.False(page.isRecording);
        Assert.Empty(Files("*"));
    }

    [Fact]
    public void ShutDownKeepsTheRecordingAndFreesTheCamera()
    {
        var page = Open(true, "Front");
        page.CaptureVideo();
        page.ShutDown();
        Assert.False(page.isRecording);
        Assert.NotEmpty(File.ReadAllBytes(Files("*.mp4").Single()));
        Assert.Equal(new[] { Symbol.Video }, Tiles(page));
        // This second page holds the same single camera, so it gets a preview only if ShutDown
        // released the camera from HeldDevices.
        Assert.NotNull(Get<CaptureElement>(new CameraCapturePage(_folder, false), "CaptureElmnt").Source);
    }

    [Fact]
    public void NoOutputFolderMeansThePicturesFolder()
    {
        var home = Environment.GetEnvironmentVariable("HOME");
        // The page is expected to find the Pictures folder under HOME, so HOME points into the
        // temporary folder for this test.
        Environment.SetEnvironmentVariable("HOME", _folder);
        var pictures = Directory.CreateDirectory(Path.Combine(_folder, "Pictures")).FullName;
        // Shutting down the page opened here frees its camera, which the two pages below then use.
        Open(false, "Front").ShutDown();
        foreach (var outFolder in new[] { null, "" })
        {
            var page = new CameraCapturePage(outFolder, true);
            page.CapturePhoto();
            page.ShutDown();
        }
        Environment.SetEnvironmentVariable("HOME", home);
        Assert.Equal(2, Directory.GetFiles(pictures, "*.jpg").Length);
    }

    [Fact]
    public void ChoosingAnotherCameraFreesTheFirstAndPreviewsTheOther()
    {
        var page = Open(false, "Front", "Back");
        Get<ComboBox>(page, "lstDevices").SelectedIndex = 1;
        var other = new CameraCapturePage(_folder, false);
        Assert.NotNull(Get<CaptureElement>(other, "CaptureElmnt").Source);
        // Back is still held by the first page, so InitializeAsync throws
        // UnauthorizedAccessException and the page shows it.
        Get<ComboBox>(other, "lstDevices").SelectedIndex = 1;
        Assert.Contains("Camera is currently used by another application", _shown.ToString());
    }

    [Fact]
    public void PreviewStripCollapsesAndExpandsAndTheCursorIsAHandOverTheButtons()
    {
        var page = Open(false, "Front");
        CoreCursorType Cursor() => Window.Current.CoreWindow.PointerCursor.Type;
        foreach (var name in new[] { "btnCollapse", "btnExpand", "btnPhotoCap", "btnVideoCap", "btnVideoCap_stop" })
        {
            Get<Button>(page, name).PointerEntered(null, null);
            Assert.Equal(CoreCursorType.Hand, Cursor());
            Get<Button>(page, name).PointerExited(null, null);
            Assert.Equal(CoreCursorType.Arrow, Cursor());
        }
        // Collapse sets the preview row to 0 stars and Expand to 3; the clicked button hides and
        // the other shows, and the cursor turns back to Arrow although the pointer never left.
        foreach (var (click, stars, strip, other) in new[] { ("btnCollapse", 0, Visibility.Collapsed, "btnExpand"), ("btnExpand", 3, Visibility.Visible, "btnCollapse") })
        {
            Get<Button>(page, click).PointerEntered(null, null);
            Click(page, click);
            Assert.Equal((CoreCursorType.Arrow, new GridLength(stars, GridUnitType.Star), strip, Visibility.Collapsed, Visibility.Visible),
                (Cursor(), Get<Grid>(page, "CaptureGrid").RowDefinitions[1].Height, Get<GridView>(page, "grdPreview").Visibility, Get<Button>(page, click).Visibility, Get<Button>(page, other).Visibility));
        }
    }

    [Fact]
    public void CameraErrorsAreShown()
    {
        var page = Open(false, "Front", "Back");
        var devices = Get<ComboBox>(page, "lstDevices");
        devices.SelectedIndex = -1;
        Assert.Contains("[Initialization Error] No Selected Devices.", _shown.ToString());
        DeviceInformation.VideoCaptureDevices.RemoveAt(1);
        devices.SelectedIndex = 1;
        Assert.Contains("Initialization Error : No camera has the id", _shown.ToString());
        Click(page, "btnPhotoCap");
        Click(page, "btnVideoCap");
        // The folder under gone is never created, so GetFolderFromPathAsync throws
        // FileNotFoundException when the photo is saved.
        Click(new CameraCapturePage(_folder + "/gone", false), "btnPhotoCap");
        Assert.Equal((false, Visibility.Visible, true), (page.isRecording, Get<Button>(page, "btnVideoCap").Visibility, Get<Button>(page, "btnPhotoCap").IsEnabled));
        Assert.Contains("Capture Error : No folder", _shown.ToString());
    }
}
