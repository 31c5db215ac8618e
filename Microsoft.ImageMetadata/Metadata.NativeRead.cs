/*
 * Reads metadata through the native COM component and releases COM objects in the results. The
 * static constructor runs once, building the shared fatal load-error description and filling tags
 * from tagData before any legacy read uses it.
 */
using System;
using System.Runtime.InteropServices;
namespace Microsoft.ImageMetadata
{
	public partial class Metadata
	{
		protected static ImageFileProxyErrorDescription imageLoadError;
        static Metadata()
        {
			imageLoadError = new ImageFileProxyErrorDescription("Error loading metadata");
			imageLoadError.Fatal = true;

			// from here to the bottom all this stuff is for reading and writing xmp/iptc tags 
			tags = new UInt32[tagData.Length];
			for (int i = 0; i < tagData.Length; ++i)
			{
				tags[i] = tagData[i].tag;
			}
        }

		/// Routine stolen from previous ImageFileProxy implementation.
		public static System.Array getMetadata(System.String filename, UInt32 fgs, UInt32[] orderList, System.Array errorCodes, ref UInt32 fileFlags)
		{
			// Each call makes its own COM instance, and the finally releases it whether or not
			// GetMetadata throws.
			ExtractMetadata.CImageMetadataClass metadataSupportClass = new ExtractMetadata.CImageMetadataClass();

			try
			{
				System.Array o = metadataSupportClass.GetMetadata(filename, fgs, (System.Array)orderList, errorCodes, ref fileFlags, null);
				ReleaseComObjectsInArray(o);
				return o;

			}
			finally
			{
                if (metadataSupportClass != null)
                {
                    Marshal.ReleaseComObject(metadataSupportClass);
                }
			}
		}

        /// releases every COM object held in the array and nulls out its slot
        private static void ReleaseComObjectsInArray(System.Array array)
        {
            // The array must not be null, since its Length is read first.
            for (int i = 0, count = array.Length; i < count; ++i)
            {
                System.Object comObj = array.GetValue(i);
                if (comObj != null)
                {
                    if (Marshal.IsComObject(comObj))
                    {
                        // ReleaseComObject returns the remaining reference count, so the empty
                        // body repeats the call until it reaches zero. The slot is then set to
                        // null so the array no longer holds the object; non-COM values stay in
                        // place.
                        do
                        {
                        }
                        while (Marshal.ReleaseComObject(comObj) > 0);
                        array.SetValue(null, i);
                    }
                }
            }
        }
	}
}
