/*
 * Status codes. S_OK is zero, the warning codes run from 1 to 8, and the error codes start at
 * 0x400.
 */
namespace Microsoft.ImageMetadata
{
    public enum RmgErrorEnum
    {
        S_OK = 0x00000000,

        /// <summary>
        /// Warning codes take the values 1 through 8.
        /// </summary>
        EM_WARN_LARGESTRING = 0x00000001,
        EM_WARN_IMAGESIZE = 0x00000002,
        EM_WARN_IMAGEPROPORTION = 0x00000003,
        EM_WARN_LARGEBYTEARRAY = 0x00000004,
        EM_WARN_INVALIDUSELESSDATA = 0x00000005,
        EM_WARN_POSSIBLEINVALIDSTRING = 0x00000006,
        EM_WARN_VALUETRUNCATED = 0x00000007,
        EM_WARN_POSSIBLE_WIC_ERROR = 0x00000008,

        /// <summary>
        /// Error codes run consecutively from 0x400 through 0x408.
        /// </summary>
        EM_INVALID_STRING = 0x00000400,
        EM_INVALID_COUNT = 0x00000401,
        EM_INVALID_TYPE = 0x00000402,
        EM_INVALID_ADDRESS = 0x00000403,
        EM_INVALID_VALUE = 0x00000404,

        EM_NOT_IMPLEMENTED = 0x00000405,
        EM_READONLYTAG = 0x00000406,
        EM_INVALID_TAG = 0x00000407,
        EM_MEMORY_ERROR = 0x00000408
    }
}
