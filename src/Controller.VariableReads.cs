/*
 * Reads one-time controller values, single variables, tables and chart status from the controller,
 * and sends a few one-shot commands such as starting or stopping the strategy. Every public method
 * takes objLock, builds a one-element Item array with NewItemList(1) and sets it up, with SetRead
 * for reads or Reset plus eType for writes. It then hands the array to ReadGroupItems,
 * ReadSingleItems or WriteSingleItems and turns the item's bSuccess flag and GetData output into
 * an ErrorResponse. ReadSingleItems does the wire work for one-time values: for each item it
 * checks that no stale bytes are waiting, sends a text command ended by a carriage return, then
 * parses a counted reply that starts with a 16-bit status.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace Pelsarix.Controller
{
    /// <summary>
    /// The public interface to EtherNet/IP-enabled PAC controllers such as UltimateIO and SNAP PAC.
    /// </summary>
    public partial class Controller : System.IDisposable
    {
        /// <summary>
        /// Request a few one-time-read values about the controller.  If the value is not supported (e.g. requesting the time from a controller that doesn't have a real-time-clock) the return enum tells you.
        /// </summary>
        /// <param name="eType">Request what value?</param>
        /// <param name="sValue">The returned 'value' as a string.</param>
        /// <returns>If the request was successful, then sValue contains the answer.  Otherwise, the returned ErrorResponse gives information about the fault.</returns>
        /// <remarks>
        /// ReadItem is a convenient one-liner, strange for this library which typically is very 'vectorized', to read single values.  Select 'eType' from the following
        /// (e.g. Item.eItemTypes.strategyname) and retrieve a String.<p/>
        /// eType Key:
        /// <code>
        /// strategyname                retrieve the name of the strategy
        /// strategytimestamp           retrieve the timestamp of the strategy (when it was last downloaded or saved)
        /// strategydatestamp           retrieve the datestamp of the strategy (when it was last downloaded or saved)
        /// firmwareversion             retrieve the controller firmware version string
        /// partnumber                  retrieve the controller firmware 'part number' string
        /// timedate                    optional: supports SNAP PAC R1, SNAP RTC, and UltimateIO: retrieve the date/time from the SNAP controller's battery-backup real time clock
        /// </code>
        /// </remarks>
        public ErrorResponse ReadItem(Item.eItemTypes eType, out string sValue)
        {
            // The lock is reentrant, so ReadSingleItems taking objLock again from inside this
            // block does not deadlock; holding it here keeps the one-item request and its reply
            // paired against other callers.
            lock (objLock)
            {
                // The out value is assigned before any return so the caller always gets a defined
                // string; on every failure path it stays empty.
                sValue = "";
                // Check the Type.
                switch (eType)
                {
                    // Only these six types are accepted here, although ReadSingleItems also
                    // handles types such as stackdepth or getmessagequeue; those return numbers or
                    // arrays rather than a string, so they are refused.
                    case Item.eItemTypes.firmwareversion:
                    case Item.eItemTypes.partnumber:
                    case Item.eItemTypes.strategyname:
                    case Item.eItemTypes.strategytimestamp:
                    case Item.eItemTypes.strategydatestamp:
                    case Item.eItemTypes.timedate:
                        break;
                    default:
                        // Any other item type is refused before anything is sent to the
                        // controller.
                        return ErrorResponse.ArgumentFault;
                }
                // A one-element list is enough because ReadItem reads exactly one value; index 0
                // is the only slot used below.
                Item[] aryItems = NewItemList(1);
                aryItems[0].SetRead(eType);
                // Reads the range starting at 0 with a count of 1, which is the whole array and so
                // always passes the length check inside ReadSingleItems.
                ErrorResponse error = ReadSingleItems(aryItems, 0, 1);
                // Every non-success result is reported as CommunicationFault, including
                // ArgumentFault or ItemFault from ReadSingleItems, so callers cannot tell those
                // apart through this method.
                if (error != ErrorResponse.Success) return ErrorResponse.CommunicationFault;
                // A success from ReadSingleItems only means the exchange finished; bSuccess tells
                // whether the controller accepted this item. For strategy name, time and date
                // stamps a nonzero controller status still sets bSuccess, so the method returns
                // Success with an empty string.
                if (aryItems[0].bSuccess)
                {
                    aryItems[0].GetData(out sValue);
                    return ErrorResponse.Success;
                }
                else
                {
                    // The controller answered but reported a nonzero status for the item, so
                    // sValue stays empty.
                    return ErrorResponse.ItemFault;
                }
            }
        }
        /// <summary>
        /// Reads one 32-bit integer variable by tag. When bTagIsPointer is true the tag is read as
        /// a pointer to an integer, using the pinteger32 item type instead of integer32. Unlike
        /// ReadItem, an error from ReadGroupItems is passed back unchanged.
        /// </summary>
        public ErrorResponse Read32BitIntegerVariable(string sTag, bool bTagIsPointer, out Int32 i32Variable)
        {
            lock (objLock)
            {
                // Zero is the out value for every failure return.
                i32Variable = 0;
                Item[] aryItems = NewItemList(1);
                // The pointer flag only switches the item type; the tag string is passed through
                // the same way in both cases.
                aryItems[0].SetRead(sTag, bTagIsPointer ? Item.eItemTypes.pinteger32 : Item.eItemTypes.integer32);
                ErrorResponse error = ReadGroupItems(aryItems, 0, aryItems.Length);
                // The group read's own error code is returned as-is, so an ArgumentFault or
                // CommunicationFault from it reaches the caller unchanged.
                if (error != ErrorResponse.Success) return error;
                // The item's own flag decides between returning data and ItemFault, even when the
                // exchange as a whole succeeded.
                if (aryItems[0].bSuccess)
                {
                    aryItems[0].GetData(out i32Variable);
                    return ErrorResponse.Success;
                }
                else
                {
                    return ErrorResponse.ItemFault;
                }
            }
        }
        /// <summary>
        /// Same flow as the 32-bit integer read, using the integer64 or pinteger64 item type and an
        /// Int64 result.
        /// </summary>
        public ErrorResponse Read64BitIntegerVariable(string sTag, bool bTagIsPointer, out Int64 i64Variable)
        {
            lock (objLock)
            {
                i64Variable = 0;
                Item[] aryItems = NewItemList(1);
                // The pointer flag selects pinteger64, otherwise integer64.
                aryItems[0].SetRead(sTag, bTagIsPointer ? Item.eItemTypes.pinteger64 : Item.eItemTypes.integer64);
                ErrorResponse error = ReadGroupItems(aryItems, 0, aryItems.Length);
                if (error != ErrorResponse.Success) return error;
                if (aryItems[0].bSuccess)
                {
                    aryItems[0].GetData(out i64Variable);
                    return ErrorResponse.Success;
                }
                else
                {
                    return ErrorResponse.ItemFault;
                }
            }
        }
        /// <summary>
        /// Reads a 32-bit float variable, or the float a pointer tag refers to, and returns 0 on
        /// any failure.
        /// </summary>
        public ErrorResponse Read32BitFloatVariable(string sTag, bool bTagIsPointer, out Single f32Variable)
        {
            lock (objLock)
            {
                f32Variable = 0;
                Item[] aryItems = NewItemList(1);
                // The pointer flag selects pfloat32, otherwise float32.
                aryItems[0].SetRead(sTag, bTagIsPointer ? Item.eItemTypes.pfloat32 : Item.eItemTypes.float32);
                ErrorResponse error = ReadGroupItems(aryItems, 0, aryItems.Length);
                if (error != ErrorResponse.Success) return error;
                if (aryItems[0].bSuccess)
                {
                    aryItems[0].GetData(out f32Variable);
                    return ErrorResponse.Success;
                }
                else
                {
                    return ErrorResponse.ItemFault;
                }
            }
        }
        /// <summary>
        /// Reads an up timer as a Single, through the same one-item group read; only the item type
        /// differs from the float read.
        /// </summary>
        public ErrorResponse ReadUpTimerVariable(string sTag, bool bTagIsPointer, out Single f32Variable)
        {
            lock (objLock)
            {
                f32Variable = 0;
                Item[] aryItems = NewItemList(1);
                // The pointer flag selects puptimer, otherwise uptimer.
                aryItems[0].SetRead(sTag, bTagIsPointer ? Item.eItemTypes.puptimer : Item.eItemTypes.uptimer);
                ErrorResponse error = ReadGroupItems(aryItems, 0, aryItems.Length);
                if (error != ErrorResponse.Success) return error;
                if (aryItems[0].bSuccess)
                {
                    aryItems[0].GetData(out f32Variable);
                    return ErrorResponse.Success;
                }
                else
                {
                    return ErrorResponse.ItemFault;
                }
            }
        }
        /// <summary>
        /// Reads a down timer as a Single; apart from the item type this matches
        /// ReadUpTimerVariable.
        /// </summary>
        public ErrorResponse ReadDownTimerVariable(string sTag, bool bTagIsPointer, out Single f32Variable)
        {
            lock (objLock)
            {
                f32Variable = 0;
                Item[] aryItems = NewItemList(1);
                // The pointer flag selects pdowntimer, otherwise downtimer.
                aryItems[0].SetRead(sTag, bTagIsPointer ? Item.eItemTypes.pdowntimer : Item.eItemTypes.downtimer);
                ErrorResponse error = ReadGroupItems(aryItems, 0, aryItems.Length);
                if (error != ErrorResponse.Success) return error;
                if (aryItems[0].bSuccess)
                {
                    aryItems[0].GetData(out f32Variable);
                    return ErrorResponse.Success;
                }
                else
                {
                    return ErrorResponse.ItemFault;
                }
            }
        }
        /// <summary>
        /// Reads a string variable by tag, or through a string pointer tag, and returns an empty
        /// string on any failure.
        /// </summary>
        public ErrorResponse ReadStringVariable(string sTag, bool bTagIsPointer, out String sVariable)
        {
            lock (objLock)
            {
                sVariable = "";
                Item[] aryItems = NewItemList(1);
                // The pointer flag selects pstringvariable, otherwise stringvariable.
                aryItems[0].SetRead(sTag, bTagIsPointer ? Item.eItemTypes.pstringvariable : Item.eItemTypes.stringvariable);
                ErrorResponse error = ReadGroupItems(aryItems, 0, aryItems.Length);
                if (error != ErrorResponse.Success) return error;
                if (aryItems[0].bSuccess)
                {
                    aryItems[0].GetData(out sVariable);
                    return ErrorResponse.Success;
                }
                else
                {
                    return ErrorResponse.ItemFault;
                }
            }
        }
        /// <summary>
        /// Reads a range of a 32-bit integer table: i32StartIndex is the first element and
        /// i32Quantity the element count, both handed to SetRead. For example, start 10 and
        /// quantity 5 ask for elements 10 to 14.
        /// </summary>
        public ErrorResponse Read32BitIntegerTable(string sTag, bool bTagIsPointer, Int32 i32StartIndex, Int32 i32Quantity, out Int32[] i32aryTable)
        {
            lock (objLock)
            {
                // The out array is null, not empty, for every failure return, so callers must
                // check the ErrorResponse before using it.
                i32aryTable = null;
                Item[] aryItems = NewItemList(1);
                // This SetRead overload takes the start index and quantity in addition to the tag
                // and type; the variable reads above use the shorter form.
                aryItems[0].SetRead(sTag,
                    bTagIsPointer ? Item.eItemTypes.pinteger32table : Item.eItemTypes.integer32table,
                    i32StartIndex, i32Quantity);
                ErrorResponse error = ReadGroupItems(aryItems, 0, aryItems.Length);
                if (error != ErrorResponse.Success) return error;
                if (aryItems[0].bSuccess)
                {
                    // GetData fills the array from the item; its length follows what the read
                    // stored.
                    aryItems[0].GetData(out i32aryTable);
                    return ErrorResponse.Success;
                }
                else
                {
                    return ErrorResponse.ItemFault;
                }
            }
        }
        /// <summary>
        /// Same range read as the 32-bit table, for Int64 elements; the out array is null on any
        /// failure.
        /// </summary>
        public ErrorResponse Read64BitIntegerTable(string sTag, bool bTagIsPointer, Int32 i32StartIndex, Int32 i32Quantity, out Int64[] i64aryTable)
        {
            lock (objLock)
            {
                i64aryTable = null;
                Item[] aryItems = NewItemList(1);
                // The pointer flag selects pinteger64table, otherwise integer64table.
                aryItems[0].SetRead(sTag,
                    bTagIsPointer ? Item.eItemTypes.pinteger64table : Item.eItemTypes.integer64table,
                    i32StartIndex, i32Quantity);
                ErrorResponse error = ReadGroupItems(aryItems, 0, aryItems.Length);
                if (error != ErrorResponse.Success) return error;
                if (aryItems[0].bSuccess)
                {
                    aryItems[0].GetData(out i64aryTable);
                    return ErrorResponse.Success;
                }
                else
                {
                    return ErrorResponse.ItemFault;
                }
            }
        }
        /// <summary>
        /// Reads a range of a float table into a Single array, with the same start and quantity
        /// handling as the integer tables.
        /// </summary>
        public ErrorResponse Read32BitFloatTable(string sTag, bool bTagIsPointer, Int32 i32StartIndex, Int32 i32Quantity, out Single[] f32aryTable)
        {
            lock (objLock)
            {
                f32aryTable = null;
                Item[] aryItems = NewItemList(1);
                // The pointer flag selects pfloat32table, otherwise float32table.
                aryItems[0].SetRead(sTag,
                    bTagIsPointer ? Item.eItemTypes.pfloat32table : Item.eItemTypes.float32table,
                    i32StartIndex, i32Quantity);
                ErrorResponse error = ReadGroupItems(aryItems, 0, aryItems.Length);
                if (error != ErrorResponse.Success) return error;
                if (aryItems[0].bSuccess)
                {
                    aryItems[0].GetData(out f32aryTable);
                    return ErrorResponse.Success;
                }
                else
                {
                    return ErrorResponse.ItemFault;
                }
            }
        }
        /// <summary>
        /// Reads a range of a string table into a String array; on failure the out array is null.
        /// </summary>
        public ErrorResponse ReadStringTable(string sTag, bool bTagIsPointer, Int32 i32StartIndex, Int32 i32Quantity, out String[] saryTable)
        {
            lock (objLock)
            {
                saryTable = null;
                Item[] aryItems = NewItemList(1);
                // The pointer flag selects pstringtable, otherwise stringtable.
                aryItems[0].SetRead(sTag,
                    bTagIsPointer ? Item.eItemTypes.pstringtable : Item.eItemTypes.stringtable,
                    i32StartIndex, i32Quantity);
                ErrorResponse error = ReadGroupItems(aryItems, 0, aryItems.Length);
                if (error != ErrorResponse.Success) return error;
                if (aryItems[0].bSuccess)
                {
                    aryItems[0].GetData(out saryTable);
                    return ErrorResponse.Success;
                }
                else
                {
                    return ErrorResponse.ItemFault;
                }
            }
        }
        /// <summary>
        /// Reads a chart's run status by tag, or through a chart pointer tag. Unlike the other
        /// reads, the ItemFault return sits after the lock block and is reached whenever the item's
        /// flag is false.
        /// </summary>
        public ErrorResponse ReadChartStatus(string sTag, bool bTagIsPointer, out eChartStatus eStatus)
        {
            lock (objLock)
            {
                // Stopped is the out value for every failure return, so a caller ignoring the
                // ErrorResponse sees a stopped chart.
                eStatus = eChartStatus.Stopped;
                Item[] aryItems = NewItemList(1);
                // The pointer flag selects pchart, otherwise chart.
                aryItems[0].SetRead(sTag, bTagIsPointer ? Item.eItemTypes.pchart : Item.eItemTypes.chart);
                ErrorResponse error = ReadGroupItems(aryItems, 0, aryItems.Length);
                if (error != ErrorResponse.Success) return error;
                if (aryItems[0].bSuccess)
                {
                    aryItems[0].GetData(out eStatus);
                    return ErrorResponse.Success;
                }
            }
            // Reached only when the exchange succeeded but the item's flag is false.
            return ErrorResponse.ItemFault;
        }
        
        /// <summary>
        /// Reads one-time values one item at a time: for each item in the range it sends its own
        /// command and waits for its own reply before moving to the next. It returns a fault at the
        /// first communication or format problem, leaving earlier items with their results and
        /// later ones marked unsuccessful. Success means the loop finished; each item's bSuccess
        /// and data carry its own outcome.
        /// </summary>
        internal ErrorResponse ReadSingleItems(Item[] Items, int i32ItemListStartIndex, int i32NumberOfItemsToRead)
        {
            // Reply text is decoded as ASCII, so any byte above 127 becomes a question mark.
            ASCIIEncoding AsciiEncoding = new ASCIIEncoding();

            // The null check runs before the lock, so a null list is rejected without waiting on
            // other callers.
            if (Items == null)
            {
                LogErrorInformation("ReadSlowItems(); User offered a null list");
                return ErrorResponse.ArgumentFault;
            }
            lock (objLock)    
            {
                // The range must fit in the array. For example, a length of 5 with start 3 and
                // count 3 needs 6 elements and is refused with ArgumentFault before anything is
                // sent.
                if (Items.Length < i32ItemListStartIndex + i32NumberOfItemsToRead)
                {
                    LogErrorInformation("ReadSlowItems(); User offered a list of length " + Items.Length.ToString()
                                        + " with a start index of " + i32ItemListStartIndex.ToString()
                                        + " and the number of items as " + i32NumberOfItemsToRead.ToString());
                    return ErrorResponse.ArgumentFault;
                }
                // Every item in the range is marked unsuccessful first, so items after an early
                // return stay unsuccessful instead of keeping old results.
                for (int i = 0; i < i32NumberOfItemsToRead; i++) Items[i + i32ItemListStartIndex].SetFlags(false, 0);
                for (int k = i32ItemListStartIndex; k < i32ItemListStartIndex + i32NumberOfItemsToRead; k++)
                {
                    // Both buffers are cleared before each item so one item's command text and
                    // reply bytes cannot mix with the next.
                    this.ResetCommandBuffer();
                    this.ResetResponseBuffer();

                    // After the reset no unread response bytes should remain; if any do, the reply
                    // framing cannot be trusted and the whole read stops.
                    int i32UnreadBytes = RemainingResponseBytes;
                    if (i32UnreadBytes > 0)
                    {
                        LogErrorInformation("ReadSlowItems(); Fault due to extraneous data remaining in the receive buffer "
                            + i32UnreadBytes.ToString());
                        return ErrorResponse.CommunicationFault;
                    }
                    // Bytes already waiting on the socket before the command is sent would be read
                    // as this item's reply, so any waiting data stops the read with a
                    // communication fault.
                    int i32AvailableTcpData = Tcp.Available;
                    if (i32AvailableTcpData != 0)
                    {
                        LogErrorInformation("ReadSlowItems(); Fault due to extraneous data remaining on the TCP socket "
                            + i32AvailableTcpData.ToString() + " bytes remaining. Or, possibly, the socket was abuptly closed.");
                        return ErrorResponse.CommunicationFault;
                    }

                    // The first switch only builds the command text for the item type; the reply
                    // is parsed in the second switch after transmission.
                    switch (Items[k].GetItemType())
                    {
                        case Item.eItemTypes.powerupclear:
                            this.AppendStringToCommand("A");
                            break;
                        case Item.eItemTypes.firmwareversion:
                            this.AppendStringToCommand("Rev");
                            break;
                        case Item.eItemTypes.partnumber:
                            this.AppendStringToCommand("$WhoAmI?");
                            break;
                        case Item.eItemTypes.stackdepth:
                            this.AppendStringToCommand("DEPTH EMITL86");
                            break;
                        case Item.eItemTypes.volatilememory:
                            this.AppendStringToCommand("AVAIL EMITL86");
                            break;
                        case Item.eItemTypes.nonvolatilememory:
                            this.AppendStringToCommand("PAVAIL EMITL86");
                            break;
                        case Item.eItemTypes.filememory:
                            this.AppendStringToCommand("0 FileSpaceFree EMITL86");
                            break;
                        case Item.eItemTypes.uptimeseconds:
                            this.AppendStringToCommand("GetSystemTime EMITL86");
                            break;
                        case Item.eItemTypes.strategyname:
                            this.AppendStringToCommand("FILENAME");
                            break;
                        case Item.eItemTypes.strategytimestamp:
                            this.AppendStringToCommand("TIMESTAMP");
                            break;
                        case Item.eItemTypes.strategydatestamp:
                            this.AppendStringToCommand("DATESTAMP");
                            break;
                        case Item.eItemTypes.autorunstatus:
                            this.AppendStringToCommand("AUTORUN@I EMITL86");
                            break;
                        case Item.eItemTypes.timedate:
                            // The time and date come back in one reply, with the literal spacer
                            // between the two parts kept in the text that is stored.
                            this.AppendStringToCommand("PTIME .\"    \" PDATE");
                            break;
                        case Item.eItemTypes.chartsrunningcount:
                            this.AppendStringToCommand("ANY.TASKS?");
                            break;
                        case Item.eItemTypes.getobjectinfo:
                            // The item's tag is appended after a space, so the object to look up
                            // is named on the same command line.
                            this.AppendStringToCommand("GET.OBJ.INFO " + Items[k].GetTag());
                            break;
                        case Item.eItemTypes.getmessagequeuecount:
                            this.AppendStringToCommand("ERRORCOUNT@ EMITL86");
                            break;
                        case Item.eItemTypes.getmessagequeue:
                            // The number of queued messages to fetch comes from the item's variant
                            // argument.
                            int i32HowMuchToGet = Items[k].objVariantArgument.i32;
                            // The request is capped at 1000 entries, the same limit the reply
                            // count is checked against below. For example, 2500 becomes 1000; a
                            // value below 1000, including a negative one, is passed through
                            // unchanged.
                            i32HowMuchToGet = Math.Min(1000, i32HowMuchToGet);
                            // The count is formatted with globalControllerNumberFormat, so the
                            // digits do not depend on the PC's culture settings.
                            string sCommand = "0 " + i32HowMuchToGet.ToString(globalControllerNumberFormat) + " -1 MSG.READ";
                            this.AppendStringToCommand(sCommand);                       
                            break;
                        // An item type without a command stops the whole read; items before it
                        // keep their results and later ones stay unsuccessful.
                        default:
                            LogErrorInformation("Invalid single value read type encountered at index " + k.ToString() + " type " + Items[k].ToString());
                            return ErrorResponse.ItemFault;
                    }
                    // Each command is ended with a carriage return before it is sent; the reply is
                    // then read synchronously below.
                    this.AppendCRToCommand();
                    this.TransmitCommand();

                    // Every reply starts with a 16-bit status read in StripSize mode; zero means
                    // the controller accepted the command, anything else is handled per item type.
                    switch (Items[k].GetItemType())
                    {
                        // Apart from a zero status, this reply carries no data.
                        case Item.eItemTypes.powerupclear:
                            short i16Short;
                            if (!GetValue(out i16Short, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); Power-Up-Clear command did not reply with a response (timed out).");
                                return ErrorResponse.CommunicationFault;
                            }
                            // A nonzero status is stored negated on the item; for example, a
                            // status of 5 is recorded as -5. The loop then moves on to the next
                            // item, because the reply was read in full.
                            if (i16Short != 0)
                            {
                                Items[k].SetFlags(false, -i16Short);
                                continue;  // this is an abnormal exit
                            }
                            Items[k].SetFlags(true, 0);
                            break;
                        // These three types return free text that fills the rest of the response
                        // after the status.
                        case Item.eItemTypes.firmwareversion:
                        case Item.eItemTypes.partnumber:
                        case Item.eItemTypes.timedate:
                            if (!GetValue(out i16Short, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " failed without a response.");
                                return ErrorResponse.CommunicationFault;
                            }
                            if (i16Short != 0)
                            {
                                Items[k].SetFlags(false, -i16Short);
                                continue;  // this is an abnormal exit
                            }                            
                            int i32GoodLength;
                            byte[] ab;
                            // The whole remaining response is taken as the string, so its length
                            // is whatever the controller sent after the status.
                            i32GoodLength = RemainingResponseBytes;
                            ab = null;
                            if (!GetValue(out ab, i32GoodLength, eReceiveCountedMode.StripSize))
                            {
                                return ErrorResponse.CommunicationFault;
                            }
                            String sView;
                            // The text is stored in a fresh one-element VariantData array, which
                            // GetData reads when the caller asks for a string.
                            sView = AsciiEncoding.GetString(ab, 0, ab.Length);
                            Items[k].aryVariantReadWriteData = new Item.VariantData[1];
                            Items[k].aryVariantReadWriteData[0] = new Item.VariantData();
                            Items[k].aryVariantReadWriteData[0].s = sView;
                            Items[k].SetFlags(true, 0);
                            break;
                        // Strategy name and stamps treat a nonzero status differently from other
                        // text items: the item is marked successful with an empty string instead
                        // of failed.
                        case Item.eItemTypes.strategyname:
                        case Item.eItemTypes.strategytimestamp:
                        case Item.eItemTypes.strategydatestamp:
                            if (!GetValue(out i16Short, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " failed without a response.");
                                return ErrorResponse.CommunicationFault;
                            }
                            // No text follows a nonzero status, so nothing more is read from the
                            // response for this item.
                            if (i16Short != 0)
                            {
                                sView = "";
                                Items[k].aryVariantReadWriteData = new Item.VariantData[1];
                                Items[k].aryVariantReadWriteData[0] = new Item.VariantData();
                                Items[k].aryVariantReadWriteData[0].s = sView;
                                Items[k].SetFlags(true, 0);
                                break;
                            }
                            // As with firmware text, the rest of the response after the status is
                            // the string value.
                            i32GoodLength = RemainingResponseBytes;
                            ab = null;
                            if (!GetValue(out ab, i32GoodLength, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " failed retrieving data.");
                                return ErrorResponse.CommunicationFault;
                            }
                            sView = AsciiEncoding.GetString(ab, 0, ab.Length);
                            Items[k].aryVariantReadWriteData = new Item.VariantData[1];
                            Items[k].aryVariantReadWriteData[0] = new Item.VariantData();
                            Items[k].aryVariantReadWriteData[0].s = sView;
                            Items[k].SetFlags(true, 0);
                            break;
                        // These types all answer with a status followed by one 32-bit integer,
                        // stored in the item's i32 slot.
                        case Item.eItemTypes.stackdepth:
                        case Item.eItemTypes.volatilememory:
                        case Item.eItemTypes.nonvolatilememory:
                        case Item.eItemTypes.filememory:
                        case Item.eItemTypes.uptimeseconds:
                        case Item.eItemTypes.autorunstatus:
                        case Item.eItemTypes.getmessagequeuecount:
                            if (!GetValue(out i16Short, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " failed without a response.");
                                return ErrorResponse.CommunicationFault;
                            }
                            if (i16Short != 0)
                            {
                                Items[k].SetFlags(false, -i16Short);
                                continue;
                            }
                            // The integer is read only after a zero status; with a nonzero status
                            // the reply holds nothing more for this item.
                            Int32 i32Result;
                            if (!GetValue(out i32Result, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " failed without a response.");
                                return ErrorResponse.CommunicationFault;
                            }
                            Items[k].aryVariantReadWriteData = new Item.VariantData[1];
                            Items[k].aryVariantReadWriteData[0] = new Item.VariantData();
                            Items[k].aryVariantReadWriteData[0].i32 = i32Result;
                            Items[k].SetFlags(true, 0);
                            break;
                        // The running chart count arrives as ASCII digits filling the rest of the
                        // response, not as a binary integer.
                        case Item.eItemTypes.chartsrunningcount:
                            if (!GetValue(out i16Short, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " failed without a response.");
                                return ErrorResponse.CommunicationFault;
                            }
                            if (i16Short != 0)
                            {
                                Items[k].SetFlags(false, -i16Short);
                                continue;
                            }
                            // The byte count is whatever remains in the response after the status.
                            Int32 i32GoodCount = RemainingResponseBytes;
                            byte[] byaryCount = null;
                            if (!GetValue(out byaryCount, i32GoodCount, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " failed without a response.");
                                return ErrorResponse.CommunicationFault;
                            }
                            String sCount = AsciiEncoding.GetString(byaryCount, 0, byaryCount.Length);
                            int i32ChartsRunningCount;
                            // int.Parse throws FormatException if the text is not a plain integer,
                            // so such a reply escapes this method as an exception rather than an
                            // ErrorResponse.
                            i32ChartsRunningCount = int.Parse(sCount);
                            Items[k].aryVariantReadWriteData = new Item.VariantData[1];
                            Items[k].aryVariantReadWriteData[0] = new Item.VariantData();
                            Items[k].aryVariantReadWriteData[0].i32 = i32ChartsRunningCount;
                            Items[k].SetFlags(true, 0);
                            break;
                        // The object info reply is five binary fields in a fixed order: tag,
                        // object type, I/O command, index and count.
                        case Item.eItemTypes.getobjectinfo:
                            Int32 i32ObjectTag;
                            Int16 i16ObjectType;
                            Int16 i16IoCommand;
                            Int32 i32Index;
                            Int32 i32NumberOf;
                            // Each field starts at its type's minimum value; since any failed read
                            // returns at once, these values never reach the stored array.
                            i32ObjectTag = System.Int32.MinValue;
                            i16ObjectType = System.Int16.MinValue;
                            i16IoCommand = System.Int16.MinValue;
                            i32Index = System.Int32.MinValue;
                            i32NumberOf = System.Int32.MinValue;

                            if (!GetValue(out i16Short, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                return ErrorResponse.CommunicationFault;
                            }
                            // A nonzero status here ends the whole read with a communication fault
                            // instead of marking just this item, unlike the other status checks.
                            if (i16Short != 0) return ErrorResponse.CommunicationFault;

                            if (!GetValue(out i32ObjectTag, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                return ErrorResponse.CommunicationFault;
                            } 
                            if (!GetValue(out i16ObjectType, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                return ErrorResponse.CommunicationFault;
                            }
                            if (!GetValue(out i16IoCommand, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                return ErrorResponse.CommunicationFault;
                            }
                            if (!GetValue(out i32Index, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                return ErrorResponse.CommunicationFault;
                            } 
                            if (!GetValue(out i32NumberOf, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                return ErrorResponse.CommunicationFault;
                            }
                            // The fields are packed into an int array in the order they were read;
                            // the two 16-bit fields are widened to int.
                            int[] i32aryObjectInfo = new int[5];
                            i32aryObjectInfo[0] = i32ObjectTag;
                            i32aryObjectInfo[1] = i16ObjectType;
                            i32aryObjectInfo[2] = i16IoCommand;
                            i32aryObjectInfo[3] = i32Index;
                            i32aryObjectInfo[4] = i32NumberOf;
                            Items[k].aryVariantReadWriteData = new Item.VariantData[1];
                            Items[k].aryVariantReadWriteData[0] = new Item.VariantData();
                            Items[k].aryVariantReadWriteData[0].i32ary = i32aryObjectInfo;
                            Items[k].SetFlags(true, 0);
                            break;
                        // The message queue reply is a status, an entry count, then that many
                        // entries, each with its own status and fields.
                        case Item.eItemTypes.getmessagequeue:
                            Int16 i16Return;
                            if (!GetValue(out i16Return, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                return ErrorResponse.CommunicationFault;
                            }
                            // A nonzero top-level status stops the whole read, because the rest of
                            // the reply cannot be parsed.
                            if (i16Return != 0)
                            {
                                LogErrorInformation("Controller responded with an invalid result code.");
                                return ErrorResponse.CommunicationFault;
                            }
                                    
                            Int32 i32HowMuchWasFound;
                            if (!GetValue(out i32HowMuchWasFound, eReceiveCountedMode.StripSize))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                return ErrorResponse.CommunicationFault;
                            }
                            // The count must be 0 to 1000, matching the cap on the request; 0
                            // yields an empty entry array, which is still stored as a success.
                            if ((i32HowMuchWasFound < 0) || (i32HowMuchWasFound > 1000))
                            {
                                LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                return ErrorResponse.CommunicationFault;
                            }
                            // The array is sized from the controller's count, which is safe to
                            // allocate because of the range check just above.
                            MessageEntry[] aryMessageEntries = new MessageEntry[i32HowMuchWasFound];
                            for (int i = 0; i < aryMessageEntries.Length; i++)
                            {
                                aryMessageEntries[i] = new MessageEntry();
                                // Each entry has its own status; a nonzero status stops the whole
                                // read and discards the entries already parsed.
                                if (!this.GetValue(out i16Return, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                if (i16Return != 0) // Result code
                                {
                                    return ErrorResponse.CommunicationFault;
                                }
                                Byte[] ab2;
                                // Date and time are fixed 8-byte ASCII fields, read one after the
                                // other.
                                if (!GetValue(out ab2, 8, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                aryMessageEntries[i].sDate = AsciiEncoding.GetString(ab2);
                                if (!GetValue(out ab2, 8, eReceiveCountedMode.StripSize))
                                {
                                    return ErrorResponse.CommunicationFault;
                                }
                                aryMessageEntries[i].sTime = AsciiEncoding.GetString(ab2);
                                // Each numeric field is read with the GetValue overload that
                                // matches the MessageEntry field's type, in the fixed order
                                // severity, block id, line number, error code, I/O command and
                                // subcommand.
                                if (!GetValue(out aryMessageEntries[i].i32Severity, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                if (!GetValue(out aryMessageEntries[i].i32BlockId, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                if (!GetValue(out aryMessageEntries[i].i32LineNumber, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                if (!GetValue(out aryMessageEntries[i].i16ErrorCode, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                if (!GetValue(out aryMessageEntries[i].i16IoCommand, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                if (!GetValue(out aryMessageEntries[i].i16SubCommand, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                // Each of the three strings that follow is sent as a 16-bit length
                                // and then that many bytes; the order is task name, object name or
                                // message, then subroutine name.
                                Int16 i16StringLength;
                                if (!GetValue(out i16StringLength, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                // The same length variable and byte buffer are reused for all
                                // three strings, so each length must be read right before its
                                // bytes.
                                if (!GetValue(out ab2, (int)i16StringLength, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                aryMessageEntries[i].sTaskName = AsciiEncoding.GetString(ab2);
                                if (!GetValue(out i16StringLength, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                if (!GetValue(out ab2, (int)i16StringLength, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                aryMessageEntries[i].sObjectNameOrMessage = AsciiEncoding.GetString(ab2);
                                if (!GetValue(out i16StringLength, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                if (!GetValue(out ab2, (int)i16StringLength, eReceiveCountedMode.StripSize))
                                {
                                    LogErrorInformation("ReadSingleItems(); " + Items[k].GetItemType().ToString() + " experienced a timeout or socket error.");
                                    return ErrorResponse.CommunicationFault;
                                }
                                aryMessageEntries[i].sSubroutineName = AsciiEncoding.GetString(ab2);
                            }
                            // The parsed entries are stored as a message array in the item's
                            // msgary slot.
                            Items[k].aryVariantReadWriteData = new Item.VariantData[1];
                            Items[k].aryVariantReadWriteData[0] = new Item.VariantData();
                            Items[k].aryVariantReadWriteData[0].msgary = aryMessageEntries;
                            Items[k].SetFlags(true, 0);
                            break;
                    }
                }
            }
            // Reached only when every item in the range was sent and its reply parsed; individual
            // items may still be marked unsuccessful.
            return ErrorResponse.Success;
        }

        /// <summary>
        /// Asks the controller to set its clock from the PC's local time. The item carries only its
        /// type, and WriteSingleItems builds and sends the request.
        /// </summary>
        public ErrorResponse WriteControllerDateTimeUsingPcLocalTime()
        {
            lock (objLock)
            {
                Item[] aryItems = NewItemList(1);
                // Reset clears the item before the type is set, so no tag or arguments from
                // earlier use remain.
                aryItems[0].Reset();
                aryItems[0].eType = Item.eItemTypes.writedatetimefromlocalpctime;
                Int32 i32Check;
                // The range 0 to 1 covers the single item; the i32Check output is not used here.
                ErrorResponse error = WriteSingleItems(aryItems, 0, 1, out i32Check);
                // Any failure from WriteSingleItems is reported as CommunicationFault, the same
                // mapping ReadItem uses.
                if (error != ErrorResponse.Success)
                {
                    return ErrorResponse.CommunicationFault;
                }
                // The item's own flag separates a rejected command (ItemFault) from a completed
                // one.
                if (aryItems[0].bSuccess)
                {
                    return ErrorResponse.Success;
                }
                return ErrorResponse.ItemFault;
            }
        }

        /// <summary>
        /// Sends a stop-strategy command using the same one-item write flow as the date and time
        /// write; only the item type differs.
        /// </summary>
        public ErrorResponse WriteStopControllerStrategy()
        {
            lock (objLock)
            {
                Item[] aryItems = NewItemList(1);
                aryItems[0].Reset();
                aryItems[0].eType = Item.eItemTypes.stopstrategy;
                Int32 i32Check;
                ErrorResponse error = WriteSingleItems(aryItems, 0, 1, out i32Check);
                if (error != ErrorResponse.Success)
                {
                    return ErrorResponse.CommunicationFault;
                }
                if (aryItems[0].bSuccess)
                {
                    return ErrorResponse.Success;
                }
                return ErrorResponse.ItemFault;
            }
        }

        /// <summary>
        /// Sends a start-strategy command through the same one-item write flow, with the same error
        /// mapping as the stop command.
        /// </summary>
        public ErrorResponse WriteStartControllerStrategy()
        {
            lock (objLock)
            {
                Item[] aryItems = NewItemList(1);
                aryItems[0].Reset();
                aryItems[0].eType = Item.eItemTypes.startstrategy;
                Int32 i32Check;
                ErrorResponse error = WriteSingleItems(aryItems, 0, 1, out i32Check);
                if (error != ErrorResponse.Success)
                {
                    return ErrorResponse.CommunicationFault;
                }
                if (aryItems[0].bSuccess)
                {
                    return ErrorResponse.Success;
                }
                return ErrorResponse.ItemFault;
            }
        }
    }
}
