// Stand-in for the native COM component ExtractMetadata (CExtractMetadataClass), which cannot be
// had here: the legacy reader of numbered tags (numbers as in RmgMetadataTagEnum), through the
// same query-path reader as CImageMetadataClass.
using System;
using System.Collections.Generic;

namespace ExtractMetadata
{
    public class CExtractMetadataClass
    {
        /// <summary>
        /// Compact legacy numbers of the Exif tags, with the tag they stand for.
        /// </summary>
        private static readonly Dictionary<uint, uint> compact = new Dictionary<uint, uint>
        {
            { 31, 0x100 }, { 32, 0x101 }, { 37, 0x10F }, { 38, 0x110 }, { 62, 0x4746 },
            { 75, 0x8827 }, { 79, 0x9003 }, { 83, 0x9201 }, { 84, 0x9202 }, { 92, 0x920A },
            { 106, 0xA002 }, { 107, 0xA003 }, { 120, 0xA403 }, { 131, 0x9C9B }, { 132, 0x9C9C },
            { 133, 0x9C9D }, { 134, 0x9C9E }, { 135, 0x9C9F }
        };

        /// <summary>
        /// One formatted string per requested tag, null where the file has none or the reader
        /// knows no path for it.
        /// </summary>
        public object GetMetadata(string file, uint flags, uint[] tags, object reserved)
        {
            string[] values = new string[tags.Length];
            using (QueryReader reader = new QueryReader(file))
            {
                string root = reader.ContainerGuid == QueryReader.GUID_JPEG ? "/app1/ifd" : "/ifd";
                for (int i = 0; i < tags.Length; i++)
                {
                    uint tag;
                    if (!compact.TryGetValue(tags[i], out tag))
                    {
                        if (tags[i] < 0x10000)
                        {
                            continue;
                        }
                        tag = tags[i] - 0x10000;
                    }
                    string number = "/{ushort=" + tag + "}";
                    object value = tag < 0x100 ? reader.read(root + "/gps" + number, 0, 0)
                        : reader.read(root + number, 0, 0) ?? reader.read(root + "/exif" + number, 0, 0);
                    values[i] = value == null ? null : format(value);
                }
            }
            return values;
        }

        private static string format(object value)
        {
            if (value is Array && !(value is byte[]))
            {
                List<string> parts = new List<string>();
                foreach (object part in (Array)value)
                {
                    parts.Add(format(part));
                }
                return string.Join(", ", parts);
            }
            if (value is byte[])
            {
                return System.Text.Encoding.Unicode.GetString((byte[])value).TrimEnd('\0');
            }
            if (value is long || value is ulong)
            {
                long packed = Convert.ToInt64(value is ulong ? (long)(ulong)value : (long)value);
                return (int)packed + "/" + (int)(packed >> 32);
            }
            return value.ToString();
        }
    }
}
