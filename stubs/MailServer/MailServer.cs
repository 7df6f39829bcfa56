// Stand-in for the mail server (SMTP) that web.config's <network host port> names: Mono's SmtpClient reads only the
// host and port of the configuration, never its pickup folder. This one speaks the plain SMTP a client sends and
// writes each message it takes, as it came, to an .eml file in the given folder. Run: mono MailServer.exe PORT FOLDER
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MailServer
{
    public class SmtpStandIn
    {
        private readonly TcpListener _listener;
        private readonly string _folder;

        public SmtpStandIn(int port, string folder)
        {
            _folder = folder;
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public static void Main(string[] args)
        {
            new SmtpStandIn(int.Parse(args[0]), args[1]).Start();
            Thread.Sleep(Timeout.Infinite);
        }

        // Listens, and takes connections on a background thread until Stop, each on its own thread.
        public void Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => { try { Serve(client); } catch (IOException) { } }) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // stopped
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                writer.WriteLine("220 localhost stand-in mail server");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var command = line.Length < 4 ? line.ToUpperInvariant() : line.Substring(0, 4).ToUpperInvariant();
                    if (command == "DATA")
                    {
                        writer.WriteLine("354 end with <CRLF>.<CRLF>");
                        var message = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                        {
                            message.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        }
                        Directory.CreateDirectory(_folder);
                        File.WriteAllText(Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".eml"), message.ToString());
                        writer.WriteLine("250 OK");
                    }
                    else if (command == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        return;
                    }
                    else if (command == "EHLO" || command == "HELO")
                    {
                        writer.WriteLine("250 localhost");
                    }
                    else
                    {
                        writer.WriteLine("250 OK");
                    }
                }
            }
        }
    }
}
