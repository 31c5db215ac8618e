// Stand-in for the native COM component ExtractMetadata (CImageContainerClass), which cannot be
// had here: lists the image types that the replacement reads and writes.
namespace ExtractMetadata
{
    public class CImageContainerClass
    {
        /// <summary>
        /// Pairs of a codec name and its comma-separated extensions. PNG, GIF and BMP are image
        /// types too, though they hold no metadata that the policy reads.
        /// </summary>
        public object EnumerateCodecs()
        {
            return new string[] { "JPEG", ".jpg,.jpeg,.jpe,.jfif", "TIFF", ".tif,.tiff", "PNG", ".png", "GIF", ".gif", "BMP", ".bmp" };
        }
    }
}
