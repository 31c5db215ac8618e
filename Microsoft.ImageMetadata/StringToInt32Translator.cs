/*
 * Converts tag values to Int32 on load and back to decimal text on save, reporting wrong input
 * types through MetadataExceptionHandler with the Load or Save context.
 */
using System;

namespace Microsoft.ImageMetadata
{
    /// <summary>
    /// Reads an Int32 from an int or numeric string, with empty strings giving null. A non-numeric
    /// string throws from Convert.ToInt32.
    /// </summary>
    public class StringToInt32Translator : ITranslateRawValue
    {
        #region ITranslateRawValue Members

        public object translateIn(object obj, BasicTagNode tag)
        {
            if (obj == null)
            {
                return null;
            }

            if (obj is Int32)
            {
                return obj;
            }

            if (obj is string)
            {
                if (string.IsNullOrEmpty((string)obj))
                {
                    return null;
                }
                // Convert.ToInt32 parses with the current culture, allows surrounding whitespace,
                // and throws OverflowException for values outside Int32 range, e.g. "3000000000".
                return Convert.ToInt32(obj);
            }

            MetadataExceptionHandler.throwException(new InvalidMetadataTranslationClassException("Wrong type"), MetadataExceptionHandler.Load);
            // Null is the result only if throwException returns without throwing.
            return null;
        }

        public object translateOut(object obj, BasicTagNode tag)
        {
            // Only a boxed int is accepted here, so a numeric string that translateIn would take
            // is refused on save.
            if (obj is int)
            {
                return obj.ToString();
            }

            MetadataExceptionHandler.throwException(new InvalidMetadataTranslationClassException("Wrong type"), MetadataExceptionHandler.Save);
            return null;
        }

        public object convertToIntrinsic()
        {
            return null;
        }

        #endregion
    }
}
