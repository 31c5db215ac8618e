/*
 * Runs images through ImageFileProxy and checks the values that come out, mostly under the default
 * policy. Several tests first write raw EXIF, GPS or XMP entries into a temporary copy of a
 * fixture with TagLib. They then open that copy with a proxy and compare the translated values,
 * read by tag name. Others set values through the proxy's Data, commit, and open a second proxy on
 * the same file to see what was stored. The rest cover culture-independent coordinate text, write
 * and read rules declared in a small policy, empty constructors, and files that are missing or not
 * images.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.ImageMetadata;
using TagLib.IFD;
using TagLib.IFD.Entries;
using Rational = TagLib.IFD.Entries.Rational;
using TagLib.Xmp;
using Xunit;

namespace ImageMetadata.Tests
{
    public class MetadataTests
    {
        /// <summary>
        /// value() looks names up in this policy, so it only suits proxies built from it; the tests
        /// that make their own policy index Data directly.
        /// </summary>
        private static readonly MetadataPolicy policy = MetadataPolicyManager.DefaultPolicy;

        /// <summary>
        /// Copies a fixture from the data folder beside the test assembly to a temp file with a
        /// fresh GUID name, so each test edits its own file. The extension is kept because
        /// TagLib.File.Create picks the JPEG or TIFF reader from it.
        /// </summary>
        internal static string copyOf(string name)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + Path.GetExtension(name));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "data", name), file);
            return file;
        }

        /// <summary>
        /// The policy maps the name to an index, and Data's indexer gives the translated value held
        /// for that index.
        /// </summary>
        private static object value(ImageFileProxy image, string name)
        {
            return image.Data[policy.getTagIndex(name)];
        }

        /// <summary>
        /// Run once on a JPEG copy and once on a TIFF copy. Writes raw entries directly with TagLib
        /// and expects the default policy to hand them back as typed values.
        /// </summary>
        [Theory]
        [InlineData("tiny.jpg")]
        [InlineData("tiny.tif")]
        public void ReadsTranslatedValuesWrittenByAnotherTool(string name)
        {
            string file = copyOf(name);
            using (TagLib.Image.File image = (TagLib.Image.File)TagLib.File.Create(file))
            {
                // Passing true creates the IFD tag when the copy has none, so the SetEntry calls
                // below always have a structure to write into.
                IFDTag ifd = (IFDTag)image.GetTag(TagLib.TagTypes.TiffIFD, true);
                ifd.Structure.SetEntry(0, new StringIFDEntry(271, "Maker"));
                // The short 50 stored here is expected back as a Rating of 3; the edit test below
                // pairs Rating 4 with 75 in the same way.
                ifd.Structure.SetEntry(0, new ShortIFDEntry(18249, 50));
                ifd.ExifIFD.SetEntry(0, new StringIFDEntry(36867, "2024:05:06 07:08:09"));
                // Rational is TagLib's here, through the alias at the top, not the
                // Microsoft.ImageMetadata type of the same name. 1/250 and 28/10 are expected to
                // print as 1/250 and f/2.8.
                ifd.ExifIFD.SetEntry(0, new RationalIFDEntry(33434, new Rational(1, 250)));
                ifd.ExifIFD.SetEntry(0, new RationalIFDEntry(33437, new Rational(28, 10)));
                ifd.ExifIFD.SetEntry(0, new ShortIFDEntry(34855, 400));
                // Reference S with 33, 30, 0 gives -(33 + 30/60) = -33.5, and E with 151, 15, 0
                // gives 151 + 15/60 = 151.25. These are the latitude and longitude checked below.
                ifd.GPSIFD.SetEntry(0, new StringIFDEntry(1, "S"));
                ifd.GPSIFD.SetEntry(0, new RationalArrayIFDEntry(2, new[] { new Rational(33, 1), new Rational(30, 1), new Rational(0, 1) }));
                ifd.GPSIFD.SetEntry(0, new StringIFDEntry(3, "E"));
                ifd.GPSIFD.SetEntry(0, new RationalArrayIFDEntry(4, new[] { new Rational(151, 1), new Rational(15, 1), new Rational(0, 1) }));
                XmpTag xmp = (XmpTag)image.GetTag(TagLib.TagTypes.XMP, true);
                xmp.SetLangAltNode(XmpTag.DC_NS, "title", "Harbour");
                // Stored as a bag of sea then boat. The check below expects StringArray.Equals to
                // match "boat; sea", so neither the order nor the space after the semicolon may
                // matter.
                xmp.SetCollectionNode(XmpTag.DC_NS, "subject", new[] { "sea", "boat" }, XmpNodeType.Bag);
                // Saving and leaving the using block put the entries on disk and release TagLib's
                // handle before the proxy opens the same file.
                image.Save();
            }

            ImageFileProxy proxy = new ImageFileProxy(file, policy);
            Assert.Equal("Harbour", value(proxy, "Title"));
            Assert.Equal("Maker", value(proxy, "Ifd_Make"));
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), value(proxy, "Exif_DateTimeOriginal"));
            Assert.Equal(3, value(proxy, "Rating"));
            Assert.Equal(400, value(proxy, "Exif_ISOSpeedRatings"));
            Assert.Equal("1/250", value(proxy, "Exif_ExposureTime").ToString());
            Assert.Equal("f/2.8", value(proxy, "Exif_FNumber").ToString());
            Assert.True(((StringArray)value(proxy, "Xmp_Dc_Subject")).Equals("boat; sea"));
            LatLongDatum where = (LatLongDatum)value(proxy, "LatLong");
            Assert.Equal(-33.5, where.Latitude.DecimalDegrees, 4);
            Assert.Equal(151.25, where.Longitude.DecimalDegrees, 4);
            Assert.True(proxy.Valid);
        }

        /// <summary>
        /// Values set in Data are held as pending edits until commit. A second proxy on the file
        /// then shows what was written, including tags the policy fills from others.
        /// </summary>
        [Theory]
        [InlineData("tiny.jpg")]
        [InlineData("tiny.tif")]
        public void EditsAreCommittedAndReadBack(string name)
        {
            string file = copyOf(name);
            ImageFileProxy proxy = new ImageFileProxy(file, policy);
            List<int> changed = new List<int>();
            proxy.MetadataValueChanged += (image, idx) => changed.Add(idx);
            // A freshly opened proxy has nothing pending.
            Assert.False(proxy.Data.Dirty());

            proxy.Data[policy.getTagIndex("Xmp_PS_City")] = "Lyon";
            proxy.Data[policy.getTagIndex("Author")] = "Ann";
            proxy.Data[policy.getTagIndex("Rating")] = 4;
            // Given as one string; after commit it is expected back as the two items blue and red.
            proxy.Data[policy.getTagIndex("Xmp_Dc_Subject")] = "red; blue";
            proxy.Data[policy.getTagIndex("LatLong")] = new LatLongDatum(45.75, -4.85);
            Assert.True(proxy.Data.Dirty());
            Assert.Contains(policy.getTagIndex("Author"), changed);
            Assert.Contains(policy.getTagIndex("LatLong"), changed);
            // The default policy is expected to refuse writes to Ifd_Model.
            Assert.Throws<WritingReadOnlyMetadataException>(() => proxy.Data[policy.getTagIndex("Ifd_Model")] = "X");
            proxy.commit();
            Assert.False(proxy.Data.Dirty());

            // A new proxy rereads the file, so these checks see what was saved, not the first
            // proxy's values.
            ImageFileProxy again = new ImageFileProxy(file, policy);
            Assert.Equal("Lyon", value(again, "Xmp_PS_City"));
            Assert.Equal("Ann", value(again, "Author"));
            // Writing Author is expected to fill Ifd_Artist too. Rating 4 is expected to store 75
            // as the percent, and LatLong to land in both its EXIF and XMP forms.
            Assert.Equal("Ann", value(again, "Ifd_Artist"));
            Assert.Equal(4, value(again, "Rating"));
            Assert.Equal(75, value(again, "Ifd_RatingPercent"));
            Assert.True(((StringArray)value(again, "Xmp_Dc_Subject")).Equals("blue;red"));
            Assert.Equal(new LatLongDatum(45.75, -4.85), value(again, "Exif_LatLong"));
            Assert.Equal(new LatLongDatum(45.75, -4.85), value(again, "Xmp_LatLong"));
            // Commit is also expected to stamp a fixed application name, although the test never
            // sets one.
            Assert.Equal("Fabrikam Pro Photo Tools", value(again, "System_ApplicationName"));

            // Assigning null and committing removes the tag, so a third proxy reads null.
            again.Data[policy.getTagIndex("Xmp_PS_City")] = null;
            again.commit();
            Assert.Null(value(new ImageFileProxy(file, policy), "Xmp_PS_City"));
        }

        /// <summary>
        /// German culture writes decimals with a comma. The dot-separated text must therefore be
        /// parsed and stored without regard to culture for 45.7525 and -4.85 to read back.
        /// </summary>
        [Fact]
        public void LocationTextIsReadAndWrittenAlikeInAnyCulture()
        {
            CultureInfo before = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                string file = copyOf("tiny.jpg");
                ImageFileProxy proxy = new ImageFileProxy(file, policy);
                proxy.Data[policy.getTagIndex("LatLong")] = new LatLongDatum("45.7525", "-4.85");
                proxy.commit();
                Assert.Equal(new LatLongDatum(45.7525, -4.85), value(new ImageFileProxy(file, policy), "Xmp_LatLong"));
            }
            finally
            {
                // Restored in finally, so a failed assertion doesn't leave later tests on this
                // thread running under de-DE.
                CultureInfo.CurrentCulture = before;
            }
        }

        /// <summary>
        /// A one-tag policy where Who has Write="previousData". A non-null value is expected to be
        /// accepted and marked dirty for that index, and null to be refused.
        /// </summary>
        [Fact]
        public void TagWrittenOnlyWithAValueTakesAValueAndRefusesNull()
        {
            MetadataPolicy strict = PolicyTests.policyOf(PolicyTests.tagOf("Who", 315, " Write=\"previousData\""), "", "");
            ImageFileProxy proxy = new ImageFileProxy(copyOf("tiny.jpg"), strict);
            int who = strict.getTagIndex("Who");
            proxy.Data[who] = "Ann";
            Assert.True(proxy.Data.Dirty(who));
            Assert.Throws<WritingReadOnlyMetadataException>(() => proxy.Data[who] = null);
        }

        /// <summary>
        /// P lists First then Second, with Second marked Read="immediate", while the file holds a
        /// in tag 270 and b in tag 315. Both P and Second are expected to read a, not b, without
        /// anything being marked dirty.
        /// </summary>
        [Fact]
        public void ImmediateReferenceTakesThePolicyValueWithoutBeingMarked()
        {
            MetadataPolicy immediate = PolicyTests.policyOf(PolicyTests.tagOf("First", 270) + PolicyTests.tagOf("Second", 315),
                "<Policy Name=\"P\"><Tag Name=\"First\" /><Tag Name=\"Second\" Read=\"immediate\" /></Policy>", "");
            string file = copyOf("tiny.jpg");
            using (TagLib.Image.File image = (TagLib.Image.File)TagLib.File.Create(file))
            {
                IFDTag ifd = (IFDTag)image.GetTag(TagLib.TagTypes.TiffIFD, true);
                ifd.Structure.SetEntry(0, new StringIFDEntry(270, "a"));
                ifd.Structure.SetEntry(0, new StringIFDEntry(315, "b"));
                image.Save();
            }
            ImageFileProxy proxy = new ImageFileProxy(file, immediate);
            Assert.Equal("a", proxy.Data[immediate.getTagIndex("P")]);
            Assert.Equal("a", proxy.Data[immediate.getTagIndex("Second")]);
            Assert.False(proxy.Data.Dirty());
        }

        [Fact]
        public void ProxyAndPolicyMadeEmptyHoldNothing()
        {
            Assert.False(new ImageFileProxy().Loaded);
            Assert.Equal(0, new MetadataPolicy().TagCount);
        }

        [Fact]
        public void MissingFileIsRefused()
        {
            // Expected to throw from the constructor itself, before any load.
            Assert.Throws<InvalidFileMetaDataException>(() => new ImageFileProxy(Path.Combine(Path.GetTempPath(), "no-such-image.jpg"), policy));
        }

        /// <summary>
        /// A .jpg file holding plain text. Constructing a proxy on it is expected to succeed, with
        /// only loading failing.
        /// </summary>
        [Fact]
        public void FileThatIsNoImageGivesNullsWithErrorCodesAndThrowsWithout()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
            File.WriteAllText(file, "not an image");

            ImageFileProxy quiet = new ImageFileProxy(file, policy);
            ImageFileProxyErrorDescription reported = null;
            // The handler and UseErrorCodes are set before the first read. The failure of that
            // read should then show as null, Valid false and a reported error, not as an
            // exception.
            quiet.ImageFileProxyError += (image, desc) => reported = desc;
            quiet.Data.UseErrorCodes = true;
            Assert.Null(value(quiet, "Title"));
            Assert.False(quiet.Valid);
            Assert.NotNull(reported);

            ImageFileProxy loud = new ImageFileProxy(file, policy);
            // Without error codes, loading the same file directly is expected to throw.
            Assert.Throws<InvalidMetadataNativeException>(() => loud.Data.load());
        }
    }
}
