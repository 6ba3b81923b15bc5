/*
 * Keeps the IEC 101 server configurations of a section and converts them to and from one byte
 * block, in which each server's record follows the one before it. FromByteArray walks the block
 * one server at a time. ToByteArray joins the server records in list order. GetDefaultConfig
 * builds a starting section.
 */
using DeviceConfiguration;
using DeviceConfiguration.Sections;
using System.Collections.ObjectModel;
using System.Linq;

namespace Configuration.Sections
{
    public class Iec101Svr : IBodySection
    {
        public ObservableCollection<ServerIec101> ServerIec101List { get; set; } = new ObservableCollection<ServerIec101>();

        public uint Version { get; set; } = 1;

        public Iec101Svr(uint version)
        {
            Version = version;
        }

        public Iec101Svr(uint address, uint version)
        {
            Version = version;
        }

        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            ServerIec101List.Clear();
            var tempOffset = 0;
            // Each step moves forward by the length of the just-parsed server when it is
            // serialized again. The stored records must therefore match what ToByteArray would
            // produce. A size of zero leaves the list empty.
            while(tempOffset < size)
            {
                var server = new ServerIec101();
                server.FromByteArray(version, bytes, offset + tempOffset);
                ServerIec101List.Add(server);
                tempOffset += server.ToByteArray().Length;
            }

            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version)
        {
            var result = new byte[0];
            foreach (var item in ServerIec101List)
            {
                result = result.Concat(item.ToByteArray()).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Builds two servers, each with five default elements in each of its three groups. One
        /// such server serializes to 44 + 53 + 15 × 11 = 262 bytes, so the whole section is 524
        /// bytes.
        /// </summary>
        public static Iec101Svr GetDefaultConfig(uint version = 1)
        {
            var section = new Iec101Svr(version);
            var server1 = new ServerIec101();
            for (int i = 0; i < 5; i++)
            {
                server1.TSGroup.Add(new CardDataElementIec());
                server1.TIGroup.Add(new CardDataElementIec());
                server1.TUGroup.Add(new CardDataElementIec());
            }

            section.ServerIec101List.Add(server1);

            var server2 = new ServerIec101();
            for (int i = 0; i < 5; i++)
            {
                server2.TSGroup.Add(new CardDataElementIec());
                server2.TIGroup.Add(new CardDataElementIec());
                server2.TUGroup.Add(new CardDataElementIec());
            }

            section.ServerIec101List.Add(server2);
            return section;
        }
    }
}
