/*
 * Twelve-byte headers that oldCr2Type compares against and doMagicCr2FileReplace writes; they
 * differ only in bytes 8-11.
 */
using System;
namespace Microsoft.ImageMetadata
{
	public partial class Metadata
	{
		private static System.Byte[] pureCr2Header = new Byte[] { 0x49, 0x49, 0x2A, 0, 0x10, 0, 0, 0, 0x43, 0x52, 0x2, 0 };
		private static System.Byte[] pureTifHeader = new Byte[] { 0x49, 0x49, 0x2A, 0, 0x10, 0, 0, 0, 0xBA, 0xB0, 0xAC, 0xBB };
	}
}
