/*
 * Each public method writes one value, table slice or command to the controller by building a
 * one-element Item list and passing it to WriteSingleItems. The sequence is the same throughout.
 * The method picks an item type, with a pointer flag choosing the "p" variant, and resets the
 * item. It then sets the tag with that type's extension and the type, and fills a single variant
 * data slot. Finally it folds two outcomes into one ErrorResponse: a failed call becomes
 * CommunicationFault, and a call that succeeded for an item the controller rejected (bSuccess
 * false) becomes ItemFault. Methods that take objLock hold it across the whole build, send and
 * result check.
 */
namespace Pelsarix.Controller
{
	using System;
	using System.Runtime.InteropServices; // marshaling data

	public partial class Controller : IDisposable
	{
		/// <summary>
		/// Sends the clearallmessages command, which has no tag and no data. The item type alone
		/// tells WriteSingleItems what to do.
		/// </summary>
		public ErrorResponse WriteClearControllerMessageQueue()
		{
			// Holding objLock keeps this one-item exchange from interleaving with other locked
			// calls on the same controller object.
			lock (this.objLock)
			{
				Item.eItemTypes eType = Item.eItemTypes.clearallmessages;
		
				// NewItemList(1) gives a one-slot list. Slot 0 is reset before its type is
				// assigned, so the type set here is the only field this method fills.
				Item[] itemaryTemp = NewItemList(1);

				itemaryTemp[0].Reset();
				itemaryTemp[0].eType = eType;

				// The out parameter is required by WriteSingleItems; the result below is read from
				// itemaryTemp[0].bSuccess instead. The call uses start index 0 and count 1, so
				// only slot 0 is sent.
				Int32 i32ErrorItemNumber;

				// Powertags API Function Return Variable
				ErrorResponse rc = WriteSingleItems(itemaryTemp, 0, 1, out i32ErrorItemNumber);

				// Check for communication success
				if (rc != ErrorResponse.Success)
				{
					// Any non-Success code from WriteSingleItems is reported as
					// CommunicationFault, so the specific code it returned is not passed to the
					// caller.
					return ErrorResponse.CommunicationFault;
				}
				else
				{
					// If communication succeeded, check for item write success:
					if (itemaryTemp[0].bSuccess == true)
					{
						return ErrorResponse.Success;
					}
					else
					{
						// Reached when the exchange itself succeeded but the item's own bSuccess
						// flag came back false.
						return ErrorResponse.ItemFault;
					}
				}
			}
		}

