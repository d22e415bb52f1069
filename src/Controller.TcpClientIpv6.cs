using System;
using System.Net.Sockets;


#region Theseus Controller

namespace Pelsarix.Controller
{
    public partial class Controller : IDisposable
    {
        #region Communication
        /// <summary>
        /// Object used to perform all communication with the controller
        /// </summary>
        internal partial class Tcp_Client : IDisposable
        {
            /// <summary>
            /// TCP socket to perform all communication
            /// </summary>
            internal Socket ClientSocket = null;
            /// <summary>
            /// Cleared again by Open6 each time a new socket is made.
            /// </summary>
            private bool bDisposed = false;
            /// <summary>
            /// Represents the last error, if any, that occured
            /// </summary>
            public string strError = "";

            /// <summary>
            /// Constructor
            /// </summary>
            public Tcp_Client()
            {
            }

            /// <summary>
            /// The destructor checks to see if the socket object has been closed and if not performs that operation.
            /// </summary>
            ~Tcp_Client()
            {
                // A finalizer runs on the finalizer thread, so the socket is closed here when
                // Dispose was never called.
                if (ClientSocket != null)
                {
                    ClientSocket.Close();
                    ClientSocket = null;
                }
                // Called with false because it is running from the finalizer.
                Dispose(false);
            }

            /// <summary>
            /// Open V6 function calls local Microsoft functions to open up a TCP connection to the controller.
            /// </summary>
            /// <param name="sHost">The address of the of the host system</param>
            /// <param name="i32Port">The port that the host is listening to</param>
            /// <param name="i32TimeoutMs">The number of milliseconds that the system will wait to connect</param>
            /// <returns>0 on success, -1 on failure.</returns>
            public int Open6(string sHost, int i32Port, int i32TimeoutMs)
            {
                // A repeat open closes the previous socket first, so one client holds at most one
                // socket.
                if (ClientSocket != null)
                {
                    ClientSocket.Close();
                    ClientSocket.Dispose();
                    ClientSocket = null;
                }

                // The socket is IPv6 only, so sHost must resolve to an IPv6 address.
                ClientSocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.IP);
                bDisposed = false;

                // A failure setting options returns -1 without trying to connect.
                try
                {
                    //Make tcpClient synchronous (blocking sockets) to ensure all data is Sent/Received
                    ClientSocket.ReceiveBufferSize = 262144;
                    ClientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                    ClientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true);
                    // Blocking is set here, turned off below for the connect and set again after it.
                    ClientSocket.Blocking = true;
                    // NoDelay turns off Nagle batching, so short commands are sent at once.
                    ClientSocket.NoDelay = true;
                }
                catch (Exception ex)
                {
                    strError = "Setting socket options" + ex.Message;
                    ClientSocket.Close();
                    ClientSocket = null;
                    return -1;
                }

                try
                {
                    // Non-blocking, so Connect returns at once and the timeout is enforced by the
                    // poll loop below.
                    ClientSocket.Blocking = false;

                    try
                    {
                        // In non-blocking mode this call can throw while the connect is still in
                        // progress.
                        ClientSocket.Connect(sHost, i32Port);
                    }
                    catch (Exception ex)
                    {
                        // The caught exception's code tells an unfinished connect from a failure.
                        SocketException se = ex as SocketException;
                        // Only code 10035 goes on to polling; any other code returns -1.
                        if (se == null || se.ErrorCode != 10035)
                        {
                            // The full exception text, stack trace included, is kept.
                            strError = ex.ToString();
                            ClientSocket.Close();
                            ClientSocket = null;
                            return -1;
                        }
                    }

                    // if not connected and not dead divide the connect time into segments
                    // and look for a connect during that window
                    int i32TimeOutTried = i32TimeoutMs / 10;

                    // Each pass sleeps 25 ms and then polls, so the attempt count, not a clock,
                    // bounds the wait.
                    for (; i32TimeOutTried > 0; i32TimeOutTried--)
                    {
                        // The wait comes before the first poll, so even a quick connect waits at
                        // least 25 ms.
                        System.Threading.Thread.Sleep(25);

                        // if connected or dead then stop the connect instead of waiting the
                        // entire timeout
                        if ((ClientSocket.Poll(0, SelectMode.SelectError) == false) && (ClientSocket.Poll(0, SelectMode.SelectWrite) == true))
                        {
                            // Breaking leaves the count above zero, which the test below reads as
                            // connected.
                            break;
                        }
                    }

                    // if we ran out of timeout retrys, we dropped through with no connect
                    if (i32TimeOutTried == 0)
                    {
                        // A count of zero means no poll saw a writable, error-free socket; this
                        // also happens when the timeout divides to zero.
                        strError = "Timeout connecting to host";
                        ClientSocket.Close();
                        ClientSocket = null;
                        return -1;
                    }

                    // Blocking again on success, as the setup above meant.
                    ClientSocket.Blocking = true;
                }
                catch (Exception ex)
                {
                    strError = "Failed Attempting to Connect " + ex.Message;
                    ClientSocket.Close();
                    ClientSocket = null;
                    return -1;
                }

                return 0; // success
            }
        }
        #endregion
    }
}

#endregion
