// Stand-in for the helper that runs inside the remote-desktop session, at the other end of the
// program's virtual channels (stubs/VdmClientEntry carries them over loopback TCP). Started as
// "RemoteSessionHelper APPLICATION USER [TEXT]", it listens on 127.0.0.1 at the port named by
// VDM_CLIENT_ENTRY_PORT and holds one text field in memory: TEXT to start with, in APPLICATION,
// whose signed-on user is USER. It prints the field's text ("field: " and the text as a JSON
// string) whenever it changes. A line "command ID [PARAMETER]" on its input sends the built-in
// command ID to the program, a line "event NAME ARGUMENT..." raises the program's event NAME
// (EventArguments.cs reads its arguments); the end of its input (Ctrl-D) ends it.
using System;

namespace RemoteSessionHelper
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(Environment.GetEnvironmentVariable("VDM_CLIENT_ENTRY_PORT"), out int port))
            {
                Console.Error.WriteLine("usage: VDM_CLIENT_ENTRY_PORT=PORT RemoteSessionHelper APPLICATION USER [TEXT]");
                return 2;
            }
            var session = new RemoteSession(args[0], args[1], args.Length > 2 ? args[2] : string.Empty);
            session.Listen(port);
            Console.WriteLine($"Remote session helper stand-in on 127.0.0.1:{port}: {args[0]}, signed-on user '{args[1]}'");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length >= 2 && words[0] == "command")
                {
                    session.SendBuiltInCommand(words[1], words.Length > 2 ? words[2] : string.Empty);
                }
                else if (words.Length >= 2 && words[0] == "event")
                {
                    session.RaiseEvent(words[1], words.Length > 2 ? words[2] : string.Empty);
                }
                else if (words.Length > 0)
                {
                    Console.WriteLine("unknown: " + line + " (command ID [PARAMETER], event NAME ARGUMENT...)");
                }
            }
            return 0;
        }
    }
}
