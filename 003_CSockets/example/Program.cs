using System;
using CSockets;

// Starts the server on port 1680, prints each mOnConnected, and sends each typed line
// "id text" to the client with that id.
class Program
{
    static void Main()
    {
        SocketStart server = new SocketStart();
        server.mOnConnected += (sender, e) => Console.WriteLine("mOnConnected: ClientNum=" + server.ClientNum);
        server.Start();
        Console.WriteLine("listening on port 1680; type: id text");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] parts = line.Split(new char[] { ' ' }, 2);
            int id;
            if (parts.Length == 2 && int.TryParse(parts[0], out id))
                server.SendMess(parts[1], id);
        }
    }
}
