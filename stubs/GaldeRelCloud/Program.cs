// A plain stand-in for the GaldeRel cloud, and not part of the product: see CloudStandIn.cs.
using System;
using System.Threading;

namespace GaldeRelCloud
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("usage: dotnet run --project stubs/GaldeRelCloud -- PORT USER KEY");
                return 2;
            }

            CloudStandIn cloud = new CloudStandIn(args[1], args[2]);
            cloud.Start(int.Parse(args[0]));
            Console.WriteLine("GaldeRel cloud stand-in on 127.0.0.1, account " + args[1]);
            Console.WriteLine("Login URL (Connection.Api_Auth_Url): " + cloud.AuthUrl);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
