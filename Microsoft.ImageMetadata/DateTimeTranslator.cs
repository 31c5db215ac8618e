using System;

namespace Microsoft.ImageMetadata
{
    /// <summary>
    /// Converts between DateTime and the string layout chosen by the tag's "DateTimeFormat" key:
    /// "Iptc" (yyyyMMdd), "Gps" (yyyy:MM:dd) or otherwise yyyy:MM:dd HH:mm:ss.
    /// </summary>
    public class DateTimeTranslator : ITranslateRawValue
    {
        #region ITranslateRawValue Members

        public object translateIn(object obj, BasicTagNode tag)
        {
            if (obj == null)
            {
                return null;
            }

            if (obj is System.DateTime)
            {
                return obj;
            }

            int dtYear = 0;
            int dtMonth = 0;
            int dtDay = 0;
            int hour = 0;
            int min = 0;
            int sec = 0;

            // Only strings are accepted beyond this point
            Type objType = obj.GetType();
            if (!objType.Equals(typeof(string)))
            {
                throw new InvalidMetadataDateFormatException(tag.Name + ": should not be of type" + objType.ToString());
            }

            // Protection from null strings.
            if (string.IsNullOrEmpty((string)obj))
            {
                return null;
            }

            bool success = false;

            // Parse the parts of the timestamp; malformatted dates do occur.
            string stringDateTime = (string)obj;
            // tag must be non-null here, and so must its "DateTimeFormat" value, or CompareTo
            // cannot be called.
            if (tag.getKeyedValue("DateTimeFormat").CompareTo("Iptc") == 0)
            {
                // Ignore timezone at the end.
                success = (stringDateTime.Length >= 8) &&
                        Int32.TryParse(stringDateTime.Substring(0, 4), out dtYear) &&
                        Int32.TryParse(stringDateTime.Substring(4, 2), out dtMonth) &&
                        Int32.TryParse(stringDateTime.Substring(6, 2), out dtDay);
            }
            else
            {
                if (tag.getKeyedValue("DateTimeFormat").CompareTo("Gps") == 0)
                {
                    // Gps style dates are only year month day and are separated by :
                    success = (stringDateTime.Length == 10) &&
                    Int32.TryParse(stringDateTime.Substring(0, 4), out dtYear) &&
                    Int32.TryParse(stringDateTime.Substring(5, 2), out dtMonth) &&
                    Int32.TryParse(stringDateTime.Substring(8, 2), out dtDay);
                }
                else
                {
                    // Only the separator positions 4 and 7 are skipped, not checked. A string
                    // shorter than 10 characters sets success to false.
                    success = (stringDateTime.Length >= 10) &&
                                Int32.TryParse(stringDateTime.Substring(0, 4), out dtYear) &&
                                Int32.TryParse(stringDateTime.Substring(5, 2), out dtMonth) &&
                                Int32.TryParse(stringDateTime.Substring(8, 2), out dtDay);

                    // The time part is optional. Without it, hour, min and sec stay 0, giving
                    // midnight.
                    if (stringDateTime.Length >= 19)
                    {
                        success &= Int32.TryParse(stringDateTime.Substring(11, 2), out hour) &&
                                Int32.TryParse(stringDateTime.Substring(14, 2), out min) &&
                                Int32.TryParse(stringDateTime.Substring(17, 2), out sec);
                    }
                }
            }

            DateTime result;
            if (success)
            {
                // Catch the case of all-zero default dates
                if (dtYear == 0 && dtMonth == 0 && dtDay == 0 && hour == 0 && min == 0 && sec == 0)
                {
                    return null;
                }

                // Check the ranges of the numbers to check if it is a valid date.
                if (dtMonth > 0 && dtMonth < 13 && dtDay > 0)
                {
                    switch (dtMonth)
                    {
                        case 1:
                        case 3:
                        case 5:
                        case 7:
                        case 8:
                        case 10:
                        case 12:
                            success &= (dtDay < 32);
                            break;
                        // February allows up to 29 days whatever the year. A date or time the
                        // DateTime constructor refuses, such as day 29 in a non-leap year, goes to
                        // the fallback below.
                        case 2:
                            success &= (dtDay < 30);
                            break;
                        case 4:
                        case 6:
                        case 9:
                        case 11:
                            success &= (dtDay < 31);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    success = false;
                }
                if (success)
                {
                    try
                    {
                        return new DateTime(dtYear, dtMonth, dtDay, hour, min, sec);
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                    }
                }
            }

            // Fallback for strings that did not fit the fixed layout or failed the range check.
            // Results depend on the current culture.
            if (DateTime.TryParse(stringDateTime, out result))
            {
                return result;
            }

            // Failure so throw
            throw new InvalidMetadataDateFormatException(tag.Name + ": " + stringDateTime);
        }

        /// <summary>
        /// obj must be a DateTime. The cast throws for anything else, including null.
        /// </summary>
        public object translateOut(object obj, BasicTagNode tag)
        {
            if (tag.getKeyedValue("DateTimeFormat").CompareTo("Iptc") == 0)
            {
                DateTime val = (DateTime)obj;
                return val.ToString("yyyyMMdd");
            }
            else
            {
                if (tag.getKeyedValue("DateTimeFormat").CompareTo("Gps") == 0)
                {
                    // Gps style only Year Month and Day with : separator
                    DateTime val = (DateTime)obj;
                    return val.ToString("yyyy:MM:dd");
                }
                else
                {
                    DateTime val = (DateTime)obj;
                    return val.ToString("yyyy:MM:dd HH:mm:ss");
                }
            }
        }

        public object convertToIntrinsic()
        {
            return null;
        }
        #endregion
    }
}
