// Stand-in for the FS_SIM simulator's pipe server, a host program these machines lack.
// It creates FS_SIM's two named pipes, waits for one client, sends it the messages of the
// file named by its argument one at a time, prints every message the client sends back, and
// ends when the client disconnects. The messages file holds NAME=VALUE lines; a blank line
// separates two messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace Syvirio.Stubs.FsSimServer
{
    public class Program
    {
        // FS_SIM sends on the TX pipe and receives on the RX pipe
        private const string TX_PIPE_NAME = "FS_SIM_SERVER_PIPE_TX";
        private const string RX_PIPE_NAME = "FS_SIM_SERVER_PIPE_RX";

        // pause between two messages, so that each arrives in its own read
        private const int SEND_PAUSE_MS = 200;

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: FsSimServer <messages file>");
                return 2;
            }

            List<string> messages = ReadMessages(args[0]);

            using (NamedPipeServerStream txPipe = new NamedPipeServerStream(TX_PIPE_NAME, PipeDirection.InOut))
            using (NamedPipeServerStream rxPipe = new NamedPipeServerStream(RX_PIPE_NAME, PipeDirection.InOut))
            {
                Console.WriteLine("FS_SIM stand-in waiting for a client");
                txPipe.WaitForConnection();
                rxPipe.WaitForConnection();
                Console.WriteLine("client connected");

                Thread sender = new Thread(() => SendMessages(txPipe, messages));
                sender.IsBackground = true;
                sender.Start();

                PrintReceived(rxPipe);
                Console.WriteLine("client disconnected");
            }
            return 0;
        }

        private static List<string> ReadMessages(string path)
        {
            List<string> messages = new List<string>();
            StringBuilder message = new StringBuilder();

            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim().Length == 0)
                {
                    if (message.Length > 0)
                    {
                        messages.Add(message.ToString());
                        message.Clear();
                    }
                }
                else
                {
                    message.Append(line.Trim()).Append('\n');
                }
            }
            if (message.Length > 0)
            {
                messages.Add(message.ToString());
            }
            return messages;
        }

        private static void SendMessages(Stream pipe, List<string> messages)
        {
            try
            {
                foreach (string message in messages)
                {
                    Thread.Sleep(SEND_PAUSE_MS);
                    byte[] bytes = Encoding.UTF8.GetBytes(message);
                    pipe.Write(bytes, 0, bytes.Length);
                    pipe.Flush();
                    Console.WriteLine("sent " + message.Substring(0, message.IndexOf('\n')));
                }
            }
            catch (IOException)
            {
                // the client went away
            }
        }

        private static void PrintReceived(Stream pipe)
        {
            StreamReader reader = new StreamReader(pipe, Encoding.UTF8);
            char[] buffer = new char[4096];
            int count;

            while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
            {
                Console.WriteLine("received:");
                Console.Write(new string(buffer, 0, count));
                Console.WriteLine();
            }
        }
    }
}
