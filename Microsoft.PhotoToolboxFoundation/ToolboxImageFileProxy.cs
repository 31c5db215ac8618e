using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using Microsoft.ImageMetadata;

namespace Microsoft.PhotoToolboxFoundation
{
    /// <summary>
    /// An image of the list: its metadata, a small preview and the overlay icons that the
    /// browser panes bind to.
    /// </summary>
    public class ToolboxImageFileProxy : ImageFileProxy, INotifyPropertyChanged
    {
        /// <summary>
        /// Width in pixels that previews are decoded to.
        /// </summary>
        private const int PreviewWidth = 160;

        /// <summary>
        /// Index of the LatLong policy tag, set once by setIconIndexes; the GPS overlay reads it.
        /// </summary>
        private static int idxLatLong = -1;

        private ToolboxImageType imgType;
        private ImageList imageListController;
        private BitmapSource preview;

        public event PropertyChangedEventHandler PropertyChanged;

        public ToolboxImageFileProxy(string file, MetadataPolicy policy)
            : base(file, policy)
        {
        }

        public ToolboxImageType ImgType
        {
            get { return imgType; }
            set { imgType = value; }
        }

        public ImageList ImageListController
        {
            get { return imageListController; }
            set { imageListController = value; }
        }

        /// <summary>
        /// The preview shown in the browser panes; null until refreshPreview has built it.
        /// </summary>
        public BitmapSource Preview
        {
            get { return preview; }
        }

        /// <summary>
        /// The decoded preview itself, which the thumbnail task checks before decoding.
        /// </summary>
        public BitmapSource RealPreview
        {
            get { return preview; }
        }

        public BitmapSource DirtyOverlay
        {
            get { return imageListController.overlay(ImageList.ICONOVERLAY_DIRTY, Data.Dirty()); }
        }

        public BitmapSource ReadOnlyOverlay
        {
            get { return imageListController.overlay(ImageList.ICONOVERLAY_READONLY, ReadOnly); }
        }

        public BitmapSource GpsDataOverlay
        {
            get { return imageListController.overlay(ImageList.ICONOVERLAY_GPS, idxLatLong > -1 && Data[idxLatLong] != null); }
        }

        /// <summary>
        /// Decodes a small preview of the file; a file WPF can not decode keeps no preview.
        /// </summary>
        public void refreshPreview()
        {
            try
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.DecodePixelWidth = PreviewWidth;
                bitmap.UriSource = new Uri(Name);
                bitmap.EndInit();
                bitmap.Freeze();
                preview = bitmap;
            }
            catch (Exception)
            {
                preview = null;
            }
            onPropertyChanged("Preview");
        }

        public void onPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Called after a save. The units keep no data of their own on an image, so there is
        /// nothing beside the committed metadata to mark clean.
        /// </summary>
        public void unitDataCleanDirty()
        {
        }

        /// <summary>
        /// A changed value may change the dirty and GPS overlays, so the bindings look again.
        /// </summary>
        protected override void raiseEvent(int idx, Object value)
        {
            base.raiseEvent(idx, value);
            if (idx == METADATA_VALUE)
            {
                onPropertyChanged("DirtyOverlay");
                if ((int)value == idxLatLong)
                {
                    onPropertyChanged("GpsDataOverlay");
                }
            }
        }

        public static void setIconIndexes(MetadataPolicy policy)
        {
            idxLatLong = policy.getTagIndex("LatLong");
        }

        /// <summary>
        /// The control status for a selection: enable (1) when every image can be written, else
        /// disable (-1), as MetadataAutoUxFixup applies it.
        /// </summary>
        public static int imagesWriteable(Collection<ToolboxImageFileProxy> images)
        {
            foreach (ToolboxImageFileProxy image in images)
            {
                if (image.ReadOnly)
                {
                    return -1;
                }
            }
            return 1;
        }
    }
}
