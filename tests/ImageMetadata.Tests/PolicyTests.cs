using System.IO;
using Microsoft.ImageMetadata;
using Xunit;

namespace ImageMetadata.Tests
{
    public class PolicyTests
    {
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
