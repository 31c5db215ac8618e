/*
 * Loads metadata policies and checks that names, translators and types resolve, and that malformed
 * policies are refused. policyOf and tagOf build a minimal policy XML with one default JPEG image
 * type and load it from a temp file through MetadataPolicyManager; MetadataTests uses them too.
 */
using System.IO;
using Microsoft.ImageMetadata;
using Xunit;

namespace ImageMetadata.Tests
{
    public class PolicyTests
    {
        /// <summary>
        /// A tag index of -1 means the name was not found, and a translator index of -1 means the
        /// tag has no translator. The raw tag count must match the count reported by the reader
        /// that ComClass builds.
        /// </summary>
        [Fact]
        public void DefaultPolicyResolvesEveryNameWithItsTranslator()
        {
            MetadataPolicy policy = MetadataPolicyManager.DefaultPolicy;
            string[] names = { "System_ApplicationName", "LatLong", "Exif_LatLong", "Xmp_LatLong", "Title", "Author",
                "Xmp_Dc_Subject", "Xmp_Dc_Description", "Copyright", "Rating", "Exif_DateTimeOriginal", "Ifd_Make",
                "Ifd_Model", "Exif_ExposureTime", "Exif_FNumber", "Exif_ISOSpeedRatings", "Exif_FocalLength",
                "Xmp_PS_City", "Xmp_PS_State", "Xmp_PS_Country", "Xmp_Iptc_Location" };
            foreach (string name in names)
            {
                int idx = policy.getTagIndex(name);
                Assert.True(idx > -1, name);
                int translator = policy.getTag(idx).DataTranslatorIdx;
                if (translator > -1)
                {
                    Assert.NotNull(policy.DataTranslatorsList[translator].TranslatorType);
                }
            }
            Assert.Equal(policy.RawTagCount, policy.ComClass.GetTagCount());
        }

        /// <summary>
        /// A policy of one JPEG type with the given tags, policies and types sections.
        /// </summary>
        internal static MetadataPolicy policyOf(string tags, string policies, string types, string imageTypes = "")
        {
            // The GUID equals QueryReader.GUID_JPEG. Any extra image types are appended after this
            // default one, and the XML goes through a temp file because loadPolicy takes a path.
            string xml = "<MetadataPolicy DefaultObject=\"rawValue\" PhotoInfoCompat=\"no\">" +
                "<ImageTypes><ImageType Mime=\"image/jpeg\" Guid=\"{19e4a5aa-5662-4fc5-a0c0-1758028e1057}\" Default=\"true\" />" + imageTypes + "</ImageTypes>" +
                "<Tags>" + tags + "</Tags><Policies>" + policies + "</Policies>" + types + "</MetadataPolicy>";
            string file = Path.GetTempFileName();
            File.WriteAllText(file, xml);
            return new MetadataPolicyManager().loadPolicy(file);
        }

        /// <summary>
        /// attributes is pasted right after the name's closing quote, so it must begin with a
        /// space, as in " Write=...". QueryReader resolves /app1/ifd/{ushort=N} to tag N of the
        /// root IFD, because "ifd" is neither exif nor gps.
        /// </summary>
        internal static string tagOf(string name, int number, string attributes = "", string varType = "VT_LPSTR")
        {
            return "<Tag Name=\"" + name + "\"" + attributes + "><File Type=\"image/jpeg\" Path=\"/app1/ifd/{ushort=" + number +
                "}\"><VarType Name=\"" + varType + "\" /></File></Tag>";
        }

        /// <summary>
        /// Int32 is never declared, neither when Types names only Int64 nor when there is no Types
        /// section. The short 4 in tag 18246, read as VT_UI2, must still come back as 4.
        /// </summary>
        [Theory]
        [InlineData("<Types><Type Name=\"Int64\" /></Types>")]
        [InlineData("")]
        public void UndeclaredIntrinsicTypeIsResolved(string types)
        {
            MetadataPolicy policy = policyOf(tagOf("Stars", 18246, " DataType=\"Int32\"", "VT_UI2"), "", types);
            string file = MetadataTests.copyOf("tiny.jpg");
            using (TagLib.Image.File image = (TagLib.Image.File)TagLib.File.Create(file))
            {
                ((TagLib.IFD.IFDTag)image.GetTag(TagLib.TagTypes.TiffIFD, true)).Structure.SetEntry(0, new TagLib.IFD.Entries.ShortIFDEntry(18246, 4));
                image.Save();
            }
            Assert.Equal(4, new ImageFileProxy(file, policy).Data[policy.getTagIndex("Stars")]);
        }

        /// <summary>
        /// The extra type aliases to image/none, which no type declares. Loading succeeds, but
        /// ComClass must throw on the second access as on the first, and Assert.Throws accepts
        /// exactly System.Exception, not a subclass.
        /// </summary>
        [Fact]
        public void PolicyThatCannotConfigureTheReaderFailsEveryTime()
        {
            MetadataPolicy policy = policyOf(tagOf("T", 270), "", "",
                "<ImageType Mime=\"image/x\" Guid=\"{00000000-0000-0000-0000-000000000001}\" AliasTo=\"image/none\" />");
            Assert.Throws<System.Exception>(() => policy.ComClass);
            Assert.Throws<System.Exception>(() => policy.ComClass);
        }

        /// <summary>
        /// Against a policy declaring only tag T, type Int32 and StringTranslator, each case names
        /// an unknown tag, translator, data type or Write value. Each of these must make loadPolicy
        /// throw ParseMetadataException.
        /// </summary>
        [Theory]
        [InlineData("<Policy Name=\"P\"><Tag Name=\"NoSuchTag\" /></Policy>", "")]
        [InlineData("<Policy Name=\"P\" Translator=\"NoSuchTranslator\"><Tag Name=\"T\" /></Policy>", "")]
        [InlineData("<Policy Name=\"P\" DataType=\"NoSuchType\"><Tag Name=\"T\" /></Policy>", "")]
        [InlineData("<Policy Name=\"P\"><Tag Name=\"T\" /></Policy>", " Write=\"sometimes\"")]
        public void BrokenPolicyIsRefused(string policyXml, string tagAttributes)
        {
            string xml = "<MetadataPolicy DefaultObject=\"rawValue\" PhotoInfoCompat=\"no\">" +
                "<ImageTypes><ImageType Mime=\"image/jpeg\" Guid=\"{19e4a5aa-5662-4fc5-a0c0-1758028e1057}\" Default=\"true\" /></ImageTypes>" +
                "<Tags><Tag Name=\"T\"" + tagAttributes + "><File Type=\"image/jpeg\" Path=\"/app1/ifd/{ushort=270}\"><VarType Name=\"VT_LPSTR\" /></File></Tag></Tags>" +
                "<Policies>" + policyXml + "</Policies><Types><Type Name=\"Int32\" /></Types>" +
                "<Translators><Translator Name=\"StringTranslator\" Namespace=\"Microsoft.ImageMetadata\" /></Translators></MetadataPolicy>";
            string file = Path.GetTempFileName();
            File.WriteAllText(file, xml);
            Assert.Throws<ParseMetadataException>(() => new MetadataPolicyManager().loadPolicy(file));
        }
    }
}
