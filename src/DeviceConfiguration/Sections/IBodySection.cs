/*
 * A versioned body section that parses a byte range and serializes back.
 */
namespace DeviceConfiguration.Sections
{
    public interface IBodySection
    {
        CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size);
        byte[] ToByteArray(uint version);
    }
}
