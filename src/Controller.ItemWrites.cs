using System;
using System.Text;
using System.Net.Sockets;

namespace Pelsarix.Controller
{
    public partial class Controller : IDisposable
    {
        #region User Accessible Functions

        /// <summary>
        /// SERVICE CALL
        /// Writes variable items (registers, and tags) to an connected device that use these caller requested datatypes.
        /// </summary>
        /// <param name="aryItems">The array of items in any data type to write to the connected device.</param>
        /// <param name="i32ItemListStartIndex">The start index into the aryItems array of items</param>
        /// <param name="i32NumberOfItemsToWrite">The total number of items to write.</param>
        /// <param name="i32CompletedIndex">The index of the item being serviced, advanced past each item that was processed.</param>
        /// <returns>ErrorResponse.Success on list completion; else the error, with the progress held in the i32CompletedIndex value.</returns>
        internal ErrorResponse WriteSingleItems(Item[] aryItems, int i32ItemListStartIndex, int i32NumberOfItemsToWrite, out int i32CompletedIndex)
        {
            // initialize the output value as inactive index
            i32CompletedIndex = System.Int32.MinValue;

            // ensure that the passed item list is not null
            if (aryItems == null)
            {
                // log error information
                LogErrorInformation("Item list submitted is null.");

                // return invalid argument 
                return ErrorResponse.ArgumentFault;
            }

            // lock the program so only one thing talks on the driver at a time
            lock (objLock)
            {
                // if the passed array index and maxium number of
                // items would produce an access out of bounds
                if ((aryItems.Length) < (i32ItemListStartIndex + i32NumberOfItemsToWrite))
                {
                    // log information
                    LogErrorInformation("WriteSingleItems(); Invalid list length is " + (aryItems.Length).ToString() + " list start index" + i32ItemListStartIndex.ToString() + " i32NumberOfItemsToWrite " + i32NumberOfItemsToWrite.ToString());

                    // display error message
                    return ErrorResponse.ArgumentFault;
                }

                // clear the item error flags in the list of items to be serviced
                for (int i32EachItemIndex = 0; i32EachItemIndex < i32NumberOfItemsToWrite; i32EachItemIndex++)
                {
                    // flag the item as not transfered yet
                    aryItems[i32EachItemIndex + i32ItemListStartIndex].SetFlags(false, 0);
                }

                // set the starting index
                int i32IndexAccess = i32ItemListStartIndex;

                // set the output param with the current progress value
                i32CompletedIndex = i32ItemListStartIndex;


                // run until finished
                for (int i32EachItemIndex = 0; i32EachItemIndex < i32NumberOfItemsToWrite; i32EachItemIndex++)
                {
                    // clear the response buffer to ensure a null response buffer
                    ResetResponseBuffer();

                    // service the write by type
                    switch (aryItems[i32IndexAccess].GetItemType())
                    {
                        //------------------------------------------------- POWER UP CLEAR ------------------------------------------------------//
                        case Item.eItemTypes.powerupclear:
                            {
                                // compose the command
                                string sCommand;

                                // run a write, with error checking
                                try
                                {
                                    // clear the command buffer
                                    ResetCommandBuffer();

                                    // compose the command
                                    sCommand = "A";

                                    // append the command to the command buffer
                                    AppendStringToCommand(sCommand);

                                    // append a new line to the command
                                    AppendCRToCommand();

                                    // transmit the command to the controller
                                    TransmitCommand();
                                }
                                    // if the command failed
                                catch (System.Exception)
                                {
                                    // The exception text is dropped and nothing is logged; the
                                    // item keeps the not-transferred flag set before the loop.
                                    // On this return i32CompletedIndex still holds the index of
                                    // the failing item, so the caller can resume from it.
                                    return ErrorResponse.CommunicationFault;
                                }

                                // read back the response
                                short i16Strip;

                                // if no read could be done
                                if (GetValue(out i16Strip, eReceiveCountedMode.StripSize) == false)
                                {
                                    // copy the error details into the colelction list buffer
                                    LogErrorInformation("WriteSingleItems(); " + aryItems[i32IndexAccess].eType.ToString() + " socket fault or communication timeout");

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }

                                // if the controller reported a error declare a error 
                                if (i16Strip != 0)
                                {
                                    // flag the value as fault and add the strip value
                                    aryItems[i32IndexAccess].SetFlags(false, -i16Strip);
                                }
                                else // no strip errors
                                {
                                    // flag the value as success, copy the value into the buffers
                                    aryItems[i32IndexAccess].SetFlags(true, 0);
                                }

                                // A nonzero strip here only marks the item with the negated strip
                                // and does not stop the list; the loop goes on to the next item.
                                break;

                            }

                        //------------------------------------------------- WRITE SINGLE INTEGER ------------------------------------------------------//
                        case Item.eItemTypes.integer32:
                        // Plain and p variants share one path; only element 0 of the variant data
                        // is sent, formatted with globalControllerNumberFormat.
                        case Item.eItemTypes.pinteger32:
                            {
                                // compose the command
                                string sCommand;

                                // run a write, with error checking
                                try
                                {
                                    // clear the command buffer
                                    ResetCommandBuffer();

                                    // compose the command
                                    sCommand = aryItems[i32IndexAccess].aryVariantReadWriteData[0].i32.ToString(globalControllerNumberFormat) + " " + aryItems[i32IndexAccess].GetTag() + " @!";

                                    // append the command to the command buffer
                                    AppendStringToCommand(sCommand);

                                    // append a new line to the command
                                    AppendCRToCommand();

                                    // transmit the command to the controller
                                    TransmitCommand();
                                }
                                    // if the command failed
                                catch (System.Exception)
                                {
                                    return ErrorResponse.CommunicationFault;
                                }

                                // read back the response
                                short i16Strip;

                                // if no read could be done
                                if (GetValue(out i16Strip, eReceiveCountedMode.StripSize) == false)
                                {
                                    // copy the error details into the colelction list buffer
                                    LogErrorInformation("WriteSingleItems(); " + aryItems[i32IndexAccess].eType.ToString() + " socket fault or communication timeout");

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }

                                // if the controller reported a error declare a error 
                                if (i16Strip != 0)
                                {
                                    // flag the value as fault and add the strip value
                                    aryItems[i32IndexAccess].SetFlags(false, -i16Strip);

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }
                                else // no strip errors
                                {
                                    // flag the value as success, copy the value into the buffers
                                    aryItems[i32IndexAccess].SetFlags(true, 0);
                                }

                                // Leaving the switch falls through to the index advance at the
                                // bottom of the loop.
                                break;

                            }



                        //------------------------------------------------- WRITE SINGLE FLOAT32 ------------------------------------------------------//
                        case Item.eItemTypes.float32:
                        // The "e" format sends the value in exponential notation with six
                        // decimals, so 1.5f is sent as "1.500000e+000".
                        case Item.eItemTypes.pfloat32:
                            {

                                // compose the command
                                string sCommand;

                                // run a write, with error checking
                                try
                                {
                                    // clear the command buffer
                                    ResetCommandBuffer();

                                    // compose the command
                                    sCommand = aryItems[i32IndexAccess].aryVariantReadWriteData[0].f32.ToString("e",globalControllerNumberFormat) + " " + aryItems[i32IndexAccess].GetTag() + " @!";

                                    // append the command to the command buffer
                                    AppendStringToCommand(sCommand);

                                    // append a new line to the command
                                    AppendCRToCommand();

                                    // transmit the command to the controller
                                    TransmitCommand();
                                }
                                    // if the command failed
                                catch (System.Exception)
                                {
                                    return ErrorResponse.CommunicationFault;
                                }

                                // read back the response
                                short i16Strip;

                                // if no read could be done
                                if (GetValue(out i16Strip, eReceiveCountedMode.StripSize) == false)
                                {
                                    // copy the error details into the colelction list buffer
                                    LogErrorInformation("WriteSingleItems(); " + aryItems[i32IndexAccess].eType.ToString() + " socket fault or communication timeout");

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }

                                // if the controller reported a error declare a error 
                                if (i16Strip != 0)
                                {
                                    // flag the value as fault and add the strip value
                                    aryItems[i32IndexAccess].SetFlags(false, -i16Strip);

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }
                                else // no strip errors
                                {
                                    // flag the value as success, copy the value into the buffers
                                    aryItems[i32IndexAccess].SetFlags(true, 0);
                                }


                                // Reaching here means the item was flagged successful.
                                break;

                            }



                        //------------------------------------------------- WRITE SINGLE INT64 ------------------------------------------------------//
                        case Item.eItemTypes.integer64:
                        // ".." follows the digits with no space, so 42 is sent as "42.. TAG @!".
                        case Item.eItemTypes.pinteger64:
                            {
                                // compose the command
                                string sCommand;

                                // run a write, with error checking
                                try
                                {
                                    // clear the command buffer
                                    ResetCommandBuffer();

                                    // compose the command
                                    sCommand = aryItems[i32IndexAccess].aryVariantReadWriteData[0].i64.ToString(globalControllerNumberFormat) + ".. " + aryItems[i32IndexAccess].GetTag() + " @!";

                                    // append the command to the command buffer
                                    AppendStringToCommand(sCommand);

                                    // append a new line to the command
                                    AppendCRToCommand();

                                    // transmit the command to the controller
                                    TransmitCommand();
                                }
                                    // if the command failed
                                catch (System.Exception)
                                {
                                    return ErrorResponse.CommunicationFault;
                                }

                                // read back the response
                                short i16Strip;

                                // if no read could be done
                                if (GetValue(out i16Strip, eReceiveCountedMode.StripSize) == false)
                                {
                                    // copy the error details into the colelction list buffer
                                    LogErrorInformation("WriteSingleItems(); " + aryItems[i32IndexAccess].eType.ToString() + " socket fault or communication timeout");

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }

                                // if the controller reported a error declare a error 
                                if (i16Strip != 0)
                                {
                                    // flag the value as fault and add the strip value
                                    aryItems[i32IndexAccess].SetFlags(false, -i16Strip);

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }
                                else // no strip errors
                                {
                                    // flag the value as success, copy the value into the buffers
                                    aryItems[i32IndexAccess].SetFlags(true, 0);
                                }


                                // Reaching here means the item was flagged successful.
                                break;

                            }

                        //------------------------------------------------- WRITE SINGLE TIMER ------------------------------------------------------//
                        case Item.eItemTypes.uptimer:
                        // All four timer variants send the float value in "e" format; only the
                        // suffix after the tag differs from the float case.
                        case Item.eItemTypes.puptimer:
                        // Up and down timers are not told apart in the command text.
                        case Item.eItemTypes.downtimer:
                        // A strip error stops the list, as for the numeric cases.
                        case Item.eItemTypes.pdowntimer:
                            {
                                // compose the command
                                string sCommand;

                                // run a write, with error checking
                                try
                                {
                                    // clear the command buffer
                                    ResetCommandBuffer();

                                    // compose the command
                                    sCommand = aryItems[i32IndexAccess].aryVariantReadWriteData[0].f32.ToString("e",globalControllerNumberFormat) + " " + aryItems[i32IndexAccess].GetTag() + " F@!T";

                                    // append the command to the command buffer
                                    AppendStringToCommand(sCommand);

                                    // append a new line to the command
                                    AppendCRToCommand();

                                    // transmit the command to the controller
                                    TransmitCommand();
                                }
                                    // if the command failed
                                catch (System.Exception)
                                {
                                    return ErrorResponse.CommunicationFault;
                                }

                                // read back the response
                                short i16Strip;

                                // if no read could be done
                                if (GetValue(out i16Strip, eReceiveCountedMode.StripSize) == false)
                                {
                                    // copy the error details into the colelction list buffer
                                    LogErrorInformation("WriteSingleItems(); " + aryItems[i32IndexAccess].eType.ToString() + " socket fault or communication timeout");

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }

                                // if the controller reported a error declare a error 
                                if (i16Strip != 0)
                                {
                                    // flag the value as fault and add the strip value
                                    aryItems[i32IndexAccess].SetFlags(false, -i16Strip);

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }
                                else // no strip errors
                                {
                                    // flag the value as success, copy the value into the buffers
                                    aryItems[i32IndexAccess].SetFlags(true, 0);
                                }


                                // Reaching here means the item was flagged successful.
                                break;

                            }


                        //------------------------------------------------- WRITE SINGLE STRING ------------------------------------------------------//
                        case Item.eItemTypes.stringvariable:
                        // The string is sent as a 4-byte length followed by the raw bytes, after a
                        // text line that ends in a carriage return.
                        case Item.eItemTypes.pstringvariable:
                            {
                                // compose the command
                                byte[] abyBuffer;
                                // Write position in abyLength; Endian.FromValue advances it.
                                int i32BufferIndex;
                                // Holds the 4-byte length prefix.
                                byte[] abyLength;


                                // compose the command
                                string sCommand;

                                // run a write, with error checking
                                try
                                {
                                    // ASCIIEncoding replaces each character outside 0-127 with
                                    // '?', so the byte count always equals the character count.
                                    System.Text.ASCIIEncoding oTEncoding = new System.Text.ASCIIEncoding();
                                    // clear the command buffer
                                    ResetCommandBuffer();

                                    // convert the string to ascii 
                                    abyBuffer = oTEncoding.GetBytes(aryItems[i32IndexAccess].aryVariantReadWriteData[0].s);

                                    // and get its length
                                    int i32Length = abyBuffer.Length;

                                    // set the buffer index
                                    i32BufferIndex = 0;

                                    // get the length of the string
                                    abyLength = new byte[4];
                                    // The length goes out in Reverse order relative to Internal;
                                    // the controller reads exactly this many bytes after it.
                                    Endian.FromValue(i32Length, Endian.eByteOrdering.Internal, Endian.eByteOrdering.Reverse, ref abyLength, ref i32BufferIndex);

                                    // compose the command
                                    sCommand = aryItems[i32IndexAccess].GetTag() + " $#IN" + "\r";

                                    // append the command to the command buffer
                                    AppendStringToCommand(sCommand);

                                    // append the string length to the command
                                    AppendBytesToCommand(abyLength, 4);

                                    // append the string data to the command
                                    AppendBytesToCommand(abyBuffer, abyBuffer.Length);

                                    // transmit the command to the controller
                                    TransmitCommand();
                                }
                                // if the command failed
                                catch (System.Exception)
                                {
                                    return ErrorResponse.CommunicationFault;
                                }

                                // read back the response
                                short i16Strip;

                                // if no read could be done
                                if (GetValue(out i16Strip, eReceiveCountedMode.StripSize) == false)
                                {
                                    // copy the error details into the colelction list buffer
                                    LogErrorInformation("WriteSingleItems(); " + aryItems[i32IndexAccess].eType.ToString() + " socket fault or communication timeout");

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }

                                // if the controller reported a error declare a error 
                                if (i16Strip != 0)
                                {
                                    // flag the value as fault and add the strip value
                                    aryItems[i32IndexAccess].SetFlags(false, -i16Strip);

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }
                                else // no strip errors
                                {
                                    // flag the value as success, copy the value into the buffers
                                    aryItems[i32IndexAccess].SetFlags(true, 0);
                                }


                                // Reaching here means the item was flagged successful.
                                break;
                            }


                        //------------------------------------------------- WRITE SINGLE INT32 TABLE ------------------------------------------------------//
                        case Item.eItemTypes.integer32table:
                        // Tables are written in batches, so a long table takes several round
                        // trips.
                        case Item.eItemTypes.pinteger32table:
                            {
                                // Any exception in a batch, including an index past the end of
                                // i32ary, is reported as CommunicationFault.
                                try // write variable variant arrays, with error reporting
                                {
                                    // setup to write until empty
                                    int i32StartIndex = aryItems[i32IndexAccess].i32ControllerStartIndex;
                                    // i32Elements sets how many values are sent; i32ary must hold
                                    // at least that many, or the read past its end throws.
                                    int i32Objects = aryItems[i32IndexAccess].i32Elements;
                                    // A count of zero or less sends nothing and still flags the
                                    // item successful.
                                    int i32Count = i32Objects;

                                    // start with the first element in the data
                                    int i32DataArrayIndex = 0;

                                    // loop through all indexes
                                    while (i32Count > 0)
                                    {
                                        // clear the command buffer
                                        ResetCommandBuffer();

                                        // calculate the buffer size with slop for the padding
                                        int i32BufferSpace = (byaryCommand.Length - i32WriteBufferPadding);

                                        // can won't ever request more than this value in a read
                                        if (i32BufferSpace > 1000)
                                            i32BufferSpace = 1000;

                                        // calculate how long the buffer is in elements fit in buffer due to width of the object
                                        int i32MaxElements = i32BufferSpace / 4;

                                        // find out how many object to read this iteration
                                        int i32GetCount = (i32Count);

                                        // if this is more than in the buffer use the buffer finit as the reading limit
                                        if (i32GetCount > i32MaxElements)
                                            i32GetCount = i32MaxElements;

                                        // compose the index range ending string command
                                        string sIndexRange = (i32StartIndex + i32GetCount).ToString(globalControllerNumberFormat) + " " + i32StartIndex.ToString(globalControllerNumberFormat) + " " + aryItems[i32IndexAccess].GetTag() + " TRange!";

                                        // issue the command
                                        AppendStringToCommand(sIndexRange);

                                        // and terminate the command
                                        AppendCRToCommand();

                                        // write up to the buffer count or the until the elements are all perfomred
                                        for (int i32EachIndex = 0; i32EachIndex < i32GetCount; i32EachIndex++)
                                        {
                                            // write the specific item

                                            // convert the integer into a series of bytes
                                            byte[] abyTempbuffer;
                                            // Reset to 0 for every element, since each value gets
                                            // its own 4-byte buffer.
                                            int i32BufferIndex;

                                            // set the buffer index
                                            i32BufferIndex = 0;

                                            // convert a long
                                            abyTempbuffer = new byte[4];

                                            // convert the variable
                                            Endian.FromValue(aryItems[i32IndexAccess].aryVariantReadWriteData[0].i32ary[i32DataArrayIndex++], Endian.eByteOrdering.Internal, Endian.eByteOrdering.Reverse, ref abyTempbuffer, ref i32BufferIndex);

                                            // append the curent byte into the buffer
                                            AppendBytesToCommand(abyTempbuffer, 4);

                                        }

                                        // terminate the command
                                        AppendCRToCommand();

                                        // write the table data
                                        TransmitCommand();

                                        // read back the response
                                        short i16Strip;

                                        // if no read could be done
                                        if (GetValue(out i16Strip, eReceiveCountedMode.StripSize) == false)
                                        {
                                            // copy the error details into the colelction list buffer
                                            LogErrorInformation("WriteSingleItems(); " + aryItems[i32IndexAccess].eType.ToString() + " socket fault or communication timeout");

                                            // we had an error
                                            return ErrorResponse.CommunicationFault;
                                        }

                                        // if the controller reported a error declare a error 
                                        if (i16Strip != 0)
                                        {
                                            // flag the value as fault and add the strip value
                                            aryItems[i32IndexAccess].SetFlags(false, -i16Strip);

                                            // we had an error
                                            return ErrorResponse.CommunicationFault;
                                        }

                                        // knock down the object count by the number to be transfered this read
                                        i32Count -= i32GetCount;

                                        // calculate the start offset the next batch 
                                        i32StartIndex += i32GetCount;


                                    }
                                }
                                catch (System.Exception) // table write error so tell the world
                                {
                                    // Batches sent before the failure stay written on the
                                    // controller even though the item reports failure.
                                    // i32CompletedIndex still points at this table item.
                                    return ErrorResponse.CommunicationFault;
                                }

                                // serviced so flag success
                                aryItems[i32IndexAccess].SetFlags(true, 0);
                            }
                            // Success is flagged only after every batch returned a zero strip.
                            break;


                        //------------------------------------------------- WRITE TABLE FLOAT32 TABLE ------------------------------------------------------//
                        case Item.eItemTypes.float32table:
                        // Same batching as the int32 table; a batch holds at most 1000 / 4 = 250
                        // values, so 600 values go as 250, 250 and 100, with ranges "250 0", "500
                        // 250" and "600 500".
                        case Item.eItemTypes.pfloat32table:
                            {
                                // Any exception in a batch is reported as CommunicationFault.
                                try // write variable variant arrays, with error reporting
                                {
                                    // setup to write until empty
                                    int i32StartIndex = aryItems[i32IndexAccess].i32ControllerStartIndex;
                                    // i32Elements sets how many values are sent; f32ary must hold
                                    // at least that many.
                                    int i32Objects = aryItems[i32IndexAccess].i32Elements;
                                    // A count of zero or less sends nothing and still flags
                                    // success.
                                    int i32Count = i32Objects;

                                    // start with the first element in the data
                                    int i32DataArrayIndex = 0;

                                    // loop through all indexes
                                    while (i32Count > 0)
                                    {
                                        // clear the command buffer
                                        ResetCommandBuffer();

                                        // calculate the buffer size with slop for the padding
                                        int i32BufferSpace = (byaryCommand.Length - i32WriteBufferPadding);

                                        // can won't ever request more than this value in a read
                                        if (i32BufferSpace > 1000)
                                            i32BufferSpace = 1000;

                                        // calculate how long the buffer is in elements fit in buffer due to width of the object
                                        int i32MaxElements = i32BufferSpace / 4;

                                        // find out how many object to read this iteration
                                        int i32GetCount = (i32Count);

                                        // if this is more than in the buffer use the buffer finit as the reading limit
                                        if (i32GetCount > i32MaxElements)
                                            i32GetCount = i32MaxElements;

                                        // compose the index range ending string command
                                        string sIndexRange = (i32StartIndex + i32GetCount).ToString(globalControllerNumberFormat) + " " + i32StartIndex.ToString(globalControllerNumberFormat) + " " + aryItems[i32IndexAccess].GetTag() + " TRange!";

                                        // issue the command
                                        AppendStringToCommand(sIndexRange);

                                        // and terminate the command
                                        AppendCRToCommand();

                                        // write up to the buffer count or the until the elements are all perfomred
                                        for (int i32EachIndex = 0; i32EachIndex < i32GetCount; i32EachIndex++)
                                        {
                                            // write the specific item
                                            // convert the single into a series of bytes

                                            byte[] tempbuffer;
                                            // Reset for every element, since each value gets its
                                            // own buffer.
                                            int i32BufferIndex;

                                            // set the buffer index
                                            i32BufferIndex = 0;

                                            // convert a long
                                            tempbuffer = new byte[4];

                                            // convert the variable
                                            Endian.FromValue(aryItems[i32IndexAccess].aryVariantReadWriteData[0].f32ary[i32DataArrayIndex++], Endian.eByteOrdering.Internal, Endian.eByteOrdering.Reverse, ref tempbuffer, ref i32BufferIndex);

                                            // append the curent byte into the buffer
                                            AppendBytesToCommand(tempbuffer, 4);

                                        }

                                        // terminate the command
                                        AppendCRToCommand();

                                        // write the table data
                                        TransmitCommand();

                                        // read back the response
                                        short i16Strip;

                                        // if no read could be done
                                        if (GetValue(out i16Strip, eReceiveCountedMode.StripSize) == false)
                                        {
                                            // copy the error details into the colelction list buffer
                                            LogErrorInformation("WriteSingleItems(); " + aryItems[i32IndexAccess].eType.ToString() + " socket fault or communication timeout");

                                            // we had an error
                                            return ErrorResponse.CommunicationFault;
                                        }

                                        // if the controller reported a error declare a error 
                                        if (i16Strip != 0)
                                        {
                                            // flag the value as fault and add the strip value
                                            aryItems[i32IndexAccess].SetFlags(false, -i16Strip);

                                            // we had an error
                                            return ErrorResponse.CommunicationFault;
                                        }

                                        // knock down the object count by the number to be transfered this read
                                        i32Count -= i32GetCount;

                                        // calculate the start offset the next batch 
                                        i32StartIndex += i32GetCount;
                                    }
                                }
                                    // table write error so tell the world
                                catch (System.Exception)
                                {
                                    // Batches sent before the failure stay written on the
                                    // controller.
                                    // i32CompletedIndex still points at this table item.
                                    return ErrorResponse.CommunicationFault;
                                }

                                // serviced so flag success
                                aryItems[i32IndexAccess].SetFlags(true, 0);
                            }
                            // Success is flagged only after every batch returned a zero strip.
                            break;


                        //------------------------------------------------- WRITE TABLE INT64 TABLE ------------------------------------------------------//
                        case Item.eItemTypes.integer64table:
                        // Values are 8 bytes here, so a batch holds at most 1000 / 8 = 125 values;
                        // 300 values go as 125, 125 and 50.
                        case Item.eItemTypes.pinteger64table:
                            {
                                // Any exception in a batch is reported as CommunicationFault.
                                try // write variable variant arrays, with error reporting
                                {
                                    // setup to write until empty
                                    int i32StartIndex = aryItems[i32IndexAccess].i32ControllerStartIndex;
                                    // i32Elements sets how many values are sent; i64ary must hold
                                    // at least that many.
                                    int i32Objects = aryItems[i32IndexAccess].i32Elements;
                                    // A count of zero or less sends nothing and still flags
                                    // success.
                                    int i32Count = i32Objects;

                                    // start with the first element in the data
                                    int i32DataArrayIndex = 0;

                                    // loop through all indexes
                                    while (i32Count > 0)
                                    {
                                        // clear the command buffer
                                        ResetCommandBuffer();

                                        // calculate the buffer size with slop for the padding
                                        int i32BufferSpace = (byaryCommand.Length - i32WriteBufferPadding);

                                        // can won't ever request more than this value in a read
                                        if (i32BufferSpace > 1000)
                                            i32BufferSpace = 1000;

                                        // calculate how long the buffer is in elements fit in buffer due to width of the object
                                        int i32MaxElements = i32BufferSpace / 8;

                                        // find out how many object to read this iteration
                                        int i32GetCount = (i32Count);

                                        // if this is more than in the buffer use the buffer finit as the reading limit
                                        if (i32GetCount > i32MaxElements)
                                            i32GetCount = i32MaxElements;

                                        // compose the index range ending string command
                                        string sIndexRange = (i32StartIndex + i32GetCount).ToString(globalControllerNumberFormat) + " " + i32StartIndex.ToString(globalControllerNumberFormat) + " " + aryItems[i32IndexAccess].sTag + " TRange!";

                                        // issue the command
                                        AppendStringToCommand(sIndexRange);

                                        // and terminate the command
                                        AppendCRToCommand();

                                        // write up to the buffer count or the until the elements are all perfomred
                                        for (int i32EachIndex = 0; i32EachIndex < i32GetCount; i32EachIndex++)
                                        {
                                            // write the specific item

                                            // convert the integer into a series of bytes
                                            byte[] abyTempbuffer;
                                            // Reset for every element, since each value gets its
                                            // own 8-byte buffer.
                                            int i32BufferIndex;

                                            // set the buffer index
                                            i32BufferIndex = 0;

                                            // convert a long
                                            abyTempbuffer = new byte[8];

                                            // convert the variable
                                            Endian.FromValue(aryItems[i32IndexAccess].aryVariantReadWriteData[0].i64ary[i32DataArrayIndex++], Endian.eByteOrdering.Internal, Endian.eByteOrdering.Reverse, ref abyTempbuffer, ref i32BufferIndex);

                                            // append the curent byte into the buffer
                                            AppendBytesToCommand(abyTempbuffer, 8);

                                        }

                                        // terminate the command
                                        AppendCRToCommand();

                                        // write the table data
                                        TransmitCommand();

                                        // read back the response
                                        short i16Strip;

                                        // if no read could be done
                                        if (GetValue(out i16Strip, eReceiveCountedMode.StripSize) == false)
                                        {
                                            // copy the error details into the colelction list buffer
                                            LogErrorInformation("WriteSingleItems(); " + aryItems[i32IndexAccess].eType.ToString() + " socket fault or communication timeout");

                                            // we had an error
                                            return ErrorResponse.CommunicationFault;
                                        }

                                        // if the controller reported a error declare a error 
                                        if (i16Strip != 0)
                                        {
                                            // flag the value as fault and add the strip value
                                            aryItems[i32IndexAccess].SetFlags(false, -i16Strip);

                                            // we had an error
                                            return ErrorResponse.CommunicationFault;
                                        }

                                        // knock down the object count by the number to be transfered this read
                                        i32Count -= i32GetCount;

                                        // calculate the start offset the next batch 
                                        i32StartIndex += i32GetCount;

                                    }
                                }
                                    // table write error so tell the world
                                catch (System.Exception)
                                {
                                    // Batches sent before the failure stay written on the
                                    // controller.
                                    // i32CompletedIndex still points at this table item.
                                    return ErrorResponse.CommunicationFault;
                                }

                                // serviced so flag success
                                aryItems[i32IndexAccess].SetFlags(true, 0);
                            }
                            // Success is flagged only after every batch returned a zero strip.
                            break;


                        //------------------------------------------------- WRITE TABLE STRING TABLE ------------------------------------------------------//
                        case Item.eItemTypes.stringtable:
                        // String tables are not batched: each element is its own command and
                        // response, sent to table index start + element number.
                        case Item.eItemTypes.pstringtable:
                            {
                                // write the array one index at a time
                                try
                                {
                                    // make the ascii encoder
                                    System.Text.ASCIIEncoding oTEncoding = new System.Text.ASCIIEncoding();

                                    // get the tables index
                                    int i32Index = aryItems[i32IndexAccess].GetStartIndex();

                                    // the number of items to be written
                                    int i32Count = aryItems[i32IndexAccess].GetNumberofElements();

                                    // start with the first element in the data
                                    int i32DataArrayIndex = 0;

                                    // With start index 5, element 2 is written to index 7; the
                                    // data index advances in step with i32UserIndex.
                                    for (int i32UserIndex = 0; i32UserIndex < i32Count; i32UserIndex++)
                                    {
                                        // convert the string to a series bytes
                                        byte[] aby = oTEncoding.GetBytes(aryItems[i32IndexAccess].aryVariantReadWriteData[0].sary[i32DataArrayIndex++]);

                                        // and get its length
                                        int i32Length = aby.Length;

                                        // setup the length buffer
                                        int i32LengthBufferIndex = 0;

                                        // convert the variable
                                        byte[] abyStringLength = new byte[4];

                                        // convert the string length into bytes
                                        Endian.FromValue(i32Length, Endian.eByteOrdering.Internal, Endian.eByteOrdering.Reverse, ref abyStringLength, ref i32LengthBufferIndex);

                                        // clear the transfer buffer
                                        ResetCommandBuffer();

                                        // compose the command
                                        string sCommand = (i32Index + i32UserIndex).ToString(globalControllerNumberFormat) + " " + aryItems[i32IndexAccess].sTag + " $TABLE@ $#IN";

                                        // load the command into the buffer
                                        AppendStringToCommand(sCommand);

                                        // and close the command
                                        AppendCRToCommand();

                                        // append the length part of the TLW
                                        AppendBytesToCommand(abyStringLength, 4);

                                        // append the actual string element into the buffer
                                        AppendBytesToCommand(aby, aby.Length);

                                        // write the table data
                                        TransmitCommand();

                                        // read back the response
                                        short i16Strip;

                                        // if no read could be done
                                        if (GetValue(out i16Strip, eReceiveCountedMode.StripSize) == false)
                                        {
                                            // copy the error details into the colelction list buffer
                                            LogErrorInformation("WriteSingleItems(); " + aryItems[i32IndexAccess].eType.ToString() + " socket fault or communication timeout");

                                            // we had an error
                                            return ErrorResponse.CommunicationFault;
                                        }

                                        // if the controller reported a error declare a error 
                                        if (i16Strip != 0)
                                        {
                                            // flag the value as fault and add the strip value
                                            aryItems[i32IndexAccess].SetFlags(false, -i16Strip);

                                            // we had an error
                                            return ErrorResponse.CommunicationFault;
                                        }
                                    }
                                }
                                    // table write error so tell the world
                                catch (System.Exception)
                                {
                                    // Elements written before the failure stay written on the
                                    // controller.
                                    // i32CompletedIndex still points at this table item.
                                    return ErrorResponse.CommunicationFault;
                                }

                                // serviced so flag success
                                aryItems[i32IndexAccess].SetFlags(true, 0);

                                // Success is flagged only after every element returned a zero
                                // strip.
                                break;
                            }


                        //------------------------------------------------- WRITE CHART INSTRUCTIONS ------------------------------------------------------//
                        case Item.eItemTypes.startchart:
                        // All chart commands take their tag from sTag; the inner switch picks the
                        // word that follows it.
                        case Item.eItemTypes.pstartchart:
                        // Stop and p-stop share one command.
                        case Item.eItemTypes.stopchart:
                        // Plain and p variants send identical text.
                        case Item.eItemTypes.pstopchart:
                        // Suspend and p-suspend share one command.
                        case Item.eItemTypes.suspendchart:
                        // Plain and p variants send identical text.
                        case Item.eItemTypes.psuspendchart:
                        // Continue and p-continue share one command.
                        case Item.eItemTypes.continuechart:
                        // Plain and p variants send identical text.
                        case Item.eItemTypes.pcontinuechart:
                            {
                                // compose the command
                                string sCommand;

                                // run a write, with error checking
                                try
                                {
                                    // clear the command buffer
                                    ResetCommandBuffer();

                                    // This switch sees only the eight chart types the outer cases
                                    // admit.
                                    switch (aryItems[i32IndexAccess].eType)
                                    {
                                        // Start shares its command with p-start.
                                        case Item.eItemTypes.startchart:
                                        // The start command ends in DROP.
                                        case Item.eItemTypes.pstartchart:
                                            // Start, suspend and continue end in DROP; stop does
                                            // not.
                                            sCommand = aryItems[i32IndexAccess].sTag + " START.T DROP";
                                            // Leaves the inner switch with the command composed.
                                            break;

                                        // Stop shares its command with p-stop.
                                        case Item.eItemTypes.stopchart:
                                        // The stop command has no DROP.
                                        case Item.eItemTypes.pstopchart:
                                            // Unlike the other chart commands, no DROP is
                                            // appended.
                                            sCommand = aryItems[i32IndexAccess].sTag + " STOP.T";
                                            // Leaves the inner switch with the command composed.
                                            break;

                                        // Suspend shares its command with p-suspend.
                                        case Item.eItemTypes.suspendchart:
                                        // The suspend command ends in DROP.
                                        case Item.eItemTypes.psuspendchart:
                                            // Ends in DROP, like start and continue.
                                            sCommand = aryItems[i32IndexAccess].sTag + " SUSP.T DROP";
                                            // Leaves the inner switch with the command composed.
                                            break;

                                        // Continue shares its command with p-continue.
                                        case Item.eItemTypes.continuechart:
                                        // The continue command ends in DROP.
                                        case Item.eItemTypes.pcontinuechart:
                                            // Ends in DROP, like start and suspend.
                                            sCommand = aryItems[i32IndexAccess].sTag + " CONT.T DROP";
                                            // Leaves the inner switch with the command composed.
                                            break;

                                        // Only a type outside the eight chart cases gets here; it
                                        // returns without logging.
                                        default:
                                            // Nothing has been transmitted at this point.
                                            return ErrorResponse.ItemFault;
                                    }

                                    // append the command to the command buffer
                                    AppendStringToCommand(sCommand);

                                    // append a new line to the command
                                    AppendCRToCommand();

                                    // transmit the command to the controller
                                    TransmitCommand();
                                }
                                    // if the command failed
                                catch (System.Exception)
                                {
                                    // Nothing is logged for this fault.
                                    // i32CompletedIndex still points at this chart item.
                                    return ErrorResponse.CommunicationFault;
                                }

                                // read back the response
                                short i16Strip;

                                // if no read could be done
                                if (GetValue(out i16Strip, eReceiveCountedMode.StripSize) == false)
                                {
                                    // copy the error details into the colelction list buffer
                                    LogErrorInformation("WriteSingleItems(); " + aryItems[i32IndexAccess].eType.ToString() + " socket fault or communication timeout");

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }

                                // if the controller reported a error declare a error 
                                if (i16Strip != 0)
                                {
                                    // flag the value as fault and add the strip value
                                    aryItems[i32IndexAccess].SetFlags(false, -i16Strip);
                                }
                                else // no strip errors
                                {
                                    // flag the value as success, copy the value into the buffers
                                    aryItems[i32IndexAccess].SetFlags(true, 0);
                                }

                            }
                            // As with power up clear, a chart strip error only flags the item and
                            // the list continues.
                            break;


                        //------------------------------------------------- WRITE DATE AND TIME FROM LOCAL TIMER, INTERNAL SYSTEM TIME ------------------------------------------------------//
                        case Item.eItemTypes.writedatetimefromlocalpctime:
                            {
                                // get the PC time
                                DateTime oDateTime;
                                // Local time is read once before composing, so every field comes
                                // from the same instant.
                                oDateTime = DateTime.Now;
                                // compose the command
                                string sCommand;

                                // run a write, with error checking
                                try
                                {
                                    // clear the command buffer
                                    ResetCommandBuffer();

                                    // compose the command
                                    int i32Day = oDateTime.Day;
                                    // I!DAY takes the day of the month, and only the last two
                                    // digits of the year are sent.
                                    sCommand = oDateTime.Month.ToString(globalControllerNumberFormat) + " I!MTH " +
                                        i32Day.ToString(globalControllerNumberFormat) + " I!DAY " +
                                        (oDateTime.Year % 100).ToString(globalControllerNumberFormat) + " I!YRS " +
                                        oDateTime.Hour.ToString(globalControllerNumberFormat) + " I!HRS " +
                                        oDateTime.Minute.ToString(globalControllerNumberFormat) + " I!MTS " +
                                        oDateTime.Second.ToString(globalControllerNumberFormat) + " I!SEC";

                                    // append the command to the command buffer
                                    AppendStringToCommand(sCommand);

                                    // append a new line to the command
                                    AppendCRToCommand();

                                    // transmit the command to the controller
                                    TransmitCommand();
                                }
                                    // if the command failed
                                catch (System.Exception)
                                {
                                    // Nothing is logged for this fault.
                                    // i32CompletedIndex still points at this item.
                                    return ErrorResponse.CommunicationFault;
                                }

                                // read back the response
                                short i16Strip;

                                // if no read could be done
                                if (GetValue(out i16Strip, eReceiveCountedMode.StripSize) == false)
                                {
                                    // copy the error details into the colelction list buffer
                                    LogErrorInformation("WriteSingleItems(); " + aryItems[i32IndexAccess].eType.ToString() + " socket fault or communication timeout");

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }

                                // if the controller reported a error declare a error 
                                if (i16Strip != 0)
                                {
                                    // flag the value as fault and add the strip value
                                    aryItems[i32IndexAccess].SetFlags(false, -i16Strip);

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }
                                else // no strip errors
                                {
                                    // flag the value as success, copy the value into the buffers
                                    aryItems[i32IndexAccess].SetFlags(true, 0);
                                }

                                // Reaching here means the item was flagged successful.
                                break;

                            }


                        //------------------------------------------------- WRITE DATE AND TIME FROM USER DATA ------------------------------------------------------//
                        case Item.eItemTypes.writedatetimefromuserdata:
                            {
                                // compose the command
                                string sCommand;

                                // run a write, with error checking
                                try
                                {
                                    // first, make sure the array is the right size
                                    if (aryItems[i32IndexAccess].aryVariantReadWriteData[0].i32ary.Length != 6)
                                    {
                                        // abort - we need precisely six components in our array, since they're to be (in order): Month, Day, Year, Hour, Minute, Second
                                        return ErrorResponse.ItemFault;
                                    }

                                    // clear the command buffer
                                    ResetCommandBuffer();

                                    // compose the command
                                    sCommand = aryItems[i32IndexAccess].aryVariantReadWriteData[0].i32ary[0].ToString(globalControllerNumberFormat) + " I!MTH " +
                                        aryItems[i32IndexAccess].aryVariantReadWriteData[0].i32ary[1].ToString(globalControllerNumberFormat) + " I!DAY " +
                                        aryItems[i32IndexAccess].aryVariantReadWriteData[0].i32ary[2].ToString(globalControllerNumberFormat) + " I!YRS " +
                                        aryItems[i32IndexAccess].aryVariantReadWriteData[0].i32ary[3].ToString(globalControllerNumberFormat) + " I!HRS " +
                                        aryItems[i32IndexAccess].aryVariantReadWriteData[0].i32ary[4].ToString(globalControllerNumberFormat) + " I!MTS " +
                                        aryItems[i32IndexAccess].aryVariantReadWriteData[0].i32ary[5].ToString(globalControllerNumberFormat) + " I!SEC";

                                    // append the command to the command buffer
                                    AppendStringToCommand(sCommand);

                                    // append a new line to the command
                                    AppendCRToCommand();

                                    // transmit the command to the controller
                                    TransmitCommand();
                                }
                                    // if the command failed
                                catch (System.Exception)
                                {
                                    // A null i32ary throws in the length check and also ends up
                                    // here as CommunicationFault.
                                    // i32CompletedIndex still points at this item.
                                    return ErrorResponse.CommunicationFault;
                                }

                                // read back the response
                                short i16Strip;

                                // if no read could be done
                                if (GetValue(out i16Strip, eReceiveCountedMode.StripSize) == false)
                                {
                                    // copy the error details into the colelction list buffer
                                    LogErrorInformation("WriteSingleItems(); " + aryItems[i32IndexAccess].eType.ToString() + " socket fault or communication timeout");

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }

                                // if the controller reported a error declare a error 
                                if (i16Strip != 0)
                                {
                                    // flag the value as fault and add the strip value
                                    aryItems[i32IndexAccess].SetFlags(false, -i16Strip);

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }
                                else // no strip errors
                                {
                                    // flag the value as success, copy the value into the buffers
                                    aryItems[i32IndexAccess].SetFlags(true, 0);
                                }

                                // Reaching here means the item was flagged successful.
                                break;

                            }



                        //------------------------------------------------- CLEAR ALL MESSAGES ------------------------------------------------------//
                        case Item.eItemTypes.clearallmessages:
                            {
                                // run a write, with error checking
                                try
                                {
                                    // clear the command buffer
                                    ResetCommandBuffer();

                                    // append the command to the command buffer
                                    AppendStringToCommand("CLEARERRORS");

                                    // append a new line to the command
                                    AppendCRToCommand();

                                    // transmit the command to the controller
                                    TransmitCommand();
                                }
                                    // if the command failed
                                catch (System.Exception)
                                {
                                    // Nothing is logged for this fault.
                                    // i32CompletedIndex still points at this item.
                                    return ErrorResponse.CommunicationFault;
                                }

                                // read back the response
                                short i16Strip;

                                // if no read could be done
                                if (GetValue(out i16Strip, eReceiveCountedMode.StripSize) == false)
                                {
                                    // copy the error details into the colelction list buffer
                                    LogErrorInformation("WriteSingleItems(); " + aryItems[i32IndexAccess].eType.ToString() + " socket fault or communication timeout");

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }

                                // if the controller reported a error declare a error 
                                if (i16Strip != 0)
                                {
                                    // flag the value as fault and add the strip value
                                    aryItems[i32IndexAccess].SetFlags(false, -i16Strip);

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }
                                else // no strip errors
                                {
                                    // flag the value as success, copy the value into the buffers
                                    aryItems[i32IndexAccess].SetFlags(true, 0);
                                }

                                // Reaching here means the item was flagged successful.
                                break;

                            }

                        //------------------------------------------------- WRITE SINGLE ANALOG POINT ------------------------------------------------------//
                        case Item.eItemTypes.apoint:
                        // Only the engineering-units attribute can be written; any other first
                        // attribute returns ItemFault without logging, and the items after it stay
                        // flagged not transferred.
                        case Item.eItemTypes.papoint:
                            {
                                // abort if not looking for engineering units
                                if (aryItems[i32IndexAccess].earyAnalogAttributes[0] != Item.eAnalogPointAttributes.eu)
                                    return ErrorResponse.ItemFault;

                                // compose the command
                                string sCommand;

                                // run a write, with error checking
                                try
                                {
                                    // clear the command buffer
                                    ResetCommandBuffer();

                                    // compose the command
                                    sCommand = aryItems[i32IndexAccess].aryVariantReadWriteData[0].f32.ToString("f",globalControllerNumberFormat) + " " +
                                        aryItems[i32IndexAccess].GetTag() + " @!";

                                    // append the command to the command buffer
                                    AppendStringToCommand(sCommand);

                                    // append a new line to the command
                                    AppendCRToCommand();

                                    // transmit the command to the controller
                                    TransmitCommand();
                                }
                                    // if the command failed
                                catch (System.Exception)
                                {
                                    // Nothing is logged for this fault.
                                    // i32CompletedIndex still points at this item.
                                    return ErrorResponse.CommunicationFault;
                                }

                                // read back the response
                                short i16Strip;

                                // if no read could be done
                                if (GetValue(out i16Strip, eReceiveCountedMode.StripSize) == false)
                                {
                                    // copy the error details into the colelction list buffer
                                    LogErrorInformation("WriteSingleItems(); " + aryItems[i32IndexAccess].eType.ToString() + " socket fault or communication timeout");

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }

                                // if the controller reported a error declare a error 
                                if (i16Strip != 0)
                                {
                                    // flag the value as fault and add the strip value
                                    aryItems[i32IndexAccess].SetFlags(false, -i16Strip);

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }
                                else // no strip errors
                                {
                                    // flag the value as success, copy the value into the buffers
                                    aryItems[i32IndexAccess].SetFlags(true, 0);
                                }

                                // Reaching here means the item was flagged successful.
                                break;
                            }

                        //------------------------------------------------- WRITE SINGLE DISCRETE POINT ------------------------------------------------------//
                        case Item.eItemTypes.dpoint:
                        // Only the state attribute can be written; true is sent as "1" and false
                        // as "0".
                        case Item.eItemTypes.pdpoint:
                            {
                                // abort if not looking for state
                                if (aryItems[i32IndexAccess].earyDiscreteAttributes[0] != Item.eDiscretePointAttributes.state)
                                    return ErrorResponse.ItemFault;

                                // compose the command
                                string sCommand;

                                // run a write, with error checking
                                try
                                {
                                    // clear the command buffer
                                    ResetCommandBuffer();

                                    // compose the command
                                    sCommand = (aryItems[i32IndexAccess].aryVariantReadWriteData[0].b ? "1" : "0") + " " +
                                        aryItems[i32IndexAccess].GetTag() + " @!";

                                    // append the command to the command buffer
                                    AppendStringToCommand(sCommand);

                                    // append a new line to the command
                                    AppendCRToCommand();

                                    // transmit the command to the controller
                                    TransmitCommand();
                                }
                                    // if the command failed
                                catch (System.Exception)
                                {
                                    // Nothing is logged for this fault.
                                    // i32CompletedIndex still points at this item.
                                    return ErrorResponse.CommunicationFault;
                                }

                                // read back the response
                                short i16Strip;

                                // if no read could be done
                                if (GetValue(out i16Strip, eReceiveCountedMode.StripSize) == false)
                                {
                                    // copy the error details into the colelction list buffer
                                    LogErrorInformation("WriteSingleItems(); " + aryItems[i32IndexAccess].eType.ToString() + " socket fault or communication timeout");

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }

                                // if the controller reported a error declare a error 
                                if (i16Strip != 0)
                                {
                                    // flag the value as fault and add the strip value
                                    aryItems[i32IndexAccess].SetFlags(false, -i16Strip);

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }
                                else // no strip errors
                                {
                                    // flag the value as success, copy the value into the buffers
                                    aryItems[i32IndexAccess].SetFlags(true, 0);
                                }

                                // Reaching here means the item was flagged successful.
                                break;
                            }

                        //------------------------------------------------- WRITE STRATEGY INSTRUCTIONS ------------------------------------------------------//
                        case Item.eItemTypes.startstrategy:
                        // Strategy commands take no tag and no value.
                        case Item.eItemTypes.stopstrategy:
                            {
                                // compose the command
                                string sCommand;

                                // run a write, with error checking
                                try
                                {
                                    // clear the command buffer
                                    ResetCommandBuffer();

                                    // init the variable which will store hold the transmit command buffer
                                    sCommand = "";

                                    // This switch sees only the two strategy types the outer cases
                                    // admit.
                                    switch (aryItems[i32IndexAccess].eType)
                                    {
                                        // strategy run command
                                        case Item.eItemTypes.startstrategy:

                                            // build the command
                                            sCommand = "_END _RUN";
                                            // Leaves the inner switch with the command composed.
                                            break;

                                        // The stop command is the first word of the start command,
                                        // on its own.
                                        case Item.eItemTypes.stopstrategy:

                                            // build the command
                                            sCommand = "_END";
                                            // Leaves the inner switch with the command composed.
                                            break;

                                        // Only a type outside the two strategy cases gets here.
                                        default:
                                            // Nothing has been transmitted at this point.
                                            return ErrorResponse.ItemFault;
                                    }

                                    // append the command to the command buffer
                                    AppendStringToCommand(sCommand);

                                    // append a new line to the command
                                    AppendCRToCommand();

                                    // transmit the command to the controller
                                    TransmitCommand();
                                }
                                    // if the command failed
                                catch (System.Exception)
                                {
                                    // Nothing is logged for this fault.
                                    // i32CompletedIndex still points at this item.
                                    return ErrorResponse.CommunicationFault;
                                }

                                // read back the response
                                short i16Strip;

                                // if no read could be done
                                if (GetValue(out i16Strip, eReceiveCountedMode.StripSize) == false)
                                {
                                    // copy the error details into the colelction list buffer
                                    LogErrorInformation("WriteSingleItems(); " + aryItems[i32IndexAccess].eType.ToString() + " socket fault or communication timeout");

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }

                                // if the controller reported a error declare a error 
                                if (i16Strip != 0)
                                {
                                    // flag the value as fault and add the strip value
                                    aryItems[i32IndexAccess].SetFlags(false, -i16Strip);

                                    // we had an error
                                    return ErrorResponse.CommunicationFault;
                                }
                                else // no strip errors
                                {
                                    // flag the value as success, copy the value into the buffers
                                    aryItems[i32IndexAccess].SetFlags(true, 0);
                                }

                                // Reaching here means the item was flagged successful.
                                break;
                            }

                    } // end item sequencer

                    // next item in the list
                    i32CompletedIndex++;

                    // up the index of what is being serviced in the array list
                    i32IndexAccess++;
                } // end serivcing loop
            } // end lock
            // Reached only after every item was serviced; i32CompletedIndex then equals start +
            // count, and a count of zero returns Success with it at start.
            return ErrorResponse.Success;
        }

