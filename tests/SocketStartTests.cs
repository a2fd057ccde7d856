/*
 * Tests SocketStart on port 1680, the port Connect dials, with one server per test started in the
 * constructor and its listening socket closed in Dispose so that the port is free for the next
 * test. Connect waits on the connected semaphore, which each mOnConnected event releases, so a
 * test goes on only once the server has taken the client. The tests cover client ids, targeted
 * sends, dropping a client that resets, idling after a normal close, a taken port and a throwing
 * handler.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CSockets;
using Xunit;

namespace Tests
{
    public class SocketStartTests : IDisposable
    {
        private readonly SocketStart server = new SocketStart();
        private readonly SemaphoreSlim connected = new SemaphoreSlim(0);

        public SocketStartTests()
        {
            server.mOnConnected += (sender, e) => connected.Release();
            server.Start();
        }

        public void Dispose()
        {
            server.MaiSocket.Close();
        }

        private Socket Connect()
        {
            Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            client.Connect("127.0.0.1", 1680);
            // A short receive timeout makes Receive return null, instead of blocking, when nothing
            // was sent to this client.
            client.ReceiveTimeout = 500;
            Assert.True(connected.Wait(5000));
            return client;
        }

        private static string Receive(Socket client)
        {
            byte[] buffer = new byte[256];
            try
            {
                return Encoding.UTF8.GetString(buffer, 0, client.Receive(buffer));
            }
            catch (SocketException)
            {
                return null;
            }
        }

        private static void Reset(Socket client)
        {
            // Lingering for zero seconds makes Close reset the connection instead of shutting it
            // down normally.
            client.LingerState = new LingerOption(true, 0);
            client.Close();
        }

        [Fact]
        public void EachClientTakesTheNextIdAndSendMessReachesOnlyIt()
        {
            Socket first = Connect();
            Assert.Equal(1, server.ClientNum);
            Socket second = Connect();
            Assert.Equal(2, server.ClientNum);

            // Ids count from 1 in connect order, so id 2 is the second client, and the first must
            // receive nothing.
            server.SendMess("你好 second", 2);
            Assert.Equal("你好 second", Receive(second));
            Assert.Null(Receive(first));
            Reset(first);
            Reset(second);
        }

        [Fact]
        public void AClientThatResetsIsDroppedWhileTheOthersStillReceive()
        {
            Socket first = Connect();
            Socket second = Connect();
            // The client sends data and then resets; the server is expected to raise mOnConnected
            // once more as it drops the client and to leave slot 0 of ClinetList null.
            first.Send(Encoding.UTF8.GetBytes("unread data"));
            Reset(first);
            Assert.True(connected.Wait(5000));
            Assert.Null(server.ClinetList[0]);

            // Sending to the dropped id or to an id never handed out must not throw or stop the
            // delivery to client 2.
            server.SendMess("to a dropped client", 1);
            server.SendMess("to nobody", 7);
            server.SendMess("still here", 2);
            Assert.Equal("still here", Receive(second));
            Reset(second);
        }

        [Fact]
        public void AClientThatClosesNormallyLeavesTheServerIdle()
        {
            Socket client = Connect();
            client.Shutdown(SocketShutdown.Both);
            client.Close();
            // After half a second to settle, the process may use under 300 ms of processor time in
            // the next second, so the server must not spin on the closed socket.
            Thread.Sleep(500);
            TimeSpan before = System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime;
            Thread.Sleep(1000);
            Assert.True(System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime - before < TimeSpan.FromMilliseconds(300));
        }

        [Fact]
        public void StartThrowsOnATakenPortAndAcceptingOutlivesAFailingHandler()
        {
            // A second server on the same port throws from Start while the first keeps listening.
            Assert.Throws<SocketException>(() => new SocketStart().Start());

            // The throwing handler is added after the one that releases the semaphore, so Connect
            // still returns, and accepting must go on, so both clients are counted.
            server.mOnConnected += (sender, e) => { throw new InvalidOperationException("handler failed"); };
            Reset(Connect());
            Reset(Connect());
            Assert.Equal(2, server.ClientNum);
        }
    }
}
