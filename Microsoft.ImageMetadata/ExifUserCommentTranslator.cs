/*
 * Turns the raw bytes of an Exif UserComment into a string and back. Every value starts with a
 * PREFIX_LENGTH-byte character code. translateIn compares that code against each known prefix with
 * checkPrefix, picks an Encoding, and decodes the bytes after it. translateOut always writes the
 * unicodeCharCode prefix followed by UTF-16 bytes, so reading a saved comment back takes the
 * Encoding.Unicode branch. Errors are passed to MetadataExceptionHandler with the Load or Save
 * context.
 */
using System;
using System.Text;

namespace Microsoft.ImageMetadata
{
    public class ExifUserCommentTranslator : ITranslateRawValue
    {
        /// <summary>
        /// Each of these four prefixes is exactly PREFIX_LENGTH entries long, and translateIn only
        /// ever compares the start of the array against them.
        /// </summary>
        private static byte[] asciiCharCode = new byte[] { 0x41, 0x53, 0x43, 0x49, 0x49, 0, 0, 0 };
        private static byte[] jisCharCode = new byte[] { 0x4a, 0x49, 0x53, 0, 0, 0, 0, 0 };
        private static byte[] unicodeCharCode = new byte[] { 0x55, 0x4e, 0x49, 0x43, 0x4f, 0x44, 0x45, 0 };
        private static byte[] unknownCharCode = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };

        private const int PREFIX_LENGTH = 8;

        /// <summary>
        /// Returns true when array begins with prefix. A lowercase ASCII byte also matches its
        /// uppercase form, and an array shorter than the prefix never matches.
        /// </summary>
        private bool checkPrefix(byte[] array, byte[] prefix)
        {
            if (array.Length < prefix.Length)
            {
                return false;
            }

            for (int i = 0, iN = prefix.Length; i < iN; i++)
            {
                if (array[i] != prefix[i])
                {
                    // Bytes 97 to 122 are ASCII a to z. Clearing bit 0x20 with the 0xDF mask maps
                    // them to A to Z, so 'a' (97) becomes 65 ('A').
                    if (array[i] >= 97 && array[i] <= 122)
                    {
                        // Could be the lowercase of that letter in the prefix
                        if ((array[i] & 0xDF) != prefix[i])
                        {
                            return false;
                        }
                        // Else it is, so fall out of the if and loop around
                    }
                    else
                    {
                        // Mismatch
                        return false;
                    }
                }
            }

            return true;
        }

        #region ITranslateRawValue Members

        public object translateIn(object obj, BasicTagNode tag)
        {
            if (obj == null)
            {
                return null;
            }

            // Strings are already in translated form, so a value that has been translated once
            // passes through unchanged.
            if (obj is string)
            {
                return obj;
            }

            if (obj is byte[])
            {
                byte[] rawToTranslate = (byte[])obj;
                // An array shorter than the prefix has no room for a character code.
                if (rawToTranslate.Length < PREFIX_LENGTH)
                {
                    MetadataExceptionHandler.throwException(new InvalidMetadataTranslationClassException("Exif UserComment missing character code"), MetadataExceptionHandler.Load);
                }

                Encoding en = null;
                // The prefixes are tried in a fixed order, and the first one that matches chooses
                // the encoding.
                if (checkPrefix(rawToTranslate, asciiCharCode))
                {
                    en = Encoding.ASCII;
                }
                else if (checkPrefix(rawToTranslate, unicodeCharCode))
                {
                    en = Encoding.Unicode;
                }
                else if (checkPrefix(rawToTranslate, jisCharCode))
                {
                    en = Encoding.GetEncoding(20932); // Windows-specific codepage for JIS
                }
                else if (checkPrefix(rawToTranslate, unknownCharCode))
                {
                    // Under the unknownCharCode prefix, only NUL or space bytes may follow. Any
                    // other byte is reported as an unknown character code.
                    for (int i = PREFIX_LENGTH, iN = rawToTranslate.Length; i < iN; i++)
                    {
                        if (rawToTranslate[i] != 0 && rawToTranslate[i] != 0x20)
                        {
                            MetadataExceptionHandler.throwException(new InvalidMetadataTranslationClassException("Exif UserComment character code unknown"), MetadataExceptionHandler.Load);
                        }
                    }

                    // If we've reached this point, then the prefix was the unknown but the rest was '\0' or ' '. These trash values should be treated as an empty string
                    return string.Empty;
                }
                if (en == null)
                {
                    MetadataExceptionHandler.throwException(new InvalidMetadataTranslationClassException("Exif UserComment character code not recognized"), MetadataExceptionHandler.Load);
                }

                // Decodes only the bytes after the prefix and strips trailing NUL padding. For
                // example, the unicode prefix followed by "Hi\0" in UTF-16 yields "Hi".
                return en.GetString(rawToTranslate, PREFIX_LENGTH, rawToTranslate.Length - PREFIX_LENGTH).TrimEnd('\0');
            }

            MetadataExceptionHandler.throwException(new InvalidMetadataTranslationClassException("Wrong type"), MetadataExceptionHandler.Load);
            return null;
        }

        public object translateOut(object obj, BasicTagNode tag)
        {
            if (!(obj is string))
            {
                MetadataExceptionHandler.throwException(new InvalidMetadataTranslationClassException("Wrong type"), MetadataExceptionHandler.Save);
            }
            string encodable = (string)obj;
            // The buffer size is the UTF-16 byte count plus the prefix. For example, "Hi" gives 4
            // + 8 = 12 bytes. No terminating NUL is appended.
            byte[] encoded = new byte[Encoding.Unicode.GetByteCount(encodable) + PREFIX_LENGTH];
            unicodeCharCode.CopyTo(encoded, 0);

            // The text is written starting at offset PREFIX_LENGTH, directly after the copied
            // unicodeCharCode prefix.
            Encoding.Unicode.GetBytes(encodable, 0, encodable.Length, encoded, PREFIX_LENGTH);
            return encoded;
        }

        public object convertToIntrinsic()
        {
            return null;
        }

        #endregion
    }
}
