// Stand-in for the records application e-Protokolle: listens on port 4444 for one PriviFen
// connection and either receives the instrument's data (RECEIVE) or sends customers and devices
// from a JSON file to the instrument (SEND <file>).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace EProtokolle
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0 || (args[0] != "RECEIVE" && (args[0] != "SEND" || args.Length < 2)))
            {
                Console.Error.WriteLine("usage: EProtokolle RECEIVE | SEND <customers.json>");
                return 2;
            }
            TcpListener listener = new TcpListener(IPAddress.IPv6Any, 4444);
            listener.Server.DualMode = true;
            listener.Start();
            Console.WriteLine("listening on port 4444");
            using Socket client = listener.AcceptSocket();
            listener.Stop();
            byte[] bytes = new byte[1024];
            Console.WriteLine("instrument: " + Encoding.UTF8.GetString(bytes, 0, client.Receive(bytes)));
            client.Send(Encoding.UTF8.GetBytes(args[0]));
            if (args[0] == "RECEIVE")
            {
                StreamReader reader = new StreamReader(new NetworkStream(client), Encoding.UTF8);
                char[] length = new char[5];
                reader.ReadBlock(length, 0, length.Length);
                char[] json = new char[int.Parse(length)];
                reader.ReadBlock(json, 0, json.Length);
                Console.WriteLine("length: " + new string(length));
                Console.WriteLine(new string(json));
                client.Send(Encoding.UTF8.GetBytes("OK"));
            }
            else
            {
                Console.WriteLine(Encoding.UTF8.GetString(bytes, 0, client.Receive(bytes)));
                client.Send(File.ReadAllBytes(args[1]));
                while (client.Receive(bytes) > 0) { }
                Console.WriteLine("sent " + args[1]);
            }
            return 0;
        }
    }
}
