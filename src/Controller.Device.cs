/*
 * Maps a controller object type code and tag name to an item type, hands out wrapping transmit
 * sequence IDs, and checks a device after it is opened or reconnected. The check runs under
 * objLock and reuses one item to read three firmware values in turn, stopping at the first failed
 * read. From the part number it decides whether transmissions are fragmented. From the firmware
 * version string and a device query for "HOST.COUNTED" it decides whether response tracking is
 * turned on. It then clears the response buffer and selects the fast data access scheme.
 */
using System;


namespace Pelsarix.Controller {
    #region Controller

    public partial class Controller : IDisposable {

        /// <summary>
        /// The result is two independent parts: the object type code picks the item type family,
        /// and the "PTR_" prefix on the tag name picks the pointer variant inside that family.
        /// bIsPointer is set even when the code is unknown.
        /// </summary>
        internal void GetObjectEnum(
            string sLongTagName,
            int i32ObjectType,
            Int16 i16PointType,
            out bool bValidData,
            out Item.eItemTypes eType,
            out bool bIsTable,
            out bool bIsString,
            out bool bIsPointer) {

            // Every out value is set before the switch. An unknown object type takes the default
            // case, which leaves invalid, non-table, non-string outputs.
            bValidData = true;
            eType = Item.eItemTypes.invalid;
            bIsTable = false;
            bIsString = false;
            string sPTR_Start = "PTR_";
            // The prefix test is case-sensitive and compares four characters, so names shorter
            // than "PTR_" are never pointers.
            bIsPointer = String.Compare(sPTR_Start, 0, sLongTagName, 0, sPTR_Start.Length) == 0;
            // Only the table codes (8454144 to 8454146 and 16842752) set bIsTable, and only
            // 16777216 and 16842752 set bIsString. Code 8388611 maps to a down timer and 8388612
            // to an up timer, so the case order does not follow the numeric order.
            switch (i32ObjectType) {

                case 8388608:
                    if (bIsPointer) {
                        eType = Item.eItemTypes.pinteger32;
                    }
                    else {
                        eType = Item.eItemTypes.integer32;
                    }
                    break;
                case 8388609:
                    if (bIsPointer) {
                        eType = Item.eItemTypes.pinteger64;
                    }
                    else {
                        eType = Item.eItemTypes.integer64;
                    }
                    break;
                case 8388610:
                    if (bIsPointer) {
                        eType = Item.eItemTypes.pfloat32;
                    }
                    else {
                        eType = Item.eItemTypes.float32;
                    }
                    break;
                case 8388612:
                    if (bIsPointer) {
                        eType = Item.eItemTypes.puptimer;
                    }
                    else {
                        eType = Item.eItemTypes.uptimer;
                    }
                    break;
                case 8388611:
                    if (bIsPointer) {
                        eType = Item.eItemTypes.pdowntimer;
                    }
                    else {
                        eType = Item.eItemTypes.downtimer;
                    }
                    break;

                case 16777216:
                    if (bIsPointer) {
                        eType = Item.eItemTypes.pstringvariable;
                    }
                    else {
                        eType = Item.eItemTypes.stringvariable;
                    }
                    bIsString = true;
                    break;

                case 8454144:
                    if (bIsPointer) {
                        eType = Item.eItemTypes.pinteger32table;
                    }
                    else {
                        eType = Item.eItemTypes.integer32table;
                    }
                    bIsTable = true;
                    break;
                case 8454145:
                    if (bIsPointer) {
                        eType = Item.eItemTypes.pinteger64table;
                    }
                    else {
                        eType = Item.eItemTypes.integer64table;
                    }
                    bIsTable = true;
                    break;

                case 8454146:
                    if (bIsPointer) {
                        eType = Item.eItemTypes.pfloat32table;
                    }
                    else {
                        eType = Item.eItemTypes.float32table;
                    }
                    bIsTable = true;
                    break;

                // This is the one code that sets both flags, so a caller that checks bIsTable
                // before bIsString sees a string table.
                case 16842752:
                    if (bIsPointer) {
                        eType = Item.eItemTypes.pstringtable;
                    }
                    else {
                        eType = Item.eItemTypes.stringtable;
                    }
                    bIsTable = true;
                    bIsString = true;
                    break;


                default:
                    bValidData = false;
                    break;
            }
        }

        /// <summary>
        /// The increment and the wrap happen together under objLock, so concurrent callers never
        /// get the same ID from one step.
        /// </summary>
        internal int NextTxObjsSequenceID() {
            lock (objLock) {
                i32TxObjsSequenceId++;
                // The value wraps only after it passes the maximum, so the maximum itself is
                // returned. With a minimum of 1 and a maximum of 10, a stored 10 becomes 11,
                // wraps, and the call returns 1.
                if (i32TxObjsSequenceId > i32TxObjsMaximumSequenceId) {
                    i32TxObjsSequenceId = i32TxObjsMinimumSequenceId;
                }
                return i32TxObjsSequenceId;
            }
        }

        #region utility functions to create 1d arrays

        /// <param name="i32ItemQuantity">minimum size of array 1</param>
        static public Item[] NewItemList(int i32ItemQuantity) {
            // Every slot is filled with a new Item, so callers can call SetRead on any element
            // straight away. A quantity of zero gives an empty array, and a negative one makes the
            // array allocation throw.
            Item[] items = new Item[i32ItemQuantity];
            for (int i = 0; i < items.Length; i++) {
                items[i] = new Item();
            }
            return items;
        }
        #endregion

