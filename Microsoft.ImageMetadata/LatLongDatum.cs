/*
 * Pairs a latitude and a longitude, each a DirectionData, and converts the pair to and from the
 * two shapes GPS tags use. translateIn takes an object array checked by
 * ExtendedValueArray.verifyArray. A four-member array is read as Exif hemisphere letters and
 * RationalArray degree triples, a two-member array as Xmp strings, and the parsed parts replace
 * this instance's fields. translateOut works the other way on a caller-supplied array whose last
 * slot holds the datum, writing the Exif or Xmp form, chosen by the tag name, into the earlier
 * slots. Degree limits come from the Latitude and Longitude subclasses, which cap degrees at 90
 * and 180.
 */
using System;
using System.Globalization;

namespace Microsoft.ImageMetadata
{
    /// <summary>
    /// Specialized extended value that allows the GPSLocation smart object to
    /// scrub data in another way.
    /// </summary>
    public class LatLongDatum : ExtendedValue
    {
        #region Data
        /// <summary>
        /// Filled by the constructors or by translateIn; the parameterless constructor leaves both
        /// null.
        /// </summary>
        protected DirectionData latitude;
        protected DirectionData longitude;
        #endregion
        #region Transforms
        public override object translateIn(object obj, BasicTagNode tag)
        {
            // Only two- and four-member arrays pass. With consistency checking on, an array with
            // some but not all members null yields MISSING_MEMBERS, which reaches the default case
            // and throws.
            int[] lengthsAllowed = new int[2];
            lengthsAllowed[0] = 2; // xmp data only
            lengthsAllowed[1] = 4; // exif data
            // each latitude/Longitude expects one of two forms:
            // Exif Form:
            // (refLat, DegMin, refLong, DegMin)
            // latitude direction N or S, parts are degrees and minutes
            // longitude direction E or W, parts are degrees and minutes
            // (String, Rational[3], String, Rational[3])

            // Xmp form:
            // (string, string)
            // latitude of the form dir,dir decimal or dir,dmmsss format
            // longitude in the same form
            int check = ExtendedValueArray.verifyArray(obj, lengthsAllowed, true);
            switch (check)
            {
                // A null input or an array holding only nulls means there is no GPS value, so null
                // is returned rather than this.
                case ExtendedValueArray.NULL_VALUE:
                    return null;
                // Anything that is not an object[] of length 2 or 4 lands here. A LatLongDatum is
                // returned unchanged, so passing translateIn its own output gives the same object
                // back.
                case ExtendedValueArray.INVALID_ARRAY:
                    // It better be a LatLongDatum
                    if (obj is LatLongDatum)
                    {
                        return obj;
                    }
                    throw new InvalidFileMetaDataException("GPS data invalid");
                case ExtendedValueArray.VALID_ARRAY:
                    object[] array = (object[])obj;
                    // The length picks the form: 4 is the Exif letter/rational form, 2 the Xmp
                    // string form. Both helpers overwrite this instance's fields and return this.
                    if (array.Length == 4)
                    {
                        return translateInExifData(array, tag);
                    }
                    else if (array.Length == 2)
                    {
                        return translateInXmpData(array, tag);
                    }
                    else
                    {
                        throw new InvalidFileMetaDataException("LatLong data invalid");
                    }
                default:
                    throw new InvalidFileMetaDataException("LatLong data invalid");
            }
        }

