/*
 * Reads values from the controller over the shared TCP connection and stores them in
 * caller-supplied Item objects. ReadGroupItems packs many items into one or more request packets.
 * Each packet gets a header holding the freshness value, the access command string and a new
 * sequence ID. After sending it, the method parses a status, the echoed header, one size-prefixed
 * payload per item, a closing header and a final status. ReadItemPuc, ReadItem and
 * ReadMessageQueue each build a one-item list, pass it to ReadSingleItems, and map the outcome to
 * an ErrorResponse. Every public method holds objLock for the whole exchange, so requests and
 * responses on the socket and the shared command and response buffers from different threads do
 * not interleave.
 */
using System;
using System.Linq;
using System.Text;
using System.Security;
using System.Net.Sockets;
using System.Diagnostics;
namespace Pelsarix.Controller
{
    public partial class Controller
        : IDisposable
    {
        #region Object Read Methods

        /// <summary>
        /// Reads aryItems[i32ItemListStartIndex] through aryItems[i32ItemListStartIndex +
        /// i32NumberOfItemsToRead - 1] in as many request packets as the command buffer needs. On
        /// return each item's bSuccess and aryVariantReadWriteData hold its result. Success means
        /// only that every packet exchange completed, so callers must still check bSuccess per
        /// item. A count of zero or less skips the packet loop and returns Success with no I/O.
        /// </summary>
        public ErrorResponse ReadGroupItems( Item[] aryItems,         // An pre-allocator item arry, multiple items are selected by i32ItemListStartIndex, i32NumberOfItemsToRead
                                             int i32ItemListStartIndex,       // Start index into aryItems[]
                                             int i32NumberOfItemsToRead        // Number of ArItem items to read from aryItems[] starting at index i32ItemListStartIndex
                                            )
        {
            // Starts true so the first pass of the build loop opens a fresh packet. It is set true
            // again after each transmit, so the next item begins a new packet.
            bool bResetCommand = true;
            // Walks through aryItems across all packets. Unlike the loop counters, it is not reset
            // between packets.
            int i32ItemIndex = i32ItemListStartIndex;
            // Counts items appended to a command so far, not responses parsed. The outer loop runs
            // until every requested item has been placed in some packet.
            int i32ResponsesCount = 0;
            string strCommand = null;
            // Holds the command string plus the sequence ID of the current packet. The controller
            // must echo this text before and after the item data.
            string strResponseHeader = null;

            ASCIIEncoding ascii = new ASCIIEncoding();

            byte[] aryCommandHeader = null;
            byte[] aryResponseHeaderReceived = null;

            lock (objLock)
            {
                if (bTcpConnectionOpen == false)
                {
                    LogErrorInformation("TCP connection to the controller is closed.");
                    return ErrorResponse.CommunicationFault;
                }

                // Bounds check before any item is touched. For example, start 3 and count 5 need
                // aryItems.Length of at least 8.
                if (aryItems.Length < i32ItemListStartIndex + i32NumberOfItemsToRead)
                {
                    // This really should not happen.
                    // We are asking to read too many items, given our item array size.
                    // or, we are specifying too many indexes.
                    return ErrorResponse.ArgumentFault;
                }

                // Declared outside the loop because the header comparisons and the per-item parse
                // loop below reuse it.
                int i;
                for (i = 0; i < i32NumberOfItemsToRead; i++)
                {
                    // Resets every requested item up front. An early return then leaves items that
                    // were never reached in the SetFlags(false, 0) state instead of holding
                    // results from an earlier read.
                    aryItems[i + i32ItemListStartIndex].SetFlags(false, 0);
                }

                // Each pass of this loop builds, sends and fully parses one packet before the next
                // one starts.
                while (i32ResponsesCount < i32NumberOfItemsToRead)
                {
                    int i32StartingIndex = i32ItemIndex;
                    bool bBuildReadCommandSuccess = true;
                    string SequenceIDString =  null;


                    //
                    // Build Read Command
                    // It's a header, the body, and a closing two bytes
                    //
                    while (bBuildReadCommandSuccess && (i32ResponsesCount < i32NumberOfItemsToRead))
                    {
                        int i32SequenceID;
                        int SocketBytesAvailable;

                        // Runs once per packet: clears both buffers, checks the socket, takes a
                        // new sequence ID and writes the header.
                        if (bResetCommand)
                        {
                            ResetResponseBuffer();
                            ResetCommandBuffer();

                            // We require this condition to be servived to pick up the result                    
                            SocketBytesAvailable = Tcp.Available;
                            // Any byte still waiting on the socket would be read as the start of
                            // this packet's response and break the header match. The call aborts
                            // instead of sending.
                            if (SocketBytesAvailable != 0)
                            {
                                LogErrorInformation("Fault due to extraneous data remaining on the TCP socket " + SocketBytesAvailable.ToString() +
                                                    " bytes remaining. Or, possibly, the socket was abuptly closed.");

                                return ErrorResponse.CommunicationFault;
                            }

                            // Now that we know we are using a new buffer we make a new TxSequenceID
                            i32SequenceID = NextTxObjsSequenceID();

                            // Create the full command string from the base string eFastDataAccessIndex
                            SequenceIDString = i32SequenceID.ToString(globalControllerNumberFormat);
                            // The header is the freshness value with one decimal place, a space,
                            // the access command, a carriage return and the sequence ID. The
                            // expected response header below is the same command followed directly
                            // by the same sequence ID.
                            string strCommandHeader = f32IoFreshnessSeconds.ToString("N1", globalControllerNumberFormat) + " " +
                                                        saryFastDataAccessCommands[(int)eFastDataAccessIndex] + "\r" + SequenceIDString;

                            strResponseHeader = saryFastDataAccessCommands[(int)eFastDataAccessIndex] + SequenceIDString;

                            bBuildReadCommandSuccess = AppendStringToCommand(strCommandHeader);
                            bResetCommand = false;
                        }

                        // Clears the flags again and records which access version built this
                        // item's request, since the parse step below depends on that version.
                        aryItems[i32ItemIndex].SetFlags(false, 0);
                        aryItems[i32ItemIndex].eDataAccessMethod = eFastDataAccessIndex;

                        // Only the types listed in this switch can be part of a group read. Any
                        // other type is logged and rejected with ItemFault before this packet is
                        // transmitted.
                        Item.eItemTypes eItemType = aryItems[i32ItemIndex].GetItemType();
                        switch (eItemType)
                        {
                            case Item.eItemTypes.integer32:
                            case Item.eItemTypes.pinteger32:
                            case Item.eItemTypes.integer64:
                            case Item.eItemTypes.pinteger64:
                            case Item.eItemTypes.float32:
                            case Item.eItemTypes.pfloat32:
                            case Item.eItemTypes.uptimer:
                            case Item.eItemTypes.puptimer:
                            case Item.eItemTypes.downtimer:
                            case Item.eItemTypes.pdowntimer:
                            case Item.eItemTypes.stringvariable:
                            case Item.eItemTypes.pstringvariable:
                            case Item.eItemTypes.chart:
                            case Item.eItemTypes.pchart:
                            case Item.eItemTypes.pid:
                            case Item.eItemTypes.ppid:
                                // Scalar types are requested by tag alone, with a leading space as
                                // separator.
                                strCommand = " " + aryItems[i32ItemIndex].GetTag();
                                bBuildReadCommandSuccess = AppendStringToCommand(strCommand);
                                break;

                            case Item.eItemTypes.apoint:
                            case Item.eItemTypes.papoint:
                                // In Version1 an analog point is requested by tag only. In
                                // Version2 the tag is followed by one byte per requested attribute
                                // and a terminating zero byte.
                                switch(eFastDataAccessIndex)
                                {
                                    case FastDataAccessEnumerations.Version1:
                                        strCommand = " " + aryItems[i32ItemIndex].GetTag();
                                        bBuildReadCommandSuccess = AppendStringToCommand(strCommand);
                                        break;

                                    case FastDataAccessEnumerations.Version2:
                                        strCommand = " " + aryItems[i32ItemIndex].GetTag() + " ";
                                        // The array is one byte longer than the attribute list to
                                        // hold the zero terminator. For example, 3 attributes are
                                        // sent as 4 bytes, the last one 0.
                                        byte[] byaryAttributes = new byte[aryItems[i32ItemIndex].earyAnalogAttributes.Length + 1];
                                        for (int j = 0; j < aryItems[i32ItemIndex].earyAnalogAttributes.Length; j++ )
                                        {
                                            byaryAttributes[j] = (byte)(int)aryItems[i32ItemIndex].earyAnalogAttributes[j];
                                        }
                                        byaryAttributes[aryItems[i32ItemIndex].earyAnalogAttributes.Length] = (byte)0;
                                        bBuildReadCommandSuccess = AppendStringThenBytesToCommand(strCommand, byaryAttributes, 0,aryItems[i32ItemIndex].earyAnalogAttributes.Length + 1);
                                        break;

                                    default:
                                        // Unknown access versions return ItemFault without
                                        // logging. Nothing from the partly built packet is sent.
                                        return ErrorResponse.ItemFault;
                                }

                                break;


                            case Item.eItemTypes.dpoint:
                            case Item.eItemTypes.pdpoint:
                                // Discrete points follow the same two request forms as analog
                                // points but use earyDiscreteAttributes.
                                switch(eFastDataAccessIndex)
                                {
                                    case FastDataAccessEnumerations.Version1:
                                        strCommand = " " + aryItems[i32ItemIndex].GetTag();
                                        bBuildReadCommandSuccess = AppendStringToCommand(strCommand);
                                        break;

                                    case FastDataAccessEnumerations.Version2:
                                        strCommand = " " + aryItems[i32ItemIndex].GetTag() + " ";
                                        byte[] byaryAttributes = new byte[aryItems[i32ItemIndex].earyDiscreteAttributes.Length + 1];
                                        for (int j = 0; j < aryItems[i32ItemIndex].earyDiscreteAttributes.Length; j++)
                                        {
                                            byaryAttributes[j] = (byte)(int)aryItems[i32ItemIndex].earyDiscreteAttributes[j];
                                        }
                                        byaryAttributes[aryItems[i32ItemIndex].earyDiscreteAttributes.Length] = (byte)0;
                                        bBuildReadCommandSuccess = AppendStringThenBytesToCommand(strCommand, byaryAttributes, 0, aryItems[i32ItemIndex].earyDiscreteAttributes.Length + 1);
                                        break;

                                    default:
                                        return ErrorResponse.ItemFault;
                                }
                                break;

                            case Item.eItemTypes.integer32table:
                            case Item.eItemTypes.pinteger32table:
                            case Item.eItemTypes.integer64table:
                            case Item.eItemTypes.pinteger64table:
                            case Item.eItemTypes.float32table:
                            case Item.eItemTypes.pfloat32table:
                            case Item.eItemTypes.stringtable:
                            case Item.eItemTypes.pstringtable:
                                // Table requests carry tag, start index and element count
                                // separated by spaces. For example, tag T, start 5, count 10 gives
                                // " T 5 10".
                                strCommand = " " + aryItems[i32ItemIndex].GetTag() + " " + aryItems[i32ItemIndex].GetStartIndex().ToString(globalControllerNumberFormat) + " " +
                                                aryItems[i32ItemIndex].GetNumberofElements().ToString(globalControllerNumberFormat);
                                bBuildReadCommandSuccess = AppendStringToCommand(strCommand);

                                break;

                            default:
                                LogErrorInformation("Invalid group read item requested, index " + i32ItemIndex.ToString() + " item type " +
                                                    aryItems[i32ItemIndex].GetItemType().ToString());
                                return ErrorResponse.ItemFault;
                        }


                        // A failed append leaves this item uncounted and i32ItemIndex unchanged.
                        // The same item is then the first one appended after the header of the
                        // next packet.
                        if (!bBuildReadCommandSuccess)
                        {
                            break;
                        }
                        i32ResponsesCount++;
                        i32ItemIndex++;
                    }

                    // Number of items placed in the packet just built. The parse loop below reads
                    // exactly this many size-prefixed entries.
                    int i32ThisGroupItemCount = i32ItemIndex - i32StartingIndex;

                    // The command is closed with a carriage return and sent. bResetCommand is
                    // raised so the next pass starts a new packet with a new sequence ID.
                    AppendCRToCommand();

                    TransmitCommand();

                    bResetCommand = true;

                    short i16Response;
                    // The leading 16-bit status must be 0. Any other value aborts the whole call,
                    // and the items of this packet and later ones keep their reset flags.
                    if (!GetValue(out i16Response, eReceiveCountedMode.StripSize))
                    {
                        LogErrorInformation("Communication fault, like a timeout waiting for response data or a socket reset.");
                        return ErrorResponse.CommunicationFault;
                    }
                    if (i16Response != 0)
                    {
                        LogErrorInformation("Communication fault, i16Response " + i16Response.ToString());
                        return ErrorResponse.CommunicationFault;
                    }

                    // The expected header is compared byte for byte against what the controller
                    // returns. This ties the response to this packet's sequence ID.
                    aryCommandHeader = ascii.GetBytes(strResponseHeader);

                    //
                    // Now compare returned chars with what we expect
                    //
                    aryResponseHeaderReceived = null;
                    if (!GetValue(out aryResponseHeaderReceived, aryCommandHeader.Length, eReceiveCountedMode.StripErrorSize))
                    {
                        LogErrorInformation("Short Data Response, Timed out waiting for more data.");
                        return ErrorResponse.CommunicationFault;
                    }

                    for (i = 0; i < aryCommandHeader.Length; i++)
                    {
                        if (aryResponseHeaderReceived[i] != aryCommandHeader[i])
                        {
                            LogErrorInformation("Response Signature Mismatch.");
                            return ErrorResponse.CommunicationFault;
                        }
                    }

                    //
                    // now loop through the requests
                    //
                    for (i = 0; i < i32ThisGroupItemCount; i++)
                    {
                        // Each item's entry starts with a 32-bit size. A non-negative value is the
                        // payload length in bytes. Specific negative values report an item-level
                        // error.
                        int i32ObjectSize;

                        // Get the object size
                        if (!GetValue(out i32ObjectSize, eReceiveCountedMode.StripErrorSize))
                        {
                            LogErrorInformation("Communication timeout or socket error waiting for object size data, item " + 
                                                aryItems[i32StartingIndex + i].sTag + ";" + aryItems[i32StartingIndex + i].eType.ToString());
                            return ErrorResponse.CommunicationFault;
                        }


                        // Figure out what to do with the retrieved data
                        Item.eItemTypes eItemType = aryItems[i32StartingIndex + i].GetItemType();
                        // This first switch only screens error codes. Entries it marks as failed
                        // skip the decode switch below, and the loop continues with the next entry
                        // in the stream.
                        switch(eItemType)
                        {
                            case Item.eItemTypes.startstrategy:
                                {
                                    continue;
                                }

                            case Item.eItemTypes.stopstrategy:
                                {
                                    continue;
                                }
                 
                            //
                            // Process Scalar & Array Error Response
                            //
                            case Item.eItemTypes.integer32:
                            case Item.eItemTypes.pinteger32:
                            case Item.eItemTypes.integer64:
                            case Item.eItemTypes.pinteger64:
                            case Item.eItemTypes.float32:
                            case Item.eItemTypes.pfloat32:
                            case Item.eItemTypes.uptimer:
                            case Item.eItemTypes.puptimer:
                            case Item.eItemTypes.downtimer:
                            case Item.eItemTypes.pdowntimer:
                            case Item.eItemTypes.stringvariable:
                            case Item.eItemTypes.pstringvariable:
                            case Item.eItemTypes.chart:
                            case Item.eItemTypes.pchart:
                            case Item.eItemTypes.apoint:
                            case Item.eItemTypes.papoint:
                            case Item.eItemTypes.dpoint:
                            case Item.eItemTypes.pdpoint:
                            case Item.eItemTypes.pid:
                            case Item.eItemTypes.ppid:
                                // Scalars and points report an error as -28 or -69 with no
                                // trailing bytes. The code is stored through SetFlags and the item
                                // stays failed. Any other size that does not match the type aborts
                                // the call in the decode switch.
                                if (i32ObjectSize == -28 || i32ObjectSize == -69)
                                {
                                    aryItems[i32StartingIndex + i].SetFlags(false, i32ObjectSize);
                                    // Bad object, so no data to process, goto next object, skip the switch
                                    continue;
                                }

                                break;

                            //
                            // Process Table Error Response
                            //
                            case Item.eItemTypes.integer32table:
                            case Item.eItemTypes.pinteger32table:
                            case Item.eItemTypes.integer64table:
                            case Item.eItemTypes.pinteger64table:
                            case Item.eItemTypes.float32table:
                            case Item.eItemTypes.pfloat32table:
                            case Item.eItemTypes.stringtable:
                            case Item.eItemTypes.pstringtable:
                                // Tables accept -12 as well. With -28 or -69 two more 32-bit
                                // values follow, and they are read and discarded so the next size
                                // is read from the right place in the stream. With -12 no extra
                                // bytes are read.
                                if ((i32ObjectSize == -12) || (i32ObjectSize == -28) || (i32ObjectSize == -69))
                                {
                                    int i32Dummy;

                                    aryItems[i32StartingIndex + i].SetFlags(false, i32ObjectSize);

                                    //
                                    // Read last 8 bytes
                                    //
                                    if ((i32ObjectSize == -28) || (i32ObjectSize == -69))
                                    {
                                        if (!GetValue(out i32Dummy, eReceiveCountedMode.StripErrorSize) ||
                                            !GetValue(out i32Dummy, eReceiveCountedMode.StripErrorSize))
                                        {
                                            LogErrorInformation("Communication timeout or socket error waiting for faulted table object response, item " +
                                                aryItems[i32StartingIndex + i].sTag + ";" + aryItems[i32StartingIndex + i].eType.ToString());
                                            return ErrorResponse.CommunicationFault;
                                        }
                                    }

                                    // Bad object, so no data to process, goto next object, skip the switch
                                    continue;
                                }
                                break;

                            // Process the rest of the object types
                            default:
                                // Unwanted object, goto next object, skip the switch statement below
                                continue;

                        }


                        //
                        // Process Object with an Array result
                        //
                        switch(aryItems[i32StartingIndex + i].GetItemType())
                        {
                            //
                            // Integer32
                            //
                            case Item.eItemTypes.integer32:
                            // The decode switch checks that the reported size matches the type and
                            // then reads the payload. A mismatch aborts the call rather than
                            // trying to resynchronise. 32-bit integers and chart values must
                            // report exactly 4 bytes.
                            case Item.eItemTypes.pinteger32:
                            case Item.eItemTypes.chart:
                            case Item.eItemTypes.pchart:
                                {
                                    int i32Value;

                                    if (i32ObjectSize == 4)
                                    {
                                        if (!GetValue(out i32Value, eReceiveCountedMode.StripErrorSize))
                                        {
                                            LogErrorInformation("Communication timeout or socket error while retrieving object size data, item " +
                                            aryItems[i32StartingIndex + i].sTag + ";" + aryItems[i32StartingIndex + i].eType.ToString());
                                            return ErrorResponse.CommunicationFault;
                                        }

                                        // Each successful item gets a fresh one-element
                                        // VariantData array. Only the field that matches its type
                                        // is filled.
                                        aryItems[i32StartingIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                                        aryItems[i32StartingIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                                        aryItems[i32StartingIndex + i].aryVariantReadWriteData[0].i32 = i32Value;
                                        aryItems[i32StartingIndex + i].bSuccess = true;
                                    }
                                    else
                                    {
                                        LogErrorInformation("Response size mismatch type expected " +
                                            aryItems[i32StartingIndex + i].GetItemType().ToString() + " size reported is " +
                                            i32ObjectSize.ToString());
                                        return ErrorResponse.CommunicationFault;
                                    }

                                    break;
                                }

                            case Item.eItemTypes.integer64:
                            case Item.eItemTypes.pinteger64:
                                {
                                    Int64 i64Value;

                                    // 64-bit integers must report exactly 8 bytes.
                                    if (i32ObjectSize == 8)
                                    {
                                        //
                                        // Read last 8 bytes
                                        //
                                        if (!GetValue(out i64Value, eReceiveCountedMode.StripErrorSize))
                                        {
                                            LogErrorInformation("Communication timeout or socket error while retrieving object data, item " +
                                                aryItems[i32StartingIndex + i].sTag + ";" + aryItems[i32StartingIndex + i].eType.ToString());
                                            return ErrorResponse.CommunicationFault;
                                        }

                                        aryItems[i32StartingIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                                        aryItems[i32StartingIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                                        aryItems[i32StartingIndex + i].aryVariantReadWriteData[0].i64 = i64Value;
                                        aryItems[i32StartingIndex + i].bSuccess = true;
                                    }
                                    else
                                    {
                                        LogErrorInformation("Response size mismatch type expected " +
                                            aryItems[i32StartingIndex + i].GetItemType().ToString() + " size reported is " +
                                            i32ObjectSize.ToString());
                                        return ErrorResponse.CommunicationFault;
                                    }

                                    break;
                                }

                            // Floats and both timer kinds are returned as 4-byte floats and stored
                            // in f32.
                            case Item.eItemTypes.float32:
                            case Item.eItemTypes.pfloat32:
                            case Item.eItemTypes.uptimer:
                            case Item.eItemTypes.puptimer:
                            case Item.eItemTypes.downtimer:
                            case Item.eItemTypes.pdowntimer:
                                {
                                    float f32Value;

                                    if (i32ObjectSize == 4)
                                    {
                                        if (!GetValue(out f32Value, eReceiveCountedMode.StripErrorSize))
                                        {
                                            LogErrorInformation("Communication timeout or socket error while retrieving object data, item " +
                                                aryItems[i32StartingIndex + i].sTag + ";" + aryItems[i32StartingIndex + i].eType.ToString());
                                            return ErrorResponse.CommunicationFault;
                                        }

                                        aryItems[i32StartingIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                                        aryItems[i32StartingIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                                        aryItems[i32StartingIndex + i].aryVariantReadWriteData[0].f32 = f32Value;
                                        aryItems[i32StartingIndex + i].bSuccess = true;
                                    }
                                    else
                                    {
                                        LogErrorInformation("Response size mismatch type expected " +
                                            aryItems[i32StartingIndex + i].GetItemType().ToString() + " size reported is " +
                                            i32ObjectSize.ToString());
                                        return ErrorResponse.CommunicationFault;
                                    }

                                    break;
                                }

                            case Item.eItemTypes.apoint:
                            case Item.eItemTypes.papoint:
                                switch(eFastDataAccessIndex)
                                {
                                    case FastDataAccessEnumerations.Version2:
                                        // A Version2 analog point returns one 4-byte float per
                                        // requested attribute, and the zero terminator sent in the
                                        // request is not counted. For example, 3 attributes
                                        // require a size of 12, stored as a 3-element f32ary.
                                        if (i32ObjectSize == 4 * aryItems[i32StartingIndex + i].earyAnalogAttributes.Length)
                                        {
                                            float[] aryf32Values = new float[aryItems[i32StartingIndex + i].earyAnalogAttributes.Length];
                                            for (int j = 0; j < aryf32Values.Length; j++)
                                            {
                                                float f32Value;
                                                if (!GetValue(out f32Value, eReceiveCountedMode.StripErrorSize))
                                                {
                                                    LogErrorInformation("Communication timeout or socket error while retrieving object data, item " +
                                                        aryItems[i32StartingIndex + i].sTag + ";" + aryItems[i32StartingIndex + i].eType.ToString());
                                                    return ErrorResponse.CommunicationFault;
                                                }

                                                aryf32Values[j] = f32Value;
                                            }

                                            aryItems[i32StartingIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                                            aryItems[i32StartingIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                                            aryItems[i32StartingIndex + i].aryVariantReadWriteData[0].f32ary = aryf32Values;
                                            aryItems[i32StartingIndex + i].bSuccess = true;
                                        }
                                        else
                                        {
                                            LogErrorInformation("Response size mismatch type expected " +
                                                aryItems[i32StartingIndex + i].GetItemType().ToString() + " size reported is " +
                                                i32ObjectSize.ToString());
                                            return ErrorResponse.CommunicationFault;
                                        }
                                        break;
                            
                                    case FastDataAccessEnumerations.Version1:
                                        // A Version1 analog point returns a whole
                                        // DataPointInformation record. Its size must equal
                                        // DataPointInformation.ThisObjectSize.
                                        if (i32ObjectSize == DataPointInformation.ThisObjectSize)
                                        {
                                            DataPointInformation point;
                                            if (!GetValue(out point))
                                            {
                                                LogErrorInformation("Communication timeout or socket error while retrieving object data, item " +
                                                    aryItems[i32StartingIndex + i].sTag + ";" + aryItems[i32StartingIndex + i].eType.ToString());
                                                return ErrorResponse.CommunicationFault;
                                            }

                                            aryItems[i32StartingIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                                            aryItems[i32StartingIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                                            aryItems[i32StartingIndex + i].aryVariantReadWriteData[0].apoint = point;
                                            aryItems[i32StartingIndex + i].bSuccess = true;
                                        }
                                        else
                                        {
                                            LogErrorInformation("Response size mismatch type expected " +
                                                aryItems[i32StartingIndex + i].GetItemType().ToString() + " size reported is " +
                                                i32ObjectSize.ToString());
                                            return ErrorResponse.CommunicationFault;
                                        }
                                        break;

                                    default:
                                        return ErrorResponse.ItemFault;
                                }
                                break;

                            case Item.eItemTypes.dpoint:
                            case Item.eItemTypes.pdpoint:
                                switch (eFastDataAccessIndex)
                                {
                                    case FastDataAccessEnumerations.Version2:
                                        // A Version2 discrete point returns one 32-bit integer per
                                        // requested attribute. When the loop completes, i32ary
                                        // holds all of them.
                                        if (i32ObjectSize == 4 * aryItems[i32StartingIndex + i].earyDiscreteAttributes.Length)
                                        {
                                            int[] ary32Values = new int[aryItems[i32StartingIndex + i].earyDiscreteAttributes.Length];
                                            for (int j = 0; j < ary32Values.Length; j++)
                                            {
                                                int i32Value;
                                                if (!GetValue(out i32Value, eReceiveCountedMode.StripErrorSize))
                                                {
                                                    LogErrorInformation("Communication timeout or socket error while retrieving object data, item " +
                                                        aryItems[i32StartingIndex + i].sTag + ";" + aryItems[i32StartingIndex + i].eType.ToString());
                                                    return ErrorResponse.CommunicationFault;
                                                }

                                                ary32Values[j] = i32Value;

                                                aryItems[i32StartingIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                                                aryItems[i32StartingIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                                                aryItems[i32StartingIndex + i].aryVariantReadWriteData[0].i32ary = ary32Values;
                                                aryItems[i32StartingIndex + i].bSuccess = true;
                                            }
                                        }
                                        else
                                        {
                                            LogErrorInformation("Response size mismatch type expected " +
                                                aryItems[i32StartingIndex + i].GetItemType().ToString() + " size reported is " +
                                                i32ObjectSize.ToString());
                                            return ErrorResponse.CommunicationFault;
                                        }
 
                                        break;

                                    case FastDataAccessEnumerations.Version1:
                                        // A Version1 discrete point uses the same
                                        // DataPointInformation record as the analog case but is
                                        // stored in dpoint.
                                        if (i32ObjectSize == DataPointInformation.ThisObjectSize)
                                        {
                                            DataPointInformation point;
                                            if (!GetValue(out point))
                                            {
                                                LogErrorInformation("Communication timeout or socket error while retrieving object data, item " +
                                                    aryItems[i32StartingIndex + i].sTag + ";" + aryItems[i32StartingIndex + i].eType.ToString());
                                                return ErrorResponse.CommunicationFault;
                                            }

                                            aryItems[i32StartingIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                                            aryItems[i32StartingIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                                            aryItems[i32StartingIndex + i].aryVariantReadWriteData[0].dpoint = point;
                                            aryItems[i32StartingIndex + i].bSuccess = true;
                                        }
                                        else
                                        {
                                            LogErrorInformation("Response size mismatch type expected " +
                                                aryItems[i32StartingIndex + i].GetItemType().ToString() + " size reported is " +
                                                i32ObjectSize.ToString());
                                            return ErrorResponse.CommunicationFault;
                                        }
                                        break;

                                    default:
                                        LogErrorInformation("Invalid item issued to ReadGroupItems() " + aryItems[i32StartingIndex + i].eType.ToString());
                                        return ErrorResponse.ItemFault;

                                }
                  
                                break;

                            case Item.eItemTypes.pid:
                            case Item.eItemTypes.ppid:
                                {
                                    PacPid pid;

                                    // PID items must report exactly PacPid.ThisObjectSize bytes
                                    // and are read as one PacPid record.
                                    if (i32ObjectSize == PacPid.ThisObjectSize)
                                    {
                                        if (!GetValue(out pid))
                                        {
                                            LogErrorInformation("Communication timeout or socket error while retrieving object data, item " +
                                                aryItems[i32StartingIndex + i].sTag + ";" + aryItems[i32StartingIndex + i].eType.ToString());
                                            return ErrorResponse.CommunicationFault;
                                        }

                                        aryItems[i32StartingIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                                        aryItems[i32StartingIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                                        aryItems[i32StartingIndex + i].aryVariantReadWriteData[0].pid = pid;
                                        aryItems[i32StartingIndex + i].bSuccess = true;
                                    }
                                    else
                                    {
                                        LogErrorInformation("Response size mismatch type expected " +
                                            aryItems[i32StartingIndex + i].GetItemType().ToString() + " size reported is " +
                                            i32ObjectSize.ToString());
                                        return ErrorResponse.CommunicationFault;
                                    }

                                    break;
                                }
                            case Item.eItemTypes.stringvariable:
                            case Item.eItemTypes.pstringvariable:
                                // String variables accept a reported length of up to 1024 bytes,
                                // which are decoded as ASCII into s.
                                if (i32ObjectSize <= 1024)
                                {
                                    byte[] aryBuffer = null;
                                    string strString;

                                    if (!GetValue(out aryBuffer, i32ObjectSize, eReceiveCountedMode.StripErrorSize))
                                    {
                                        LogErrorInformation("Communication timeout or socket error while retrieving object data, item " +
                                            aryItems[i32StartingIndex + i].sTag + ";" + aryItems[i32StartingIndex + i].eType.ToString());
                                        return ErrorResponse.CommunicationFault;
                                    }

                                    strString = ascii.GetString(aryBuffer, 0, aryBuffer.Length);

                                    aryItems[i32StartingIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                                    aryItems[i32StartingIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                                    aryItems[i32StartingIndex + i].aryVariantReadWriteData[0].s = strString;
                                    aryItems[i32StartingIndex + i].bSuccess = true;
                                }
                                else
                                {
                                    LogErrorInformation("Response size mismatch type expected " +
                                        aryItems[i32StartingIndex + i].GetItemType().ToString() + " size reported is " +
                                        i32ObjectSize.ToString());
                                    return ErrorResponse.CommunicationFault;
                                }

                                break;

                            case Item.eItemTypes.integer32table:
                            case Item.eItemTypes.pinteger32table:
                                // Integer table sizes must equal 4 times the requested element
                                // count. For example, 10 elements require 40 bytes. The element
                                // count comes from the item, not from the response.
                                if (i32ObjectSize == 4 * aryItems[i32StartingIndex + i].GetNumberofElements())
                                {
                                    int[] ary32Values = new int[aryItems[i32StartingIndex + i].GetNumberofElements()];
                                    for (int j = 0; j < ary32Values.Length; j++)
                                    {
                                        int i32Value;
                                        if (!GetValue(out i32Value, eReceiveCountedMode.StripErrorSize))
                                        {
                                            LogErrorInformation("Communication timeout or socket error while retrieving data, item " +
                                                aryItems[i32StartingIndex + i].sTag + ";" + aryItems[i32StartingIndex + i].eType.ToString());
                                            return ErrorResponse.CommunicationFault;
                                        }

                                        ary32Values[j] = i32Value;
                                    }

                                    aryItems[i32StartingIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                                    aryItems[i32StartingIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                                    aryItems[i32StartingIndex + i].aryVariantReadWriteData[0].i32ary = ary32Values;
                                    aryItems[i32StartingIndex + i].bSuccess = true;
                                }
                                else
                                {
                                    LogErrorInformation("Response size mismatch type expected " +
                                        aryItems[i32StartingIndex + i].GetItemType().ToString() + " size reported is " +
                                        i32ObjectSize.ToString());
                                    return ErrorResponse.CommunicationFault;
                                }

                                break;

                            case Item.eItemTypes.integer64table:
                            case Item.eItemTypes.pinteger64table:
                                // 64-bit integer tables need 8 bytes per requested element. For
                                // example, 10 elements require 80 bytes.
                                if (i32ObjectSize == 8 * aryItems[i32StartingIndex + i].GetNumberofElements())
                                {
                                    Int64[] ary64Values = new Int64[aryItems[i32StartingIndex + i].GetNumberofElements()];
                                    for (int j = 0; j < ary64Values.Length; j++)
                                    {
                                        Int64 i64Value;
                                        if (!GetValue(out i64Value, eReceiveCountedMode.StripErrorSize))
                                        {
                                            LogErrorInformation("Communication timeout or socket error while retrieving data, item " + 
                                                aryItems[i32StartingIndex + i].sTag + ";" + aryItems[i32StartingIndex + i].eType.ToString());
                                            return ErrorResponse.CommunicationFault;
                                        }

                                        ary64Values[j] = i64Value;
                                    }

                                    aryItems[i32StartingIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                                    aryItems[i32StartingIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                                    aryItems[i32StartingIndex + i].aryVariantReadWriteData[0].i64ary = ary64Values;
                                    aryItems[i32StartingIndex + i].bSuccess = true;
                                }
                                else
                                {
                                    LogErrorInformation("Response size mismatch type expected " + 
                                        aryItems[i32StartingIndex + i].GetItemType().ToString() + " size reported is " +
                                        i32ObjectSize.ToString());
                                    return ErrorResponse.CommunicationFault;
                                }

                                break;

                            case Item.eItemTypes.float32table:
                            case Item.eItemTypes.pfloat32table:
                                // Float tables need 4 bytes per requested element and are stored
                                // in f32ary.
                                if (i32ObjectSize == 4 * aryItems[i32StartingIndex + i].GetNumberofElements())
                                {
                                    float[] aryf32Values = new float[aryItems[i32StartingIndex + i].GetNumberofElements()];
                                    for (int j = 0; j < aryf32Values.Length; j++)
                                    {
                                        float f32Value;
                                        if (!GetValue(out f32Value, eReceiveCountedMode.StripErrorSize))
                                        {
                                            LogErrorInformation("Communication timeout or socket error while retrieving data, item " +
                                                aryItems[i32StartingIndex + i].sTag + ";" + aryItems[i32StartingIndex + i].eType.ToString());
                                            return ErrorResponse.CommunicationFault;
                                        }

                                        aryf32Values[j] = f32Value;
                                    }

                                    aryItems[i32StartingIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                                    aryItems[i32StartingIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                                    aryItems[i32StartingIndex + i].aryVariantReadWriteData[0].f32ary = aryf32Values;
                                    aryItems[i32StartingIndex + i].bSuccess = true;
                                }
                                else
                                {
                                    LogErrorInformation("Response size mismatch type expected " +
                                        aryItems[i32StartingIndex + i].GetItemType().ToString() + " size reported is " +
                                        i32ObjectSize.ToString());
                                    return ErrorResponse.CommunicationFault;
                                }

                                break;

                            case Item.eItemTypes.stringtable:
                            case Item.eItemTypes.pstringtable:
                                // Each string in a table has its own length prefix. The first
                                // prefix is the object size already read above, so bFirst stops it
                                // from being read twice. For example, entries "ab", "" and "xyz"
                                // arrive as sizes 2, 0 and 3, each followed by its bytes.
                                bool bFirst = true;
                                string[] arysStrings = new string[aryItems[i32StartingIndex + i].GetNumberofElements()];

                                for (int j = 0; j < arysStrings.Length; j++)
                                {
                                    if (!bFirst)
                                    {
                                        if (!GetValue(out i32ObjectSize, eReceiveCountedMode.StripErrorSize))
                                        {
                                            LogErrorInformation("Communication timeout or socket error while retrieving object data size, item " +
                                                aryItems[i32StartingIndex + i].sTag + ";" + aryItems[i32StartingIndex + i].eType.ToString());
                                            return ErrorResponse.CommunicationFault;
                                        }

                                    }

                                    bFirst = false;

                                    // Each string length must be between 0 and 1024. Zero-length
                                    // entries are accepted as empty strings. Any length outside
                                    // that range aborts the call.
                                    if (i32ObjectSize >= 0 && i32ObjectSize <= 1024)
                                    {
                                        byte[] aryBuffer = null;
                                        string strString;

                                        if (!GetValue(out aryBuffer, i32ObjectSize, eReceiveCountedMode.StripErrorSize))
                                        {
                                            LogErrorInformation("Communication timeout or socket error while retrieving data, item " +
                                                aryItems[i32StartingIndex + i].sTag + ";" + aryItems[i32StartingIndex + i].eType.ToString());
                                            return ErrorResponse.CommunicationFault;
                                        }

                                        strString = ascii.GetString(aryBuffer, 0, aryBuffer.Length);

                                        arysStrings[j] = strString;
                                    }
                                    else
                                    {
                                        LogErrorInformation("Response size mismatch type expected " +
                                            aryItems[i32StartingIndex + i].GetItemType().ToString() + " size reported is " +
                                            i32ObjectSize.ToString());
                                        return ErrorResponse.CommunicationFault;
                                    }

                                }

                                aryItems[i32StartingIndex + i].aryVariantReadWriteData = new Item.VariantData[1];
                                aryItems[i32StartingIndex + i].aryVariantReadWriteData[0] = new Item.VariantData();
                                aryItems[i32StartingIndex + i].aryVariantReadWriteData[0].sary = arysStrings;
                                aryItems[i32StartingIndex + i].bSuccess = true;

                                break;

                            // Reached only by a table or scalar type with no decode case. It
                            // returns ItemFault without logging.
                            default:
                                return ErrorResponse.ItemFault;

                        }

                    }

                    //
                    // Now read the response value to the sent command
                    //
                    aryResponseHeaderReceived = null;
                    // After the last item the controller repeats the same header. A mismatch here
                    // means the item entries were not consumed in step with the stream.
                    if (!GetValue(out aryResponseHeaderReceived, aryCommandHeader.Length, eReceiveCountedMode.StripErrorSize))
                    {
                        LogErrorInformation("Communication timeout or socket error while retrieving closing response header");
                        return ErrorResponse.CommunicationFault;
                    }

                    //
                    // Now compare returned chars with what we expect
                    //
                    for (i = 0; i < aryCommandHeader.Length; i++)
                    {
                        if (aryResponseHeaderReceived[i] != aryCommandHeader[i])
                        {
                            LogErrorInformation("Communication timeout or socket error while comparinng closing response header");
                            return ErrorResponse.CommunicationFault;
                        }
                    }

                    short i16Result;
                    // The closing 16-bit status must also be 0.
                    if (!GetValue(out i16Result, eReceiveCountedMode.StripSize))
                    {
                        LogErrorInformation("Communication timeout or socket error while retrieving closing response value.");
                        return ErrorResponse.CommunicationFault;
                    }

                    if (i16Result != 0)
                    {
                        LogErrorInformation("Communication response error in the closing control controller message.");
                        return ErrorResponse.CommunicationFault;
                    }

                    // The packet's response must be fully consumed before the next packet is
                    // built. Leftover buffered bytes abort the call.
                    if (RemainingResponseBytes != 0)
                    {
                        LogErrorInformation("Remaining data buffered after a Transmit Object request.");
                        return ErrorResponse.CommunicationFault;
                    }

                }
            }
            // Reached only after every packet's exchange completed. Failures of individual items
            // are reported through each item's bSuccess and SetFlags code, not here.
            return ErrorResponse.Success;
        }

        /// <summary>
        /// Reads the last power up clear time.
        /// </summary>
        /// <returns>
        /// Success if the read succeeds
        /// ItemFault if the item is not available
        /// CommunicationFault if any kind of TCP transaction fails on the TCP connection.
        /// </returns>
        /// 
        public ErrorResponse ReadItemPuc()
        {
            // objLock is held across building the item, the read and the result check. In C# lock
            // is re-entrant for the same thread.
            lock (objLock)
            {
                Item[] aryItems = NewItemList(1);
                aryItems[0].SetRead(Item.eItemTypes.powerupclear);

                // Any failure from ReadSingleItems is reported as CommunicationFault, whatever the
                // actual response. A completed exchange whose item failed is reported as
                // ItemFault.
                if (ReadSingleItems(aryItems, 0, 1) != ErrorResponse.Success)
                {
                    return ErrorResponse.CommunicationFault;
                }

                if (aryItems[0].bSuccess == false)
                {
                    return ErrorResponse.ItemFault;
                }

                return ErrorResponse.Success;
            }
        }

      
        /// <summary>
        /// Due to the vast variety of integer objects returned, and for convenience and historical reasons,
        /// all integer size object requests are returned as 32 bit integers. If the object type does not 
        /// fit in a 32 bit integer it will be clipped to fit.
        /// </summary>
        /// <param name="eType">
        /// An enumeration specifying the system values to read. The following items are available:
        /// 
        /// StackDepth
        /// VolatileMemory
        /// NonVolatileMemory
        /// FileMemory
        /// UpTimeSeconds
        /// AutoRunStatus
        /// ChartsRunningCount
        /// GetMessageQueueCount
        /// </param>
        /// <param name="i32Value">
        /// An output value specifying the value read from the PAC system item
        /// </param>
        /// <returns>
        /// Success if the read succeeds
        /// ArgumentFault if an invalid item type is requested
        /// CommunicationFault if any kind of TCP transaction fails on the TCP connection.
        /// </returns>
        public ErrorResponse ReadItem( Item.eItemTypes eType,
                                       out int i32Value             // Output Value
                                     )
        {
            // i32Value is set to 0 before any check, so it is assigned on every return path,
            // including ArgumentFault.
            lock (objLock)
            {
                // Default argument
                i32Value = 0;

                // Only these system value types are accepted. Anything else returns ArgumentFault
                // before any I/O.
                switch (eType)
                {
                    case Item.eItemTypes.stackdepth:
                    case Item.eItemTypes.volatilememory:
                    case Item.eItemTypes.nonvolatilememory:
                    case Item.eItemTypes.filememory:
                    case Item.eItemTypes.uptimeseconds:
                    case Item.eItemTypes.autorunstatus:
                    case Item.eItemTypes.chartsrunningcount:
                    case Item.eItemTypes.getmessagequeuecount:

                        break;

                    default:
                        return ErrorResponse.ArgumentFault;
                }

                Item[] aryItems = NewItemList(1);

                aryItems[0].SetRead(eType);

                if (ReadSingleItems(aryItems, 0, 1) != ErrorResponse.Success)
                {
                    return ErrorResponse.CommunicationFault;
                }

                if (aryItems[0].bSuccess)
                {
                    // GetData with an int out parameter supplies the 32-bit result described in
                    // the summary above.
                    aryItems[0].GetData(out i32Value);
                    return ErrorResponse.Success;                   
                }
                else
                {
                    // The item is not available
                    return ErrorResponse.ItemFault;                    
                 }      
            }                                          
        }

        /// <summary>
        /// Reads up to i32Entries entries of the controller's message queue, at most 1000. The out
        /// array stays null unless the call returns Success.
        /// </summary>
        /// <returns>
        /// Success if the read succeeds
        /// ItemFault if the item is not available
        /// CommunicationFault if any kind of TCP transaction fails on the TCP connection.
        /// </returns>
        public ErrorResponse ReadMessageQueue(int i32Entries, out MessageEntry[] aryEntries)
        {
            lock (objLock)
            {
                // Nulled first so that every failure path leaves the out array null.
                aryEntries = null;

                Item[] aryItems = NewItemList(1);
                aryItems[0].SetRead(Item.eItemTypes.getmessagequeue);
                // SetRead leaves objVariantArgument as it was, so the count is set after it.
                aryItems[0].objVariantArgument = new Item.VariantData();
                // The requested entry count travels to ReadSingleItems in objVariantArgument.i32.
                aryItems[0].objVariantArgument.i32 = i32Entries;

                if (ReadSingleItems(aryItems, 0, 1) != ErrorResponse.Success)
                {
                    return ErrorResponse.CommunicationFault;
                }

                if (aryItems[0].bSuccess)
                {
                    // On success the entries come from msgary of the item's first VariantData. The
                    // array is returned directly, not copied here.
                    aryEntries = aryItems[0].aryVariantReadWriteData[0].msgary;
                    return ErrorResponse.Success;
                }
                else
                {
                    return ErrorResponse.ItemFault;
                }
            }
        }

        #endregion
    }
}
