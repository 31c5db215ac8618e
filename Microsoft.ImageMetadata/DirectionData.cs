using System;
using System.Globalization;

namespace Microsoft.ImageMetadata
{
    #region direction data
    /// <summary>
    /// Angle in degrees, minutes and seconds with a direction,
    /// the base for latitude and longitude values.
    /// </summary>
    public class DirectionData
    {
        /// <summary>
        /// Tolerance for decimal degrees and decimal minutes in Equals; 0.00004 degrees is about
        /// 0.14 seconds of arc.
        /// </summary>
        const double epsilon = 0.00004;
        /// <summary>
        /// Tolerance, in seconds, for a seconds value sitting near a minute boundary in Equals.
        /// </summary>
        const double epsilon2 = 0.4;

        /// <summary>
        /// Format for Exact comparison with Exif
        /// </summary>
        public const int LATLONG_DEGREESDECIMALMINUITES_FORMAT = 2;
        /// <summary>
        /// Format for an allowed compressed comparison
        /// </summary>
        public const int LATLONG_DECIMALDEGREES_FORMAT = 1;
        /// <summary>
        /// Format for Approximate comparison with Exif
        /// </summary>
        public const int LATLONG_DEGREESMINSSECS_FORMAT = 0;

        /// <summary>
        /// Every form of the angle is kept at once: degrees, minutes and seconds are unsigned with
        /// the sign in direction, while decimalDegrees carries the sign itself.
        /// </summary>
        private int absMaximum;
        private bool direction;
        private int degrees;
        private int minutes;
        private double seconds;
        private double decimalDegrees;
        private double decimalMinutes;

        private void initDegreesMinutes(int absMax, int d, double mins, bool dir)
        {
            // Only the degrees are range-checked; minutes are not limited to below 60.
            if (System.Math.Abs(d) > absMax)
            {
                // Degrees must be within the allowed maximum
                throw new InvalidMetadataDataFormatException("Degrees must be between 0 and " + absMax + ", found degree " + d);
            }

            absMaximum = absMax;
            decimalMinutes = mins;
            // Degrees are stored unsigned; the sign of d is ignored and only dir sets the
            // hemisphere.
            degrees = System.Math.Abs(d); // one location for all degrees, 
                                      //retain direction info in direction field
            minutes = (int)System.Math.Floor(mins);
            // The fraction of a minute becomes seconds: 25.5 minutes gives 25 minutes and 30
            // seconds.
            seconds = (mins - minutes) * 60;
            // For 37 degrees and 30 minutes this is 37.5, made negative below when dir is false.
            decimalDegrees = degrees + mins / 60;
            if (!dir)
            {
                decimalDegrees = -decimalDegrees;
            }

            direction = dir;
        }

        /// <summary>
        /// Reevaluates the value of this object based on the input
        /// </summary>
        /// <param name="absMax"></param>
        /// <param name="dec"></param>
        private void initDecimalDegrees(int absMax, double dec)
        {
            // The value itself is checked, so with a maximum of 90 an input of 90.9 is refused.
            if (System.Math.Abs(dec) > absMax)
            {
                // Degrees must be within the allowed maximum
                throw new InvalidMetadataDataFormatException(
                    "Degrees must be between 0 and " + absMax + ", found degree " + dec
                    );
            }

            absMaximum = absMax;
            decimalDegrees = dec;
            // Zero counts as the positive direction, north or east.
            direction = dec >= 0;
            degrees = (int)System.Math.Floor(System.Math.Abs(dec));
            double decTmp = System.Math.Abs(dec) - degrees;
            // For example, 37.4182 gives 37 degrees, 25.092 minutes, 25 minutes and 5.52 seconds.
            decimalMinutes = decTmp * 60;
            minutes = (int)System.Math.Floor(decimalMinutes);
            seconds = (decimalMinutes - minutes) * 60;
        }