        public override object translateOut(object obj, BasicTagNode tag)
        {
            int type;
            // The tag name picks the output form: type 0 writes Exif into a five-slot array, type
            // 1 writes Xmp into a three-slot array, and any other name throws. tag is
            // dereferenced, so it must not be null.
            if (tag.Name.Equals("Exif_LatLong"))
            {
                type = 0;
            }
            else if (tag.Name.Equals("Xmp_LatLong"))
            {
                type = 1;
            }
            else
            {
                throw new InvalidFileMetaDataException("LatLongDatum invalid");
            }
            // Consistency is not checked, so the leading slots may be null on entry; only the
            // length must be exactly 5 or 3.
            if (ExtendedValueArray.verifyArray(obj, type == 0 ? 5 : 3, false) != ExtendedValueArray.VALID_ARRAY)
            {
                throw new InvalidFileMetaDataException("LatLongDatum invalid");
            }
            // valid array of at least length 3 (support for writing into GPS location)
            object[] array = (object[])obj;

            int length = array.Length;

            // The last slot carries the value to write. When it is null, every earlier slot is set
            // to null and the array is returned holding no location.
            if (array[length - 1] == null)
            {
                // wipe out the values inside the array
                for (int i = 0; i < length-1; i++)
                {
                    array[i] = null;
                }
            }
            else
            {
                // A non-null last slot must be a LatLongDatum. Its parts are written over the
                // earlier slots in place, and the same array is returned.
                if (!(array[length - 1] is LatLongDatum))
                {
                    throw new InvalidFileMetaDataException("LatLong data invalid");
                }
                LatLongDatum data = (LatLongDatum)array[length - 1];
                if (type == 0)
                {
                    // Exif layout: slot 0 is the latitude letter, slot 1 the latitude triple, slot
                    // 2 the longitude letter, slot 3 the longitude triple. The last slot still
                    // holds the datum.
                    array[0] = (data.Latitude.Direction) ? "N" : "S";
                    array[2] = (data.Longitude.Direction) ? "E" : "W";
                    // Each triple is degrees, decimal minutes and zero seconds, because the
                    // minutes already carry the fraction. For 37.41816 N, DegreesMinutes gives
                    // [37, 25.0896], so slot 1 becomes a RationalArray built from 37, 25.0896 and
                    // 0. Math.Abs drops the minus sign that DegreesMinutes gives southern or
                    // western degrees, because the letter holds the hemisphere.
                    double[] doubles = new double[3];
                    double[] temp = data.Latitude.DegreesMinutes;
                    doubles[0] = Math.Abs(temp[0]);
                    doubles[1] = temp[1];
                    doubles[2] = 0;
                    array[1] = new RationalArray(doubles);
                    temp = data.longitude.DegreesMinutes;
                    doubles[0] = Math.Abs(temp[0]);
                    doubles[1] = temp[1];
                    doubles[2] = 0;
                    array[3] = new RationalArray(doubles);
                }
                else
                {
                    // Xmp takes degrees, decimal minutes and the hemisphere letter, such as
                    // "37,25.0896N" in any culture, the form that translateInXmpData reads back.
                    double[] lat = data.Latitude.DegreesMinutes;
                    // Math.Abs on the truncated degrees drops the sign DegreesMinutes adds for
                    // south or west. The third slot keeps the datum.
                    array[0] = Math.Abs((int)lat[0]) + "," + lat[1].ToString(CultureInfo.InvariantCulture) + (data.Latitude.Direction ? "N" : "S");
                    double[] lng = data.Longitude.DegreesMinutes;
                    array[1] = Math.Abs((int)lng[0]) + "," + lng[1].ToString(CultureInfo.InvariantCulture) + (data.Longitude.Direction ? "E" : "W");
                }
            }

            return array;
        }


        /// <summary>
        /// Helper function to answer the intrinistic question of
        /// what the TranslateOut should output if there is no
        /// specific intention of what value is desired in the
        /// translateOut call.
        /// </summary>
        /// <returns></returns>
        public override object convertToIntrinsic()
        {
            // A coordinate pair has no intrinsic form here, so null is always returned.
            return null;
        }
        #endregion

        #region Equals/GetHashCode

        /// <summary>
        /// Override equals method
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Two datums are equal when both parts pass DirectionData.Equals, which allows small
            // tolerances in decimal degrees and minutes. Any other type falls back to reference
            // equality.
            if (obj is LatLongDatum)
            {
                if (!((LatLongDatum)obj).latitude.Equals(this.latitude))
                {
                    return false;
                }
                if (!((LatLongDatum)obj).longitude.Equals(this.longitude))
                {
                    return false;
                }
                return true;
            }
            return base.Equals(obj);
        }


