// Stands in for the SMTP server TransactionBase.SendMail hands mail to: accepts every message on 127.0.0.1
// and stores it as <folder>/mail-N.eml (the envelope as X-Envelope-From/To lines, then the message as sent).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace OutsideStub
{
    class SmtpSink
    {
        readonly TcpListener listener;
        readonly string folder;
        int count;

        public SmtpSink(int port, string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
        }

        public void Run()
        {
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try { Session(client.GetStream()); }
                    catch (IOException) { }
                }
            }
        }

        void Session(NetworkStream stream)
        {
            Encoding latin1 = Encoding.GetEncoding(28591);   // keeps 8-bit bytes as they came
            StreamReader reader = new StreamReader(stream, latin1);
            StreamWriter writer = new StreamWriter(stream, latin1) { NewLine = "\r\n", AutoFlush = true };
            string from = "";
            List<string> to = new List<string>();
            writer.WriteLine("220 127.0.0.1 SMTP sink ready");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                if (verb == "EHLO" || verb == "HELO")
                    writer.WriteLine("250 127.0.0.1");
                else if (verb == "MAIL")
                {
                    from = line.Substring(line.IndexOf(':') + 1).Trim();
                    to.Clear();
                    writer.WriteLine("250 OK");
                }
                else if (verb == "RCPT")
                {
                    to.Add(line.Substring(line.IndexOf(':') + 1).Trim());
                    writer.WriteLine("250 OK");
                }
                else if (verb == "DATA")
                {
                    if (to.Count == 0)
                    {
                        writer.WriteLine("503 RCPT first");
                        continue;
                    }
                    writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                    StringBuilder mail = new StringBuilder();
                    mail.Append("X-Envelope-From: " + from + "\r\nX-Envelope-To: " + string.Join(", ", to) + "\r\n");
                    while ((line = reader.ReadLine()) != null && line != ".")
                        mail.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                    string file = Path.Combine(folder, "mail-" + (++count).ToString("D4") + ".eml");
                    File.WriteAllText(file, mail.ToString(), latin1);
                    writer.WriteLine("250 OK stored " + Path.GetFileName(file));
                }
                else if (verb == "RSET" || verb == "NOOP")
                    writer.WriteLine("250 OK");
                else if (verb == "QUIT")
                {
                    writer.WriteLine("221 Bye");
                    return;
                }
                else
                    writer.WriteLine("502 Command not implemented");
            }
        }
    }
}
