/*
 * Reads a rating from a single int or text, or from a two-slot array whose first slot holds a
 * rating and whose second holds a value up to 100 that is bucketed into a 0 to 5 rating.
 */
using System;

namespace Microsoft.ImageMetadata
{
	public class RatingTranslator : ITranslateRawValue
	{
		public RatingTranslator() {
		}
		public object translateIn(object obj, BasicTagNode tag) {
			switch (ExtendedValueArray.verifyArray(obj, 2,false)) {
				case ExtendedValueArray.NULL_VALUE:
					return null;
				case ExtendedValueArray.INVALID_ARRAY:
					if (obj is int) {
						return obj;
					}
					if (obj is string) {
						return Int32.Parse((string)obj);
					}
					throw new InvalidFileMetaDataException("rating data invalid");
				case ExtendedValueArray.VALID_ARRAY:
					object[] arr = (object[])obj;
					if (arr[0] != null) {
						if (arr[0] is int) {
							return arr[0];
						}
						if (arr[0] is string) {
							return Int32.Parse((string)arr[0]);
						}
						throw new InvalidFileMetaDataException("rating data invalid");
					}
					// The second slot is used only when the first is null; for example 50 is below
					// 63 and gives 3, 0 gives 0, and a value below 0 or above 100 throws.
					if (arr[1] != null) {
						int rateInt = 0;
						if (arr[1] is int) {
							rateInt = (int)arr[1];
						} else if (arr[1] is string) {
							rateInt = Int32.Parse((string)arr[1]);
						} else {
							throw new InvalidFileMetaDataException("rating data invalid");
						}
						if (rateInt < 0) {
							throw new InvalidFileMetaDataException("rating data invalid");
						} else if (rateInt == 0) {
							return 0;
						} else if (rateInt < 13) {
							return 1;
						} else if (rateInt < 38) {
							return 2;
						} else if (rateInt < 63) {
							return 3;
						} else if (rateInt < 88) {
							return 4;
						} else if (rateInt < 101) {
							return 5;							
						} else {
							throw new InvalidFileMetaDataException("rating data invalid");
						}
					}
					// If both slots are null, the result is null.
					break;
				default:
					throw new InvalidFileMetaDataException("LatLong data invalid");
			}
			return null;
		}

		public object translateOut(object obj, BasicTagNode tag) {
			object[] objArray = obj as object[];
			// Copies the rating in slot 2 (0 to 5) into slot 0 and its table value into slot 1, so
			// a rating of 3 stores 50.
			int[] r = { 0, 1, 25, 50, 75, 99 };

			objArray[0] = objArray[2];
			objArray[1] = r[(int)objArray[2]];

			return objArray;
		}
		public object convertToIntrinsic() {
			return null;
		}
	}
}
