// Stand-in for the Windows Runtime, its UWP XAML runtime and the camera: only what CameraCapturePage
// and its XAML use. Every call finishes before it returns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.Devices.Enumeration;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;

#pragma warning disable 1998, 9113
namespace Windows.Devices.Enumeration
{
    public enum DeviceClass { VideoCapture }

    public class DeviceInformation
    {
        // The stand-in's cameras; the host may change them.
        public static readonly List<DeviceInformation> VideoCaptureDevices = new() { new DeviceInformation { Id = "camera0", Name = "Camera" } };
        public string Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The deviceClass argument is ignored and the whole VideoCaptureDevices list is returned,
        /// while the Windows API returns only the devices of the class asked for.
        /// </summary>
        public static async Task<DeviceInformationCollection> FindAllAsync(DeviceClass deviceClass) => new(VideoCaptureDevices);
    }

    public class DeviceInformationCollection(IEnumerable<DeviceInformation> devices) : List<DeviceInformation>(devices);
}

namespace Windows.Media.Capture
{
    public enum StreamingCaptureMode { AudioAndVideo }
    public enum PhotoCaptureSource { Auto }

    public class MediaCaptureInitializationSettings
    {
        public string VideoDeviceId { get; set; }
        public StreamingCaptureMode StreamingCaptureMode { get; set; }
        public PhotoCaptureSource PhotoCaptureSource { get; set; }
    }

    // A camera that sees a blank frame. One MediaCapture at a time holds a camera, until it is disposed.
    public class MediaCapture : IDisposable
    {
        private static readonly HashSet<string> HeldDevices = new();
        private string _deviceId;
        private StorageFile _recording;

        public async Task InitializeAsync(MediaCaptureInitializationSettings settings)
        {
            if (!DeviceInformation.VideoCaptureDevices.Any(d => d.Id == settings.VideoDeviceId))
            {
                throw new ArgumentException($"No camera has the id {settings.VideoDeviceId}.");
            }
            if (!HeldDevices.Add(settings.VideoDeviceId))
            {
                throw new UnauthorizedAccessException($"The camera {settings.VideoDeviceId} is in use.");
            }
            _deviceId = settings.VideoDeviceId;
        }

        /// <summary>
        /// Only the initialization check runs, and no frames flow to a preview as they do on
        /// Windows.
        /// </summary>
        public async Task StartPreviewAsync() => Initialized();

        /// <summary>
        /// The encoding properties are ignored: a blank frame of raw bytes is written, not the JPEG
        /// that Windows encodes into the file.
        /// </summary>
        public async Task CapturePhotoToStorageFileAsync(ImageEncodingProperties type, StorageFile file) => WriteFrame(file);

        public async Task StartRecordToStorageFileAsync(MediaEncodingProfile encodingProfile, StorageFile file)
        {
            Initialized();
            _recording = file;
        }

        /// <summary>
        /// The whole recording is written only when it stops, as one raw blank frame, with the MP4
        /// profile ignored; Windows writes an encoded video while recording.
        /// </summary>
        public async Task StopRecordAsync() => WriteFrame(_recording);

        public void Dispose()
        {
            HeldDevices.Remove(_deviceId);
            _deviceId = null;
        }

        private void Initialized()
        {
            if (_deviceId == null)
            {
                throw new InvalidOperationException("The MediaCapture is not initialized.");
            }
        }

        private void WriteFrame(StorageFile file)
        {
            Initialized();
            File.WriteAllBytes(file.Path, new byte[320 * 240 * 3]);
        }
    }
}

namespace Windows.Media.MediaProperties
{
    public enum VideoEncodingQuality { Auto }

    public class ImageEncodingProperties
    {
        public static ImageEncodingProperties CreateJpeg() => new();
    }

    public class MediaEncodingProfile
    {
        public static MediaEncodingProfile CreateMp4(VideoEncodingQuality quality) => new();
    }
}

namespace Windows.Storage
{
    public enum CreationCollisionOption { GenerateUniqueName }

    public class StorageFolder
    {
        public string Path { get; private set; }

        public static async Task<StorageFolder> GetFolderFromPathAsync(string path) => Directory.Exists(path) ? new StorageFolder { Path = System.IO.Path.GetFullPath(path) } : throw new FileNotFoundException($"No folder {path}");

        public async Task<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            var file = new StorageFile { Path = System.IO.Path.Combine(Path, desiredName) };
            for (int n = 2; File.Exists(file.Path); n++)
            {
                file.Path = System.IO.Path.Combine(Path, $"{System.IO.Path.GetFileNameWithoutExtension(desiredName)} ({n}){System.IO.Path.GetExtension(desiredName)}");
            }
            File.Create(file.Path).Dispose();
            return file;
        }
    }

    public class StorageFile
    {
        public string Path { get; set; }

        /// <summary>
        /// The mode, size and options are ignored and the stream reads the file itself, whereas
        /// Windows returns a scaled thumbnail image.
        /// </summary>
        public async Task<StorageItemThumbnail> GetScaledImageAsThumbnailAsync(ThumbnailMode mode, uint requestedSize, ThumbnailOptions options) => new StorageItemThumbnail(Path);
    }

    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this Task<TResult> source) => source;
    }
}

namespace Windows.Storage.FileProperties
{
    public enum ThumbnailMode { PicturesView, VideosView }
    public enum ThumbnailOptions { ResizeThumbnail }

    // A thumbnail: a read stream over the file.
    public class StorageItemThumbnail(string path) : FileStream(path, FileMode.Open, FileAccess.Read);
}

namespace Windows.UI.Core
{
    public enum CoreDispatcherPriority { Normal }
    public enum CoreCursorType { Arrow, Hand }

