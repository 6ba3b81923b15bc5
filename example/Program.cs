using System;
using System.IO;
using DeviceConfiguration;
using DeviceConfiguration.Sections;

namespace Example
{
    /// <summary>
    /// Example.exe FILE: writes the test configuration to FILE where it does not exist, then reads
    /// FILE back and prints the result code and each section's name and body type.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: Example.exe FILE");
                return 2;
            }
            string file = args[0];
            if (!File.Exists(file))
            {
                File.WriteAllBytes(file, Config.GenerateTestConfig().ToByteArray());
                Console.WriteLine("Wrote the test configuration to " + file);
            }

            Config config = new Config(33);
            CfgResultCode result = config.ParseConfig(File.ReadAllBytes(file));
            Console.WriteLine(result);
            foreach (BaseSection section in config.Sections)
            {
                Console.WriteLine(section.Header.SectionName + " " + section.Body.GetType().Name);
            }
            return result == CfgResultCode.SUCCESS ? 0 : 1;
        }
    }
}
