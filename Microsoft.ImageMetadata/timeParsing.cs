using System;
using System.Linq;

namespace Microsoft.ImageMetadata
{
	/// <summary>
	/// GPS position plus the moment it was taken; the position lives in the base class and only the
	/// date is added here.
	/// </summary>
	public class GpsDatum:LatLongDatum
	{
		DateTime date;
		public GpsDatum():base() {
		}
		/// <summary>
		/// It is legal to construct the date without the GPS timestamp and set the timestamp in via the "Timestamp" property
		/// </summary>
		/// <param name="lat"></param>
		/// <param name="lng"></param>
		/// <param name="d"></param>
		public GpsDatum(DirectionData lat, DirectionData lng, DateTime d):base(lat,lng) {
			date = d;
		}
		public GpsDatum(string lat, string lng, DateTime d) :base(lat,lng){
			date = d;
		}
		public GpsDatum(double decLat, double decLng, DateTime d):base(decLat,decLng) {
			date = d;
		}
		public GpsDatum(int d1, double mins1, bool dirLat, int d2, double mins2, bool dirLong, DateTime d) :
			base(d1, mins1, dirLat, d2, mins2, dirLong) {
			date = d;
		}

		public GpsDatum(int deg1, int min1, int sec1, bool dir1, int deg2, int min2, int sec2, bool dir2, DateTime d) :
			base(deg1, min1, sec1, dir1, deg2, min2, sec2, dir2) {
			date = d;
		}

		public GpsDatum(int deg1, int min1, double sec1, bool dir1, int deg2, int min2, double sec2, bool dir2, DateTime d) :
			base(deg1, min1, sec1, dir1, deg2, min2, sec2, dir2) {
			date = d;
		}

		public DateTime Date {
			get { return date; }
		}
		public override object translateIn(object obj, BasicTagNode tag) {
			// An empty or partly filled array gives no value, an invalid array is a single
			// object, and a valid one is an array of the expected length.
			switch (ExtendedValueArray.verifyArray(obj, 2, true)) {
				case ExtendedValueArray.NULL_VALUE:
					return null;
				case ExtendedValueArray.INVALID_ARRAY:
					if( obj is GpsDatum) {
						return obj;
					}
					throw new InvalidFileMetaDataException("GPS datum invalid");
				case ExtendedValueArray.MISSING_MEMBERS:
					return null;
				case ExtendedValueArray.VALID_ARRAY:
					object[] datum = (object[])obj;
					if (!(datum[0] is LatLongDatum)) {
						throw new InvalidFileMetaDataException("GPS datum invalid");
					}
					if (!(datum[1] is DateTime)) {
						throw new InvalidFileMetaDataException("GPS datum invalid");
					}
					// The instance itself is overwritten and returned, so translating into a
					// shared GpsDatum changes every holder of it.
					date = (DateTime)datum[1];
					latitude = ((LatLongDatum)datum[0]).Latitude;
					longitude = ((LatLongDatum)datum[0]).Longitude;
					return this;
				default:
					throw new InvalidFileMetaDataException("LatLong data invalid");
			}
		}

		/// <summary>
		/// Writing is not supported here; the caller gets null for both the raw form and the
		/// intrinsic value.
		/// </summary>
		public override object translateOut(object obj, BasicTagNode tag) {
			return null;
		}
		public override object convertToIntrinsic() {
			return null;
		}

	}
	/// <summary>
	///  Handle GPS time. This in fact not a full blown DateTime, it is just a time
	/// </summary>
	public class GpsDateTimeTranslator:ExtendedValue {


		/// <param name="obj">
		///		may be:
		///		1. an array of two values - DateTime and RationalArray. If second is null,return must be null
		///		2. a DateTime
		/// </param>
		public override object translateIn(object obj, BasicTagNode tag) {
			// Reading accepts either a ready DateTime or a pair of a date and a three-part time,
			// hour, minute, second.
			switch (ExtendedValueArray.verifyArray(obj, 2, true)) {
				case ExtendedValueArray.NULL_VALUE:
					return null;
				case ExtendedValueArray.INVALID_ARRAY:
					if (obj is DateTime) {//iconverted from exif
						return obj;
					}
					throw new InvalidFileMetaDataException("GPS date invalid");
				case ExtendedValueArray.MISSING_MEMBERS:
					return null;
				case ExtendedValueArray.VALID_ARRAY:
					object[] ret = (object[])obj;
					if (!(ret[0] is DateTime)) {
						throw new InvalidFileMetaDataException("GPS date invalid");
					}
					if (!(ret[1] is RationalArray)) {
						throw new InvalidFileMetaDataException("GPS date invalid");
					}
					DateTime d = (DateTime)ret[0];
					RationalArray ra = ret[1] as RationalArray;
					if (ra.Length != 3) {
						throw new InvalidFileMetaDataException("GPS date invalid");
					}
					// Each rational is truncated to a whole number, so 12.9 seconds becomes 12;
					// values out of range make the DateTime constructor throw.
					int hour = (int)((double)((Rational)ra[0]).convertToIntrinsic());
					int min = (int)((double)((Rational)ra[1]).convertToIntrinsic());
					int sec = (int)((double)((Rational)ra[2]).convertToIntrinsic());
					// The time of day from the date part is dropped; e.g. date 2 March plus
					// rationals 14, 5, 30 gives 2 March 14:05:30.
					return new DateTime(d.Year, d.Month, d.Day, hour, min, sec);
				default:
					throw new InvalidFileMetaDataException("GPS date invalid");
			}
		}

		public override object translateOut(object obj, BasicTagNode tag) {
			// The array has three slots: the date tag, the time tag and, in the last slot, the
			// value to write.
			if (ExtendedValueArray.verifyArray(obj, 3, false) != ExtendedValueArray.VALID_ARRAY) {
				throw new InvalidFileMetaDataException("GPS date invalid");
			}
			object[] slots = (object[])obj;
			// A null value clears both output slots so both tags are removed together.
			if (slots[2] == null) {
				for (int i = 0; i < 2; i++) {
					slots[i] = null;
				}
			} else if (slots[2] is DateTime) {
				slots[0] = slots[2];
				DateTime d = (DateTime)slots[2];
				// Seconds are written whole; milliseconds of the DateTime are lost on the way out.
				double[] d2 = new double[3];
				d2[0] = d.Hour;
				d2[1] = d.Minute;
				d2[2] = d.Second;
				slots[1] = new RationalArray(d2);
			} else {
				throw new InvalidFileMetaDataException("GPS date invalid");
			}
			return slots;
		}
		public override object convertToIntrinsic() {
			return null;
		}

	}
}
