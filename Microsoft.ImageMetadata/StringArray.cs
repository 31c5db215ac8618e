using System;

namespace Microsoft.ImageMetadata
{
    /// <summary>
    /// List of strings shown joined by "; ". Inputs are split and trimmed so that comparisons
    /// ignore spacing and, in Equals, order.
    /// </summary>
    public class StringArray : ExtendedValueArray
    {

        /// <summary>
        /// Default Constructor
        /// </summary>
        public StringArray()
        {
            // Display uses "; ", while parsing splits on ',' and ';', so a displayed value parses
            // back into the same items once trimmed.
            delim = "; ";
        }

        /// <summary>
        /// Constructor for an ExtendedValueObject.
        /// Performs creation from standard SKU objects.
        /// </summary>
        /// <param name="o"></param>
        public StringArray(object o)
            : this()
        {
            // The value returned by translateIn is dropped; when o is null or a StringArray, this
            // new instance stays empty.
            translateIn(o, null);
        }

        // input helper.
        private String[] createStringArray(object obj)
        {
            string[] sa;
            if (obj is string[])
            {
                // A string[] input is used directly, and the trim loop below changes the caller's
                // array.
                sa = (string[])obj;
            }
            else if (obj is string)
            {
                if (string.IsNullOrEmpty((string)obj))
                {
                    // A null or empty string means no value, giving a null array and not an array
                    // holding one empty item.
                    return null;
                }
                // if the value is not null, then collect its members.
                char[] delim = { ',', ';' };
                // Both ',' and ';' separate items: "a, b;c" gives {"a", "b", "c"} after trimming.
                sa = ((string)obj).Split(delim);
            }
            else if (obj is System.Collections.ObjectModel.Collection<String>)
            {
                System.Collections.ObjectModel.Collection<String> collection = obj as System.Collections.ObjectModel.Collection<String>;
                sa = new String[collection.Count];
                for (int i = 0; i < sa.Length; i++)
                {
                    sa[i] = collection[i];
                }
            }
            else
            {
                sa = new string[1];
                // Any other type becomes a single item from its ToString text.
                sa[0] = obj.ToString();

                if (string.IsNullOrEmpty(sa[0]))
                {
                    return null;
                }
            }
            // trim all values to make the comparison easier
            for (int i = 0; i < sa.Length; i++)
            {
                // Null items become "", so every stored item is non-null after this loop.
                sa[i] = string.IsNullOrEmpty(sa[i]) ? "" : sa[i].Trim();
            }
            return sa;
        }

        /// <summary>
        /// handles the translate in function for the string array.
        /// Does not copy input, simply references them.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public override object translateIn(object obj, BasicTagNode tag)
        {
            // Null allowed
            if (obj == null)
            {
                return null;
            }

            // exact type
            if (obj is StringArray)
            {
                // An existing StringArray is returned itself and this instance is left unchanged.
                return obj;
            }
            // Input that gives no items leaves values null; this is still returned rather than
            // null.
            values = createStringArray(obj);
            return this;
        }


        /// <summary>
        /// Converts the values of the string array <paramref name="obj"/>
        /// into a string[] output, or an empty string if there are none.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public override object translateOut(object obj, BasicTagNode tag)
        {
            // Throws if obj is not a StringArray.
            return convertOutputObject(((StringArray)obj).values);
           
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
            return convertOutputObject(values);
        }

        private object convertOutputObject(object[] theArray)
        { 
            if(theArray == null)
            {
                return string.Empty;
            } 
            // convert object to string
            String[] st = new String[theArray.Length];

            bool bEmpty = true;
            for (int i = 0; i < theArray.Length; i++)
            {
                // Stored values are always strings, so this cast holds for arrays built by
                // createStringArray.
                st[i] = (string)theArray[i];
                if (st[i] != null) bEmpty = false;
            }
            // An array that is null or all null gives an empty string, the same as ByteArray input
            // with no value.
            if (bEmpty) return string.Empty;

            return st;
        }

        #region Equals/GetHashCode

        /// <summary>
        /// Overide equals method, to compare with string and compare each value
        /// regardless of order
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // if this and object compared are both strings, 
            if (obj is string)
            {
                // convert the string to a new string[] object and
                // compare the two
                string[] sa = createStringArray(obj);

                // the tag has an empty value
                if (sa == null)
                {
                    // An empty string equals only an unfilled array.
                    return (values == null);
                }

                if (values == null || sa.Length != values.Length)
                {
                    return false;
                }
                // lengths are equal by now
                bool[] ba = new bool[sa.Length];

                int i;

                // each string must be found in the array
                foreach (string s in sa)
                {
                    // find the string in the array in order
                    bool bFound = false;
                    for (i = 0; i < values.Length; i++)
                    {
                        // Stored items are never null after createStringArray, so this call does
                        // not throw.
                        if (values[i].Equals(s))
                        {
                            // Each stored item can be matched only once, so duplicates must occur
                            // equally often on both sides: "a;a" does not equal {"a","b"}.
                            if (!ba[i])
                            {
                                bFound = true;
                                ba[i] = true;
                                break;
                            }
                        }
                    }
                    if (!bFound) return false;
                }

                // search the array of value objects for any 
                // non-found elements. These elements are elements
                // in the array that are not in the string.
                for (i = 0; i < ba.Length; i++)
                {
                    if (!ba[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            // Comparison with anything other than a string falls back to the member-by-member
            // array check.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // The members are hashed in order, as the array comparison compares them.
            return base.GetHashCode();
        }

        #endregion
    }
}
