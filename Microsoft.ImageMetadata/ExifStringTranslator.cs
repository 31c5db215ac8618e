using System;

namespace Microsoft.ImageMetadata
{
	public class ExifStringTranslator : ITranslateRawValue
	{
		/// <summary>
		/// Parse string tag
		/// </summary>
		/// <param name="tag">tag being read</param>
		/// <returns>converted value</returns>
		public object translateIn(object obj, BasicTagNode tag) {
			if (obj == null) { return null; }
			if (obj is string) {
				// A single string is returned as it stands.
				return obj; // must be string, no return setting, EXIF is just-one so no sub-array!! 
			}
			if (obj is String[]) {//someone has a brilliant idea to screw us with a array when a single would do!
				String[] arr = (String[])obj;
				// An array is accepted only when every entry after the first is null or empty;
				// otherwise it throws.
				for (int i = 1; i < arr.Length; i++) {
					if (!String.IsNullOrEmpty(arr[i])) {
						throw new InvalidMetadataDataFormatException("Invalid EXIF string for " + tag.Name);
					}
				}
				// An empty array makes this index throw.
				return arr[0];
			}
			throw new InvalidMetadataDataFormatException("Invalid EXIF string for " + tag.Name);
		}

		public object translateOut(object obj, BasicTagNode tag) {
			return obj.ToString();
		}
		public object convertToIntrinsic() {
			return null;
		}

	}
}
