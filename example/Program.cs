/*
 * Prints the error and exits with code 1 when the StatusAPI handle is not valid; otherwise it
 * prints the type id, status and offline code, closes the monitor and exits with 0.
 */
using System;
using com.mivolix.pos.driver;

// Opens the printer named on the command line, prints its status and closes it.
class Program
{
    static int Main(string[] args)
    {
        string name = args.Length > 0 ? args[0] : "SIM-PRINTER";
        StatusAPI api = new StatusAPI(OpenType.TYPE_PRINTER, name);
        if (!api.IsValid)
        {
            Console.WriteLine("Cannot open {0}: {1}", name, api.LastError);
            return 1;
        }
        byte typeid, font, exrom, euspecial;
        api.GetType(out typeid, out font, out exrom, out euspecial);
        Console.WriteLine("Printer {0} (type 0x{1:X2})", name, typeid);
        // Casting the status to uint lets the X8 format show it as eight hex digits.
        Console.WriteLine("Status: {0} (0x{1:X8})", api.Status, (uint)api.Status);
        Console.WriteLine("Offline code: {0}", BitConverter.ToString(api.OfflineCode));
        api.CloseMonPrinter();
        return 0;
    }
}
