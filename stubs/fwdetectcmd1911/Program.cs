/*
 * Stand-in for the detection tool fwdetectcmd1911.exe, which reads a real Thunderbolt controller
 * and can't be had here. It answers the three commands that Detect runs for one controller; a
 * real machine uses the real tool in its place.
 */
using System;

namespace fwdetectcmd1911
{
    class Program
    {
        const string ControllerName = "Thunderbolt Controller";

        static void Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "EnumControllers")
            {
                Console.WriteLine(ControllerName);
            }
            else if (args.Length == 2 && args[1] == ControllerName && args[0] == "GetCurrentNvmVersion")
            {
                Console.WriteLine("30.25");
            }
            else if (args.Length == 2 && args[1] == ControllerName && args[0] == "GetCurrentTbtEnumMethod")
            {
                Console.WriteLine("Native");
            }
            else
            {
                Console.WriteLine("Error: unknown command or controller: " + string.Join(" ", args));
            }
        }
    }
}
