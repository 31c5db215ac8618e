// Part of the stand-in for the native ExtractMetadata component: resolves the WIC query paths that
// the policy uses (/app1/ifd/..., /app1/ifd/exif/..., /app1/ifd/gps/..., /xmp/prefix:name for JPEG;
// /ifd/... and /ifd/xmp/... for TIFF) on one file opened with TagLibSharp.
using System;
using TagLib.IFD;
using TagLib.IFD.Entries;
using TagLib.Xmp;

namespace ExtractMetadata
{
    internal class QueryReader : IDisposable
    {
        internal const uint EM_INVALID_TYPE = 1026;

        private const uint VT_VECTOR = 0x1000;
        private const uint VT_LPSTR = 30;
        private const uint VT_LPWSTR = 31;
        private const uint VT_UI8 = 21;
        private const uint VT_I8 = 20;
        private const uint VT_UI2 = 18;
        private const uint VT_BSTR = 8;
        private const uint VT_EMPTY = 0;

        private const uint WIC_XMP_ALT = 0x40000000;
        private const uint WIC_XMP_SEQ = 0x20000000;
        private const uint WIC_XMP_BAG = 0x10000000;

        internal const string GUID_JPEG = "{19e4a5aa-5662-4fc5-a0c0-1758028e1057}";
        private const string GUID_TIFF = "{163bcc30-e2e9-4f0b-961d-a3e9fdb788a3}";

        private TagLib.Image.File file;
        private string containerGuid;

        internal QueryReader(string filename)
        {
            TagLib.File opened = TagLib.File.Create(filename);
            file = opened as TagLib.Image.File;
            if (opened is TagLib.Jpeg.File)
            {
                containerGuid = GUID_JPEG;
            }
            else if (opened is TagLib.Tiff.File)
            {
                containerGuid = GUID_TIFF;
            }
            else
            {
                opened.Dispose();
                throw new NotSupportedException("Not a JPEG or TIFF image: " + filename);
            }
        }

        internal string ContainerGuid
        {
            get { return containerGuid; }
        }

        public void Dispose()
        {
            file.Dispose();
        }

        internal void save()
        {
            file.Save();
        }

        /// <summary>
        /// Reads the path into the CLR type that varType names; an empty path or a missing entry
        /// gives null, an entry of another kind throws FormatException.
        /// </summary>
        internal object read(string path, uint wicFlags, uint varType)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string xmpName = xmpNameOf(path);
            if (xmpName != null)
            {
                return coerce(readXmp(xmpName, wicFlags, (varType & VT_VECTOR) != 0), varType);
            }
            ushort tag;
            IFDStructure ifd = ifdOf(path, false, out tag);
            return ifd == null ? null : coerce(rawValue(ifd.GetEntry(0, tag)), varType);
        }

        internal void write(string path, uint wicFlags, object value)
        {
            string xmpName = xmpNameOf(path);
            if (xmpName != null)
            {
                writeXmp(xmpName, wicFlags, value);
                return;
            }
            ushort tag;
            IFDStructure ifd = ifdOf(path, true, out tag);
            if (value is string && ((string)value).Length == 0)
            {
                ifd.RemoveTag(0, tag);
                return;
            }
            ifd.SetEntry(0, entryFor(tag, value));
        }

        #region IFD
        private IFDStructure ifdOf(string path, bool create, out ushort tag)
        {
            string[] parts = path.Split('/');
            string last = parts[parts.Length - 1];
            if (!last.StartsWith("{ushort=") || !last.EndsWith("}"))
            {
                throw new NotSupportedException("Unknown query path " + path);
            }
            tag = ushort.Parse(last.Substring(8, last.Length - 9));
            IFDTag ifdTag = file.GetTag(TagLib.TagTypes.TiffIFD, create) as IFDTag;
            if (ifdTag == null)
            {
                return null;
            }
            string directory = parts[parts.Length - 2];
            if (directory == "exif")
            {
                return ifdTag.ExifIFD;
            }
            if (directory == "gps")
            {
                return ifdTag.GPSIFD;
            }
            return ifdTag.Structure;
        }

        private static long pack(long numerator, long denominator)
        {
            return (numerator & 0xFFFFFFFF) | (denominator << 32);
        }

        private static object rawValue(IFDEntry entry)
        {
            if (entry is StringIFDEntry)
            {
                return ((StringIFDEntry)entry).Value.TrimEnd('\0');
            }
            if (entry is ShortIFDEntry)
            {
                return ((ShortIFDEntry)entry).Value;
            }
            if (entry is LongIFDEntry)
            {
                return ((LongIFDEntry)entry).Value;
            }
            if (entry is RationalIFDEntry)
            {
                Rational r = ((RationalIFDEntry)entry).Value;
                return (ulong)pack(r.Numerator, r.Denominator);
            }
            if (entry is SRationalIFDEntry)
            {
                SRational r = ((SRationalIFDEntry)entry).Value;
                return pack(r.Numerator, r.Denominator);
            }
            if (entry is RationalArrayIFDEntry)
            {
                Rational[] rs = ((RationalArrayIFDEntry)entry).Values;
                return Array.ConvertAll(rs, r => pack(r.Numerator, r.Denominator));
            }
            if (entry is SRationalArrayIFDEntry)
            {
                SRational[] rs = ((SRationalArrayIFDEntry)entry).Values;
                return Array.ConvertAll(rs, r => pack(r.Numerator, r.Denominator));
            }
            if (entry is ByteVectorIFDEntry)
            {
                return ((ByteVectorIFDEntry)entry).Data.Data;
            }
            if (entry is UndefinedIFDEntry)
            {
                return ((UndefinedIFDEntry)entry).Data.Data;
            }
            return null;
        }

