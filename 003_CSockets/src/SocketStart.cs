/*
 * A TCP server that listens on port 1680 on every IPv4 address and accepts clients asynchronously.
 * Each accepted socket is appended to a shared synchronized list and counted, mOnConnected
 * subscribers are raised, and a receive loop starts that decodes each chunk as UTF-8 and re-arms
 * itself. Start must be called before anything else, because the accept and receive callbacks use
 * MaiSocket. A client's ID is its 1-based position in that list, and SendMess uses the same rule
 * to find the socket to write to.
 */
using System;
using System.Text;

using System.Net.Sockets;
using System.Net;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;

namespace CSockets
{
    public class SocketStart
    {
        /// <summary>
        /// Backing delegate for mOnConnected. The add and remove accessors are Synchronized, so
        /// they lock on this instance and concurrent subscriptions cannot lose a handler.
        /// </summary>
        private getClientID m_handler = null;
        //客户端连接事件时，触发此事件，先注册委托函数。
        //主要是标识出与哪一个客户端交互,返回ID
        public event getClientID mOnConnected
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_handler += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_handler -= value;
            }
        }

        /// <summary>
        /// Created in WaitData on first use and then shared by every receive; it points at onData.
        /// </summary>
        public System.AsyncCallback ClientCallBack;
        public System.Net.Sockets.Socket MaiSocket;
        /// <summary>
        /// Index n-1 holds the socket of client ID n. A slot is set to null rather than removed
        /// when its client resets, so later IDs keep their positions.
        /// </summary>
        public ArrayList ClinetList = ArrayList.Synchronized(new ArrayList());  //保存客户端连接的Socket
        /// <summary>
        /// Incremented with Interlocked in the accept callback, and its new value becomes the
        /// client's ID; for example, the third client gets ID 3 and list index 2.
        /// </summary>
        public int ClientNum = 0;

        /// <summary>
        /// 用于打包Socket和客户端ID
        /// </summary>
        public class SocketPack
        {
            public System.Net.Sockets.Socket cSocketName;
            public int CID;
            /// <summary>
            /// Each receive reads at most 64 bytes, so a longer message arrives over several onData
            /// calls.
            /// </summary>
            public byte[] dataBuffer = new byte[64];


            public SocketPack(System.Net.Sockets.Socket socket, int ID)
            {
                cSocketName = socket;
                CID = ID;
            }
        }

        public void Start()
        {
            try
            {
                MaiSocket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint MaiPort = new IPEndPoint(IPAddress.Any, 1680);
                MaiSocket.Bind(MaiPort);
                // Up to 100 pending connections can queue before they are accepted.
                MaiSocket.Listen(100);
                // Only one accept is outstanding at a time, and ClientConnection re-arms it after
                // each client.
                MaiSocket.BeginAccept(new System.AsyncCallback(ClientConnection), null);
            }

            catch (System.Exception)
            {
                // A port already in use is the caller's to know: it is not listening.
                throw;
            }

        }

        //等待客户端的连接，如果有连接调用此异步方法
        private void ClientConnection(System.IAsyncResult asyn)
        {
            try
            {
                System.Net.Sockets.Socket CSocket = MaiSocket.EndAccept(asyn);
                System.Threading.Interlocked.Increment(ref ClientNum);
                ClinetList.Add(CSocket);

                // Raised before reading starts, so subscribers see the counter already incremented
                // and the socket already in the list.
                m_handler(this, new ClientID(this));

                WaitData(CSocket, ClientNum);

                MaiSocket.BeginAccept(new System.AsyncCallback(ClientConnection), null);
            }
            catch (System.Exception)
            {
                // A client that failed does not end accepting; only a closed listening socket does.
                try
                {
                    // Once the listening socket is closed this call throws as well, the exception
                    // is swallowed, and the accept loop ends.
                    MaiSocket.BeginAccept(new System.AsyncCallback(ClientConnection), null);
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// 等待客户端发来的数据
        /// </summary>
        /// <param name="socketData">客户端的Socket</param>
        /// <param name="Num">分配给客户端的ID。</param>
        private void WaitData(System.Net.Sockets.Socket socketData, int Num)
        {
            try
            {
                if (ClientCallBack == null)
                {
                    ClientCallBack = new System.AsyncCallback(onData);
                }
                SocketPack socketPack = new SocketPack(socketData, Num);
                // The SocketPack goes in as the async state, which lets onData recover the socket,
                // the ID and the buffer that was filled.
                socketData.BeginReceive(socketPack.dataBuffer, 0, socketPack.dataBuffer.Length, SocketFlags.None, ClientCallBack, socketPack);
            }
            catch (System.Exception)
            {
            }
        }

        #region 具体的收取客户端数据的逻辑

        private void onData(System.IAsyncResult asyn)
        {
            SocketPack socketData = (SocketPack)asyn.AsyncState;
            try
            {
                int iRx = socketData.cSocketName.EndReceive(asyn);
                // 0 bytes: the client closed its side, so no more data comes and reading stops.
                if (iRx == 0)
                    return;
                // UTF-8 decodes to at most one char per byte, so iRx+1 slots are enough for any
                // read.
                char[] chars = new char[iRx + 1];
                int charLen = System.Text.Encoding.UTF8.GetDecoder().GetChars(socketData.dataBuffer, 0, iRx, chars, 0);
                string strData = new string(chars, 0, charLen);
                // Fields are separated by '|' with a type tag first; for "Mes|hello" the first
                // field is "Mes".
                if (strData.Split('|')[0] == "Mes")
                {
                }

                // Each read is followed by a new BeginReceive with a new SocketPack and buffer, so
                // reading continues until the client closes or an exception ends it.
                WaitData(socketData.cSocketName, socketData.CID);
                
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException exc)
            {
                // Connection reset by peer (Winsock 10054), raised when the client closes.
                if (exc.SocketErrorCode == SocketError.ConnectionReset)      //关闭客户端之后出现的错误代码，
                {
                    // Nulling the slot keeps every other client's ID-to-index mapping valid.
                    ClinetList[socketData.CID - 1] = null;
                    socketData.cSocketName.Close();
                    // The same event is raised on disconnect as on connect, and the ClientID
                    // argument carries no data to tell the two apart.
                    m_handler(this, new ClientID(this));
                }
            }
        }
        

        #endregion

        /// <summary>
        /// 服务器发送消息
        /// </summary>
        /// <param name="SendText">要发送的消息</param>
        /// <param name="SendID">要发送的客户端ID</param>
        public void SendMess(string SendText, int SendID)
        {
            try
            {
                byte[] byData = System.Text.Encoding.UTF8.GetBytes(SendText);
                // ID n maps to index n-1. A nulled slot or an out-of-range ID throws, the catch
                // swallows it, and nothing is sent.
                Socket socket = (Socket)ClinetList[SendID - 1];
                socket.Send(byData);
            }
            catch (System.Exception)
            {
            }
        }
    }

    public delegate void getClientID(object sender, ClientID e);
    /// <summary>
    /// Event argument for mOnConnected; its constructor keeps nothing from the SocketStart it
    /// receives.
    /// </summary>
    public class ClientID
    {
        public ClientID(SocketStart ss)
        {
        }
    }
}
