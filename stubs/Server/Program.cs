// Stand-in for the maker's servers (content/update, cloud, licence): the console program that runs ServerHost.
using System;
using System.IO;
using System.Threading;

namespace GroundSchool.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            ServerHost.Start(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "content"));
            Console.WriteLine($"Server listening on http://localhost:{port}/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