        public override int GetHashCode()
        {
            // XOR of the two part hashes. DirectionData hashes only the direction and the whole
            // degrees, so datums that Equals treats as equal within tolerance hash alike. A null
            // part adds nothing.
            int working = 0;
            if (this.Latitude != null)
            {
                working = this.latitude.GetHashCode();
            }
            if (this.Longitude != null)
            {
                working ^= this.longitude.GetHashCode();
            }
            return working;
        }



        #endregion
        #region Constructors
        /// <summary>
        /// Leaves both parts null until translateIn fills them.
        /// </summary>
        public LatLongDatum()
        { }

        public LatLongDatum(DirectionData lat, DirectionData lng)
        {
            latitude = lat;
            longitude = lng;
        }
        /// <summary>
        /// Each string can be a decimal number such as -37.41816, or degrees, a comma, decimal
        /// minutes and a hemisphere letter, such as 37,25.0896N. Anything else throws
        /// ParseMetadataException.
        /// </summary>
        public LatLongDatum(string lat, string lng)
        {
            latitude = new LatitudeDirectionData(lat);
            longitude = new LongitudeDirectionData(lng);
        }
        /// <summary>
        /// Negative values mean south or west. Magnitudes above 90 or 180 throw
        /// InvalidMetadataDataFormatException.
        /// </summary>
        public LatLongDatum(double decLat, double decLng)
        {
            latitude = new LatitudeDirectionData(decLat);
            longitude = new LongitudeDirectionData(decLng);
        }
        /// <summary>
        /// Only the size of the degrees is kept; the hemisphere comes from the bool flags, where
        /// true means north or east.
        /// </summary>
        public LatLongDatum(int d1, double mins1, bool dirLat,
            int d2, double mins2, bool dirLong)
        {
            latitude = new LatitudeDirectionData(d1, mins1, dirLat);
            longitude = new LongitudeDirectionData(d2, mins2, dirLong);
        }
        /// <summary>
        /// The int-seconds form delegates to the double-seconds form, which rejects negative
        /// degrees as well as degrees above the cap.
        /// </summary>
        public LatLongDatum(int deg1, int min1, int sec1, bool dir1,
            int deg2, int min2, int sec2, bool dir2)
        {
            latitude = new LatitudeDirectionData(deg1, min1, sec1, dir1);
            longitude = new LongitudeDirectionData(deg2, min2, sec2, dir2);
        }
        public LatLongDatum(int deg1, int min1, double sec1, bool dir1,
            int deg2, int min2, double sec2, bool dir2)
        {
            latitude = new LatitudeDirectionData(deg1, min1, sec1, dir1);
            longitude = new LongitudeDirectionData(deg2, min2, sec2, dir2);
        }
        #endregion

        // override with accessors
        public DirectionData Latitude
        {
            get { return latitude; }
        }

        // override with accessors
        public DirectionData Longitude
        {
            get { return longitude; }
        }

        /// <summary>
        /// Uses each part's default degrees-and-decimal-minutes text with its hemisphere letter,
        /// for example (37º, 25.0896 N, 122º, 5.5 W).
        /// </summary>
        protected override string getStringRepresentation()
        {
            return "(" + latitude.ToString() + ", "
                + longitude.ToString() + ")";
        }

