/*
 * Converts between a string array and one delimited string. Reading accepts commas or semicolons
 * as separators, while writing always joins with semicolons.
 */
using System;

namespace Microsoft.ImageMetadata
{
    public class StringArrayTranslator : ITranslateRawValue
    {
        #region ITranslateRawValue Members

        public object translateIn(object obj, BasicTagNode tag)
        {
            if (obj == null)
            {
                return null;
            }

            if (obj is string[])
            {
                return obj;
            }
            else if (obj is string)
            {
                if (string.IsNullOrEmpty((string)obj))
                {
                    return null;
                }
                // Both separators split and empty parts are kept, so "a,b;;c" gives four elements,
                // one of them empty.
                return ((string)obj).Split(new char[] { ',', ';' });
            }
            else
            {
                // Any other type becomes a one-element array holding its ToString text.
                return new string[1] { obj.ToString() };
            }
        }

        public object translateOut(object obj, BasicTagNode tag)
        {
            if (obj is string[])
            {
                // Only ";" is used here, so "a,b" read in comes back out as "a;b".
                return string.Join(";", (string[])obj);
            }
            else
            {
                return obj.ToString();
            }
        }

        public object convertToIntrinsic()
        {
            return null;
        }

        #endregion
    }
}
