using System;
using System.Net.Sockets;
using System.Threading;
using System.Collections;

namespace Pelsarix.Controller
{
	public partial class Controller
	{
		/// <summary>
		/// Wraps the Microsoft's System.Net.Sockets.Socket class, specific to
		/// the server socket to communicate with the the PAC controller.
		/// </summary>
		
		internal partial class Tcp_Client : IDisposable
		{
			/// <summary>
			/// Open a Socket to a specific IP address and port.
			/// </summary>
			/// <param name="sHost">IP address.</param>
			/// <param name="i32Port">Port number.</param>
			/// <param name="i32TimeoutMs">Time to wait for connection in ms.</param>
			/// <returns>0 if successful</returns>
			public int Open(string sHost,int i32Port,int i32TimeoutMs)
			{
				// Close Socket if it is already open
				if (ClientSocket != null)
				{
					ClientSocket.Close();
					ClientSocket.Dispose();
					ClientSocket = null;
				}
                
				//create a TCP/IP socket
				ClientSocket = new Socket(AddressFamily.InterNetwork,SocketType.Stream, ProtocolType.IP);
                    
				// This is reset so that a Tcp_Client that has already been disposed can still be
				// disposed again after it reopens.
				bDisposed = false;
                
				// set sockets options  
				try
				{
					ClientSocket.ReceiveBufferSize = (256*1024); // 256KB max receive buffer

					ClientSocket.SetSocketOption(SocketOptionLevel.Socket,
						SocketOptionName.KeepAlive,true);

					ClientSocket.SetSocketOption(SocketOptionLevel.Socket,
						SocketOptionName.Debug,true);
 
					ClientSocket.Blocking = true;  // make sure socket is blocking
					ClientSocket.NoDelay = true;   // No buffering
				}
                
				// unable to set socket options
				catch (Exception e) 
				{
					strError = "Setting socket options" + e.Message;
					// The socket is closed and dropped, so any later call sees null and reports
					// that it is not connected.
					ClientSocket.Close();
					ClientSocket = null;
					return -1;
				}
                
				// attempt to connect to host
				try
				{
					// Connect on a non-blocking socket returns at once, so the wait below is done
					// by polling instead of blocking inside Connect.
					ClientSocket.Blocking = false; // set non-blocking to do timeouts

					// connect to host
					try
					{
						ClientSocket.Connect(sHost,i32Port);
					}
					catch (Exception e)
					{
						// did we just not wait?
						if( (e as SocketException)?.ErrorCode != 10035)
						{
							strError = e.ToString();
							ClientSocket.Close();
							ClientSocket = null;
							return -1;
						}
					}
					
					// The loop count is the timeout divided by 10, while each pass sleeps 25 ms,
					// so the wait can run to two and a half times i32TimeoutMs; a 1000 ms timeout
					// gives 100 passes.
					int i32Count = i32TimeoutMs / 10;

					for (; i32Count > 0; i32Count--)
					{
						Thread.Sleep(25);
                        
						// The connection counts as made only when the socket shows no error and is
						// writable. Checking writability alone could accept a socket whose connect
						// has already failed.
						if( ClientSocket.Poll(0, SelectMode.SelectError) == false &&
							ClientSocket.Poll(0, SelectMode.SelectWrite) == true )
						{
							break;
						}
					}

					// connection failure
					if (i32Count == 0)
					{
						strError = "Timeout connecting to host";
						ClientSocket.Close();
						ClientSocket.Dispose();
						ClientSocket = null;
						return -1;
					}

					ClientSocket.Blocking = true; // back to blocking for the session
				}
				catch (Exception e)
				{
					strError = "Failed Attempting to Connect " + e.Message;
					ClientSocket.Close();
					ClientSocket = null;
					return -1;
				}
				return 0;
			}

			/// <summary>
			/// Closes the TCP/IP socket.
			/// </summary>
			/// <returns>0 if success; non-zero otherwise.</returns>
			public int Close()
			{
				int iRetVal = 0;

				// Closing twice reports an error instead of throwing, because every other method
				// also treats a null socket as closed.
				if (ClientSocket == null) // already closed?
				{
					strError = "Socket already closed.";
					return -1;
				}

				if (ClientSocket.Connected == true)
				{
					try
					{
						// Shutdown is sent before Close so the peer receives an orderly end of the
						// session. If Shutdown throws, the socket is closed at once and -1 is
						// returned.
						ClientSocket.Shutdown(SocketShutdown.Both);
					}
					catch (Exception e)
					{
						ClientSocket.Close();
						ClientSocket.Dispose();
						ClientSocket = null;
                        strError = e.Message;
						iRetVal = -1;
					}
				}

				// The catch above may already have set the socket to null, so it is checked again
				// before calling Close.
				if (ClientSocket != null)
				{
					ClientSocket.Close(); // don;t need to dispose to close socket
				}
				
				ClientSocket = null;
				return iRetVal;
			}


