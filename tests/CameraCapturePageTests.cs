using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MediaCaptureComp;
using Windows.Devices.Enumeration;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Xunit;

public class CameraCapturePageTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private CameraCapturePage Open(bool externalControl, params string[] cameras)
    {
        DeviceInformation.VideoCaptureDevices.Clear();
        DeviceInformation.VideoCaptureDevices.AddRange(cameras.Select(n => new DeviceInformation { Id = Guid.NewGuid().ToString(), Name = n }));
        return new CameraCapturePage(_folder, externalControl);
    }

    private static T Get<T>(CameraCapturePage page, string name) => (T)typeof(CameraCapturePage).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);

    [Fact]
    public void OpensOnTheCamerasAndPreviewsTheFirst()
    {
        var page = Open(false, "Front", "Back");
        var devices = Get<ComboBox>(page, "lstDevices");
        Assert.Equal(new[] { "Front", "Back" }, devices.Items.Cast<DeviceInformation>().Select(d => d.Name));
        Assert.Equal(0, devices.SelectedIndex);
        Assert.NotNull(Get<CaptureElement>(page, "CaptureElmnt").Source);
    }
}
