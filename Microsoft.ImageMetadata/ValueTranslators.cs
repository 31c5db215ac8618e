/*
 * Defines numeric metadata values that pack a fraction into 64 bits, with the numerator in the low
 * 32 bits and the denominator in the high 32 bits. Rational (signed) and URational (unsigned)
 * accept packed integers, "n/d" text, decimal text and doubles through translateIn, and read back
 * as a double through asDouble. RationalBase formats that double with the inherited Format string.
 * Aperture and ShutterSpeed extend Rational: when the tag carries an ApexCalc key, the stored
 * number is treated as an APEX value and turned into an f-number or an exposure time.
 */
using System;

namespace Microsoft.ImageMetadata
{
    /// <summary>
    /// Preliminarily defined enumeration used for policies.
    /// </summary>
    enum PolicyVerb
    {
        FirstOf = 1,
        Combine = 2,
        Concat  = 3
    }

    #region Extended Value types don't allow just 64 bit rationals to be checked in as aperture is used on more than rationals

    #region Base

    /// <summary>
    /// Subclasses supply asDouble; the base version always returns 0.
    /// </summary>
    public abstract class RationalBase : ExtendedValue
    {
        protected virtual double asDouble
        {
            get { return 0; }
        }

        protected override string getStringRepresentation()
        {
            string format = this.Format;
            double ourDouble = this.asDouble;

            // With no Format the double uses its default ToString. Otherwise Format is used with
            // the double as argument {0}, so "{0:0.0}" with 2.5 gives "2.5".
            if (format == null)
                return ourDouble.ToString();

            return string.Format(format, ourDouble);
        }
    }
    #endregion

    #region Derived
    /// <summary>
    /// Signed fraction. asDouble reads both halves back as Int32.
    /// </summary>
    public class Rational : RationalBase
    {
        /// <summary>
        ///     numerator + (denominator &lt;&lt; 32)
        /// </summary>
        protected long val;

        public Rational()
        {
        }

        /// <summary>
        /// The hash comes from val, as Equals does, so equal values share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return val.GetHashCode();
        }

        /// <summary>
        /// Compares the packed bits, not the ratio, so 1/2 and 2/4 are not equal. A long with the
        /// same bits counts as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Rational)
                return ((Rational)obj).val.Equals(this.val);
            if (obj is long)
                return ((long)obj).Equals(this.val);