        #endregion

        #region User Support Functions

        /// <summary>
        /// Logs control program comopnent error details to a accumulating class message log.
        /// </summary>
        /// <param name="sMessageToLog">A string containing the information to be recorded in the log. The extrenal
        /// Time/date, and connection detail variables are added to the header of string from this
        /// function, the remaining parts of the log string with the proper procession of error information
        /// needs to be produced by the caller.
        /// </param>
        internal void LogErrorInformation(string sMessageToLog)
        {
            // make sure only one thread does at a time
            lock (objMessageLogLock)
            {
                // Failures while logging are swallowed, so this method never throws to its caller.
                try // protect from failure
                {
                    // make the message display
                    string sDisplayLogMessage = "[" + System.DateTime.Now.ToString() + "]" + "IPv4:" + sHost + ":" + i32Port.ToString() + ";" + i32TimeoutMs.ToString() + ":" + sMessageToLog;

                    // while the log version has too many elements
                    while (listErrorLog.Count >= i32ErrorLogLimit)
                    {
                        // drop the end
                        listErrorLog.RemoveAt(listErrorLog.Count - 1);
                    }

                    // at the breginning of the list add the new log message
                    listErrorLog.Insert(0, sDisplayLogMessage);
                }
                catch (System.Exception)
                {
                    // Nothing is logged for this fault.
                }
            }
        }

