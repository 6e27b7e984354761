using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace com.mivolix.pos.driver.Tests
{
    // Writes the settings files of the simulated printers that the stand-in in stubs/ reads.
    static class Printers
    {
        /// <summary>
        /// A fresh folder for each test run, so settings files from other runs cannot be picked up.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "obdemex-tests-" + Guid.NewGuid().ToString("N"));

        static Printers()
        {
            Directory.CreateDirectory(Folder);
            // The simulated printers find their settings files through this variable, so it must
            // be set before any StatusAPI is opened.
            Environment.SetEnvironmentVariable("OBDEMEX_PRINTERS", Folder);
        }

        // A PNG image of width by height pixels, written as name into the printers' folder.
        public static byte[] Image(string name, int width, int height)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                // One marked pixel keeps the image from being blank; width and height must each be
                // at least 2.
                bitmap.SetPixel(1, 1, System.Drawing.Color.Red);
                bitmap.Save(Path.Combine(Folder, name), ImageFormat.Png);
            }
            // Read back from the file, so callers compare against exactly the bytes the scanner
            // will return.
            return File.ReadAllBytes(Path.Combine(Folder, name));
        }

        // A printer named after the test, with these "key=value" settings; opened through StatusAPI.
        public static StatusAPI Open(string name, params string[] settings)
        {
            // Rewrites the file on every call, so opening a name again takes the latest settings.
            File.WriteAllLines(Path.Combine(Folder, name + ".printer"), settings);
            return new StatusAPI(OpenType.TYPE_PRINTER, name);
        }
    }
}