			/// <summary>
			/// Receives data over the TCP/IP socket.
			/// </summary>
			/// <param name="byary">Pre-allocated data array.</param>
			/// <param name="iOffset">Attachment point of received data.</param>
			/// <param name="iMaxSize">Maximum amount of data to attach.</param>
			/// <param name="i32TimeoutMs">Timeout for receive activity.</param>
			/// <returns>number of bytes received; -1 if error</returns>
            public int Receive(byte[] byary, int iOffset, int iMaxSize, int i32TimeoutMs)
			{
				// A socket that is not connected is closed and dropped here, so the caller has to
				// call Open again before using it.
				if (ClientSocket == null || ClientSocket.Connected == false)
				{
					ClientSocket?.Close();
					ClientSocket = null;
					strError = "TCP/IP Socket is not connected.";
					return -1;
				}
				
				int iNoBytes;
				
				ArrayList readArray = new ArrayList();
				
				readArray.Add(ClientSocket);
				
				ArrayList excepArray = new ArrayList();
				
				excepArray.Add(ClientSocket);
				
				// Select takes its timeout in microseconds, so the milliseconds are multiplied by
				// 1000; for example, 500 ms becomes 500000. It removes from each list every socket
				// that is not ready, so the counts below show which conditions fired.
				Socket.Select(readArray, null, excepArray, i32TimeoutMs * 1000);

				// exceptional condition
				if (excepArray.Count > 0)
				{
					strError = "An exception occurred on the TCP/IP socket";
					return -1;
				}
				else if (readArray.Count > 0) // read is ready
				{
					// read it, blocking if available
					try
					{
						iNoBytes = ClientSocket.Receive(byary,iOffset,
							iMaxSize,SocketFlags.None);

						// read the data, because we are blocking, check for 
						// reply of 0 meaning socket has been closed
						if (iNoBytes == 0) // 0 indicates disconnected socket
						{
							readArray = null;
							excepArray = null;
							strError = "It appears the remote host has closed the TCP/IP session.";
							return -1; // flag a server reconnection
						}
					}
					catch (Exception e) // error reading
					{
						strError = e.Message;
						iNoBytes = -1;
					}
					// The result is the number of bytes actually read, which can be fewer than
					// iMaxSize. Callers must loop until a full message has arrived.
					return iNoBytes;
				}

				else if ((readArray.Count == 0) && !ClientSocket.Connected) 
				{
					strError = "It appears the remote host has closed the TCP/IP session.";
					readArray = null;
					excepArray = null;
					return -1; // flag a server reconnection
				}
				
				readArray = null;
				excepArray = null;
				// Zero here means only that the timeout passed with no data. A closed session
				// returns -1 above, and a read can never return 0 as success.
				return 0; // timeout, no data
			}

			/// <summary>
			/// Sends Data over the TCP/IP Socket.
			/// </summary>
			/// <param name="byary">Byte array of data.</param>
			/// <param name="i32Offset">Offset in the byte array to send data from</param>
			/// <param name="i32TxLength">Length from the data from the offset to send.</param>
			/// <returns>0 if successful, otherwise error.</returns>
			public int Send(byte[] byary,int i32Offset,int i32TxLength)
			{
				if (ClientSocket == null || ClientSocket.Connected == false)
				{
					ClientSocket?.Close();
					ClientSocket = null;
					strError = "TCP/IP socket is closed.";
					return -1;
				}

				try
				{
					// Open leaves the socket blocking, so Send returns only when every byte is sent
					// and 0 is returned whenever it does not throw.
					ClientSocket.Send(byary,i32Offset,i32TxLength,
						SocketFlags.None);
				}
				catch (Exception e)
				{
					strError = e.Message;
					return -1;
				}
				return 0;
			}

			/// <summary>
			/// Returns the total amount of data available in the buffer.
			/// </summary>
			public int Available
			{
				get
				{
					// A property getter that reports an error with -1 and also clears the socket,
					// just as Receive and Send do.
					if (ClientSocket == null || ClientSocket.Connected == false)
					{
						ClientSocket?.Close();
						ClientSocket = null;
						strError = "TCP/IP socket is closed.";
						return -1;
					}

					try
					{
						return ClientSocket.Available;
					}
						// error reading
					catch (Exception e)
					{
						strError = e.Message;
						return -1;
					}
				}
			}
        
			/// <summary>
			/// Dispose of any opened sockets.
			/// </summary>
			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Dispose of open sockets and objects.
			/// </summary>
			/// <param name="bDisposing">Flag to dispose all objects.</param>
			protected virtual void Dispose(bool bDisposing)
			{
				// The flag makes repeated Dispose calls harmless. The socket is released here only
				// on the explicit path; the finalizer closes it itself.
				if (!bDisposed)
				{
					if (bDisposing)
					{
						// close open sockets
						if (ClientSocket != null) 
						{
							ClientSocket.Dispose();
							ClientSocket = null;
						}
					}
					bDisposed = true;
				}
			}
		}
	}
}
