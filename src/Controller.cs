/*
 * Runs a TCP session with a controller: commands are built as ASCII text and bytes in a fixed
 * command buffer, ended with a carriage return, sent by TransmitCommand, and the reply is then
 * read field by field through the GetValue overloads. OpenSession resets all session state, opens
 * the socket and checks the device, and CloseSession tears it down again. Replies are read either
 * as raw socket data or, once ResponseTracking is on, as counted blocks, each with a 4-byte header
 * whose last two bytes give the length of the payload that follows. The command buffer, the
 * response buffer and its read window are shared by every call and are not locked, so the steps
 * for one command must run in order: reset, append, transmit, read. objLock only covers opening,
 * closing and switching the reply mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Net.Sockets;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Pelsarix.Controller
{
    public partial class Controller : IDisposable
    {
        #region Internal Device Access Variables

        /// <summary>
        /// Guards OpenSession, CloseSession and the ResponseTracking setter. Reads and transmits
        /// started by other methods do not take it.
        /// </summary>
        private object objLock = new object();

        /// <summary>
        /// Socket wrapper used for every send and receive. Dispose sets it to null, and OpenSession
        /// creates a new one if it finds null.
        /// </summary>
        internal Tcp_Client Tcp = new Tcp_Client();
        
        /// <summary>
        /// Outgoing command bytes, filled from index 0 up to i32CommandLength. The append methods
        /// keep at least one byte free so the final carriage return always fits.
        /// </summary>
        internal byte[] byaryCommand = new byte[1040];
        /// <summary>
        /// Reply bytes. This array is replaced by the 66000-byte counted buffer when counted
        /// replies are turned on, and no code here shrinks it back.
        /// </summary>
        internal byte[] byaryResponse = new byte[i32InitialResponseBufferLength];

        /// <summary>
        /// Receive timeout in milliseconds for every Tcp.Receive call. Reset sets it to 0, and the
        /// CommunicationTimeout setter clamps it to at least i32WriteBufferPadding.
        /// </summary>
        internal int i32TimeoutMs = 0;
        internal int i32CommandLength = 0;

        internal const int i32InitialResponseBufferLength = 4096; // standard Normal buffer length
        /// <summary>
        /// Large enough for the longest counted reply: two kept header bytes plus a 65535-byte
        /// payload come to 65537 bytes.
        /// </summary>
        internal const int i32CountedResponseBufferLength = 66000; // larger Counted buffer length

        /// <summary>
        /// Together with i32ResponseLength this marks the unread window of byaryResponse, from
        /// i32ResponseIndex up to i32ResponseLength. The window is empty when the two are equal.
        /// </summary>
        internal int i32ResponseIndex = 0;
        internal int i32ResponseLength = 0;

        internal string sHost = ""; // for reconnect
        internal int i32Port = 0; // for reconnect

        /// <summary>
        /// When true, replies are read as counted blocks with a 4-byte header instead of raw socket
        /// reads. It changes only through the ResponseTracking setter or a reset.
        /// </summary>
        internal bool bResponseTracking = false;
        /// <summary>
        /// Also serves as the lowest value CommunicationTimeout accepts.
        /// </summary>
        internal const int i32WriteBufferPadding = 100;

        internal const int i32TxObjsMinimumSequenceId = 10;
        internal const int i32TxObjsMaximumSequenceId = 99;
        /// <summary>
        /// Starts at the minimum of 10, and Reset puts it back there. The maximum is 99.
        /// </summary>
        internal int i32TxObjsSequenceId = i32TxObjsMinimumSequenceId;
        internal bool bTcpConnectionOpen = false;
        internal bool bHasHostCounted = false;
        internal bool bInhibitHostCounted = false;


        internal double f64FirmwareVersion = 0.0;

        /// <summary>
        /// Largest number of bytes handed to one Tcp.Send call when fragmented transmission is on.
        /// </summary>
        internal const int i32cTransmitLimit = 600;

        internal string[] sarySegmentedTransmitControllers = new string[]
        {
            "SNAP-PAC-R1", "SNAP-PAC-R1-B", "SNAP-PAC-R1-W",
            "SNAP-PAC-R2", "SNAP-PAC-R2-B", "SNAP-PAC-R2-W",
            "SNAP-PAC-S1", "SNAP-PAC-S1-W",
            "SNAP-PAC-S2", "SNAP-PAC-S2-W",
            "OPTOEMU-SNR-3V", "OPTOEMU-SNR-DR1", "OPTOEMU-SNR-DR2"
        };
        /// <summary>
        /// Chooses segmented sending in TransmitCommand. It starts as true, and Reset sets it back
        /// to true.
        /// </summary>
        internal bool bFragmentedTransmissions = true;
        internal float f32IoFreshnessSeconds = 1.0f;

        internal string[] saryFastDataAccessCommands = new string[] { "TX.OBJS", "TX.TEMP.2" };
        /// <summary>
        /// Starts as NotSet. Reset does not clear it, so it carries over from one session to the
        /// next.
        /// </summary>
        internal FastDataAccessEnumerations eFastDataAccessIndex = FastDataAccessEnumerations.NotSet;

        /// <summary>
        /// Built once in the constructor so that numbers are formatted the same way on any machine.
        /// </summary>
        internal NumberFormatInfo globalControllerNumberFormat;

        // Flag: Has Dispose already been called?
        internal bool bDisposed;

        /// <summary>
        /// Cap on the error log. listErrorLog is guarded by objMessageLogLock, not by objLock.
        /// </summary>
        internal const int i32ErrorLogLimit = 50;
        internal object objMessageLogLock = new object();
        internal List<string> listErrorLog = new List<string>();

        #endregion

        #region Public Properties
        /// <summary>
        /// Read-only view of whether commands are sent in chunks of up to 600 bytes.
        /// </summary>
        public bool FragmentedTransmissions
        {
            get { return bFragmentedTransmissions; }
        }

        public FastDataAccessEnumerations DataAccessMethod
        {
            get { return eFastDataAccessIndex; }
        }
        #endregion

        #region Constructor/Destructor
        public Controller()
        {
            // The false argument ignores user overrides of en-US. The decimal point is then forced
            // to '.' and grouping is turned off, so 1234.5 is written as "1234.5" and never as
            // "1,234.5".
            globalControllerNumberFormat = new CultureInfo("en-US", false).NumberFormat;
            globalControllerNumberFormat.NumberDecimalSeparator = ".";
            globalControllerNumberFormat.NumberGroupSeparator = "";
        }

        ~Controller()
        {
            // On the finalizer path only the disposed flag is set, and the Tcp object is not
            // touched.
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// Returns all session state to its starting values, including the stored host and port and
        /// the timeout. That is why OpenSession must set the timeout, host and port after calling
        /// this, not before. It keeps the response buffer array as it is, so its size stays the
        /// same.
        /// </summary>
        internal void Reset()
        {
            this.i32TimeoutMs = 0;

            this.ResetCommandBuffer();
            this.ResetResponseBuffer();

            sHost = "";
            i32Port = 0;
            bResponseTracking = false; // reset for fresh session
            i32TxObjsSequenceId = i32TxObjsMinimumSequenceId;

            this.bTcpConnectionOpen = false;
            this.bFragmentedTransmissions = true;
            bHasHostCounted = false;
            bTcpConnectionOpen = false;
            f64FirmwareVersion = 0.0;
            f32IoFreshnessSeconds = 1.0f;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Can be called more than once: after the first call bDisposed makes later calls return at
        /// once. Only an explicit Dispose closes the socket wrapper. OpenSession can bring the
        /// object back to use afterwards.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposed)
                return;

            // Setting Tcp to null here is what tells OpenSession to create a new socket wrapper.
            if (bDisposing && Tcp != null)
            {
                // Dispose managed resources.
                Tcp.Dispose();
                Tcp = null;
            }

            bDisposed = true;
        }

        #endregion
        
        /// <summary>
        /// Opens a new session, replacing any connection that is already open. It returns Success
        /// only when ValidateDevice succeeds on the new link. If that check fails, the socket is
        /// closed and CommunicationFault is returned.
        /// </summary>
        public ErrorResponse OpenSession(string sHost, int i32Port, int i32CommunicationTimeoutMs)
        {
            int i32OpenResult = 0;

            lock (objLock)
            {
                // After Dispose the object gets a new socket wrapper and its disposed flag is
                // cleared, so it can be used again.
                if (Tcp == null)
                {
                    Tcp = new Tcp_Client();
                    bDisposed = false;
                    bTcpConnectionOpen = false;
                }

                // An already open connection is closed before the new one, so only one socket is
                // in use at a time.
                if (bTcpConnectionOpen)
                {
                    Tcp.Close();
                    Tcp.Dispose();
                    bTcpConnectionOpen = false;
                }

                Reset();
                // The property clamps the value, so a request of 50 ms becomes 100 ms. Open and
                // all later receives then use the clamped value.
                this.CommunicationTimeout = i32CommunicationTimeoutMs;

                this.sHost = sHost;
                this.i32Port = i32Port;

                // A return value of 0 from Open counts as success, and bTcpConnectionOpen is set
                // from it just below.
                i32OpenResult = Tcp.Open(sHost, i32Port, this.CommunicationTimeout);

                // Device validation starts in normal, uncounted reply mode with an empty response
                // window.
                this.bResponseTracking = false;
                bTcpConnectionOpen = (i32OpenResult == 0);
                this.ResetResponseBuffer();

                // Any result from ValidateDevice other than Success is reported as
                // CommunicationFault.
                if (this.ValidateDevice() != ErrorResponse.Success)
                {
                    Tcp.Close();
                    this.bTcpConnectionOpen = false;
                    return ErrorResponse.CommunicationFault;
                }
                else
                {
                    return ErrorResponse.Success;
                }
            }
        }

        /// <summary>
        /// Does nothing unless a connection is open. Otherwise it turns off reply tracking locally,
        /// with no HOST.NORMAL command sent, closes the socket and resets all session state.
        /// </summary>
        public void CloseSession()
        {
            lock (objLock)
            {
                if (bTcpConnectionOpen)
                {
                    bResponseTracking = false;
                    Tcp.Close();
                    Tcp.Dispose();
                    ResetResponseBuffer();
                    Reset();
                }
            }
        }


        #region Communication Timeout property
        /// <summary>
        /// Setting a value below i32WriteBufferPadding stores i32WriteBufferPadding instead, so the
        /// timeout is never under 100 ms.
        /// </summary>
        public int CommunicationTimeout
        {
            get { return this.i32TimeoutMs; }
            set { this.i32TimeoutMs = Math.Max(value, i32WriteBufferPadding); }
        }
        #endregion

        #region Response Tracking
        /// <summary>
        /// Setting this sends HOST.COUNTED or HOST.NORMAL to the device. The local flag changes
        /// only when the device's 2-byte reply decodes to error code 0. A failed read or an
        /// exception is logged and leaves the flag as it was. Setting the value it already has
        /// sends nothing.
        /// </summary>
        internal bool ResponseTracking
        {
            get
            {
                return bResponseTracking;
            }
            set
            {
                lock (objLock)
                {
                    if (bResponseTracking != value)
                    {
                        try
                        {
                            // Clears any partly built command, so this switch must not happen
                            // while another command is being assembled.
                            ResetCommandBuffer();

                            if (value == true)
                            {
                                AppendStringToCommand("HOST.COUNTED");
                                // The larger buffer is put in place before transmitting, so the
                                // first counted reply fits. The length check means an already
                                // enlarged buffer is kept rather than replaced.
                                if (byaryResponse.Length == i32InitialResponseBufferLength)
                                {
                                    byaryResponse = new byte[i32CountedResponseBufferLength];
                                }
                            }
                            else
                            {
                                AppendStringToCommand("HOST.NORMAL");
                            }

                            AppendCRToCommand();

                            // The acknowledgment is read while bResponseTracking still has its old
                            // value. A switch to counted mode is therefore read as a raw reply,
                            // and a switch back to normal mode is read as a counted block.
                            TransmitCommand();

                            Int16 i16ErrorCode;

                            // StripSize keeps the first two header bytes of a counted reply, so
                            // they are decoded as this Int16 error code.
                            if (!GetValue(out i16ErrorCode, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ResponseTracking(); Updating property to " + bResponseTracking.ToString() + " failed.");
                            }
                            else
                            {
                                if (i16ErrorCode == 0)
                                {
                                    bResponseTracking = value;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            LogErrorInformation("ResponseTracking(); Updating property to " + value.ToString() + " failed: " + e.Message);
                        }
                    }
                }
            }
        }
        #endregion

        #region Get Count-based responses
        /// <summary>
        /// Fills a new array of i32BytesRequested bytes, first from the unread response window and
        /// then from new receives. In counted mode each receive reads one block: its 4-byte header
        /// and then a payload as long as the header's last two bytes say.
        /// </summary>
        internal bool GetBytesFromResponse2(int i32BytesRequested,
                                     out byte[] Buffer,
                                     eReceiveCountedMode ReceiveMode)
        {
            // pointer to current byte in destination buffer
            int i32BytesLeft = i32BytesRequested;
            int i32index = 0;
            int bytesRead = 0;

            Buffer = new byte[i32BytesRequested];

            while (true)
            {
                // Bytes still unread in the response buffer. If they cover the request, they are
                // copied and the read position moves forward.
                int i32Buffered = i32ResponseLength - i32ResponseIndex;
                if (i32BytesLeft <= i32Buffered)
                {
                    // internal buffer contains requested amount
                    System.Array.Copy(byaryResponse, i32ResponseIndex, Buffer, i32index, i32BytesLeft);
                    // reset pointer to next byte in source buffer
                    this.i32ResponseIndex += i32BytesLeft;
                    return true;
                }
                System.Array.Copy(byaryResponse, i32ResponseIndex, Buffer, i32index, i32Buffered);
                // remainder of the requested bytes
                i32BytesLeft -= i32Buffered;
                // increment top pointer to next byte in destination buffer
                i32index += i32Buffered;

                // Before any refill, everything that was left over has already been copied into
                // Buffer.
                if (bResponseTracking)
                {
                    byte[] size = new byte[4];

                    bytesRead = Tcp.Receive(size, 0, size.Length, i32TimeoutMs);

                    // we know this is the container size, and we know that we will have n+4 bytes following
                    if (bytesRead != size.Length)
                    {
                        return false;
                    }
                    
                    // The payload length is decoded from header bytes 2 and 3 through
                    // Endian.ToValue.
                    ushort u16explicitSize = 0;

                    int indx = 2;
                    Endian.ToValue(Endian.eByteOrdering.Reverse, Endian.eByteOrdering.Internal,
                                   size, ref indx, out u16explicitSize);

                    int i32Expected = u16explicitSize;
                    // StripSize copies the first two header bytes to the front of the buffer and
                    // reads the payload after them, so a length of 6 gives 8 readable bytes.
                    // StripErrorSize drops those two bytes and reads the payload from index 0.
                    switch (ReceiveMode)
                    {
                        case eReceiveCountedMode.StripSize:
                            byaryResponse[0] = size[0];
                            byaryResponse[1] = size[1];
                            bytesRead = 2;
                            i32Expected += 2;
                            break;
                        case eReceiveCountedMode.StripErrorSize:
                            bytesRead = Tcp.Receive(byaryResponse, 0, u16explicitSize, i32TimeoutMs);
                            break;
                    }

                    // A counted response can arrive in several segments, so the receive repeats
                    // until all u16explicitSize bytes are in.
                    while (bytesRead > 0 && bytesRead < i32Expected)
                    {
                        // A receive that returns zero or less ends the loop with that value, and
                        // the check below then reports failure.
                        int i32Received = Tcp.Receive(byaryResponse, bytesRead, i32Expected - bytesRead, i32TimeoutMs);
                        bytesRead = (i32Received > 0) ? bytesRead + i32Received : i32Received;
                    }
                }
                else
                {
                    // In normal mode, whatever one receive returns, up to the full buffer, becomes
                    // the new unread window.
                    bytesRead = Tcp.Receive(byaryResponse, 0, byaryResponse.Length, i32TimeoutMs);
                }

                if (bytesRead > 0)
                {
                    i32ResponseIndex = 0;
                    i32ResponseLength = bytesRead;
                    continue;
                }

                return false;
            }
        }

        /// <summary>
        /// Used by every GetValue overload. It copies i32BytesRequested bytes into a new array,
        /// taking from the unread window first and refilling from the socket until the request is
        /// met. It returns false on any receive that gives zero or fewer bytes. Example: a request
        /// for 4 bytes with 1 byte left copies that byte, refills, and then copies 3 more. On
        /// failure, byaryBuffer still holds the partly filled array.
        /// </summary>
        internal bool GetBytesFromResponse(int i32BytesRequested,
                                            out byte[] byaryBuffer,
                                            eReceiveCountedMode ReceiveMode)
        {
            // pointer to current byte in destination buffer
            int i32BytesLeft = i32BytesRequested;
            int bytesRead;
            int i32StartIndex = 0;
            byaryBuffer = new byte[i32BytesRequested];


            while (true)
            {
                // Copies whatever part of the request the current window can supply. When the
                // window is empty this step is skipped.
                if (RemainingResponseBytes > 0)
                    {
                        int i32CopyLength = System.Math.Min(RemainingResponseBytes, i32BytesLeft);

                        System.Array.Copy(byaryResponse, i32ResponseIndex, byaryBuffer, i32StartIndex, i32CopyLength);
                        // increment top pointer to next byte in destination buffer
                        i32StartIndex += i32CopyLength;
                        // reset pointer to next byte in source buffer
                        i32ResponseIndex += i32CopyLength;
                        i32BytesLeft -= i32CopyLength;
                }

                // Checked after the copy, so a request for 0 bytes returns true at once without
                // touching the socket.
                if (i32BytesLeft == 0)
                {
                    return true;
                }
                
                bytesRead = 0;

                // In counted mode each refill reads exactly one block. The unread window is
                // rebuilt from that block alone, and any bytes left in the old window have already
                // been used up by the copy above.
                if (bResponseTracking)
                {
                    byte[] size = new byte[4];
                    int pos = 0;

                    // The 4-byte header may arrive over several receives, so the loop gathers it
                    // until all four bytes are in.
                    while (pos < size.Length)
                    {
                        bytesRead = Tcp.Receive(size, 
                                                pos, 
                                                size.Length - pos, 
                                                i32TimeoutMs);
                        if (bytesRead <= 0)
                            return false;

                        pos += bytesRead;
                    }

					ushort u16explicitSize = 0;

					int indx = 2;
					Endian.ToValue(Endian.eByteOrdering.Reverse, Endian.eByteOrdering.Internal,
								    size, ref indx, out u16explicitSize);

                    int bytesRemaining = u16explicitSize;
                    indx = 2;

                    // The two modes differ only in whether the first two header bytes stay in
                    // front of the payload. For a payload length of 6, StripSize gives a window of
                    // 8 bytes and StripErrorSize gives a window of 6.
                    switch (ReceiveMode)
                    {
                        // The two header bytes are counted as already received, so the payload is
                        // written from index 2 and the window starts at length 2.
                        case eReceiveCountedMode.StripSize:
                            byaryResponse[0] = size[0];
                            byaryResponse[1] = size[1];
							bytesRemaining = u16explicitSize;
							indx = 2;
							i32ResponseIndex = 0;
							i32ResponseLength = 2;
							break;
						// The window starts empty, and the payload is written from index 0.
						case eReceiveCountedMode.StripErrorSize:
							bytesRemaining = u16explicitSize;
							indx = 0;
							i32ResponseIndex = 0;
							i32ResponseLength = 0;
							break;
                            // Reset where we want to get the data: if we dont strip the size we should get our response in index 2 not 0
                    }

                    // Reads the payload until all of it has arrived, however many receives that
                    // takes. Each received part grows the window. A receive of zero or fewer bytes
                    // fails the whole request.
                    while (bytesRemaining > 0)
					{
						bytesRead = Tcp.Receive(byaryResponse, indx, bytesRemaining, i32TimeoutMs);
                        if (bytesRead > 0)
						{
							bytesRemaining -= bytesRead;
							indx += bytesRead;
							i32ResponseLength += bytesRead;
						}
						else
						{
							return false;
						}
					}
                    // Goes back to the top to copy from the refilled window. A zero-length payload
                    // in StripErrorSize mode adds nothing, so the loop then reads the next block's
                    // header.
                    continue;
				}
				else
				{
					// Normal mode: one receive of up to the full buffer length replaces the
					// window. A result of zero or fewer bytes ends the request with false.
					bytesRead = Tcp.Receive(byaryResponse, 0, byaryResponse.Length, i32TimeoutMs);
					if (bytesRead > 0)
					{
						i32ResponseLength = bytesRead;
						i32ResponseIndex = 0;
						continue;
					}

					return false;
				}
            }
        }

        /// <summary>
        /// Count of unread bytes in the response window. It is 0 once the window has been read to
        /// the end.
        /// </summary>
        internal int RemainingResponseBytes
        {
            get { return i32ResponseLength - i32ResponseIndex; }
        }
        #endregion Header

        #region Get Response Data
        /// <summary>
        /// Reads one byte from the reply with no byte-order conversion. On failure the out value is
        /// left at 0.
        /// </summary>
        internal bool GetValue(out byte u8Value, eReceiveCountedMode ReceiveMode)
        {
            byte[] byaryTemp;

            u8Value = 0;

            if (!GetBytesFromResponse(1, out byaryTemp, ReceiveMode))
                return false;

            u8Value = byaryTemp[0];
            return true;
        }

        /// <summary>
        /// Reads two bytes and converts them with Endian.ToValue from reversed to internal
        /// ordering. The same pattern, with the size and type changed, is used by the wider
        /// overloads below. On failure the out value stays 0.
        /// </summary>
        internal bool GetValue(out Int16 i16Value, eReceiveCountedMode ReceiveMode)
        {
            byte[] byaryTemp;
            int i;

            i16Value = 0;

            if (!GetBytesFromResponse(2, out byaryTemp, ReceiveMode))
                return false;

            i = 0;
            Endian.ToValue(Endian.eByteOrdering.Reverse, Endian.eByteOrdering.Internal,
                            byaryTemp, ref i, out i16Value);

            return true;
        }

        internal bool GetValue(out UInt16 u16Value, eReceiveCountedMode ReceiveMode)
        {
            byte[] byaryTemp;
            int i;

            u16Value = 0;

            if (!GetBytesFromResponse(2, out byaryTemp, ReceiveMode))
                return false;

            i = 0;
            Endian.ToValue(Endian.eByteOrdering.Reverse, Endian.eByteOrdering.Internal,
                            byaryTemp, ref i, out u16Value);

            return true;
        }

        internal bool GetValue(out Int32 i32Value, eReceiveCountedMode ReceiveMode)
        {
            byte[] byaryTemp;
            int i;

            i32Value = 0;

            // Marshal.SizeOf gives 4 for Int32, so exactly four bytes are taken from the reply.
            if (!GetBytesFromResponse(Marshal.SizeOf(typeof(Int32)), out byaryTemp, ReceiveMode))
                return false;

            i = 0;
            Endian.ToValue(Endian.eByteOrdering.Reverse, Endian.eByteOrdering.Internal,
                            byaryTemp, ref i, out i32Value);
            return true;
        }

        internal bool GetValue(out UInt32 u32Value, eReceiveCountedMode ReceiveMode)
        {
            byte[] byaryTemp;
            int i;

            u32Value = 0;

            if (!GetBytesFromResponse(Marshal.SizeOf(typeof(UInt32)), out byaryTemp, ReceiveMode))
                return false;

            i = 0;
            Endian.ToValue(Endian.eByteOrdering.Reverse, Endian.eByteOrdering.Internal,
                            byaryTemp, ref i, out u32Value);
            return true;
        }

		internal bool GetValue(out float f32Value, eReceiveCountedMode ReceiveMode)
		{
			byte[] byaryTemp;
			int i;

			f32Value = 0;

			// A float reads four bytes, and the Int64 overload below reads eight.
			if (!GetBytesFromResponse(Marshal.SizeOf(typeof(float)), out byaryTemp, ReceiveMode))
				return false;

			i = 0;
			Endian.ToValue(Endian.eByteOrdering.Reverse, Endian.eByteOrdering.Internal, byaryTemp, ref i, out f32Value);

			return true;
		}

		internal bool GetValue(out Int64 i64Value, eReceiveCountedMode ReceiveMode)
		{
			byte[] byaryTemp;
			int i;

			i64Value = 0;

			if (!GetBytesFromResponse(Marshal.SizeOf(typeof(Int64)), out byaryTemp, ReceiveMode))
				return false;

			i = 0;
			Endian.ToValue(Endian.eByteOrdering.Reverse, Endian.eByteOrdering.Internal,
                            byaryTemp, ref i, out i64Value);
			return true;
		}

        /// <summary>
        /// Takes a raw run of i32Length bytes from the reply. On failure byary is not left null: it
        /// holds the partly filled array from GetBytesFromResponse.
        /// </summary>
        internal bool GetValue(out byte[] byary, int i32Length, eReceiveCountedMode ReceiveMode)
        {
            byary = null;

            if (!GetBytesFromResponse(i32Length, out byary, ReceiveMode))
                return false;

            return true;
        }

        /// <summary>
        /// Fills a DataPointInformation by reading its fields one after another in StripErrorSize
        /// mode. The declared type of each field picks the GetValue overload, so the order and
        /// widths in the reply must match these fields exactly. It stops at the first failed read
        /// and leaves the fields after that one at their defaults.
        /// </summary>
        internal bool GetValue(out DataPointInformation pt)
        {
            pt = new DataPointInformation();
            
            if (!this.GetValue(out pt.i16Error, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pt.u16Bytes, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pt.u8Enabled, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pt.u8IntLatch, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pt.u8ExtLatch, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pt.u32IntFeature1, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pt.u32ExtFeature1, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pt.u32IntFeature2, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pt.u32ExtFeature2, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pt.u32IntFeature3, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pt.u32ExtFeature3, eReceiveCountedMode.StripErrorSize))
                return false;
            
            return true;
        }

        /// <summary>
        /// Reads a PacPid in a fixed order: its object type, error and enabled fields, then the
        /// full Ival block, then the full Xval block. The two blocks use the same field sequence.
        /// Any failed read stops here and returns false, leaving the fields that follow at their
        /// defaults. The reply must contain every field in exactly this order.
        /// </summary>
        internal bool GetValue(out PacPid pid)
        {
            pid = new PacPid();

            if (!this.GetValue(out pid.u32Object_Type, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.i16Error, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.u8Enabled, eReceiveCountedMode.StripErrorSize))
                return false;

            #region Input Interface
            // Start of the Ival block. The Xval block read below must keep the same field order.
            if (!this.GetValue(out pid.Ival.f32Pid_Input, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_Setpoint, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_Feed_Forward, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_Output, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_P, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_I, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_D, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_Feed_Forward_Gain, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_Max_Out_Change, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_Min_Out_Change, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_Lo_Input, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_Hi_Input, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_Lo_Output, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_Hi_Output, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_Scantime, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_Lo_Out_Forced, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_Hi_Out_Forced, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.u32Pid_Automan, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.u32Pid_Cfg_Flags, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.u32Pid_Cfg_Flags_On, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.u32Pid_Cfg_Flags_Off, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_Input_Now, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_Setpt_Now, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.u32Pid_Reserved_1, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.u32Pid_Reserved_2, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.u32Pid_Reserved_3, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.u32Pid_Reserved_4, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.u32Pid_Reserved_5, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_Err, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_P_Contrib, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_I_Contrib, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_D_Contrib, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_CalcD, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_Span, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_Err1, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_Pv_In1, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_Pv_In2, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.f32Pid_Pv_Output1, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.u32Scan_Counter, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.u32Pid_Status_Flags, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.u32Pid_Status_Flags_On, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.u32Pid_Status_Flags_Off, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.u32Pid_Reserved_A, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.u32Pid_Reserved_B, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.u32Pid_Reserved_C, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.u32Pid_Reserved_D, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.u32Pid_Reserved_E, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Ival.u32Pid_Reserved_F, eReceiveCountedMode.StripErrorSize))
                return false;
            #endregion

            #region X Interface
            // Start of the Xval block, in the same field order as Ival above.
            if (!this.GetValue(out pid.Xval.f32Pid_Input, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_Setpoint, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_Feed_Forward, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_Output, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_P, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_I, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_D, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_Feed_Forward_Gain, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_Max_Out_Change, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_Min_Out_Change, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_Lo_Input, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_Hi_Input, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_Lo_Output, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_Hi_Output, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_Scantime, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_Lo_Out_Forced, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_Hi_Out_Forced, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.u32Pid_Automan, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.u32Pid_Cfg_Flags, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.u32Pid_Cfg_Flags_On, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.u32Pid_Cfg_Flags_Off, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_Input_Now, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_Setpt_Now, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.u32Pid_Reserved_1, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.u32Pid_Reserved_2, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.u32Pid_Reserved_3, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.u32Pid_Reserved_4, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.u32Pid_Reserved_5, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_Err, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_P_Contrib, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_I_Contrib, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_D_Contrib, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_CalcD, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_Span, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_Err1, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_Pv_In1, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_Pv_In2, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.f32Pid_Pv_Output1, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.u32Scan_Counter, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.u32Pid_Status_Flags, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.u32Pid_Status_Flags_On, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.u32Pid_Status_Flags_Off, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.u32Pid_Reserved_A, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.u32Pid_Reserved_B, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.u32Pid_Reserved_C, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.u32Pid_Reserved_D, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.u32Pid_Reserved_E, eReceiveCountedMode.StripErrorSize))
                return false;
            if (!this.GetValue(out pid.Xval.u32Pid_Reserved_F, eReceiveCountedMode.StripErrorSize))
                return false;
            #endregion

            return true;
        }

        #endregion

        #region Append Data to General Buffer
        /// <summary>
        /// Only moves the write position back to 0. The old bytes stay in the buffer and are
        /// overwritten by the next append.
        /// </summary>
        internal void ResetCommandBuffer()
        {
            i32CommandLength = 0;
        }

        /// <summary>
        /// Empties the unread window, so the next read goes back to the socket.
        /// </summary>
        internal void ResetResponseBuffer()
        {
            i32ResponseIndex = 0;
            i32ResponseLength = 0;
        }

        /// <summary>
        /// Adds the ASCII bytes of sString, with any non-ASCII character encoded as '?'. Nothing is
        /// written if the result would reach 1039 bytes. Example: at length 1030, a 9-byte string
        /// gives 1039 and is rejected. This keeps room for the carriage return.
        /// </summary>
        internal bool AppendStringToCommand(string sString)
        {
            int i32BufferLength = byaryCommand.Length - 1;
            byte[] byaryString = new System.Text.ASCIIEncoding().GetBytes(sString);

            if (((byaryString.Length + i32CommandLength)) >= i32BufferLength)
                return false;

            System.Array.Copy(byaryString, 0, byaryCommand, i32CommandLength, byaryString.Length);
            i32CommandLength += byaryString.Length;

            return true;
        }

        /// <summary>
        /// Adds the first i32Length bytes of byary. It refuses a source array shorter than that,
        /// and it refuses any result that would reach 1039 bytes.
        /// </summary>
        internal bool AppendBytesToCommand(byte[] byary, int i32Length)
        {
            int i32BufferLength = byaryCommand.Length - 1;

            if (byary.Length < i32Length)
                return false;

            if (((i32Length + i32CommandLength)) >= i32BufferLength)
                return false;

            System.Array.Copy(byary, 0, byaryCommand, i32CommandLength, i32Length);
            i32CommandLength += i32Length;

            return true;
        }

        /// <summary>
        /// The combined length of the string and the bytes is checked before either copy, so a
        /// rejected call leaves the command unchanged.
        /// </summary>
        internal bool AppendStringThenBytesToCommand(string sString, byte[] byaryBytes, int i32ArrayStartIndex, int i32ByteLength)
        {
            int i32BufferLength = byaryCommand.Length - 1;
            byte[] byaryString = new System.Text.ASCIIEncoding().GetBytes(sString);

            if (((byaryString.Length + i32ByteLength + i32CommandLength)) >= i32BufferLength)
                return false;

            System.Array.Copy(byaryString, 0, byaryCommand, i32CommandLength, byaryString.Length);
            i32CommandLength += byaryString.Length;

            System.Array.Copy(byaryBytes, i32ArrayStartIndex, byaryCommand, i32CommandLength, i32ByteLength);
            i32CommandLength += i32ByteLength;

            return true;
        }

        /// <summary>
        /// Adds the carriage return that ends a command. It checks against the full 1040 bytes, not
        /// 1039, so it always succeeds after any successful append: the largest length an append
        /// leaves is 1038.
        /// </summary>
        internal bool AppendCRToCommand()
        {
            string strCR = "\r";
            byte[] byaryString = new System.Text.ASCIIEncoding().GetBytes(strCR);

            if (((byaryString.Length + i32CommandLength)) >= byaryCommand.Length)
                return false;

            System.Array.Copy(byaryString, 0, byaryCommand, i32CommandLength, byaryString.Length);
            i32CommandLength += byaryString.Length;

            return true;
        }
        #endregion

        #region Transmit
        /// <summary>
        /// Sends the built command and then empties the command buffer. It also clears the response
        /// window and zeroes the response buffer first, so no stale reply bytes can be read as the
        /// answer to this command.
        /// </summary>
        internal void TransmitCommand()
        {
            int i32Remaining = i32CommandLength;
            int i32Offset = 0;
            int i32SegmentLength = 0;

            i32ResponseIndex = 0;
            i32ResponseLength = 0;

            System.Array.Clear(byaryResponse, 0, byaryResponse.Length);

            // With fragmentation on, a 1040-byte command is sent as two calls of 600 and 440
            // bytes. With it off, the whole command goes in a single Send.
            if (bFragmentedTransmissions)
            {
                while (i32Remaining > 0)
                {
                    i32SegmentLength = System.Math.Min(i32cTransmitLimit, i32Remaining);

                    Tcp.Send(byaryCommand, i32Offset, i32SegmentLength);

                    i32Remaining -= i32SegmentLength;
                    i32Offset += i32SegmentLength;
                }
            }
            else
            {
                Tcp.Send(byaryCommand, 0, i32CommandLength);
            }

            // The command length is set to 0 after sending, so the next command starts at index 0
            // even if ResetCommandBuffer is not called first.
            i32CommandLength = 0;
        }
        #endregion
    }
}
