/*
 * Exercises translators and value types on their own, without an image file or proxy.
 */
using Microsoft.ImageMetadata;
using Xunit;

namespace ImageMetadata.Tests
{
    public class TranslatorTests
    {
        /// <summary>
        /// 2023 has no 29 February, and 2023:02 lacks day and time; both must throw from
        /// translateIn.
        /// </summary>
        [Theory]
        [InlineData("2023:02:29 10:00:00")]
        [InlineData("2023:02")]
        public void ImpossibleOrShortDateIsAFormatError(string text)
        {
            MetadataPolicy policy = MetadataPolicyManager.DefaultPolicy;
            BasicTagNode tag = policy.getTag(policy.getTagIndex("Exif_DateTimeOriginal"));
            Assert.Throws<InvalidMetadataDateFormatException>(() => new DateTimeTranslator().translateIn(text, tag));
        }

        [Fact]
        public void AnglesCompareAlikeInBothOrders()
        {
            // The minutes differ by 0.001. Equality itself is left open; only the answer must not
            // depend on which side calls Equals.
            LatitudeDirectionData a = new LatitudeDirectionData(37, 25.0, true);
            LatitudeDirectionData b = new LatitudeDirectionData(37, 25.001, true);
            Assert.Equal(a.Equals(b), b.Equals(a));
        }

        [Fact]
        public void ArraysWithNullMembersCompare()
        {
            // Arrays with the same null first member compare equal, yet differ from a fully filled
            // 5, 5.
            RationalArray partly = new RationalArray();
            partly.translateIn(new Rational[] { null, new Rational(5L) }, null);
            RationalArray same = new RationalArray();
            same.translateIn(new Rational[] { null, new Rational(5L) }, null);
            Assert.True(partly.Equals(same));
            Assert.False(partly.Equals(new RationalArray(new long[] { 5L, 5L })));
        }

        [Fact]
        public void RationalsKeepTheValueTheyAreMadeFrom()
        {
            // 5.6 from text, 0.25 from a copied 1/4, and 2.5 from both text and a double must come
            // back unchanged.
            Assert.Equal(5.6, (double)new Rational("5.6").convertToIntrinsic(), 5);
            Assert.Equal(0.25, (double)new Rational(new Rational("1/4")).convertToIntrinsic(), 5);
            Assert.Equal(5.0, (double)new URational("5").convertToIntrinsic(), 5);
            Assert.Equal(2.5, (double)new URational("2.5").convertToIntrinsic(), 5);
            Assert.Equal(2.5, (double)new URational(2.5).convertToIntrinsic(), 5);
        }
    }
}
