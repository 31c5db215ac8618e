/*
 * Keeps an int bit set that callers test, set or clear; fix clears the whole mask first, so fix(2,
 * 3) on 0b0101 gives 0b0110.
 */
namespace Microsoft.ImageMetadata
{
	public class Flags
	{
		internal const int none = 0;
		internal const int no = 0;
		private int bitPile;
		public Flags(int initialBits) {
			bitPile = initialBits;
		}
		/// <summary>
		/// True when any bit of valToTest is set, not only when all are.
		/// </summary>
		public bool test(int valToTest) {
			return !((this.bitPile & valToTest) == 0);
		}
		public int values {
			get {
				return this.bitPile;
			}
		}
		public void set(int valToSet, bool activate) {
			if (activate) {
				this.bitPile |= valToSet;
				return;
			}
			this.bitPile &= ~valToSet;
		}
		public void set(int valToSet) {
			set(valToSet, true);
		}
		public void clear(int valToSet) {
			set(valToSet, false);
		}
		public void fix(int valToSet, int mask) {
			clear(mask);
			set(valToSet);
		}
	}
}
