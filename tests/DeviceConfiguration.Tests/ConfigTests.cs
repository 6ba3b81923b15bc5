/*
 * Tests for Config: building configurations from sections, writing them with ToByteArray, parsing
 * them back with ParseConfig, the result codes for damaged input, lookup and naming of sections,
 * header change notifications, compressed sections, and single values surviving a round trip. The
 * helpers Parse, With and Section build and check configurations, so each test only names its
 * sections and its expectations. Every configuration is built and parsed with the constructor
 * argument 33, because a reader built with another value rejects the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Configuration.Sections;
using DeviceConfiguration;
using DeviceConfiguration.Sections;
using Xunit;

namespace DeviceConfiguration.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// Fails the calling test unless parsing returns SUCCESS, so callers can use the result
        /// without checking it.
        /// </summary>
        private static Config Parse(byte[] data)
        {
            var parsed = new Config(33);
            Assert.Equal(CfgResultCode.SUCCESS, parsed.ParseConfig(data));
            return parsed;
        }

        /// <summary>
        /// Adds the sections in the order given, which is also the order the round-trip test
        /// expects after parsing.
        /// </summary>
        private static Config With(params BaseSection[] sections)
        {
            var config = new Config(33);
            foreach (var section in sections)
                config.Sections.Add(section);
            return config;
        }

        private static BaseSection Section(string name, IBodySection body)
        {
            return new BaseSection(name) { Body = body };
        }

        /// <summary>
        /// The offsets 1 and 4 added here are checked after a round trip in
        /// ValuesComeBackFromWriteAndParse.
        /// </summary>
        private static FmmAddrSection FmmWithTwoAddresses()
        {
            var fmm = FmmAddrSection.GetDefaultConfig();
            fmm.FmmAddrs.Add(new FmmAddr { AddrOffset = 1, DataId = 2, DataTypeId = 3 });
            fmm.FmmAddrs.Add(new FmmAddr { AddrOffset = 4, DataId = 5, DataTypeId = 6 });
            return fmm;
        }

        /// <summary>
        /// The section kinds that GenerateTestConfig leaves out.
        /// </summary>
        private static Config OtherKinds()
        {
            var tOut = TOutExt.GetDefaultConfig(1);
            tOut.TOutputs.Add(new TOutput { Number = 1, Id = 10 });
            tOut.TOutputs.Add(new TOutput { Number = 2, Id = 20 });
            // One discrete and one analog signal, so both lists are written and must parse back as
            // non-empty.
            var byteCode = new FLByteCode { BytecodeVersion = 1, BytecodeData = new byte[] { 5, 6, 7 } };
            byteCode.DiscreteOutputSignalProps.Add(new OutputSignalProperties { OutputOrder = 1, SignalIdentifier = 100, Name = "D1" });
            byteCode.AnalogOutputSignalProps.Add(new OutputSignalProperties { OutputOrder = 2, SignalIdentifier = 200, Name = "A1" });
            // The names follow the kind-plus-number pattern that GetNameOfAlgorithmDiagramSection
            // and GetNameOfAlgorithmBytecodeSection produce for address 1.
            return With(
                Section("TInpExt1", TInpExt.GetDefaultConfig(1)),
                Section("TOutExt1", tOut),
                Section("FLDiagram1", new FLDiagram { DiagramData = new byte[] { 1, 2, 3, 4 } }),
                Section("FLByteCode1", byteCode),
                Section(Config.NameOfFmmSection, FmmWithTwoAddresses()));
        }

        [Fact]
        public void GenerateTestConfigHoldsSeventeenSectionsWithTheCidFile()
        {
            Config config = Config.GenerateTestConfig();

            Assert.Equal(17, config.Sections.Count);
            // The CID body must equal Resources/Hibiscus01.icd, read relative to the test's
            // working directory.
            var cid = (Iec61850Cid)config.Sections.Single(s => s.Header.SectionName == "Iec61850Cid").Body;
            Assert.Equal(File.ReadAllBytes(Path.Combine("Resources", "Hibiscus01.icd")), cid.FileData);
            var clients = ((ModbusCli)config.GetSection("ModbusCli").Body).ClientModbusList;
            // Each of the six Modbus clients holds exactly one device client.
            Assert.Equal(new[] { 1, 1, 1, 1, 1, 1 }, clients.Select(c => c.DeviceClientList.Count));
        }

        [Fact]
        public void WrittenConfigurationsParseBackAndWriteTheSameBytes()
        {
            foreach (Config config in new[] { Config.GenerateTestConfig(), OtherKinds() })
            {
                byte[] data = config.ToByteArray();
                Config parsed = Parse(data);

                // Section names and body types must come back in the same order and with the same
                // count.
                Assert.Equal(config.Sections.Select(s => s.Header.SectionName + " " + s.Body.GetType()),
                    parsed.Sections.Select(s => s.Header.SectionName + " " + s.Body.GetType()));
                // Bytes before offset 28 are left out of the comparison. Everything from offset 28
                // on must be identical when the parsed configuration is written again.
                Assert.Equal(data.Skip(28), parsed.ToByteArray().Skip(28));
            }
        }

        [Fact]
        public void ParseRefusesBadDataWithItsResultCode()
        {
            byte[] good = With(Section("DevInfo", DevInfo.GetDefaultConfig())).ToByteArray();
            byte[] version2 = (byte[])good.Clone();
            version2[16] = 2;
            byte[] changedBody = (byte[])good.Clone();
            // Flips every bit of one byte, 20 bytes past the header of the section that starts at
            // 0xE6. The CRC of that section then no longer matches.
            changedBody[0xE6 + SectionHeader.Size(1) + 20] ^= 0xFF;
            byte[] unknownName = With(Section("Unknown", DevInfo.GetDefaultConfig())).ToByteArray();

            // 0xE5 bytes is one short of the 0xE6 offset used above, and such a short buffer is
            // refused as INVALID_ARGUMENTS.
            Assert.Equal(CfgResultCode.INVALID_ARGUMENTS, new Config(33).ParseConfig(good.Take(0xE5).ToArray()));
            // The same bytes are refused by a reader whose constructor argument differs from the
            // writer's, 34 against 33.
            Assert.Equal(CfgResultCode.INVALID_FILE_SIGNATURE, new Config(34).ParseConfig(good));
            Assert.Equal(CfgResultCode.UNSUPPORTED_FILE_STRUCTURE, new Config(33).ParseConfig(version2));
            Assert.Equal(CfgResultCode.INVALID_CRC_OF_SECTION, new Config(33).ParseConfig(changedBody));
            // A section whose name matches no known kind stops the parse, even with a valid
            // DevInfo body.
            Assert.Equal(CfgResultCode.UNKNOWN_SECTION_NAME, new Config(33).ParseConfig(unknownName));
        }

        [Fact]
        public void SectionsAreFoundByNameAndNamedByAddress()
        {
            Config config = Config.GenerateTestConfig();

            Assert.IsType<Settings>(config.GetSection("Settings").Body);
            // A missing name gives null rather than an exception.
            Assert.Null(config.GetSection("Absent"));
            Assert.Equal("FLDiagram1", Config.GetNameOfAlgorithmDiagramSection(1));
            // A negative address gives the bare name with no number.
            Assert.Equal("FLDiagram", Config.GetNameOfAlgorithmDiagramSection(-1));
            Assert.Equal("FLByteCode1", Config.GetNameOfAlgorithmBytecodeSection(1));
            Assert.Equal("FLByteCode", Config.GetNameOfAlgorithmBytecodeSection(-1));
        }

        [Fact]
        public void HeaderNotifiesChangedValuesAndParsedTimestamp()
        {
            string zone = Environment.GetEnvironmentVariable("TZ");
            // The file is written while the process zone is Tokyo, then read under the restored
            // zone. ClearCachedData makes TimeZoneInfo pick up each change of TZ.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            byte[] data;
            try
            {
                data = new Config(33).ToByteArray();
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
            var config = new Config(33);
            var names = new List<string>();
            // Subscribed after construction, so only changes made by ParseConfig and the two
            // assignments below are recorded.
            config.Header.PropertyChanged += (sender, e) => names.Add(e.PropertyName);

            Assert.Equal(CfgResultCode.SUCCESS, config.ParseConfig(data));
            config.Header.ProjectName = "Project";
            // Assigning the same value again raises no second event, so ProjectName appears once.
            config.Header.ProjectName = "Project";

            // Parsing a default header changes only Timestamp.
            Assert.Equal(new[] { "Timestamp", "ProjectName" }, names);
            // The parsed timestamp must lie between zero and one minute before UtcNow. A timestamp
            // shifted by the writer's zone would fall outside that range.
            Assert.InRange(DateTime.UtcNow - config.Header.Timestamp, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        }

        [Theory]
        [InlineData(ArchiveHelper.CompressionType.ZLIB)]
        [InlineData(ArchiveHelper.CompressionType.GZIP)]
        public void CompressedSectionsAreStoredAsCompressedAndParseBack(ArchiveHelper.CompressionType compression)
        {
            var diagram = new byte[100];
            new Random(1).NextBytes(diagram);
            Config config = With(
                Section("DOutExt1", DOutExt.GetDefaultConfig(1)),
                Section("DevInfo", DevInfo.GetDefaultConfig()),
                Section("FLDiagram1", new FLDiagram { DiagramData = diagram }));
            // Every section gets the same compression type, so each body takes the compressed path
            // both ways.
            foreach (BaseSection section in config.Sections)
                section.Header.Compress = (byte)compression;

            Config parsed = Parse(config.ToByteArray());

            // Bodies must serialize to the same bytes after decompression, not merely to bytes of
            // the same length.
            Assert.Equal(config.Sections.Select(s => s.Body.ToByteArray(1)), parsed.Sections.Select(s => s.Body.ToByteArray(1)));
            Assert.Equal(diagram, ((FLDiagram)parsed.GetSection("FLDiagram1").Body).DiagramData);
            Assert.Equal(new DevInfo(1).DevName, ((DevInfo)parsed.GetSection("DevInfo").Body).DevName);
            // The plain size is the header plus the uncompressed DevInfo body plus 4 bytes.
            // SectionLength is read from the source configuration, so ToByteArray must have set it
            // there.
            uint plainLength = (uint)(SectionHeader.Size(1) + new DevInfo(1).ToByteArray(1).Length + 4);
            Assert.True(config.GetSection("DevInfo").Header.SectionLength < plainLength);
        }

        [Fact]
        public void ValuesComeBackFromWriteAndParse()
        {
            var serial = SerialLines.GetDefaultConfig();
            serial.SerialLineConfigs[0].SpeedBOD = 9600;
            var serialExt = SerialLinesExt.GetDefaultConfig(1);
            serialExt.SerialLineConfigs[0].SpeedBOD = 9600;
            var ethernet = Ethernet.GetDefaultConfig();
            // An empty name must come back as empty, not be replaced by a default.
            ethernet.EthernetInterface.EthernetPoints[0].Name = "";
            ethernet.EthernetInterface.EthernetPoints[1].IPAddress = 0x0101A8C0;
            var byteCode = new FLByteCode { BytecodeData = new byte[] { 1 } };
            byteCode.AnalogOutputSignalProps.Add(new OutputSignalProperties { Name = "A1" });
            byteCode.AnalogOutputSignalProps.Add(new OutputSignalProperties { Name = "A2" });
            // After parsing, ServerNumber must be 5 and TUList must hold five entries, one of them
            // added here to the default list.
            var modbus = ModbusSvr.GetDefaultConfigExt(5);
            modbus.CardData.TUList.Add(CardDataElement.GetDefaultConfig(0x03));
            // Fourteen bytes, of which only the last two, 7 and 8, end up in DiagramData, as the
            // last check of this test shows.
            var diagramBytes = new byte[] { 1, 0, 0, 0, 2, 0, 0, 0, 12, 0, 0, 0, 7, 8 };
            var diagram = new FLDiagram();
            diagram.FromByteArray(1, diagramBytes, 0, diagramBytes.Length);
            var iec101 = Iec101Cli.GetDefaultConfig();
            // The added element must come back last and keep its ElementTIData type.
            iec101.ClientIec101s[0].DeviceClients[0].CardDataElements.Add(new ElementTIData());

            Config parsed = Parse(With(
                Section("SerialLines", serial),
                Section("SerialLines1", serialExt),
                Section("Ethernet", ethernet),
                Section("Fmm1", FmmWithTwoAddresses()),
                Section("Iec101Cli", iec101),
                Section("FLByteCode", byteCode),
                Section("ModbusSvr", modbus),
                Section("FLDiagram", diagram)).ToByteArray());

            var parsedSerial = (SerialLines)parsed.GetSection("SerialLines").Body;
            // Both serial-line sections must come back with three line entries.
            Assert.Equal(3, parsedSerial.Count);
            Assert.Equal(9600u, parsedSerial.SerialLineConfigs[0].SpeedBOD);
            var parsedSerialExt = (SerialLinesExt)parsed.GetSection("SerialLines1").Body;
            Assert.Equal(3, parsedSerialExt.Count);
            Assert.Equal(9600u, parsedSerialExt.SerialLineConfigs[0].SpeedBOD);
            var points = ((Ethernet)parsed.GetSection("Ethernet").Body).EthernetInterface.EthernetPoints;
            Assert.Equal(new[] { "", ethernet.EthernetInterface.EthernetPoints[1].Name }, points.Select(p => p.Name));
            Assert.Equal(0x0101A8C0u, points[1].IPAddress);
            var parsedFmm = (FmmAddrSection)parsed.GetSection("Fmm1").Body;
            Assert.Equal(new[] { 1, 4 }, parsedFmm.FmmAddrs.Select(a => (int)a.AddrOffset));
            // Every client, not only the first, must carry the signature "C101" after parsing.
            Assert.All(((Iec101Cli)parsed.GetSection("Iec101Cli").Body).ClientIec101s,
                client => Assert.Equal("C101", client.CommonSettingsClient101.Signature));
            Assert.Equal(new[] { "A1", "A2" },
                ((FLByteCode)parsed.GetSection("FLByteCode").Body).AnalogOutputSignalProps.Select(p => p.Name));
            Assert.IsType<ElementTIData>(((Iec101Cli)parsed.GetSection("Iec101Cli").Body).ClientIec101s[0].DeviceClients[0].CardDataElements.Last());
            var parsedModbus = (ModbusSvr)parsed.GetSection("ModbusSvr").Body;
            Assert.Equal(5, parsedModbus.ModbusParam.ServerNumber);
            Assert.Equal(5, parsedModbus.CardData.TUList.Count);
            Assert.Equal(new byte[] { 7, 8 }, ((FLDiagram)parsed.GetSection("FLDiagram").Body).DiagramData);

            // Iec61850Cfg is checked on its own with ToByteArray and FromByteArray, without
            // passing through a Config.
            var cfg = new Iec61850Cfg { OriginalFileName = "a.cid", FileData = new byte[] { 1, 2, 3 } };
            byte[] cfgBytes = cfg.ToByteArray(1);
            var parsedCfg = new Iec61850Cfg();
            parsedCfg.FromByteArray(1, cfgBytes, 0, cfgBytes.Length);
            Assert.Equal(new byte[] { 1, 2, 3 }, parsedCfg.FileData);
        }
    }
}
