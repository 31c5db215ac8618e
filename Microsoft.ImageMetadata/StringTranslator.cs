/*
 * Reduces a string, string array or StringArray to a single string. The same rules apply in both
 * directions.
 */
namespace Microsoft.ImageMetadata
{
    public class StringTranslator : ITranslateRawValue
    {
        #region ITranslateRawValue Members

        public object translateIn(object obj, BasicTagNode tag)
        {
            // Reading reuses translateOut, so both directions accept the same types and give the
            // same result.
            return this.translateOut(obj, tag);
        }

        public object translateOut(object obj, BasicTagNode tag)
        {
            if (obj is string)
            {
                return obj;
            }
            if (obj is string[])
            {
                string[] myObj = (string[])obj;
                // Only the first element is kept. An empty array gives string.Empty rather than
                // null.
                if (myObj.Length > 0)
                {
                    return myObj[0];
                }
                return string.Empty;
            }
            // StringArray is handled like string[] through its Length and indexer.
            if (obj is StringArray)
            {
                StringArray myObj = (StringArray)obj;
                if (myObj.Length > 0)
                {
                    return myObj[0];
                }
                return string.Empty;
            }
            else
            {
                // Throw wrong type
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
