using System;

namespace Microsoft.ImageMetadata
{
    /// <summary>
    /// Wraps a byte list. Strings are stored as one byte per character, and the list is never
    /// translated back out.
    /// </summary>
    public class ByteArray : ExtendedValue
    {
        public ByteArray()
        { 
        }

        public ByteArray(object o)
        {
            // The result of translateIn is dropped; a null or empty input leaves this instance
            // empty.
            translateIn(o, null);
        }
        
        ///<summary>
        ///The array of byte values
        ///</summary>
        byte[] values = null;

        /// <summary>
        /// This function takes objects from the Property level.
        /// All objects should be transformed from their native formats into one or more
        /// forms of a standard SKU object.
        /// <para>Returns an ExtendedValueObject that enscapsulates the tag value.</para>
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public override object translateIn(object obj, BasicTagNode tag)
        {
            if (obj == null)
            {
                return null;
            }
            if (obj is byte[])
            {
                // A byte[] input is kept by reference, not copied.
                values = (byte[])obj;
            }
            else if (obj is byte)
            {
                values = new byte[1];
                values[0] = (byte)obj;
            }
            else if (obj is string)
            {
                if (string.IsNullOrEmpty((string)obj))
                {
                    // An empty string means no value.
                    return null;
                }
                // translate string to byte array
                int length = ((string)obj).Length;
                values = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    // Each character is cast to byte, which keeps only its low 8 bits, so
                    // characters above 255 lose data.
                    values[i] = (byte)((string)obj)[i];
                }
            } // not any predefined type, attempt to convert to string
            else
            {
                // Any other type goes through its ToString text; this recursion stops because the
                // next call receives a string.
                return translateIn(obj.ToString(), tag);
            }

            return this;
        }
        /// <summary>
        /// Byte arrays are not translated out; always returns null.
        /// </summary>
        public override object translateOut(object obj, BasicTagNode tag)
        {
            // Writing byte lists back to a tag is not supported; callers get null for every input.
            return null;
        }

        /// <summary>
        /// Helper function to answer the intrinistic question of
        /// what the TranslateOut should output if there is no
        /// specific intention of what value is desired in the
        /// translateOut call.
        /// </summary>
        /// <returns></returns>
        public override object convertToIntrinsic()
        {
            return null;
        }

        #region Properties
        /// <summary>
        /// Usedto access the object member directly
        /// </summary>
        public object this[int index]
        {
            get
            {
                if (values == null) return null;
                // Returns a boxed byte; an index out of range throws.
                return values[index];
            }
        }

        /// <summary>
        /// Access the length of the array.
        /// </summary>
        public int Length
        {
            get
            {
                if (values == null) return 0;
                return values.Length;
            }
        }
        #endregion

        /// <summary>
        /// Creates a user-readable string representation of the array.
        /// </summary>
        /// <returns></returns>
        protected override string getStringRepresentation()
        {
            if (values == null || values.Length == 0)
            {
                return string.Empty;
            }
            // Bytes are shown as decimal numbers joined by "; ": {1, 20} gives "1; 20".
            string s = values[0].ToString();
            for (int i = 1; i < values.Length; i++)
            {
                s += "; " + values[i];
            }

            if (Format == null)
            {
                return s;
            }
            return string.Format(Format, s);

        }
    }
}