    public class CoreDispatcher
    {
        /// <summary>
        /// The callback runs at once on the caller's thread, whereas Windows queues it to the
        /// dispatcher's UI thread.
        /// </summary>
        public async Task RunAsync(CoreDispatcherPriority priority, Action agileCallback) => agileCallback();
    }

    public class CoreCursor(CoreCursorType type, uint id)
    {
        public CoreCursorType Type { get; } = type;
    }

    public class CoreWindow
    {
        public CoreCursor PointerCursor { get; set; }
    }
}

namespace Windows.UI.Popups
{
    // The host shows a dialog on standard output.
    public class MessageDialog(string content, string title = "")
    {
        public async Task ShowAsync() => Console.WriteLine($"[{title}] {content}");
    }
}

namespace Windows.UI.Xaml
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right }
    public enum VerticalAlignment { Top, Center, Bottom }
    public enum GridUnitType { Star }

    public record struct GridLength(double Value, GridUnitType GridUnitType);

    public class RoutedEventArgs : EventArgs { }

    public class DependencyObject
    {
        public CoreDispatcher Dispatcher { get; } = new();
    }

    // Events are plain public delegates, so that the host raises them as a person's click or pointer would.
    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public Action<object, PointerRoutedEventArgs> PointerEntered { get; set; }
        public Action<object, PointerRoutedEventArgs> PointerExited { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
    }

    public class Window
    {
        public static Window Current { get; } = new();
        public CoreWindow CoreWindow { get; } = new();
    }

    public class Application
    {
        // Reads the .xaml beside the assembly into the component. Attached properties and x:Load are left out.
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Load(component, XElement.Load(Path.Combine(AppContext.BaseDirectory, resourceLocator.AbsolutePath.TrimStart('/'))), component);
        }

        private static object Load(object element, XElement xaml, object component)
        {
            var name = xaml.Attribute(xaml.GetNamespaceOfPrefix("x") + "Name");
            if (name != null)
            {
                component.GetType().GetField(name.Value, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, element);
            }
            foreach (var attribute in xaml.Attributes().Where(a => a.Name.Namespace == XNamespace.None && !a.IsNamespaceDeclaration && !a.Name.LocalName.Contains('.')))
            {
                var property = element.GetType().GetProperty(attribute.Name.LocalName);
                var type = property.PropertyType;
                var value = attribute.Value;
                // Only enums, star GridLengths, strings and handler names are converted here: any
                // other attribute value is bound as a method name on the component, while the XAML
                // parser of Windows also converts numbers, brushes and the rest.
                property.SetValue(element, type.IsEnum ? Enum.Parse(type, value)
                    : type == typeof(GridLength) ? new GridLength(value == "*" ? 1 : double.Parse(value.TrimEnd('*')), GridUnitType.Star)
                    : type == typeof(string) ? value : Delegate.CreateDelegate(type, component, value));
            }
            foreach (var child in xaml.Elements())
            {
                var propertyName = child.Name.LocalName.Split('.');
                if (propertyName.Length == 2)
                {
                    var items = (IList)element.GetType().GetProperty(propertyName[1]).GetValue(element);
                    child.Elements().ToList().ForEach(item => items.Add(Create(item, component)));
                }
                else if (element is Panel panel)
                {
                    panel.Children.Add((UIElement)Create(child, component));
                }
                else
                {
                    element.GetType().GetProperty("Content").SetValue(element, Create(child, component));
                }
            }
            return element;
        }

        private static object Create(XElement xaml, object component) => Load(Activator.CreateInstance(typeof(Panel).Assembly.GetType("Windows.UI.Xaml.Controls." + xaml.Name.LocalName, true)), xaml, component);
    }
}

namespace Windows.UI.Xaml.Input
{
    public class PointerRoutedEventArgs : RoutedEventArgs { }
}

namespace Windows.UI.Xaml.Media
{
    public enum Stretch { None }
}

namespace Windows.UI.Xaml.Media.Imaging
{
    public class BitmapImage
    {
        // There is no renderer: the stream is only closed.
        public async Task SetSourceAsync(Stream streamSource) => streamSource.Dispose();
    }
}

namespace Windows.UI.Xaml.Controls
{
    public enum Symbol { Pictures, Video }

    public class SelectionChangedEventArgs : RoutedEventArgs { }
    public class ItemClickEventArgs : RoutedEventArgs { }

    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    public class Button : Control
    {
        public object Content { get; set; }
        public Action<object, RoutedEventArgs> Click { get; set; }
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new();
    }

    public class Grid : Panel
    {
        public List<RowDefinition> RowDefinitions { get; } = new();
    }

    public class StackPanel : Panel { }

    public class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    public class Image : FrameworkElement
    {
        public object Source { get; set; }
        public Stretch Stretch { get; set; }
    }

    public class CaptureElement : FrameworkElement
    {
        public MediaCapture Source { get; set; }
    }

    public class SymbolIcon(Symbol symbol) : FrameworkElement
    {
        public Symbol Symbol { get; } = symbol;
    }

    public class ComboBox : Control
    {
        private int _selectedIndex = -1;
        public List<object> Items { get; } = new();
        public string DisplayMemberPath { get; set; }
        public Action<object, SelectionChangedEventArgs> SelectionChanged { get; set; }
        public IEnumerable ItemsSource
        {
            set
            {
                Items.Clear();
                Items.AddRange(value.Cast<object>());
            }
        }
        public object SelectedItem => _selectedIndex < 0 ? null : Items[_selectedIndex];

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (value != _selectedIndex)
                {
                    _selectedIndex = value;
                    SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
                }
            }
        }
    }

    public class GridView : Control
    {
        public List<object> Items { get; } = new();
        public Action<object, ItemClickEventArgs> ItemClick { get; set; }
    }
}