        /// <summary>
        /// Passes the user the class error log in a interator capable form.
        /// </summary>
        /// <remarks>
        /// This function allows a calling function to access the iternal error log in this class.
        /// Each consecutive call passes the caller the message at the beginning of the accumulating list,
        /// which is the most recently logged one. A separate count property allows
        /// callers to show the count of the errors to display to the user.
        /// </remarks>
        /// <param name="sMessage">Passed object message</param>
        /// <returns>Information about error log retrieval success.</returns>
        public bool PopMessageLogged(out string sMessage)
        {
            // init empty message
            sMessage = "";

            // lock the resource to prevent multiple threads from being serivce the
            // same message
            lock (objMessageLogLock)
            {
                // if the queue is empyt do not move on
                if (listErrorLog.Count == 0)
                    return false;

                // get the message at the head of the list
                sMessage = listErrorLog[0];

                // drop that message from the list
                listErrorLog.RemoveAt(0);
            }

            // success
            return true;
        }

        /// <summary>
        /// This function returns a count of the number of messages in the pending message log.
        /// </summary>
        /// <returns>This function returns a count of the number of messages in the pending message log.</returns>
        public int MessageLogCount
        {
            // Read without objMessageLogLock, so the count can change before the caller acts on
            // it.
            get
            {
                // return count of message log
                return listErrorLog.Count;

            }
        }

        #endregion
    }
}
