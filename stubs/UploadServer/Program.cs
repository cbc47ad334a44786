// Stand-in for the crash-dump upload server: started as "UploadServer PORT FOLDER", it listens on
// 127.0.0.1:PORT and stores each uploaded file in FOLDER until it is stopped (Ctrl+C).
using System;
using System.IO;
using System.Threading;

namespace UploadServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: UploadServer PORT FOLDER");
                return 2;
            }
            var server = new UploadListener(port, args[1]);
            server.FileStored += path => Console.WriteLine("Stored " + path);
            server.Start();
            Console.WriteLine("Upload server stand-in on " + server.Prefix + "upload, storing in " + Path.GetFullPath(args[1]));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
