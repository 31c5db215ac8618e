/*
 * Turns a raw focal length into a Rational shown with a trailing "mm", and hands writing back to
 * Rational's own translateOut.
 */
using System;

namespace Microsoft.ImageMetadata
{
	public class FocalLengthTranslator : ITranslateRawValue
	{
		public FocalLengthTranslator() {
		}

		public object translateIn(object obj, BasicTagNode tag) {
			if (obj == null) { return null; }
			// A Rational input is returned as it is, so it keeps its own Format rather than the
			// "mm" one.
			if (obj is Rational) {
				return obj;
			}
			if (obj is string) {
				string strValue = ((string)obj).Trim();
				// A text such as " 35 mm " becomes "35" before it reaches the Rational
				// constructor.
				if (strValue.EndsWith("mm")) {
					strValue = strValue.Substring(0, strValue.Length - 2).Trim();
				}
				obj = strValue; // this will be handled below
			}
			Rational rat = new Rational(obj);
			rat.Format = "{0:0.#} mm";
			return rat;
		}

		public object translateOut(object obj, BasicTagNode tag) {
			if (obj is Rational) {
				return ((Rational)obj).translateOut(obj, tag);
				//recycle! defailt one does the same anyway!
			}
			return obj;
		}
		public object convertToIntrinsic() {
			return null;
		}

	}
}
