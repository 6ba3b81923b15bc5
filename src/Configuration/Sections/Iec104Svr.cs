/*
 * Keeps the IEC 104 server configurations of a section and converts them to and from one byte
 * block, in which each server's record follows the one before it. FromByteArray walks the block
 * server by server. ToByteArray joins the records in list order. GetDefaultConfig builds a
 * starting section.
 */
using DeviceConfiguration;
using DeviceConfiguration.Sections;
using System.Collections.ObjectModel;
using System.Linq;


namespace Configuration.Sections
{
    public class Iec104Svr : IBodySection
    {
        public ObservableCollection<ServerIec104> ServerIec104List { get; set; } = new ObservableCollection<ServerIec104>();

        public uint Version { get; set; } = 1;

        public Iec104Svr(uint version)
        {
            Version = version;
        }

        public Iec104Svr(uint address, uint version)
        {
            Version = version;
        }

        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            ServerIec104List.Clear();
            var tempOffset = 0;
            // The offset moves by the length of the parsed server when it is written again. The
            // bytes consumed therefore equal what ToByteArray would produce for that server. A
            // size of zero gives an empty list.
            while (tempOffset < size)
            {
                var server = new ServerIec104();
                server.FromByteArray(version, bytes, offset + tempOffset);
                ServerIec104List.Add(server);
                tempOffset += server.ToByteArray().Length;
            }

            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version)
        {
            var result = new byte[0];
            foreach (var item in ServerIec104List)
            {
                result = result.Concat(item.ToByteArray()).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Builds two servers, each with five default elements in every group. One server
        /// serializes to 50 + 53 + 15 × 11 = 268 bytes, so the section totals 536 bytes.
        /// </summary>
        public static Iec104Svr GetDefaultConfig(uint version = 1)
        {
            var section = new Iec104Svr(version);
            var server1 = new ServerIec104();
            for(int i = 0; i < 5; i++)
            {
                server1.TSGroup.Add(new CardDataElementIec());
                server1.TIGroup.Add(new CardDataElementIec());
                server1.TUGroup.Add(new CardDataElementIec());
            }

            section.ServerIec104List.Add(server1);

            var server2 = new ServerIec104();
            for (int i = 0; i < 5; i++)
            {
                server2.TSGroup.Add(new CardDataElementIec());
                server2.TIGroup.Add(new CardDataElementIec());
                server2.TUGroup.Add(new CardDataElementIec());
            }

            section.ServerIec104List.Add(server2);
            return section;
        }
    }
}
