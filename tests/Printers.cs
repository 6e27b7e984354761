using System;
using System.IO;

namespace com.mivolix.pos.driver.Tests
{
    // Writes the settings files of the simulated printers that the stand-in in stubs/ reads.
    static class Printers
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "obdemex-tests-" + Guid.NewGuid().ToString("N"));

        static Printers()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("OBDEMEX_PRINTERS", Folder);
        }

        // A printer named after the test, with these "key=value" settings; opened through StatusAPI.
        public static StatusAPI Open(string name, params string[] settings)
        {
            File.WriteAllLines(Path.Combine(Folder, name + ".printer"), settings);
            return new StatusAPI(OpenType.TYPE_PRINTER, name);
        }
    }
}
