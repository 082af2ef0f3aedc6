// The host's part: a CameraCapturePage under external control takes a photo and a video into the folder given.
using System;
using System.IO;
using System.Linq;
using MediaCaptureComp;

var folder = Directory.CreateDirectory(args.Length > 0 ? args[0] : "captures").FullName;
var before = Directory.GetFiles(folder);
IMediaCapturerClass capturer = new CameraCapturePage(folder, true);
capturer.CapturePhoto();
capturer.CaptureVideo();
Console.WriteLine($"Recording: {capturer.isRecording}");
capturer.CaptureVideo();
capturer.ShutDown();
// Prints only the files this run added; files already in the folder are left out.
foreach (var file in Directory.GetFiles(folder).Except(before))
{
    Console.WriteLine(file);
}
