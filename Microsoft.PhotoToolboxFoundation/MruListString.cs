namespace Microsoft.PhotoToolboxFoundation
{
    /// <summary>
    /// MRUIsAStackForStrings - it is a list, of course, but the <see cref="MruListString.empty"/>
    /// method changes reflects the notion that a null string is ""
    /// </summary>
    [System.Serializable]
    public class MruListString : MruList<string>
    {
        /// <summary>
        /// The strange semantics of determining what emptiness is for a string - since they are
        /// sometimes null.
        /// </summary>
        /// <param name="value"></param>
        /// <returns>String.IsNullorEmpty(value)?null:value</returns>
        public override string empty(string value)
        {
            // Null and whitespace-only input count as empty and return null.
            value = (value ?? string.Empty).Trim();
            if (value.Length == 0)
            {
                return null;
            }

            return value;
        }
    }
}
