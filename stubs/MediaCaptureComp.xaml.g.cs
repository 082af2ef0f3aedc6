// Stand-in for what the UWP XAML compiler generates from src/MediaCaptureComp.xaml on Windows:
// a field for each x:Name and InitializeComponent, which loads the XAML.
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

#pragma warning disable 0169, 0649
namespace MediaCaptureComp
{
    partial class CameraCapturePage
    {
        private Grid CaptureGrid;
        private CaptureElement CaptureElmnt;
        private ComboBox lstDevices;
        private GridView grdPreview;
        private StackPanel stkCollapseExpand;
        private Button btnCollapse;
        private Image imgPreviewCollapse;
        private Button btnExpand;
        private Image imgPreviewExpand;
        private Button btnPhotoCap;
        private Image imgPhoto;
        private Button btnVideoCap;
        private Image imgVideoStart;
        private Button btnVideoCap_stop;
        private Image imgVideoStop;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("ms-appx:///MediaCaptureComp.xaml"));
        }
    }
}
