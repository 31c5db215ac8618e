using System;

namespace Microsoft.ImageMetadata
{
	public class UrgencyTranslator : ITranslateRawValue
	{
		/// <summary>
		/// Parse urgency value
		/// </summary>
		/// <param name="tag">tag being read</param>
		/// <returns>converted value</returns>
		public object translateIn(object obj, BasicTagNode tag) {
			// Integers and numeric strings are range checked; any other input, or text that is not
			// "none", reads as 0.
			if (obj == null) { return null; }
			if (obj is int) {
				return checkValue(obj);
			}
			if (obj is string) {
				string urgStr = (string)obj;
				int urgVal = 5;
				if (int.TryParse(urgStr, out urgVal)) {
					return checkValue(urgVal);
				}
				// The word "none" maps to 5, not to 0, while a numeric 0 maps to null.
				if (urgStr.ToLower().CompareTo("none") == 0) {
					return 5;//crazy but true. 5 - none. IPTC contradicts to itself here!
				}
			}
			return 0; // this is the default value
		}
		/// <summary>
		/// Verify the urgency, default to 0 (undefined) value is out of range.
		/// </summary>
		/// <param name="obj">urgency value</param>
		/// <returns>checked urgency value</returns>
		private object checkValue(object obj) {
			// Accepts 0 to 9 only; anything else throws rather than defaulting.
			int urgencyInt = (int)obj;
			if (urgencyInt < 0 || urgencyInt > 9){
				throw new InvalidMetadataDataFormatException("Invalid Urgency value: " + obj.ToString());
			}
			return urgencyInt == 0 ? null : obj; // 0 is None.
		}

		/// <summary>
		/// Normalized urgency value format
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="tag"></param>
		/// <returns></returns>
		public object translateOut(object obj, BasicTagNode tag) {
			int val;
			// Convert.ToInt16 throws for values beyond the short range, such as a large UInt32.
			if (obj is int || obj is short || obj is ushort || obj is Int32 || obj is UInt32) {
				val = Convert.ToInt16(obj);
			} else if (obj is string) {
				if (!int.TryParse((string)obj, out val)) {
					// Unparsable text and unknown types are written as 5.
					val = 5;
				}
			} else {
				val = 5;
			}
			return val.ToString();
		}
		public object convertToIntrinsic() {
			return null;
		}
	}
}
