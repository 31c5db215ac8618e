/// <summary>
/// This file contains all the default translation helpers.
/// These transforms are in terms of the value being converted, not
/// in terms of the conversion operation itself.  Each transform accepts
/// an input of type Object.
/// 
/// All should have input and output functions as follows:
/// object input( <value> )
///   returns ExtendedValue that wraps the value being input in managed ext values
/// object output( <ExtendedValue> )
///   returns an object of type <value> extracted from the ExtendedValue
///           input
/// </summary>
namespace Microsoft.ImageMetadata
{
    /// <summary>
    /// The basic value converter.  Should be inherited by all other converters
    /// </summary>
    public abstract class ExtendedValue : ITranslateRawValue
    {
        /// <summary>
        /// Converts a raw tag value into a wrapped value; each subclass decides which input types
        /// it accepts and what it returns on null or empty input.
        /// </summary>
        public abstract object translateIn(object obj, BasicTagNode tag);
        /// <summary>
        /// Converts a wrapped value back into the raw form written to the tag; the tag argument
        /// lets a subclass choose between output layouts.
        /// </summary>
        public abstract object translateOut(object obj, BasicTagNode tag);
        /// <summary>
        /// Gives the default raw form when no particular output is requested; several subclasses
        /// return null here.
        /// </summary>
        public abstract object convertToIntrinsic();

        /// <summary>
        /// When set, subclasses use this as a composite format string with the joined values as
        /// argument {0}.
        /// </summary>
        protected string format = null;

        /// <summary>
        /// Accessor for the display format string.
        /// </summary>
        public string Format
        {
            get { return format; }
            set { format = value; }
        }

        /// <summary>
        /// String representation that uses format string if it is set.
        /// </summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            // Delegates to a virtual method so each subclass controls its text, while ToString
            // itself stays sealed in behaviour.
            return getStringRepresentation();
        }

        /// <summary>
        /// Creates the string representation.
        /// The base version returns the format string, or null if none is set.
        /// </summary>
        /// <returns></returns>
        protected virtual string getStringRepresentation()
        {
            // The base class has no value of its own, so the format string is returned as is, not
            // used as a template.
            if (format != null)
            {
                return format;
            }
            // Otherwise do not return a value
            return null;
        }

        #region Helper functions

        /// <summary>
        /// determines if <paramref name="obj"/> is derived from ExtendedValue
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool isExtendedValue(object obj)
        {
            return obj is ExtendedValue;
        }