		/// <summary>
		/// Writes one float attribute of an analog point. The attribute and the value go in
		/// parallel one-element arrays, so earyAnalogAttributes[0] names what
		/// aryVariantReadWriteData[0] holds.
		/// </summary>
		public ErrorResponse WriteAnalogPointAttribute(string sTag, bool bTagIsPointer, Item.eAnalogPointAttributes eAnalogAttribute, float f32Value)
		{
			lock (this.objLock)
			{
				Item.eItemTypes eType;
				// The pointer flag selects papoint or apoint. The chosen type decides both the tag
				// extension and the item type sent.
				if (bTagIsPointer)
				{
					eType = Item.eItemTypes.papoint;
				}
				else
				{
					eType = Item.eItemTypes.apoint;
				}

				// make sure analogattribute is correct
				switch (eAnalogAttribute)
				{
					// eu is the only attribute accepted. Any other value returns ArgumentFault
					// before an item is built, so nothing is sent.
					case Item.eAnalogPointAttributes.eu:
					{
						break;
					}
					default:
					{
						return ErrorResponse.ArgumentFault;
					}
				}

				Item[] itemaryTemp = NewItemList(1);

				itemaryTemp[0].Reset();
				// The extension comes from the same eType assigned on the next line, so the tag
				// and the type always agree.
				itemaryTemp[0].sTag = Item.AddTagExtension(sTag, eType);
				itemaryTemp[0].eType = eType;
				// Both arrays have length 1 so that index 0 pairs the attribute with its value.
				itemaryTemp[0].earyAnalogAttributes = new Item.eAnalogPointAttributes[1];
				itemaryTemp[0].earyAnalogAttributes[0] = eAnalogAttribute;
				itemaryTemp[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
				// The value is stored in the f32 member of the variant slot.
				itemaryTemp[0].aryVariantReadWriteData[0].f32 = f32Value;

				Int32 i32ErrorItemNumber;

				// Powertags API Function Return Variable
				ErrorResponse rc = WriteSingleItems(itemaryTemp, 0, 1, out i32ErrorItemNumber);

				// Check for communication success
				if (rc != ErrorResponse.Success)
				{
					return ErrorResponse.CommunicationFault;
				}
				else
				{
					// If communication succeeded, check for item write success:
					if (itemaryTemp[0].bSuccess == true)
					{
						return ErrorResponse.Success;
					}
					else
					{
						return ErrorResponse.ItemFault;
					}
				}
			}
		}

		/// <summary>
		/// Writes one boolean attribute of a discrete point. It follows the same paired-array
		/// layout as the analog version, with earyDiscreteAttributes[0] matched to
		/// aryVariantReadWriteData[0].
		/// </summary>
		public ErrorResponse WriteDiscretePointAttribute(string sTag, bool bTagIsPointer, Item.eDiscretePointAttributes eDiscreteAttribute, bool bState)
		{
			lock (this.objLock)
			{
				// make sure discreteattribute is correct
				switch (eDiscreteAttribute)
				{
					// state is the only attribute accepted. Validation runs before the item type
					// is chosen, and any other value returns ArgumentFault with nothing sent.
					case Item.eDiscretePointAttributes.state:
					{
						break;
					}
					default:
					{
						return ErrorResponse.ArgumentFault;
					}
				}

				Item.eItemTypes eType;
				// The pointer flag selects pdpoint or dpoint.
				if (bTagIsPointer)
				{
					eType = Item.eItemTypes.pdpoint;
				}
				else
				{
					eType = Item.eItemTypes.dpoint;
				}
				
				Item[] itemaryTemp = NewItemList(1);

				itemaryTemp[0].Reset();
				itemaryTemp[0].sTag = Item.AddTagExtension(sTag, eType);
				itemaryTemp[0].eType = eType;
				itemaryTemp[0].earyDiscreteAttributes = new Item.eDiscretePointAttributes[1];
				itemaryTemp[0].earyDiscreteAttributes[0] = eDiscreteAttribute;
				itemaryTemp[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
				// The boolean goes in the b member of the variant slot.
				itemaryTemp[0].aryVariantReadWriteData[0].b = bState;

				Int32 i32ErrorItemNumber;

				// Powertags API Function Return Variable
				ErrorResponse rc = WriteSingleItems(itemaryTemp, 0, 1, out i32ErrorItemNumber);

				// Check for communication success
				if (rc != ErrorResponse.Success)
				{
					return ErrorResponse.CommunicationFault;
				}
				else
				{
					// If communication succeeded, check for item write success:
					if (itemaryTemp[0].bSuccess == true)
					{
						return ErrorResponse.Success;
					}
					else
					{
						return ErrorResponse.ItemFault;
					}
				}
			}
		}

		/// <summary>
		/// Writes a float to an up-timer, picking puptimer or uptimer from the pointer flag.
		/// </summary>
		public ErrorResponse WriteUpTimerVariable(string sTag, bool bTagIsPointer, float f32Value)
		{
			Item.eItemTypes eType;

			if (bTagIsPointer)
			{
				eType = Item.eItemTypes.puptimer;
			}
			else
			{
				eType = Item.eItemTypes.uptimer;
			}

			Item[] itemaryTemp = NewItemList(1);

			itemaryTemp[0].Reset();
			itemaryTemp[0].sTag = Item.AddTagExtension(sTag, eType);
			itemaryTemp[0].eType = eType;
			itemaryTemp[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
			// The timer value travels in the f32 member of the variant slot, the same member the
			// float variable write uses.
			itemaryTemp[0].aryVariantReadWriteData[0].f32 = f32Value;

			Int32 i32ErrorItemNumber;

			// Powertags API Function Return Variable
			ErrorResponse rc = WriteSingleItems(itemaryTemp, 0, 1, out i32ErrorItemNumber);

			// Check for communication success
			if (rc != ErrorResponse.Success)
			{
				return ErrorResponse.CommunicationFault;
			}
			else
			{
				// If communication succeeded, check for item write success:
				if (itemaryTemp[0].bSuccess == true)
				{
					return ErrorResponse.Success;
				}
				else
				{
					return ErrorResponse.ItemFault;
				}
			}
		}

		/// <summary>
		/// Writes a float to a down-timer. It mirrors the up-timer write with the pdowntimer or
		/// downtimer types.
		/// </summary>
		public ErrorResponse WriteDownTimerVariable(string sTag, bool bTagIsPointer, float f32Value)
		{
			lock (this.objLock)
			{
				Item.eItemTypes eType;

				if (bTagIsPointer)
				{
					eType = Item.eItemTypes.pdowntimer;
				}
				else
				{
					eType = Item.eItemTypes.downtimer;
				}

				Item[] itemaryTemp = NewItemList(1);

				itemaryTemp[0].Reset();
				itemaryTemp[0].sTag = Item.AddTagExtension(sTag, eType);
				itemaryTemp[0].eType = eType;
				itemaryTemp[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
				itemaryTemp[0].aryVariantReadWriteData[0].f32 = f32Value;

				Int32 i32ErrorItemNumber;

				// Powertags API Function Return Variable
				ErrorResponse rc = WriteSingleItems(itemaryTemp, 0, 1, out i32ErrorItemNumber);

				// Check for communication success
				if (rc != ErrorResponse.Success)
				{
					return ErrorResponse.CommunicationFault;
				}
				else
				{
					// If communication succeeded, check for item write success:
					if (itemaryTemp[0].bSuccess == true)
					{
						return ErrorResponse.Success;
					}
					else
					{
						return ErrorResponse.ItemFault;
					}
				}
			}
		}

		/// <summary>
		/// Writes a single 32-bit float variable, choosing pfloat32 or float32.
		/// </summary>
		public ErrorResponse Write32BitFloatVariable(string sTag, bool bTagIsPointer, float f32Value)
		{
			lock (this.objLock)
			{
				Item.eItemTypes eType;

				if (bTagIsPointer)
				{
					eType = Item.eItemTypes.pfloat32;
				}
				else
				{
					eType = Item.eItemTypes.float32;
				}

				Item[] itemaryTemp = NewItemList(1);

				itemaryTemp[0].Reset();
				itemaryTemp[0].sTag = Item.AddTagExtension(sTag, eType);
				itemaryTemp[0].eType = eType;
				itemaryTemp[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
				itemaryTemp[0].aryVariantReadWriteData[0].f32 = f32Value;

				Int32 i32ErrorItemNumber;

				// Powertags API Function Return Variable
				ErrorResponse rc = WriteSingleItems(itemaryTemp, 0, 1, out i32ErrorItemNumber);

				// Check for communication success
				if (rc != ErrorResponse.Success)
				{
					return ErrorResponse.CommunicationFault;
				}
				else
				{
					// If communication succeeded, check for item write success:
					if (itemaryTemp[0].bSuccess == true)
					{
						return ErrorResponse.Success;
					}
					else
					{
						return ErrorResponse.ItemFault;
					}
				}
			}
		}

		/// <summary>
		/// Writes part of a float table. The caller supplies the values along with the
		/// controller-side start index and element count.
		/// </summary>
		public ErrorResponse Write32BitFloatTable(string sTag, bool bTagIsPointer, float[] f32aryValues, Int32 i32ControllerStartIndex, Int32 i32WriteLength)
		{
			lock (this.objLock)
			{
				Item.eItemTypes eType;

				if (bTagIsPointer)
				{
					eType = Item.eItemTypes.pfloat32table;
				}
				else
				{
					eType = Item.eItemTypes.float32table;
				}

				Item[] itemaryTemp = NewItemList(1);

				itemaryTemp[0].Reset();
				itemaryTemp[0].sTag = Item.AddTagExtension(sTag, eType);
				itemaryTemp[0].eType = eType;
				itemaryTemp[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
				// Array assignment stores a reference to the caller's array, not a copy. Changing
				// f32aryValues during the call would change what is sent.
				itemaryTemp[0].aryVariantReadWriteData[0].f32ary = f32aryValues;
				// i32WriteLength and i32ControllerStartIndex are stored unchanged. For example,
				// start 10 and length 3 are placed in the item as 10 and 3 for WriteSingleItems to
				// use.
				itemaryTemp[0].i32Elements = i32WriteLength;
				itemaryTemp[0].i32ControllerStartIndex = i32ControllerStartIndex;

				Int32 i32ErrorItemNumber;

				// Powertags API Function Return Variable
				ErrorResponse rc = WriteSingleItems(itemaryTemp, 0, 1, out i32ErrorItemNumber);

				// Check for communication success
				if (rc != ErrorResponse.Success)
				{
					return ErrorResponse.CommunicationFault;
				}
				else
				{
					// If communication succeeded, check for item write success:
					if (itemaryTemp[0].bSuccess == true)
					{
						return ErrorResponse.Success;
					}
					else
					{
						return ErrorResponse.ItemFault;
					}
				}
			}
		}

		/// <summary>
		/// Writes one 32-bit integer variable, choosing pinteger32 or integer32, with the value in
		/// the i32 member.
		/// </summary>
		public ErrorResponse Write32BitIntegerVariable(string sTag, bool bTagIsPointer, Int32 i32Value)
		{
			lock (this.objLock)
			{
				Item.eItemTypes eType;

				if (bTagIsPointer)
				{
					eType = Item.eItemTypes.pinteger32;
				}
				else
				{
					eType = Item.eItemTypes.integer32;
				}

				Item[] itemaryTemp = NewItemList(1);

				itemaryTemp[0].Reset();
				itemaryTemp[0].sTag = Item.AddTagExtension(sTag, eType);
				itemaryTemp[0].eType = eType;
				itemaryTemp[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
				itemaryTemp[0].aryVariantReadWriteData[0].i32 = i32Value;

				Int32 i32ErrorItemNumber;

				// Powertags API Function Return Variable
				ErrorResponse rc = WriteSingleItems(itemaryTemp, 0, 1, out i32ErrorItemNumber);

				// Check for communication success
				if (rc != ErrorResponse.Success)
				{
					return ErrorResponse.CommunicationFault;
				}
				else
				{
					// If communication succeeded, check for item write success:
					if (itemaryTemp[0].bSuccess == true)
					{
						return ErrorResponse.Success;
					}
					else
					{
						return ErrorResponse.ItemFault;
					}
				}
			}
		}

		/// <summary>
		/// Writes part of a 32-bit integer table. It uses the same start-index and length fields as
		/// the float table write, with the array in i32ary.
		/// </summary>
		public ErrorResponse Write32BitIntegerTable(string sTag, bool bTagIsPointer, Int32[] i32aryValues, Int32 i32ControllerStartIndex, Int32 i32WriteLength)
		{
			lock (this.objLock)
			{
				Item.eItemTypes eType;

				if (bTagIsPointer)
				{
					eType = Item.eItemTypes.pinteger32table;
				}
				else
				{
					eType = Item.eItemTypes.integer32table;
				}

				Item[] itemaryTemp = NewItemList(1);

				itemaryTemp[0].Reset();
				itemaryTemp[0].sTag = Item.AddTagExtension(sTag, eType);
				itemaryTemp[0].eType = eType;
				itemaryTemp[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
				// The caller's array is stored by reference in i32ary.
				itemaryTemp[0].aryVariantReadWriteData[0].i32ary = i32aryValues;
				itemaryTemp[0].i32Elements = i32WriteLength;
				itemaryTemp[0].i32ControllerStartIndex = i32ControllerStartIndex;

				Int32 i32ErrorItemNumber;

				// Powertags API Function Return Variable
				ErrorResponse rc = WriteSingleItems(itemaryTemp, 0, 1, out i32ErrorItemNumber);

				// Check for communication success
				if (rc != ErrorResponse.Success)
				{
					return ErrorResponse.CommunicationFault;
				}
				else
				{
					// If communication succeeded, check for item write success:
					if (itemaryTemp[0].bSuccess == true)
					{
						return ErrorResponse.Success;
					}
					else
					{
						return ErrorResponse.ItemFault;
					}
				}
			}
		}

		/// <summary>
		/// Sends the controller a date and time built from caller data. There is no tag, and
		/// exactly six integers are required.
		/// </summary>
		public ErrorResponse WriteDateTimeFromUser(Int32[] i32aryValues)
		{
			lock (this.objLock)
			{
				Item.eItemTypes eType = Item.eItemTypes.writedatetimefromuserdata;

				// error checking
				if (i32aryValues.Length != 6)
				{
					return ErrorResponse.ArgumentFault;
				}

				Item[] itemaryTemp = NewItemList(1);

				itemaryTemp[0].Reset();
				itemaryTemp[0].eType = eType;
				itemaryTemp[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
				itemaryTemp[0].aryVariantReadWriteData[0].i32ary = i32aryValues;
				// The element count is always 6 at this point, because the length check above has
				// passed.
				itemaryTemp[0].i32Elements = i32aryValues.Length;

				Int32 i32ErrorItemNumber;

				// Powertags API Function Return Variable
				ErrorResponse rc = WriteSingleItems(itemaryTemp, 0, 1, out i32ErrorItemNumber);

				// Check for communication success
				if (rc != ErrorResponse.Success)
				{
					return ErrorResponse.CommunicationFault;
				}
				else
				{
					// If communication succeeded, check for item write success:
					if (itemaryTemp[0].bSuccess == true)
					{
						return ErrorResponse.Success;
					}
					else
					{
						return ErrorResponse.ItemFault;
					}
				}
			}
		}

		/// <summary>
		/// Writes one 64-bit integer variable, choosing pinteger64 or integer64, with the value in
		/// the i64 member.
		/// </summary>
		public ErrorResponse Write64BitIntegerVariable(string sTag, bool bTagIsPointer, Int64 i64Value)
		{
			lock (this.objLock)
			{
				Item.eItemTypes eType;

				if (bTagIsPointer)
				{
					eType = Item.eItemTypes.pinteger64;
				}
				else
				{
					eType = Item.eItemTypes.integer64;
				}

				Item[] itemaryTemp = NewItemList(1);

				itemaryTemp[0].Reset();
				itemaryTemp[0].sTag = Item.AddTagExtension(sTag, eType);
				itemaryTemp[0].eType = eType;
				itemaryTemp[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
				itemaryTemp[0].aryVariantReadWriteData[0].i64 = i64Value;

				Int32 i32ErrorItemNumber;

				// Powertags API Function Return Variable
				ErrorResponse rc = WriteSingleItems(itemaryTemp, 0, 1, out i32ErrorItemNumber);

				// Check for communication success
				if (rc != ErrorResponse.Success)
				{
					return ErrorResponse.CommunicationFault;
				}
				else
				{
					// If communication succeeded, check for item write success:
					if (itemaryTemp[0].bSuccess == true)
					{
						return ErrorResponse.Success;
					}
					else
					{
						return ErrorResponse.ItemFault;
					}
				}
			}
		}

		/// <summary>
		/// Writes part of a 64-bit integer table. The array goes in i64ary, and the start index and
		/// length are stored as given.
		/// </summary>
		public ErrorResponse Write64BitIntegerTable(string sTag, bool bTagIsPointer, Int64[] i64aryValues, Int32 i32ControllerStartIndex, Int32 i32WriteLength)
		{
			lock (this.objLock)
			{
				Item.eItemTypes eType;

				if (bTagIsPointer)
				{
					eType = Item.eItemTypes.pinteger64table;
				}
				else
				{
					eType = Item.eItemTypes.integer64table;
				}

				Item[] itemaryTemp = NewItemList(1);

				itemaryTemp[0].Reset();
				itemaryTemp[0].sTag = Item.AddTagExtension(sTag, eType);
				itemaryTemp[0].eType = eType;
				itemaryTemp[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
				itemaryTemp[0].aryVariantReadWriteData[0].i64ary = i64aryValues;
				itemaryTemp[0].i32Elements = i32WriteLength;
				itemaryTemp[0].i32ControllerStartIndex = i32ControllerStartIndex;

				Int32 i32ErrorItemNumber;

				// Powertags API Function Return Variable
				ErrorResponse rc = WriteSingleItems(itemaryTemp, 0, 1, out i32ErrorItemNumber);

				// Check for communication success
				if (rc != ErrorResponse.Success)
				{
					return ErrorResponse.CommunicationFault;
				}
				else
				{
					// If communication succeeded, check for item write success:
					if (itemaryTemp[0].bSuccess == true)
					{
						return ErrorResponse.Success;
					}
					else
					{
						return ErrorResponse.ItemFault;
					}
				}
			}
		}

		/// <summary>
		/// Sends a chart command. Here eType is the command itself, not a data type, and it must be
		/// one of eight start, stop, suspend or continue values in pointer or plain form.
		/// </summary>
		public ErrorResponse WriteChartStatus(string sTag, Item.eItemTypes eType)
		{
			lock (this.objLock)
			{
				bool bPinned = false;

				// The four "p" commands set bPinned, the four plain commands leave it false, and
				// every other type returns ArgumentFault with nothing sent.
				switch (eType)
				{
					case Item.eItemTypes.pstartchart:
					case Item.eItemTypes.pstopchart:
					case Item.eItemTypes.psuspendchart:
					case Item.eItemTypes.pcontinuechart:
					{
						bPinned = true;
						break;
					}
					case Item.eItemTypes.startchart:
					case Item.eItemTypes.stopchart:
					case Item.eItemTypes.suspendchart:
					case Item.eItemTypes.continuechart:
					{
						break;
					}
					default:
					{
						return ErrorResponse.ArgumentFault;
					}
				}

				Item[] itemaryTemp = NewItemList(1);
				
				itemaryTemp[0].Reset();
				// The tag extension comes from chart or pchart rather than from the command, so
				// all four commands address the same extended tag. For example, pstopchart sets
				// bPinned to true, extends the tag with pchart, and still sends pstopchart as the
				// type.
				itemaryTemp[0].sTag = Item.AddTagExtension(sTag, bPinned ? Item.eItemTypes.pchart : Item.eItemTypes.chart); 
				itemaryTemp[0].eType = eType;

				Int32 i32ErrorItemNumber;

				// Powertags API Function Return Variable
				ErrorResponse rc = WriteSingleItems(itemaryTemp, 0, 1, out i32ErrorItemNumber);

				// Check for communication success
				if (rc != ErrorResponse.Success)
				{
					return ErrorResponse.CommunicationFault;
				}
				else
				{
					// If communication succeeded, check for item write success:
					if (itemaryTemp[0].bSuccess == true)
					{
						return ErrorResponse.Success;
					}
					else
					{
						return ErrorResponse.ItemFault;
					}
				}
			}
		}

		/// <summary>
		/// Writes one string variable, choosing pstringvariable or stringvariable, with the text in
		/// the s member of the variant slot.
		/// </summary>
		public ErrorResponse WriteStringVariable(string sTag, bool bTagIsPointer, string sValue)
		{
			lock (this.objLock)
			{
				Item.eItemTypes eType;

				if (bTagIsPointer)
				{
					eType = Item.eItemTypes.pstringvariable;
				}
				else
				{
					eType = Item.eItemTypes.stringvariable;
				}

				Item[] itemaryTemp = NewItemList(1);

				itemaryTemp[0].Reset();
				itemaryTemp[0].sTag = Item.AddTagExtension(sTag, eType);
				itemaryTemp[0].eType = eType;
				itemaryTemp[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
				itemaryTemp[0].aryVariantReadWriteData[0].s = sValue;

				Int32 i32ErrorItemNumber;

				// Powertags API Function Return Variable
				ErrorResponse rc = WriteSingleItems(itemaryTemp, 0, 1, out i32ErrorItemNumber);

				// Check for communication success
				if (rc != ErrorResponse.Success)
				{
					return ErrorResponse.CommunicationFault;
				}
				else
				{
					// If communication succeeded, check for item write success:
					if (itemaryTemp[0].bSuccess == true)
					{
						return ErrorResponse.Success;
					}
					else
					{
						return ErrorResponse.ItemFault;
					}
				}
			}
		}

		/// <summary>
		/// Writes part of a string table. The caller's array goes in sary by reference, and the
		/// length and controller start index are stored as given.
		/// </summary>
		public ErrorResponse WriteStringTable(string sTag, bool bTagIsPointer, string[] sary, Int32 i32ControllerStartIndex, Int32 i32WriteLength)
		{
			lock (this.objLock)
			{
				Item.eItemTypes eType;

				if (bTagIsPointer)
				{
					eType = Item.eItemTypes.pstringtable;
				}
				else
				{
					eType = Item.eItemTypes.stringtable;
				}

				Item[] itemaryTemp = NewItemList(1);

				itemaryTemp[0].Reset();
				itemaryTemp[0].sTag = Item.AddTagExtension(sTag, eType);
				itemaryTemp[0].eType = eType;
				itemaryTemp[0].aryVariantReadWriteData = Item.NewVariantDataArray(1);
				itemaryTemp[0].aryVariantReadWriteData[0].sary = sary;
				itemaryTemp[0].i32Elements = i32WriteLength;
				itemaryTemp[0].i32ControllerStartIndex = i32ControllerStartIndex;

				Int32 i32ErrorItemNumber;

				// Powertags API Function Return Variable
				ErrorResponse rc = WriteSingleItems(itemaryTemp, 0, 1, out i32ErrorItemNumber);

				// Check for communication success
				if (rc != ErrorResponse.Success)
				{
					return ErrorResponse.CommunicationFault;
				}
				else
				{
					// If communication succeeded, check for item write success:
					if (itemaryTemp[0].bSuccess == true)
					{
						return ErrorResponse.Success;
					}
					else
					{
						return ErrorResponse.ItemFault;
					}
				}
			}
		}
	}
}
