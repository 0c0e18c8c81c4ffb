// Stand-in for the K-APS Windows service, which these machines lack. Run with mono:
//   mono KapsService.exe TOKEN... [NAME=VALUE...]
// Each NAME=VALUE is written under HKLM\SOFTWARE\K-APS (a whole number as QWORD, else a string);
// each other argument is a token it accepts. It answers requests on the pipe KAPSApi, and sends
// every line typed on its standard input to the subscribers of the pipe KAPSApiNotify. At the end
// of its input it closes its pipes and exits.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Microsoft.Win32;

namespace KapsService
{
    class Program
    {
        static readonly HashSet<string> tokens = new HashSet<string>();
        static readonly List<StreamWriter> subscribers = new List<StreamWriter>();

        static void Main(string[] args)
        {
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                if (eq < 0)
                {
                    tokens.Add(arg);
                    continue;
                }
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\K-APS"))
                {
                    string name = arg.Substring(0, eq), value = arg.Substring(eq + 1);
                    ulong number;
                    if (ulong.TryParse(value, out number))
                        key.SetValue(name, unchecked((long)number), RegistryValueKind.QWord);
                    else
                        key.SetValue(name, value);
                    key.Flush();
                }
            }

            new Thread(() => Serve("KAPSApi", false)) { IsBackground = true }.Start();
            new Thread(() => Serve("KAPSApiNotify", true)) { IsBackground = true }.Start();
            Console.WriteLine("serving KAPSApi and KAPSApiNotify");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lock (subscribers)
                {
                    foreach (StreamWriter subscriber in subscribers.ToArray())
                    {
                        try
                        {
                            subscriber.WriteLine(line);
                        }
                        catch (IOException)
                        {
                            subscribers.Remove(subscriber);
                        }
                    }
                }
            }
            lock (subscribers)
            {
                foreach (StreamWriter subscriber in subscribers)
                    subscriber.BaseStream.Dispose();
            }
        }

        static void Serve(string name, bool notify)
        {
            while (true)
            {
                var pipe = new NamedPipeServerStream(name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                pipe.WaitForConnection();
                new Thread(() => Answer(pipe, notify)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Reads one line, token|command|data, and answers OK or UNAUTHORIZED. An accepted
        /// subscriber stays connected; every other pipe is closed.
        /// </summary>
        static void Answer(NamedPipeServerStream pipe, bool notify)
        {
            try
            {
                string[] request = (new StreamReader(pipe).ReadLine() ?? "").Split(new[] { '|' }, 3);
                bool accepted = (request.Length == 3) && tokens.Contains(request[0]);
                var writer = new StreamWriter(pipe) { AutoFlush = true };
                lock (subscribers)
                {
                    // under the lock, so no notification goes out before the answer
                    writer.WriteLine(accepted ? "OK" : "UNAUTHORIZED");
                    if (accepted && notify)
                        subscribers.Add(writer);
                }
                if (accepted)
                    Console.WriteLine("command " + request[1] + ": " + request[2]);
                if (accepted && notify)
                    return;
            }
            catch (IOException)
            {
            }
            pipe.Dispose();
        }
    }
}