        /// <summary>
        /// Derived from the base type tKnown
        /// </summary>
        public static bool derived(System.Type tQuery, System.Type tKnown)
        {
            // compare the type to the known type, walking up
            // the object hierarchy until null is reached or a match occurs
            // return true if match occurs
            // return false otherwise
            for (System.Type t = tQuery; t != null; t = t.BaseType)
            {
                // Only exact matches on the class chain count; interfaces implemented by tQuery
                // are never matched.
                if (t.Equals(tKnown))
                {
                    return true;
                }
                
            }
            return false;
        }
        #endregion
    }

    /// <summary>
    /// Base class for all managed array objects. Contains common 
    /// constants used by all the arrays.
    /// </summary>
    public abstract class ExtendedValueArray : ExtendedValue
    {
        /// <summary>
        /// Used to verify that the Array is empty (all null values)
        /// Array empty
        /// </summary>
        public const int NULL_VALUE = 0;
        /// <summary>
        /// Array structure is not an array or has a bad format
        /// </summary>
        public const int INVALID_ARRAY = 1;
        /// <summary>
        /// Array is valid
        /// </summary>
        public const int VALID_ARRAY = 2;
        /// <summary>
        /// Array is only partially filled.
        /// </summary>
        public const int MISSING_MEMBERS = 4;

        /// <summary>
        /// Core data for an array.
        /// </summary>
        protected object[] values = null;

        /// <summary>
        /// delimiter used to parse the values array into a string
        /// </summary>
        protected string delim = ",";

        #region Properties
        /// <summary>
        /// Used to access the object member directly
        /// </summary>
        public object this[int index]
        {
            get
            {
                // An array that was never filled reads as null at every index, but a filled array
                // still throws for an index out of range.
                if (values == null) return null;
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
                // A null array reports length zero, so loops over Length are safe before
                // translateIn has run.
                if (values == null) return 0;
                return values.Length; 
            }
        }
        #endregion

        #region Public members
        /// <summary>
        /// Joins the values with the delimiter. Null entries are skipped but leave no gap, so a
        /// null in the middle drops its delimiter: values {a, null, b} give "a,b".
        /// </summary>
        protected override string getStringRepresentation()
        {
            string s = string.Empty;
            if (Length > 0)
            {
                for (int i = 0; i < Length - 1; i++)
                {
                    if (values[i] != null)
                    {
                        s += values[i].ToString() + delim;
                    }
                }
                // add the last value.
                if (values[Length - 1] != null)
                {
                    // The last value is added without a trailing delimiter.
                    s += values[Length - 1].ToString();
                }
            }

            if (Format == null)
            {
                return s;
            }
            // Format wraps the joined text; with "[{0}]" the values {1, 2} show as "[1,2]".
            return string.Format(Format, s);

        }


        /// <summary>
        /// handles the standard translateOut
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public override object translateOut(object obj, BasicTagNode tag)
        {
            // A null input gives an empty string, not null, so callers writing the tag see "no
            // value".
            if (obj == null) return string.Empty;

            // get the extended values from iterating through the array
            ExtendedValueArray eva = obj as ExtendedValueArray;
            // If obj is not an ExtendedValueArray, eva is null and this line throws.
            object[] objs = new object[eva.Length];
            bool bEmpty = true;
            for (int i = 0; i < eva.Length; i++)
            {
                ExtendedValue ev = (ExtendedValue)eva[i];
                // Each element translates itself; null elements stay null in the output.
                objs[i] = ev == null ? null : ev.translateOut(ev, tag);
                if (ev != null) bEmpty = false;
            }

            // An array whose elements are all null is reported as an empty string, the same as a
            // null input.
            if (bEmpty) return string.Empty;
            return objs;
        }
        #endregion


        #region Equals/GetHashCode

        /// <summary>
        /// Overide hash code
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hashes the members in order, as Equals compares them, so equal arrays hash alike.
            int working = Length;
            for (int i = 0; i < Length; i++)
            {
                working = working * 31 + (values[i] == null ? 0 : values[i].GetHashCode());
            }
            return working;
        }
        /// <summary>
        /// Override equals method
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(System.Object obj)
        {
            // if the object compared is also an array, compare the members
            if (obj is ExtendedValueArray)
            {
                // Lengths are compared first; two unfilled arrays both have length 0.
                if (((ExtendedValueArray)obj).Length != Length)
                {
                    // different lengths, therefore different arrays
                    return false;
                }
                else
                {
                    // same length, compare each object one by one
                    if (values == null)
                    {
                        // An unfilled array equals only itself.
                        return ReferenceEquals(this, obj);
                    }
                    for (int i = 0; i < values.Length; i++)
                    {
                        // Members are compared in order; null members equal only null members.
                        if (!object.Equals(values[i], ((ExtendedValueArray)obj)[i]))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return base.Equals(obj);
        }

        #endregion


        #region static methods

        /// <summary>
        /// verify the length of the array is either Empty, a valid structure,
        /// or invalid(not an array)
        /// </summary>
        /// <returns></returns>
        public static int verifyArray(object obj, int[] lengthsAllowed, bool checkConsistency)
        {
            if (obj == null)
            {
                // Null input counts as an empty value, not an error.
                return NULL_VALUE;
            }
            if (!(obj is object[]))
            {
                // Only object[] is accepted; typed arrays such as string[] or double[] are
                // reported invalid.
                return INVALID_ARRAY;
            }
            object[] objs = (object[])obj;
            // A null list of lengths means any length is allowed.
            if (lengthsAllowed != null)
            {
                bool bLengthFound = false;
                for (int i = 0; i < lengthsAllowed.Length; i++)
                {
                    if (objs.Length == lengthsAllowed[i])
                    {
                        bLengthFound = true;
                        break;
                    }
                }
                if (!bLengthFound)
                {
                    return INVALID_ARRAY;
                }
            }


            // The consistency check tells apart all-null arrays and partly filled ones, which
            // callers treat differently.
            if (checkConsistency)
            {
                int count = 0;
                for (int i = 0; i < objs.Length; i++)
                {
                    if (objs[i] != null)
                    {
                        count++;
                    }
                }
                if (count == 0)
                {
                    // Every slot is null, so the array carries no value.
                    return NULL_VALUE;
                }
                else if (count != objs.Length)
                {
                    return MISSING_MEMBERS;
                }
            }
            // Also returned for a zero-length array when lengths are unchecked, since the count
            // test only runs when checkConsistency is set.
            return VALID_ARRAY;
        }

        /// <summary>
        /// verify the length of the array is either Empty, a valid structure,
        /// or invalid(not an array)
        /// </summary>
        /// <returns></returns>
        public static int verifyArray(object obj, int lengthsAllowed, bool checkConsistency)
        {
            // delegates to the array version
            // compile into array
            int[] ia = new int[1];
            // Wraps the single allowed length in an array so both overloads share one check.
            ia[0] = lengthsAllowed;
            return verifyArray(obj, ia, checkConsistency);
        }
        #endregion


    }

}
