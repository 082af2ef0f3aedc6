using System;

namespace MediaCaptureComp
{
    // What the control offers the program that hosts it, when made with ExternalControl true.
    public interface IMediaCapturerClass
    {
        Boolean isRecording { get; }
        void CapturePhoto();
        /// <summary>
        /// A call while a recording runs stops it and saves the video.
        /// </summary>
        void CaptureVideo();
        void ShutDown();
    }
}
