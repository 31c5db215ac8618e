using System;
using System.Text;

namespace Microsoft.ImageMetadata
{
    public class UnicodeByteArrayTranslator : ITranslateRawValue
    {
        #region ITranslateRawValue Members

        /// <summary>
        /// UTF-16 little-endian, no byte order mark, and throwOnInvalid = true, so a malformed
        /// sequence raises DecoderFallbackException instead of being replaced.
        /// </summary>
        private Encoding encoding = new UnicodeEncoding(false, false, true);

        public object translateIn(object obj, BasicTagNode tag)
        {
            if (obj == null)
            {
                return null;
            }

            if (obj is string)
            {
                return obj;
            }
            else if (obj is byte[])
            {
                byte[] rawToTranslate = (byte[])obj;

                // Byte arrays stored in Exif are converted to strings with a 2 byte \0 on
                // the end of the string.  However if you construct an Exif tag from multiple Xmp tag sources there is no need for a null terminator.  As such,
                // if the first byte array has content, we make that content be the Xmp value.  On saving, if the Xmp value has data and we are writting out
                // byte data, we need to pad it with \0.
                string translated = null;
                try
                {
                    translated = encoding.GetString(rawToTranslate);
                }
                catch (DecoderFallbackException)
                {
                    MetadataExceptionHandler.throwException(new InvalidMetadataTranslationClassException("Bad Unicode encoding"), MetadataExceptionHandler.Load);
                }
                // The null terminator added by translateOut is removed, so a string that is
                // written and read back comes out the same.
                return translated.TrimEnd('\0');
            }
            else
            {
                MetadataExceptionHandler.throwException(new InvalidMetadataTranslationClassException("Wrong type"), MetadataExceptionHandler.Load);
            }
            return null;
        }

        public object translateOut(object obj, BasicTagNode tag)
        {
            if (obj is string)
            {
                string val = (string)obj;
                // "ab" encodes to 6 bytes: four for the text and two for the terminator.
                return encoding.GetBytes(val + '\0');// pad string with 0
            }
            else
            {
                MetadataExceptionHandler.throwException(new InvalidMetadataTranslationClassException("Wrong type"), MetadataExceptionHandler.Save);
            }
            return null;
        }

        public object convertToIntrinsic()
        {
            return null;
        }

        #endregion
    }
}