        #region Helper
        // interpret the three RationalValue Array as
        // a fractional degrees and minutes portion value
        private double fractionFromDegreesAndMinutes(RationalArray array)
        {
            // 0 = whole, 1 = mins, 2 = secs
            if (array.Length != 3)
            {
                // Exif stores degrees, minutes and seconds as three rationals. Only the minutes
                // and seconds are combined here; the caller reads the degrees.
                throw new InvalidFileMetaDataException("GPS data invalid");
            }
            if (array[1] == null)
            {
                throw new InvalidFileMetaDataException("GPS data invalid");
            }
            // Missing or zero seconds mean the minutes already hold the fraction, which is the
            // form translateOut writes. Otherwise the seconds are folded in: minutes 25 and
            // seconds 5.376 give 25 + 5.376/60 = 25.0896.
            if (array[2] == null || (double)((Rational)array[2]).convertToIntrinsic() == 0)
            {
                return (double)((Rational)array[1]).convertToIntrinsic();
            }
            double mins = (double)((Rational)array[1]).convertToIntrinsic();
            double secs = (double)((Rational)array[2]).convertToIntrinsic();
            return mins + (secs / 60);
        }

        private object translateInExifData(object[] objArray, BasicTagNode tag)
        {
            // four components are lat ref, lat rational
            if (!(objArray[0] is String))
            {
                throw new InvalidFileMetaDataException("LatLong data invalid");
            }
            if (!(objArray[1] is RationalArray))
            {
                throw new InvalidFileMetaDataException("LatLong data invalid");
            }
            // long ref, long rational
            if (!(objArray[2] is String))
            {
                throw new InvalidFileMetaDataException("LatLong data invalid");
            }
            if (!(objArray[3] is RationalArray))
            {
                throw new InvalidFileMetaDataException("LatLong data invalid");
            }
            // components seem to be ok
            double latMins = fractionFromDegreesAndMinutes((RationalArray)objArray[1]);
            double longMins = fractionFromDegreesAndMinutes((RationalArray)objArray[3]);

            // The hemisphere letters must be the uppercase strings N or S and E or W; any other
            // value, including lowercase, throws.
            bool dir1, dir2;
            // The int cast truncates toward zero, so a fractional degree such as 37.5 loses its
            // .5. Only the minutes and seconds carry fractions.
            int degree1 = (int)(double)((Rational)((RationalArray)objArray[1])[0]).convertToIntrinsic();
            int degree2 = (int)(double)((Rational)((RationalArray)objArray[3])[0]).convertToIntrinsic();

            // latitude hemisphere
            if (((String)objArray[0]).CompareTo("S") == 0)
            {
                dir1 = false;
            }
            else if (((String)objArray[0]).CompareTo("N") == 0)
            {
                dir1 = true;
            }
            else
            {
                throw new InvalidFileMetaDataException("GPS data invalid");
            }

            // longitude hemisphere
            if (((String)objArray[2]).CompareTo("W") == 0)
            {
                dir2 = false;
            }
            else if (((String)objArray[2]).CompareTo("E") == 0)
            {
                dir2 = true;
            }
            else
            {
                throw new InvalidFileMetaDataException("GPS data invalid");
            }

            // The new parts replace this instance's fields. The subclass constructors throw
            // InvalidMetadataDataFormatException when the degrees exceed 90 or 180.
            this.latitude = new LatitudeDirectionData(degree1, latMins, dir1);
            this.longitude = new LongitudeDirectionData(degree2, longMins, dir2);
            return this;
        }

        private object translateInXmpData(object[] objArray, BasicTagNode tag)
        {
            // two parts: ex. N 37,25.0896 W 123,51.2419
            // lat long and order (lat, long) are the default for Xmp

            if (!(objArray[0] is string))
            {
                throw new InvalidFileMetaDataException("LatLong data invalid");
            }
            if (!(objArray[1] is string))
            {
                throw new InvalidFileMetaDataException("LatLong data invalid");
            }

            // Both decimal and degrees,minutesDIR strings are accepted. Parse failures surface as
            // ParseMetadataException or InvalidMetadataDataFormatException rather than
            // InvalidFileMetaDataException.
            this.latitude = new LatitudeDirectionData((string)objArray[0]);
            this.longitude = new LongitudeDirectionData((string)objArray[1]);
            return this;
        }
        #endregion
    }
}
