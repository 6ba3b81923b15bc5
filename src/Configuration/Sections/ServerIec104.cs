/*
 * Represents one IEC 104 server record: a settings block, a configuration group, then TS, TI and
 * TU elements of 11 bytes each, read and written in that same order. The counts in the settings
 * block tell the reader how many elements belong to each list.
 */
using DeviceConfiguration;
using DeviceConfiguration.Sections;
using System.Collections.ObjectModel;
using System.Linq;


namespace Configuration.Sections
{
    public class ServerIec104
    {
        public SettingsServerIec104 SettingsServerIec104 { get; set; } = new SettingsServerIec104();

        public ConfigurationGroup ConfigurationGroup { get; set; } = new ConfigurationGroup();

        public ObservableCollection<CardDataElementIec> TSGroup { get; set; } = new ObservableCollection<CardDataElementIec>();

        public ObservableCollection<CardDataElementIec> TIGroup { get; set; } = new ObservableCollection<CardDataElementIec>();

        public ObservableCollection<CardDataElementIec> TUGroup { get; set; } = new ObservableCollection<CardDataElementIec>();

        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset)
        {
            var check = SettingsServerIec104.FromByteArray(version, bytes, offset);
            if (check != CfgResultCode.SUCCESS)
                return check;

            // The size is recomputed from the parsed server name, so the configuration group is
            // located correctly only when the stored length matches this recomputed value.
            offset += SettingsServerIec104.FullLength;

            check = ConfigurationGroup.FromByteArray(version, bytes, offset);
            if (check != CfgResultCode.SUCCESS)
                return check;

            offset += ConfigurationGroup.FullLength;

            // TCElementCount holds the TS list size, because ToByteArray writes TSGroup.Count into
            // that slot. New elements are added after any that the lists already contain.
            for (int i = 0; i < SettingsServerIec104.TCElementCount; i++)
            {
                var temp = new CardDataElementIec();
                temp.FromByteArray(version, bytes, offset);
                // Each CardDataElementIec record takes a fixed 11 bytes.
                offset += 11;
                TSGroup.Add(temp);
            }

            for (int i = 0; i < SettingsServerIec104.TIElementCount; i++)
            {
                var temp = new CardDataElementIec();
                temp.FromByteArray(version, bytes, offset);
                offset += 11;
                TIGroup.Add(temp);
            }

            for (int i = 0; i < SettingsServerIec104.TUElementCount; i++)
            {
                var temp = new CardDataElementIec();
                temp.FromByteArray(version, bytes, offset);
                offset += 11;
                TUGroup.Add(temp);
            }

            return check;
        }

        public byte[] ToByteArray()
        {
            // The counts written are the list sizes, so the TC, TI and TU count properties play no
            // part in writing.
            var result = SettingsServerIec104.ToByteArray(TSGroup.Count, TIGroup.Count, TUGroup.Count);
            result = result.Concat(ConfigurationGroup.ToByteArray()).ToArray();
            foreach (var item in TSGroup)
            {
                result = result.Concat(item.ToByteArray()).ToArray();
            }

            foreach (var item in TIGroup)
            {
                result = result.Concat(item.ToByteArray()).ToArray();
            }

            foreach (var item in TUGroup)
            {
                result = result.Concat(item.ToByteArray()).ToArray();
            }

            return result;
        }
    }
}
