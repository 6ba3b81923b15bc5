/*
 * Result codes that the section parsers return from FromByteArray. SUCCESS is 0, and the remaining
 * values name kinds of failure, from bad arguments and sizes to an unknown section name.
 */
namespace DeviceConfiguration
{
    public enum CfgResultCode : int
    {
        SUCCESS = 0,
        INVALID_ARGUMENTS = 1,
        FILE_IO_ERROR = 2,
        INVALID_FILE_SIZE = 3,
        INVALID_SECTION_SIZE = 4,
        INVALID_FILE_SIGNATURE = 5,
        INVALID_SECTION_SIGNATURE = 6,
        INVALID_CRC_OF_SECTION = 7,
        UNSUPPORTED_FILE_STRUCTURE = 8,
        NOT_ENOUGH_MEMORY = 9,
        STRING_TOO_LONG = 10,
        UNSUPPORTED_SECTION_STRUCTURE = 11,
        UNKNOWN_SECTION_NAME = 12,
    }
}
