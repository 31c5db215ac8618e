/*
 * Legacy file-type codes shared by the CR2, CRW and NEF paths, and MetadataFlags bit values, each
 * a separate power of two so several can combine in one int.
 */
using System;
namespace Microsoft.ImageMetadata
{
	public partial class Metadata
	{
		private const int NOT_OLD_FILE = 0;
		private const int OLD_CR2_FILE = 1;
		private const int OLD_CRW_FILE = 2;
		private const int OLD_NEF_FILE = 3;
		private const int OLD_TIF_FILE = 4;
		internal class MetadataFlags : Flags
		{
			internal const int valid = 1;
			internal const int useErrorCodes = 2;
			internal const int useEM3 = 4;
			internal const int loaded = 8;
			internal MetadataFlags(int initValues) : base(initValues)
			{
			}
		}
	}
}
