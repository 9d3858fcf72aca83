// Stand-in for the AI box / AI bridge device, not the device: see DeviceServer.cs.
// dotnet run --project stubs/DeviceStub -- PORT ID PASSWORD [LICENCES.json]
using System;
using System.IO;
using System.Threading;

namespace DeviceStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: DeviceStub PORT ID PASSWORD [LICENCES.json]");
                return 2;
            }

            string licences = args.Length > 3 ? File.ReadAllText(args[3]) : null;
            DeviceServer server = new DeviceServer(int.Parse(args[0]), args[1], args[2], licences);
            server.Start();
            Console.WriteLine("Stand-in device on http://127.0.0.1:{0}/ (Ctrl+C stops it)", args[0]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
