// Stand-in for the native COM component ExtractMetadata (CImageContainerClass), which cannot be
// had here: lists the image types that the replacement reads and writes.
namespace ExtractMetadata
{
    public class CImageContainerClass
    {
        /// <summary>
        /// Pairs of a codec name and its comma-separated extensions.
        /// </summary>
        public object EnumerateCodecs()
        {
            return new string[] { "JPEG", ".jpg,.jpeg,.jpe,.jfif", "TIFF", ".tif,.tiff" };
        }
    }
}
