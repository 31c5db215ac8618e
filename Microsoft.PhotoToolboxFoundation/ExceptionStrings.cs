/*
 * Defines the record that pairs an image file with the error found for it, plus five error
 * description types that differ only by type. Each of the five passes its message to
 * ImageFileProxyErrorDescription. ImageList keeps one shared instance of each type and fills
 * BadFileDescriptor records with them.
 */
using System.Windows;
using Microsoft.ImageMetadata;

namespace Microsoft.PhotoToolboxFoundation
{
    public class BadFileDescriptor
    {
        public BadFileDescriptor(BareImageFileProxy f, ImageFileProxyErrorDescription d)
        {
            File = f;
            Desc = d;
        }

        /// <summary>
        /// Leaves both fields null. ImageList.attachImageFile returns such an empty record for
        /// files it skips silently, and fills it in every other case.
        /// </summary>
        public BadFileDescriptor()
        {
            file = null;
            desc = null;
        }

        public BareImageFileProxy File
        {
            get { return file; }
            set { file = value; }
        }

        public ImageFileProxyErrorDescription Desc
        {
            get { return desc; }
            set { desc = value; }
        }

        private BareImageFileProxy file;
        private ImageFileProxyErrorDescription desc;
    }

    /// <summary>
    /// Used by attachImageFile when the name matches an image already in the list; the record still
    /// carries the newly built proxy.
    /// </summary>
    public class FileAlreadyExists : ImageFileProxyErrorDescription
    {
        public FileAlreadyExists() : base()
        {
        }

        public FileAlreadyExists(string message) : base(message )
        {
        }
    }

    public class FileFormatDoesNotSupportMetadata : ImageFileProxyErrorDescription
    {
        public FileFormatDoesNotSupportMetadata() : base()
        {
        }

        public FileFormatDoesNotSupportMetadata(string message) : base (message )
        {
        }
    }

    public class BadFileExtension : ImageFileProxyErrorDescription
    {
        public BadFileExtension() : base()
        {
        }

        public BadFileExtension(string message) : base (message )
        {
        }
    }

    public class IllegalFilename : ImageFileProxyErrorDescription
    {
        public IllegalFilename() : base()
        {
        }

        public IllegalFilename(string message) : base (message )
        {
        }
    }

    public class FileStatusChanged : ImageFileProxyErrorDescription
    {
        public FileStatusChanged() : base()
        {
        }

        public FileStatusChanged(string message) : base (message )
        {
        }
    }
}