        /// <summary>
        /// Builds a basic set of what one would expect from lat/long above
        /// </summary>
        /// <param name="freeFormat"> string of format d,m,dir, or -decNumber, or decNumber</param>
        protected DirectionData(int absMax, string freeFormat)
        {
            if (freeFormat == null)
            {
                throw new ParseMetadataException("Invalid direction data: " + freeFormat);
            }
            double d;
            // A plain number such as "-122.5" is read as signed decimal degrees before the
            // degrees-and-minutes form is tried.
            if (double.TryParse(freeFormat, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d))
            {
                initDecimalDegrees(absMax, d);
                return;
            }
            char[] delim = { ',' };
            // The other accepted form is "deg,minutesDIR", for example "37,25.0896N"; it must
            // contain exactly one comma and something after it.
            string[] comps = freeFormat.Split(delim);
            if (comps == null)
            {
                throw new ParseMetadataException("Invalid direction data: " + freeFormat);
            }
            else if (comps.Length != 2 || comps[1].Trim().Length == 0)
            {
                throw new ParseMetadataException("Invalid direction data: " + freeFormat);
            }
            // try to parse the first value as an integer
            int n;
            if (!int.TryParse(comps[0], out n))
            {
                throw new ParseMetadataException("Invalid direction data: " + freeFormat);
            }

            // second one better be a double
            comps[1] = comps[1].Trim();
            // The last character is taken as the hemisphere letter.
            int index = comps[1].Length - 1;
            char dir = comps[1][index];
            // The minutes text is the remainder after the letter, so "25.0896N" becomes "25.0896".
            comps[1] = comps[1].Substring(0, index);
            comps[0] = comps[0].Trim();
            comps[1] = comps[1].Trim();
            if (!double.TryParse(comps[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d))
            {
                throw new ParseMetadataException("Invalid direction data: " + freeFormat);
            }

            // the direction must be one of N, S, E or W
            bool direct;
            switch (dir)
            {
                case 'S':
                case 's':
                case 'W':
                case 'w':
                    direct = false;
                    break;
                case 'N':
                case 'n':
                case 'E':
                case 'e':
                    direct = true;
                    break;
                default:
                    throw new ParseMetadataException("Invalid direction data: " + freeFormat);
            }

            // The sign of the degrees is dropped inside initDegreesMinutes, so only the letter
            // sets the hemisphere.
            initDegreesMinutes(absMax, n, d, direct);

        }

        /// <summary>
        /// Builds using raw degrees?
        /// </summary>
        /// <param name="dec">Latitude value</param>
        protected DirectionData(int absMax, double dec)
        {
            initDecimalDegrees(absMax, dec);
        }

        /// <summary>
        /// Creates a new direction data object, using mins in the representation.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="mins"></param>
        /// <param name="dir">true is north, false is south.</param>
        protected DirectionData(int absMax, int d, double mins, bool dir)
        {
            initDegreesMinutes(absMax, d, mins, dir);
        }

        /// <summary>
        /// Creates a new direction data object, using seconds in the representation.
        /// </summary>
        /// <param name="deg"></param>
        /// <param name="min"></param>
        /// <param name="sec"></param>
        /// <param name="dir">true is north, false is south.</param>
        protected DirectionData(int absMax, int deg, int min, int sec, bool dir)
            : this(absMax, deg, min, (double) sec, dir)
        {
        }

        /// <summary>
        /// Creates a new direction data object, using seconds in the representation.
        /// </summary>
        /// <param name="deg"></param>
        /// <param name="min"></param>
        /// <param name="sec"></param>
        /// <param name="dir">true is north, false is south.</param>
        protected DirectionData(int absMax, int deg, int min, double sec, bool dir)
        {
            // Unlike the other constructors, negative degrees are rejected here, and seconds and
            // minutes are not range-checked.
            if (deg < 0 || deg > absMax)
            {
                // Degrees must be within the allowed maximum
                throw new InvalidMetadataDataFormatException("Degrees must be between 0 and " + absMax + ", found degree " + deg);
            }

            absMaximum = absMax;
            direction = dir;
            degrees = deg;
            minutes = min;
            seconds = sec;

            decimalMinutes = min + sec / 60.00;
            // For 37 degrees, 25 minutes and 5 seconds this is about 37.41806.
            decimalDegrees = deg + min / 60.00 + sec / 3600.00;
            if (!dir)
            {
                decimalDegrees = -decimalDegrees;
            }
        }


        #region Properties

        /// <summary>
        /// The direction portion of Latitude
        /// </summary>
        public bool Direction
        {
            get { return direction; }
        }

        /// <summary>
        /// Decimal portion of the Latitude
        /// </summary>
        public double DecimalDegrees
        {
            get { return decimalDegrees; }
        }

        /// <summary>
        /// The array that comprises: Degrees, Minutes Seconds
        /// </summary>
        public Double[] DegreesMinsSecs
        {
            get
            {
                Double[] da = new Double[3];
                // Degrees are already stored unsigned, so this array is unsigned; the hemisphere
                // lives only in Direction.
                da[0] = System.Math.Abs(degrees);
                da[1] = minutes;
                da[2] = seconds;
                return da;
            }
        }

        /// <summary>
        /// The array that comprises: Degrees, Decimal Minutes
        /// </summary>
        public Double[] DegreesMinutes
        {
            get
            {
                Double[] da = new Double[2];
                da[0] = degrees;
                da[1] = decimalMinutes;
                if (!direction)
                {
                    // Unlike DegreesMinsSecs, this array carries the sign on the degrees.
                    da[0] = -da[0];
                }
                return da;
            }
        }
        #endregion

        #region Public Members
        public override bool Equals(object obj)
        {
            if (obj is DirectionData)
            {
                // three comparisons are necessary
                // if the Direction is found the same (N-N or S-S)
                //  and the decimal are within an epsilon, then
                //  return true.
                // if the Direction is the same (N-N or S-S)
                //  and the digit for the degrees is equal
                //  and the digit for the minutes is equal
                //  and the digit for the seconds is equal
                // Otherwise return false.
                DirectionData data = (DirectionData)obj;

                // Values in opposite hemispheres are never equal, even at zero.
                if (!data.Direction.Equals(this.Direction))
                {
                    return false;
                }

                // Decimal degrees must agree within epsilon before the part-by-part checks run.
                if (System.Math.Abs(data.DecimalDegrees - this.DecimalDegrees) > DirectionData.epsilon)
                {
                    return false;
                }

                double[] other = data.DegreesMinsSecs;
                double[] issued = this.DegreesMinsSecs;

                // check for the degrees, aka two whole numbers
                if (other[0] != issued[0])
                {
                    return false;
                }
                
                // Check minutes next for whole number, aka  65 == 65
                if (other[1] != issued[1])
                {
                    // seconds and mins may be rounded from one whole number to the next
                    // the Observed is going to be the low case (ex 55 = 55)
                    // and the Target is going to be several seconds more
                    // (ex 55 == 55 (5 to 15 secs), 54 == 55 (55 to 59 secs))
                    if (other[1] + 1 == issued[1])
                    {
                        // the seconds must be within epsilon2 of the minute boundary
                        if (issued[2] > epsilon2 || (60 - other[2]) > epsilon2)
                        {
                            return false;
                        }
                    }
                    else if (other[1] - 1 == issued[1])
                    {
                        // the seconds must be within epsilon2 of the minute boundary
                        if (other[2] > epsilon2 || (60 - issued[2]) > epsilon2)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (other[2] - issued[2] > epsilon2)
                {
                    return false;     
                }

                // Same Exact minutes and seconds
                
                other = data.DegreesMinutes;
                issued = this.DegreesMinutes;

                // check for the degrees, aka two whole numbers
                if (other[0] != issued[0])
                {
                    return false;
                }
                // check for tenth of minute
                if (System.Math.Abs(other[1] - issued[1]) > DirectionData.epsilon)
                {
                    return false;
                }
                // tested all versions
                return true;
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Only the parts that Equals compares exactly are hashed, so values that Equals treats
            // as equal within its tolerance hash alike.
            int working = 0;
            working ^= direction.GetHashCode();
            working ^= degrees.GetHashCode();
            return working;
        }
        #endregion

        #region Public Virtual Members
        public override string ToString()
        {
            // The default text is degrees with decimal minutes, such as "37º, 25.0896".
            return (ToString(LATLONG_DEGREESDECIMALMINUITES_FORMAT));
        }


        public virtual string ToString(int index)
        {
            double[] ds;
            switch (index)
            {
                case LATLONG_DEGREESDECIMALMINUITES_FORMAT:
                    ds = this.DegreesMinutes;
                    // Only the absolute degrees are printed, so the hemisphere suffix comes from
                    // subclasses.
                    return string.Format("{0}", System.Math.Abs((int)ds[0])) + "º, "
                         + ds[1];

                case LATLONG_DECIMALDEGREES_FORMAT:
                    // Signed and rounded to 4 places: -122.51234 gives "-122.5123".
                    return string.Format("{0}", System.Math.Round(this.DecimalDegrees, 4));

                case LATLONG_DEGREESMINSSECS_FORMAT:
                    ds = this.DegreesMinsSecs;
                    // Seconds are rounded to 2 places.
                    return string.Format("{0}", this.degrees) + "º "
                         + this.minutes + "' "
                         + System.Math.Round(this.seconds, 2) + "\"";

                default:
                    throw new System.ArgumentException();
            }
        }
        #endregion

        /// <summary>
        /// Returns true if the DirectionData was correctly parsed.
        /// False otherwise
        /// </summary>
        /// <param name="abs"></param>
        /// <param name="rawValue"></param>
        /// <param name="newValue"></param>
        /// <returns></returns>
        public static bool tryParse(int abs, string rawValue, out DirectionData newValue)
        {
            bool bValid = true;
            newValue = null;
            // Null, empty or unparsable text returns false with newValue null, and never throws.
            if (string.IsNullOrEmpty(rawValue))
            {
                return false;
            }
            string workString = rawValue.Trim();
            double decNum = 0;
            int degrees = 0; // degrees are integer valued

            // these all need to be set
            bool bPos = true;
            double minutes = -1;

            // find the '.' in the input string.

            // 012.1 prefexies [NSEW] - -statement
            int index = workString.IndexOf('.');
            // A dot at position 4 with no leading minus marks the latitude layout: two degree
            // digits, then minutes, then N or S.
            if (index == 4 && workString[0] != '-')
            {
                // try to find N or S
                int index2 = workString.IndexOf('S');
                if (index2 == -1)
                {
                    index2 = workString.IndexOf('s');
                }
                if (index2 != -1)
                {
                    // A found 'S' marks the southern hemisphere.
                    bPos = false;
                }
                else
                {
                    index2 = workString.IndexOf('N');
                }
                if (index2 == -1)
                {
                    index2 = workString.IndexOf('n');
                }
                if (index2 == -1)
                {
                    bValid = false;
                }
                else
                {
                    try
                    {
                        // Digits between the degrees and the letter are read as minutes;
                        // "3725.0896N" gives 37 degrees and 25.0896 minutes.
                        string minSec = workString.Substring(2, index2 - 2);
                        degrees = int.Parse(workString.Substring(0, 2));
                        minutes = double.Parse(minSec, CultureInfo.InvariantCulture);
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        bValid = false;
                    }
                    catch (FormatException)
                    {
                        bValid = false;
                    }
                }

                // 012.1 suffexies EW
            }
            else if (index == 5 && rawValue[0] != '-')
            {
                // try to find E or W
                int index2 = workString.IndexOf('W');
                if (index2 == -1)
                {
                    index2 = workString.IndexOf('w');
                }
                if (index2 != -1)
                {
                    bPos = false;
                }
                else
                {
                    index2 = workString.IndexOf('E');
                }
                if (index2 == -1)
                {
                    index2 = workString.IndexOf('e');
                }
                if (index2 == -1)
                {
                    bValid = false;
                }
                else
                {
                    try
                    {
                        // "12251.2419W" gives 122 degrees and 51.2419 minutes.
                        string minSec = workString.Substring(3, index2 - 3);
                        degrees = int.Parse(workString.Substring(0, 3));
                        minutes = double.Parse(minSec, CultureInfo.InvariantCulture);
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        bValid = false;
                    }
                    catch (FormatException)
                    {
                        bValid = false;
                    }
                }
            }
            else
            {
                // try to use whole number model
                try
                {
                    // Any other text must be a plain signed decimal number.
                    decNum = double.Parse(workString, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    bValid = false;
                }
                if (decNum < 0)
                {
                    bPos = false;
                    decNum = -decNum;
                }
            }

            if (bValid)
            {
                // The value -1 means no layout with a hemisphere letter was parsed, so decNum
                // holds decimal degrees.
                if (minutes == -1)
                {
                    degrees = (int)System.Math.Floor(decNum);
                    if (degrees > abs)
                    {
                        bValid = false;
                    }
                    else
                    {
                        // The sign is put back so the constructor derives the direction from it.
                        newValue = new DirectionData(abs, decNum * ((bPos) ? 1 : -1));
                    }
                }
                else
                {
                    if ((degrees < 0 && -degrees > abs) || (degrees > 0 && degrees > abs))
                    {
                        bValid = false;
                    }
                    else
                    {
                        try
                        {

                            // This calls the degrees-and-minutes constructor, which range-checks
                            // the degrees again and discards their sign, so bPos alone sets the
                            // hemisphere.
                            newValue = new DirectionData(abs, degrees * ((bPos) ? 1 : -1),
                                minutes, bPos);
                        }
                        catch (InvalidMetadataDataFormatException)
                        {
                            bValid = false;
                        }
                    }
                }
            }

            return bValid;
        }
    }

    #endregion
}