            return base.Equals(obj);
        }

        public Rational(long value)
        {
            this.val = value;
        }

        /// <summary>
        /// The value is set through translateIn with a null tag. Null or empty text leaves val at
        /// 0.
        /// </summary>
        public Rational(object obj)
        {
            this.translateIn(obj, null);
        }

        public override object translateIn(object obj, BasicTagNode tag)
        {
            if (obj == null)
            {
                return null;
            }
            // A Rational or subclass is returned itself, its value copied into this one
            if (ExtendedValue.derived(obj.GetType(), typeof(Rational)))
            {
                this.val = ((Rational)obj).val;
                return obj;
            }

            // Integer inputs are taken as already packed values.
            if (obj is UInt64)
            {
                this.val = (Int64)(UInt64)obj;
            }
            else if (obj is Int64)
            {
                this.val = (Int64)obj;
            }
            else if (obj is string)
            {
                if (string.IsNullOrEmpty((string)obj))
                {
                    return null;
                }
                long wholeValue = 0;
                string wholeString = (string)obj;
                int pos = wholeString.IndexOf('/');
                if ((pos > 0) && (pos < wholeString.Length))
                {
                    Int64 numerator;
                    Int64 denominator;
                    numerator = Convert.ToInt64(wholeString.Substring(0, pos));
                    denominator = Convert.ToInt64(wholeString.Substring(pos + 1));
                    // For example, "3/2" packs to 3 | (2 << 32). The mask keeps a negative
                    // numerator in the low half, so "-1/2" reads back as -0.5.
                    wholeValue = (numerator & 0xFFFFFFFF) | (denominator << 32);
                }
                else
                {
                    // It must be a double, so parse it
                    double dblValue = double.Parse(wholeString, System.Globalization.CultureInfo.InvariantCulture);
                    // A fraction is taken as a double, over 100000.
                    if (dblValue != Math.Floor(dblValue))
                    {
                        // Goes to the double branch, so "2.5" becomes 250000/100000.
                        return this.translateIn(dblValue, tag);
                    }
                    // A whole number is stored as the raw packed long, not as number/1. For
                    // example, "5" gives numerator 5 and denominator 0, and asDouble then treats
                    // that denominator as 1.
                    wholeValue = Convert.ToInt64(dblValue);
                }
                this.val = wholeValue;
            }
            else if (obj is double)
            {
                // Now take care of constructing rationals from doubles, using a denominator of 100000
                this.val = (Convert.ToInt64((double)obj * 100000) & 0xFFFFFFFF) | ((long)100000 << 32);
            }
            else
            {
                // Types other than null, Rational, the 64-bit integers, string and double are
                // refused; an int, for example, ends here.
                throw new System.InvalidCastException();
            }

            // The packed integer, text and double branches return this instance with its new
            // value. A Rational input returns that input instead.
            return this;
        }

        public override object translateOut(object obj, BasicTagNode tag)
        {
            // Packs the value from obj, not from this, into its raw long.
            return ((Rational)obj).Raw;
        }

        public override object convertToIntrinsic()
        {
            return this.asDouble;
        }

        protected Int64 Raw
        {
            get
            {
                return this.val;
            }
        }

        /// <summary>
        /// Multiplies by ten until the value is whole and counts the scale. For example, 2.75
        /// becomes 275 over 100, packed as 275 | (100 &lt;&lt; 32).
        /// </summary>
        protected Int64 getInt64FromDouble(double value)
        {
            UInt32 resolution = 1;
            while (Math.Floor(value) != value)
            {
                value *= 10;
                resolution = resolution * 10;
            }

            Int64 numerator = (uint)value;
            Int64 ret = numerator | (((Int64)resolution) << 32);
            return ret;
        }
        protected override double asDouble
        {
            get
            {
                // The high half is the denominator. For example, 3 | (2 << 32) gives 3 / 2 = 1.5.
                Int32 denominator = (Int32)(this.val >> 32);

                if (denominator == 0)
                {
                    // Avoid division by 0
                    denominator = 1;
                }

                Int32 numerator = (Int32)(this.val & 0xFFFFFFFF);
                return Convert.ToDouble(numerator) / denominator;
            }
        }
    }

    /// <summary>
    /// Unsigned counterpart of Rational with the same layout; both halves are read as unsigned
    /// 32-bit values.
    /// </summary>
    public class URational : RationalBase
    {
        /// <summary>
        ///     numerator + (denominator &lt;&lt; 32)
        /// </summary>
        protected ulong val;

        public override int GetHashCode()
        {
            return val.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is URational)
                return ((URational)obj).val.Equals(this.val);
            if (obj is ulong)
                return ((ulong)obj).Equals(this.val);

            return base.Equals(obj);
        }

        public URational()
        {
        }

        /// <summary>
        /// Goes through translateIn's UInt64 branch, so the value is stored as given.
        /// </summary>
        public URational(ulong value)
        {
            translateIn(value, null);
        }

        public URational(object obj)
        {
            this.translateIn(obj, null);
        }

        public override object translateIn(object obj, BasicTagNode tag)
        {
            if (obj == null)
            {
                return null;
            }
            // A URational or subclass is returned itself, its value copied into this one
            if (ExtendedValue.derived(obj.GetType(), typeof(URational)))
            {
                this.val = ((URational)obj).val;
                return obj;
            }

            if (obj is Int64)
            {
                // A signed input is taken as already packed bits.
                this.val = (UInt64)(Int64)obj;
            }
            else if (obj is UInt64)
            {
                this.val = (UInt64)obj;
            }
            else if (obj is string)
            {
                if (string.IsNullOrEmpty((string)obj))
                {
                    return null;
                }
                ulong wholeValue = 0;
                string wholeString = (string)obj;
                int pos = wholeString.IndexOf('/');
                if ((pos > 0) && (pos < wholeString.Length))
                {
                    UInt64 numerator;
                    UInt64 denominator;
                    numerator = Convert.ToUInt64(wholeString.Substring(0, pos));
                    denominator = Convert.ToUInt64(wholeString.Substring(pos + 1));
                    // For example, "1/250" packs to 1 | (250 << 32), which reads back as 0.004.
                    wholeValue = (numerator & 0xFFFFFFFF) | (denominator << 32);
                }
                else
                {
                    // It must be a double, so parse it
                    double dblValue = double.Parse(wholeString, System.Globalization.CultureInfo.InvariantCulture);
                    // A fraction is taken as a double, over 100000.
                    if (dblValue != Math.Floor(dblValue))
                    {
                        return this.translateIn(dblValue, tag);
                    }
                    // A negative whole number such as "-3" makes Convert.ToUInt64 throw
                    // OverflowException.
                    wholeValue = Convert.ToUInt64(dblValue);
                }
                this.val = wholeValue;
            }
            else if (obj is double)
            {
                // A double is taken over a denominator of 100000, as in Rational. For example, 2.7
                // gives 270000/100000.
                this.val = (Convert.ToUInt64((double)obj * 100000) & 0xFFFFFFFF) | ((ulong)100000 << 32);
            }
            else
            {
                // Types other than null, URational, the 64-bit integers, string and double are
                // refused.
                throw new System.InvalidCastException();
            }
            return this;
        }

        public override object translateOut(object obj, BasicTagNode tag)
        {
            return ((URational)obj).Raw;
        }

        protected UInt64 Raw
        {
            get
            {
                return this.val;
            }
        }

        /// <summary>
        /// Same scaling as getInt64FromDouble, but produces an unsigned packed value.
        /// </summary>
        protected UInt64 getUInt64FromDouble(double value)
        {
            UInt32 resolution = 1;
            while (Math.Floor(value) != value)
            {
                value *= 10;
                resolution = resolution * 10;
            }

            UInt64 numerator = (uint)value;
            UInt64 ret = numerator | (((UInt64)resolution) << 32);
            return ret;
        }

        public override object convertToIntrinsic()
        {
            return this.asDouble;
        }

        protected override double asDouble
        {
            get
            {
                // The low half is the numerator and the high half the denominator. A zero
                // denominator is read as 1, as in Rational.
                double numerator = this.val & 0xFFFFFFFF;
                double denominator = this.val >> 32;
                if (denominator == 0)
                {
                    denominator = 1;
                }

                return numerator / denominator;
            }
        }

    }

    /// <summary>
    /// A Rational that also holds doApexCalc, set from the tag in translateIn. It decides whether
    /// the number is read as an APEX aperture value or as a plain f-number.
    /// </summary>
    public class Aperture : Rational, ITranslateRawValue
    {
        protected bool doApexCalc = false;

        public Aperture()
        {
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Two Apertures are equal only when both the APEX flag and the packed value match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Aperture)
                return ((Aperture)obj).doApexCalc.Equals(this.doApexCalc) && 
                    base.Equals(obj);
            return base.Equals(obj);
        }

        /// <summary>
        /// Stores a packed value as is, with APEX reading off.
        /// </summary>
        public Aperture(long value)
        {
            doApexCalc = false;
            this.val = value;
        }

        /// <summary>
        /// With APEX on, a whole value from 0 to 9 returns the matching basicAperture string. Any
        /// other value is converted to 2^(v/2), computed as 10^((v/2)·log10 2); for example, 3.5
        /// gives about 3.36, which rounds to 3.4. A double is returned in every other case.
        /// </summary>
        public override object convertToIntrinsic()
        {
            double valResult = this.asDouble;
            if (doApexCalc)
            {
                double valFloor = Math.Floor(valResult);
                if ((valResult == valFloor) && (valFloor >= 0.0) && (valFloor < 10.0))
                {
                    return basicAperture[(int)valFloor];
                }
                else
                {
                    double power = (valResult / 2.0) * Math.Log10(2.0);
                    valResult = Math.Pow(10.0, power);
                }
            }
            // Except for the special cases above return the value rounded to 1 decimal point
            valResult = Math.Round(valResult, 1);
            return valResult;
        }

        /// <summary>
        /// Same conversion as convertToIntrinsic, prefixed with "f/". For example, APEX 5 gives
        /// "f/5.6", and a plain 2.8 gives "f/2.8".
        /// </summary>
        protected override string getStringRepresentation()
        {
            string returnAperture;
            double valResult = this.asDouble;
            if (doApexCalc)
            {
                double valFloor = Math.Floor(valResult);
                // Only those deterministic apertures at or after f/1.0 use the APEX value to return a basic aperture string
                if ((valResult == valFloor) && (valFloor >= 0.0) && (valFloor < 10.0))
                {
                    return basicAperture[(int)valFloor];
                }
                else
                {
                    double power = (valResult / 2.0) * Math.Log10(2.0);
                    valResult = Math.Pow(10.0, power);
                }
            }
            // Except for the special cases above return the value rounded to 1 decimal point
            valResult = Math.Round(valResult, 1);
            returnAperture = string.Format("f/{0}", valResult);
            return returnAperture;
        }

        public override object translateIn(object obj, BasicTagNode tag)
        {
            if (obj == null)
            {
                return null;
            }
            // Do nothing if obj is a Rational or subclass
            if (ExtendedValue.derived(obj.GetType(), typeof(Rational)))
            {
                // A Rational input is returned as it is, without copying its value into this
                // instance or changing doApexCalc.
                return obj;
            }
            // Determine whether the APEX value is to be calculated, as set by the tag's ApexCalc key
            doApexCalc = !string.IsNullOrEmpty(tag.getKeyedValue("ApexCalc"));
            if (obj is string)
            {
                string objAsString = (string)obj;
                // Handle apertures written with a leading f/
                if (objAsString.StartsWith("f/"))
                {
                    // Null marks that no table entry has been found yet.
                    obj = null;
                    // Only lookup if we are calculating APEX values.
                    if (doApexCalc)
                    {
                        // Find the value in basicAperture
                        for (int i = 0; i < basicAperture.Length; i++)
                        {
                            if (String.Compare(basicAperture[i], objAsString) == 0)
                            {
                                // The table index becomes the APEX value. For example, "f/5.6"
                                // becomes "5", and "f/32" becomes "10", which convertToIntrinsic
                                // then turns into 2^5 = 32.
                                obj = i.ToString();
                                break;
                            }
                        }
                    }
                    // Not a calculation key or not an f/n aperture that is valid for calculation:
                    //      strip the leading f/ and parse the rest as a number
                    if (obj == null)
                    {
                        // For example, "f/2.8" is parsed as 2.8, which is stored as 280000/100000.
                        objAsString = objAsString.Substring(2);
                        obj = objAsString;
                    }
                }
            }
            // Rational.translateIn does the parsing and returns this instance.
            return base.translateIn(obj, tag);
        }

        /// <summary>
        /// Indexed by the whole APEX value, where APEX v means f-number 2^(v/2).
        /// </summary>
        protected static string[] basicAperture =
        {
            "f/1",
            "f/1.4",
            "f/2",
            "f/2.8",
            "f/4",
            "f/5.6",
            "f/8",
            "f/11",
            "f/16",
            "f/22",
            "f/32"
        };
    }
    /// <summary>
    /// A Rational whose APEX reading, switched on by the tag's ApexCalc key, gives an exposure time
    /// of 1/2^v seconds.
    /// </summary>
    public class ShutterSpeed : Rational, ITranslateRawValue
    {
        protected bool doApexCalc = false;

        public ShutterSpeed()
        {
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is ShutterSpeed)
                return ((ShutterSpeed)obj).doApexCalc.Equals(this.doApexCalc) &&
                    base.Equals(obj);
            return base.Equals(obj);
        }

        public ShutterSpeed(long value)
        {
            doApexCalc = false;
            this.val = value;
        }

        /// <summary>
        /// With APEX on, a whole value from 0 to 9 returns the basicShutterSpeed string; for
        /// example, 7 gives "1/125". Any other value becomes 1/2^v, so 6.5 gives about 0.011. A
        /// magnitude of 100 or more gives 0.
        /// </summary>
        public override object convertToIntrinsic()
        {
            double valResult = this.asDouble;
            if (doApexCalc)
            {
                double valFloor = Math.Floor(valResult + 0.5);
                if (((valResult) == valFloor) && (valFloor >= 0.0) && (valFloor < 10.0))
                {
                    return basicShutterSpeed[(int)valFloor];
                }
                else
                {
                    valResult = Math.Abs(valResult) < 100.0 ? (double)1 / Math.Pow(2, valResult) : (double)0;
                }
            }
            return valResult;
        }

        protected override string getStringRepresentation()
        {
            string returnShutterSpeed;
            double valResult = this.asDouble;
            if (doApexCalc)
            {
                double valFloor = Math.Floor(valResult + 0.5);
                if (((valResult) == valFloor) && (valFloor >= 0.0) && (valFloor < 10.0))
                {
                    return basicShutterSpeed[(int)valFloor];
                }
                else
                {
                    valResult = Math.Abs(valResult) < 100.0 ? (double)1 / Math.Pow(2, valResult) : (double)0;
                }
            }
            // Times of one second or more print as a number, using "{0:0.#}" when fractional, so
            // 1.5 gives "1.5". Shorter times print as a reciprocal, so 0.011 (2^6.5 ≈ 90.5) gives
            // "1/91".
            if (valResult >= 1.0)
            {
                double valFloor = Math.Floor(valResult);
                if (valFloor == valResult)
                {
                    returnShutterSpeed = string.Format("{0}", valFloor);
                }
                else
                {
                    returnShutterSpeed = string.Format("{0:0.#}", valResult);
                }
            }
            else
            {
                returnShutterSpeed = string.Format("1/{0}", Math.Round((double)1 / valResult));
            }
            return returnShutterSpeed;
        }
        /// <summary>
        /// Unlike Aperture, there is no "f/" handling here; strings go straight to
        /// Rational.translateIn.
        /// </summary>
        public override object translateIn(object obj, BasicTagNode tag)
        {
            if (obj == null)
            {
                return null;
            }
            // Do nothing if obj is a Rational or subclass
            if (ExtendedValue.derived(obj.GetType(), typeof(Rational)))
            {
                return obj;
            }
            // Determine whether the APEX value is to be calculated, as set by the tag's ApexCalc key
            doApexCalc = !string.IsNullOrEmpty(tag.getKeyedValue("ApexCalc"));
            return base.translateIn(obj, tag);
        }

        /// <summary>
        /// Indexed by the whole APEX value v, where the time is 1/2^v seconds.
        /// </summary>
        protected static string[] basicShutterSpeed =
        {
            "1",
            "1/2",
            "1/4",
            "1/8",
            "1/15",
            "1/30",
            "1/60",
            "1/125",
            "1/250",
            "1/500",
            "1/1000"
        };
    }
    #endregion
    #endregion
}
