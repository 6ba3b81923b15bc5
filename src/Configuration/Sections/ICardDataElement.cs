/*
 * Contract for an element parsed from bytes at an offset and serialized back.
 */
namespace Configuration.Sections
{
    public interface ICardDataElement
    {
        DeviceConfiguration.CfgResultCode FromByteArray(byte[] bytes, int offset);
        byte[] ToByteArray();
    }
}