        /// <summary>
        /// this needs to called when the device is opened up and when a 
        /// reconnection occurs.
        /// need mutual exclusion.
        /// </summary>
        /// <returns>success if valid</returns>
        internal ErrorResponse ValidateDevice() {
            // Exists, called further down, also locks objLock. C# locks are re-entrant on the same
            // thread, so that nested lock does not block.
            lock (objLock) {
                ErrorResponse error;

                #region Issue read of firmware clear "powerupclear"
                // The single item is reused for all three reads. Each SetRead replaces the
                // previous request before the next ReadSingleItems call.
                Item[] items = NewItemList(1);
                items[0].SetRead(Item.eItemTypes.powerupclear);

                error = ReadSingleItems(items, 0, items.Length);
                if (error != ErrorResponse.Success)
                    return error;
                #endregion
                #region Issue read of firmware partnumber "partnumber"



                items[0].SetRead(Item.eItemTypes.partnumber);

                error = ReadSingleItems(items, 0, items.Length);
                if (error != ErrorResponse.Success)
                    return error;
                #endregion
                #region Determine if it is a controller subject to segmented transmits
                string sPartNumber = null;
                items[0].GetData(out sPartNumber);
                // k is declared outside the loop so that it still holds the stopping index
                // afterwards. It equals the array length only when no listed part number matched.
                int k = 0;
                for (; k < this.sarySegmentedTransmitControllers.Length; k++) {
                    if (sPartNumber == this.sarySegmentedTransmitControllers[k]) {
                        break;
                    }
                }
                bFragmentedTransmissions = (k != this.sarySegmentedTransmitControllers.Length);

                #endregion
                #region Issue read of firmware version number "firmwareversion"



                items[0].SetRead(Item.eItemTypes.firmwareversion);

                error = ReadSingleItems(items, 0, items.Length);
                if (error != ErrorResponse.Success) {
                    return error;
                }
                string sFirmwareVersion = null;
                // If GetData fails, f64FirmwareVersion is left unchanged, and the threshold test
                // below uses whatever value it already held.
                if (items[0].GetData(out sFirmwareVersion)) {
                    ConvertFirmwareVersionToDouble(sFirmwareVersion, out f64FirmwareVersion);
                }

                #endregion
                #region HasHOSTCounted
                // A failed query returns ItemFault. A successful query that reports the command as
                // missing sets bHasHostCounted to false and lets validation continue.
                if (!Exists("HOST.COUNTED", out bHasHostCounted)) {
                    return ErrorResponse.ItemFault;
                }
                // The code can set ResponseTracking to true but never sets it back to false. A
                // version parsed as exactly 9.0202 does not pass, because the test is strictly
                // greater.
                if (bHasHostCounted && f64FirmwareVersion > 9.0202) {
                    ResponseTracking = true;
                }
                #endregion



                // The buffer is cleared before Success is returned, so no response left over from
                // validation reaches later reads.
                ResetResponseBuffer();

                eFastDataAccessIndex = FastDataAccessEnumerations.Version1;
                return ErrorResponse.Success;
            }
        }

        internal static bool ConvertFirmwareVersionToDouble(string sFirmwareVersion, out double f64FirmwareVersion) {

            f64FirmwareVersion = 0;

            // The method returns false only for null or short input. Text that is long enough but
            // has no '.' or non-numeric parts throws from indexing or int.Parse.
            if (sFirmwareVersion == null || sFirmwareVersion.Length < 5) {
                return false;
            }

            char cFirmwareState = Char.ToUpper(sFirmwareVersion[sFirmwareVersion.Length - 1]);


            // This drops the first character. The next line drops the trailing state letter and
            // splits the rest on '.'.
            sFirmwareVersion = sFirmwareVersion.Substring(1,sFirmwareVersion.Length-1);
            string[] saryVersionParts = sFirmwareVersion.Substring(0, sFirmwareVersion.Length - 1).Split('.');

            // For "x9.02C", the state is 'C', the parts are "9" and "02", and the result is 9 +
            // 0.02 + 0.0002 = 9.0202. The letter 'A' adds nothing, and each later letter adds
            // 0.0001.
            f64FirmwareVersion = int.Parse(saryVersionParts[0]) + 0.01 * int.Parse(saryVersionParts[1]) + 0.0001 * (Convert.ToByte(cFirmwareState) - (byte)'A');
			
			
            return true;

        }

        /// <summary>
        /// this gets called for interface functions.
        /// </summary>
        /// <param name="sCommand"></param>
        /// <param name="bCommandExists"></param>
        internal bool Exists (string sCommand, out bool bCommandExists){
            // The method sends the command text followed by a carriage return. It then reads back
            // a counted stack size with the size stripped.
            lock(objLock){
                bCommandExists = false;
                ResetCommandBuffer();
                AppendStringToCommand("' " + sCommand + " DROP");
                AppendCRToCommand();
                TransmitCommand();
        
                Int16 i16StackSize;
                // On a failed read, the response buffer is cleared and bCommandExists stays false.
                // The false return tells the caller that the answer is unknown, not that the
                // command is missing.
                if (!GetValue(out i16StackSize,eReceiveCountedMode.StripSize)){
                    ResetResponseBuffer();
                    return false;
                }
                // Only a reported stack size of exactly zero counts as the command existing. Any
                // other value means it does not exist.
                bCommandExists = (i16StackSize == 0x0000);
                return true;
            }

           
        }


    }
    #endregion




}