        private static IFDEntry entryFor(ushort tag, object value)
        {
            if (value is string)
            {
                return new StringIFDEntry(tag, (string)value);
            }
            if (value is string[])
            {
                return new StringIFDEntry(tag, string.Join(";", (string[])value));
            }
            if (value is long || value is ulong)
            {
                long packed = Convert.ToInt64(value is ulong ? (long)(ulong)value : (long)value);
                if (signed(packed))
                {
                    return new SRationalIFDEntry(tag, new SRational((int)packed, (int)(packed >> 32)));
                }
                return new RationalIFDEntry(tag, new Rational((uint)packed, (uint)(packed >> 32)));
            }
            if (value is long[])
            {
                long[] packed = (long[])value;
                if (Array.Exists(packed, signed))
                {
                    return new SRationalArrayIFDEntry(tag, Array.ConvertAll(packed, p => new SRational((int)p, (int)(p >> 32))));
                }
                return new RationalArrayIFDEntry(tag, Array.ConvertAll(packed, p => new Rational((uint)p, (uint)(p >> 32))));
            }
            if (value is byte[])
            {
                return new ByteVectorIFDEntry(tag, new TagLib.ByteVector((byte[])value));
            }
            uint number = Convert.ToUInt32(value);
            if (number <= ushort.MaxValue)
            {
                return new ShortIFDEntry(tag, (ushort)number);
            }
            return new LongIFDEntry(tag, number);
        }

        private static bool signed(long packed)
        {
            return (int)packed < 0 || (int)(packed >> 32) < 0;
        }
        #endregion

        #region XMP
        private static string xmpNameOf(string path)
        {
            int at = path.IndexOf("/xmp/");
            return at < 0 ? null : path.Substring(at + 5);
        }

        private static string namespaceOf(string prefix)
        {
            switch (prefix)
            {
                case "dc": return XmpTag.DC_NS;
                case "exif": return XmpTag.EXIF_NS;
                case "photoshop": return XmpTag.PHOTOSHOP_NS;
                case "tiff": return XmpTag.TIFF_NS;
                case "xmp": return XmpTag.XAP_NS;
                case "Iptc4xmpCore": return "http://iptc.org/std/Iptc4xmpCore/1.0/xmlns/";
                default: throw new NotSupportedException("Unknown XMP prefix " + prefix);
            }
        }

        private XmpTag xmp(bool create)
        {
            return file.GetTag(TagLib.TagTypes.XMP, create) as XmpTag;
        }

        private object readXmp(string qualifiedName, uint wicFlags, bool vector)
        {
            XmpTag tag = xmp(false);
            if (tag == null)
            {
                return null;
            }
            string[] names = qualifiedName.Split(':');
            string ns = namespaceOf(names[0]);
            if (vector)
            {
                string[] items = tag.GetCollectionNode(ns, names[1]);
                return items == null || items.Length == 0 ? null : items;
            }
            if ((wicFlags & WIC_XMP_ALT) != 0)
            {
                return tag.GetLangAltNode(ns, names[1]);
            }
            return tag.GetTextNode(ns, names[1]);
        }

        private void writeXmp(string qualifiedName, uint wicFlags, object value)
        {
            XmpTag tag = xmp(true);
            string[] names = qualifiedName.Split(':');
            string ns = namespaceOf(names[0]);
            string text = value as string;
            if (text != null && text.Length == 0)
            {
                tag.SetTextNode(ns, names[1], null);
            }
            else if (value is string[])
            {
                tag.SetCollectionNode(ns, names[1], (string[])value, collectionType(wicFlags));
            }
            else if ((wicFlags & WIC_XMP_ALT) != 0)
            {
                tag.SetLangAltNode(ns, names[1], value.ToString());
            }
            else if ((wicFlags & (WIC_XMP_SEQ | WIC_XMP_BAG)) != 0)
            {
                tag.SetCollectionNode(ns, names[1], new string[] { value.ToString() }, collectionType(wicFlags));
            }
            else
            {
                tag.SetTextNode(ns, names[1], value.ToString());
            }
        }

        private static XmpNodeType collectionType(uint wicFlags)
        {
            if ((wicFlags & WIC_XMP_ALT) != 0)
            {
                return XmpNodeType.Alt;
            }
            return (wicFlags & WIC_XMP_SEQ) != 0 ? XmpNodeType.Seq : XmpNodeType.Bag;
        }
        #endregion

        /// <summary>
        /// Gives the value the CLR type that its VarType names; VT_EMPTY keeps the entry's own.
        /// </summary>
        private static object coerce(object raw, uint varType)
        {
            if (raw == null || varType == VT_EMPTY)
            {
                return raw;
            }
            uint baseType = varType & ~VT_VECTOR;
            bool vector = (varType & VT_VECTOR) != 0;
            bool text = baseType == VT_LPSTR || baseType == VT_LPWSTR || baseType == VT_BSTR;
            if (text && vector)
            {
                return raw is string ? new string[] { (string)raw } : raw as string[] ?? fail(raw);
            }
            if (text)
            {
                return raw as string ?? fail(raw);
            }
            if (baseType == VT_I8 && vector)
            {
                return raw as long[] ?? fail(raw);
            }
            if (baseType == VT_I8 && (raw is long || raw is ulong))
            {
                return raw is ulong ? (long)(ulong)raw : raw;
            }
            if (baseType == VT_UI8 && (raw is long || raw is ulong))
            {
                return raw is long ? (ulong)(long)raw : raw;
            }
            if (baseType == VT_UI2 && !vector && (raw is IConvertible) && !(raw is long || raw is ulong))
            {
                return Convert.ToUInt16(raw);
            }
            return fail(raw);
        }

        private static object fail(object raw)
        {
            throw new FormatException("Unexpected value of type " + raw.GetType());
        }
    }
}
