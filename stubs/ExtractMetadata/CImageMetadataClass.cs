// Stand-in for the native COM component ExtractMetadata (CImageMetadataClass), which cannot be
// had here: it takes the tag layout that MetadataPolicy.updateComLayer hands it and reads and
// writes each tag's WIC query path through TagLibSharp.
using System;

namespace ExtractMetadata
{
    public class CImageMetadataClass
    {
        private string[] mimeGuids;
        private uint[] mimeColumns;
        private uint columns;
        private uint defaultMime;
        private string[] tagPaths;
        private uint[] tagFlags;

        /// <summary>
        /// The path of tag t for column c is at t*columns+c; its WIC flags at twice that index and
        /// its VarType right after.
        /// </summary>
        public void SetFilesAndTags(Array mimes, Array mimeToColumn, uint columnCount, uint defaultMimeIndex, Array paths, Array flags)
        {
            mimeGuids = (string[])mimes;
            mimeColumns = (uint[])mimeToColumn;
            columns = columnCount;
            defaultMime = defaultMimeIndex;
            tagPaths = (string[])paths;
            tagFlags = (uint[])flags;
        }

        public int GetTagCount()
        {
            return columns == 0 ? 0 : (int)(tagPaths.Length / columns);
        }

        /// <summary>
        /// One value per tag, in the CLR type its VarType names; a file that is no image of a
        /// handled type throws.
        /// </summary>
        public Array GetMetadata(string file, uint flags, Array order, Array errorCodes, ref uint fileFlags, object reserved)
        {
            int count = GetTagCount();
            object[] values = new object[count];
            using (QueryReader reader = new QueryReader(file))
            {
                uint column = columnFor(reader.ContainerGuid);
                for (int t = 0; t < count; t++)
                {
                    int slot = (int)(t * columns + column);
                    try
                    {
                        values[t] = reader.read(tagPaths[slot], tagFlags[2 * slot], tagFlags[2 * slot + 1]);
                        setError(errorCodes, t, 0);
                    }
                    catch (Exception e) when (e is FormatException || e is OverflowException)
                    {
                        setError(errorCodes, t, QueryReader.EM_INVALID_TYPE);
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Writes each value: null keeps what the file holds, an empty string removes it.
        /// </summary>
        public void PutMetadata(string file, uint flags, Array order, Array errorCodes, ref uint fileFlags, object reserved, Array values)
        {
            using (QueryReader reader = new QueryReader(file))
            {
                uint column = columnFor(reader.ContainerGuid);
                for (int t = 0; t < values.Length; t++)
                {
                    object value = values.GetValue(t);
                    int slot = (int)(t * columns + column);
                    if (value == null || string.IsNullOrEmpty(tagPaths[slot]))
                    {
                        continue;
                    }
                    reader.write(tagPaths[slot], tagFlags[2 * slot], value);
                    setError(errorCodes, t, 0);
                }
                reader.save();
            }
        }

        private uint columnFor(string containerGuid)
        {
            for (int i = 0; i < mimeGuids.Length; i++)
            {
                if (string.Compare(mimeGuids[i], containerGuid, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return mimeColumns[i];
                }
            }
            return mimeColumns[defaultMime];
        }

        private static void setError(Array errorCodes, int index, uint code)
        {
            if (errorCodes != null && index < errorCodes.Length)
            {
                errorCodes.SetValue(code, index);
            }
        }
    }
}
