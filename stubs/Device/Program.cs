// Stand-in for the phone, console side: starts the app, prints the screen, then reads one command a line from stdin.
using System;

namespace MellaTec.Device
{
    public static class Program
    {
        const string Usage = "usage: MellaTec.Device [--app PATH] [--tablet] [--data DIR] [--locale TAG] [--timeout MS] [--verbose]\n"
            + "commands: tap NAME | type NAME TEXT | pick NAME INDEX | row NAME INDEX | refresh NAME | back | answer BUTTON |\n"
            + "          browse URL | push JSON | open JSON | wait MS | screen | quit";

        public static int Main(string[] args)
        {
            var options = PhoneOptions.FromEnvironment();
            options.EchoLog = true;
            for (int i = 0; i < args.Length; i++)
            {
                string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException(args[i] + " needs a value");
                switch (args[i])
                {
                    case "--app": options.AppPath = Next(); break;
                    case "--tablet": options.Tablet = true; break;
                    case "--data": options.DataDir = Next(); break;
                    case "--locale": options.Locale = Next(); break;
                    case "--timeout": options.IdleTimeoutMs = int.Parse(Next()); break;
                    case "--verbose": options.Verbose = true; break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }
            var phone = new Phone(options);
            try
            {
                phone.Start();
            }
            catch (PhoneException e)
            {
                Console.WriteLine("! " + e.Message);
                return phone.Crash != null ? 1 : 2;
            }
            Console.Write(phone.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                try
                {
                    Console.Write(phone.Run(line));
                }
                catch (PhoneException e)
                {
                    Console.WriteLine("! " + e.Message);
                }
                if (!phone.IsRunning || phone.HasLeft || phone.Crash != null)
                {
                    break;
                }
            }
            phone.Stop();
            return phone.Crash != null ? 1 : 0;
        }
    }
}
