using System;
using System.Net.Sockets;

namespace Pelsarix.Controller
{
	/// <summary>
	/// A class containing a full interface to PAC Controllers.
	/// 
	/// Instantiate a new instance of the Controller class and open a connection
	/// to the PAC Controller. Commands can then be issued to the PAC Controller
	/// by accessing class methods.</summary>

	public partial class Controller : IDisposable
	{

		#region MessageEntry

		/// <summary>
		/// Information returned from the controller's log
		/// </summary>
		public class MessageEntry
		{
			/// <summary>
			/// Date of message
			/// </summary>
			public string sDate;
			
			/// <summary>
			/// Time of message
			/// </summary>
			public string sTime;
			
			/// <summary>
			/// Message severity
			/// </summary>
			public int i32Severity;
			
			/// <summary>
			/// Message block id
			/// </summary>
			public int i32BlockId;
			
			/// <summary>
			/// Line number of message
			/// </summary>
			public int i32LineNumber;
			
			/// <summary>
			/// Error code of message
			/// </summary>
			public short i16ErrorCode;
			
			/// <summary>
			/// IO command
			/// </summary>
			public short i16IoCommand;
			
			/// <summary>
			/// IO Subcommand
			/// </summary>
			public short i16SubCommand;
			
			/// <summary>
			/// Name of task
			/// </summary>
			public string sTaskName;
			
			/// <summary>
			/// Name of object or message
			/// </summary>
			public string sObjectNameOrMessage;
			
			/// <summary>
			/// Name of subroutine
			/// </summary>
			public string sSubroutineName;

			/// <summary>
			/// Constructor.
			/// </summary>
			public MessageEntry()
			{
				// The string fields start empty rather than null, so callers can read them before
				// they are filled.
				sDate = "";
				sTime = "";
				sTaskName = "";
				sObjectNameOrMessage = "";
				sSubroutineName = "";
			}
		}

		#endregion
		
		#region Data Point Information Definition

		internal class DataPointInformation
		{
			/// <summary>
			/// This is the size of the record on the wire: 2 + 2 + 3×1 + 6×4 = 31 bytes. It must be
			/// changed together with the field list below.
			/// </summary>
			internal const int ThisObjectSize = 31;

			internal short i16Error;
            internal ushort u16Bytes;
            internal byte u8Enabled;
            internal byte u8IntLatch;
            internal byte u8ExtLatch;
            internal uint u32IntFeature1;           // state, counter
            internal uint u32ExtFeature1;           // state, counter
            internal uint u32IntFeature2;           // maximum
            internal uint u32ExtFeature2;           // maximum
            internal uint u32IntFeature3;           // minimum
            internal uint u32ExtFeature3;           // minimum

			internal DataPointInformation()
			{
				return;
			}

			internal bool UseXVal
			{
				get
				{
					// The X values are used only when both low bits of u8Enabled are set and no
					// error is recorded; otherwise every getter falls back to the internal values.
					return 
						(((u8Enabled & 3) == 3) && // Masked fast access and masked init on startup
						(i16Error == 0));
				}
			}

			internal float GetAnalogState
			{
				get
				{
					if(UseXVal != true)
					{
						// The feature field holds the raw bits of a float, so it is reinterpreted
						// rather than converted numerically.
						return Endian.UInt32ToSingle(u32IntFeature1);
					}
					else
					{
						return Endian.UInt32ToSingle(u32ExtFeature1);
					}
				}
			}

			internal float GetAnalogMaximum
			{
				get
				{
					if(UseXVal != true)
					{
						return Endian.UInt32ToSingle(u32IntFeature2);
					}
					else
					{
						return Endian.UInt32ToSingle(u32ExtFeature2);
					}
				}
			}

			internal float GetAnalogMinimum
			{
				get
				{
					if(UseXVal != true)
					{
						return Endian.UInt32ToSingle(u32IntFeature3);
					}
					else
					{
						return Endian.UInt32ToSingle(u32ExtFeature3);
					}
				}
			}

			internal bool GetDiscreteState
			{
				get
				{
					if(UseXVal != true)
					{
						// Bit 0x04 holds the state, 0x01 the on-latch and 0x02 the off-latch, in
						// whichever latch byte UseXVal selects.
						return ((u8IntLatch & 0x04) != 0);
					}
					else
					{
						return ((u8ExtLatch & 0x04) != 0);
					}
				}
			}

			internal bool GetDiscreteOnLatch
			{
				get
				{
					if(UseXVal != true)
					{
						return ((u8IntLatch & 0x01) != 0);
					}
					else
					{
						return ((u8ExtLatch & 0x01) != 0);
					}
				}
			}

			internal bool GetDiscreteOffLatch
			{
				get
				{
					if(UseXVal != true)
					{
						return ((u8IntLatch & 0x02) != 0);
					}
					else
					{
						return ((u8ExtLatch & 0x02) != 0);
					}
				}
			}

			internal int GetDiscreteCounter
			{
				get
				{
					if(UseXVal != true)
					{
						// The cast keeps the bits unchanged, so counts above Int32.MaxValue come
						// out negative.
						return (Int32)u32IntFeature1;
					}
					else
					{
						return (Int32)u32ExtFeature1;
					}
				}
			}

		} // Data Point Information

		#endregion

		#region PAC_PID Definition

		internal class PacPid
		{
			internal UInt32 u32Object_Type;
			internal Int16  i16Error;
			internal byte   u8Enabled;

			internal static int ThisObjectSize
			{
				// This is the fixed byte size of one record and must stay in step with the fields
				// of PacPid and BasePid.
				get { return 391;}
			}
	
			// ------------------------------------------------------------
			// These members are utilized when the base pid is active.
			// ------------------------------------------------------------
			internal class BasePid
			{
				internal float  f32Pid_Input;
				internal float  f32Pid_Setpoint;
				internal float  f32Pid_Feed_Forward;
				internal float  f32Pid_Output;
				internal float  f32Pid_P;
				internal float  f32Pid_I;
				internal float  f32Pid_D;
				internal float  f32Pid_Feed_Forward_Gain;
				internal float  f32Pid_Max_Out_Change;
				internal float  f32Pid_Min_Out_Change;
				internal float  f32Pid_Lo_Input;
				internal float  f32Pid_Hi_Input;
				internal float  f32Pid_Lo_Output;
				internal float  f32Pid_Hi_Output;
				internal float  f32Pid_Scantime;
				internal float  f32Pid_Lo_Out_Forced;
				internal float  f32Pid_Hi_Out_Forced;
				internal UInt32 u32Pid_Automan;
				internal UInt32 u32Pid_Cfg_Flags;
				internal UInt32 u32Pid_Cfg_Flags_On;
				internal UInt32 u32Pid_Cfg_Flags_Off;
				internal float  f32Pid_Input_Now;
				internal float  f32Pid_Setpt_Now;
				internal UInt32 u32Pid_Reserved_1;
				internal UInt32 u32Pid_Reserved_2;
				internal UInt32 u32Pid_Reserved_3;
				internal UInt32 u32Pid_Reserved_4;
				internal UInt32 u32Pid_Reserved_5;
				internal float  f32Pid_Err;
				internal float  f32Pid_P_Contrib;
				internal float  f32Pid_I_Contrib;
				internal float  f32Pid_D_Contrib;
				internal float  f32Pid_CalcD;
				internal float  f32Pid_Span;
				internal float  f32Pid_Err1;
				internal float  f32Pid_Pv_In1;
				internal float  f32Pid_Pv_In2;
				internal float  f32Pid_Pv_Output1;
				internal UInt32 u32Scan_Counter;

				// Status Information....
				internal UInt32 u32Pid_Status_Flags;
				internal UInt32 u32Pid_Status_Flags_On;
				internal UInt32 u32Pid_Status_Flags_Off;
	
				// -------------------------------------
				// Reserved Locations...
				// -------------------------------------

				internal UInt32   u32Pid_Reserved_A;
				internal UInt32   u32Pid_Reserved_B;
				internal UInt32   u32Pid_Reserved_C;
				internal UInt32   u32Pid_Reserved_D;
				internal UInt32   u32Pid_Reserved_E;
				internal UInt32   u32Pid_Reserved_F;
			}

			/// <summary>
			/// Both sets are always allocated, so the getters can pick either one without a null
			/// check.
			/// </summary>
			internal BasePid Ival = new BasePid();
			internal BasePid Xval = new BasePid();

			internal bool UseXVal
			{
				get
				{
					return 
						(((u8Enabled & 3) == 3) && // Masked fast access and masked init on startup
						(i16Error == 0));
				}
			}

			internal bool GetPidIsAutomaticMode
			{
				get
				{
					if(UseXVal != true)
					{
						// An Automan value of 0 means automatic mode; any other value means
						// manual.
						return (Ival.u32Pid_Automan == 0);
					}
					else
					{
						return (Xval.u32Pid_Automan == 0);
					}
				}
			}

			internal float GetPidInput
			{
				get
				{
					return UseXVal ? Xval.f32Pid_Input : Ival.f32Pid_Input;
				}
			}

			internal float GetPidSetpoint
			{
				get
				{
					return UseXVal ? Xval.f32Pid_Setpoint : Ival.f32Pid_Setpoint;
				}
			}

			internal float GetPidFeedForwardValue
			{
				get
				{
					return UseXVal ? Xval.f32Pid_Feed_Forward : Ival.f32Pid_Feed_Forward;
				}
			}

			internal float GetPidOutput
			{
				get
				{
					return UseXVal ? Xval.f32Pid_Output : Ival.f32Pid_Output;
				}
			}

			internal float GetPidPTerm
			{
				get
				{
					return UseXVal ? Xval.f32Pid_P : Ival.f32Pid_P;
				}
			}

			internal float GetPidITerm
			{
				get
				{
					return UseXVal ? Xval.f32Pid_I : Ival.f32Pid_I;
				}
			}

			internal float GetPidDTerm
			{
				get
				{
					return UseXVal ? Xval.f32Pid_D : Ival.f32Pid_D;
				}
			}

			internal float GetPidFeedForwardGain
			{
				get
				{
					return UseXVal ? Xval.f32Pid_Feed_Forward_Gain : Ival.f32Pid_Feed_Forward_Gain;
				}
			}

			internal float GetPidMaxOutputChange
			{
				get
				{
					return UseXVal ? Xval.f32Pid_Max_Out_Change : Ival.f32Pid_Max_Out_Change;
				}
			}

			internal float GetPidMinOutputChange
			{
				get
				{
					return UseXVal ? Xval.f32Pid_Min_Out_Change : Ival.f32Pid_Min_Out_Change;
				}
			}

			internal float GetPidLoInputLimit
			{
				get
				{
					return UseXVal ? Xval.f32Pid_Lo_Input : Ival.f32Pid_Lo_Input;
				}
			}

			internal float GetPidHiInputLimit 
			{
				get
				{
					return UseXVal ? Xval.f32Pid_Hi_Input : Ival.f32Pid_Hi_Input;
				}
			}

			internal float GetPidLowOutputLimit 
			{
				get
				{
					return UseXVal ? Xval.f32Pid_Lo_Output : Ival.f32Pid_Lo_Output;
				}
			}

			internal float GetPidHighOutputLimit
			{
				get
				{
					return UseXVal ? Xval.f32Pid_Hi_Output : Ival.f32Pid_Hi_Output;
				}
			}

			internal float GetPidScanTime
			{
				get
				{
					return UseXVal ? Xval.f32Pid_Scantime : Ival.f32Pid_Scantime;
				}
			}

			internal float GetPidLowOutputForcedValue
			{
				get
				{
					return UseXVal ? Xval.f32Pid_Lo_Out_Forced : Ival.f32Pid_Lo_Out_Forced;
				}
			}

			internal float GetPidHighOutputForcedValue
			{
				get
				{
					return UseXVal ? Xval.f32Pid_Hi_Out_Forced : Ival.f32Pid_Hi_Out_Forced;
				}
			}

			internal float GetPidCurrentInputValue
			{
				get
				{
					return UseXVal ? Xval.f32Pid_Input_Now : Ival.f32Pid_Input_Now;
				}
			}

			internal float GetPidCurrentSetpoint
			{
				get
				{
					return UseXVal ? Xval.f32Pid_Setpt_Now : Ival.f32Pid_Setpt_Now;
				}
			}

			internal float GetPidCurrentError
			{
				get
				{
					return UseXVal ? Xval.f32Pid_Err : Ival.f32Pid_Err;
				}
			}

			internal UInt32	GetPidScanCounter
			{
				get
				{
					return UseXVal ? Xval.u32Scan_Counter : Ival.u32Scan_Counter;
				}
			}
		}

		#endregion

		#region Items

		/// <summary>
		/// Items contain all information for a tag name to be accessed over an iocommand or other data
		/// access means.
		/// 
		/// Items usually have a tagname, for accessing the a point on a PAC Controller,a binary
		/// database dictionary entry, an indicator, strategy variable, or even the message ok box.
		/// </summary>
		
		public partial class Item
		{
			/// <summary>
			/// The Max constant and the MaxM1 constant must always differ by one, and the two must
			/// change together.
			/// </summary>
			internal const int	i32cSubAttributeMax = 256;
			internal const int	i32cSubAttributeMaxM1 = 255;


			internal string	sTag;
			internal eItemTypes	eType;
			/// <summary>
			/// Int32.MinValue marks the start index and element count as not yet known. Reset
			/// restores the same value.
			/// </summary>
			internal int		i32ControllerStartIndex = Int32.MinValue;
			internal int		i32Elements = Int32.MinValue;
			internal bool	bSuccess;
			internal int	i32LastError;
			/// <summary>
			/// The attribute arrays start empty rather than null, so they can be enumerated at
			/// once.
			/// </summary>
			internal eAnalogPointAttributes 	[]earyAnalogAttributes = new eAnalogPointAttributes[0];
			internal eDiscretePointAttributes	[]earyDiscreteAttributes = new eDiscretePointAttributes[0];
			internal ePidAttributes				[]earyPidAttributes = new ePidAttributes[0];
			// Data for fast data access methods...
			internal FastDataAccessEnumerations	eDataAccessMethod;
			internal VariantData							[]aryVariantReadWriteData;
			internal VariantData						objVariantArgument;
			
			/// <summary>
			/// Constructor.
			/// </summary>
			
			public Item()
			{
				return;
			}

			
			/// <summary>
			/// If an Item is an array, then an array of VariantData instances must be created.
			/// </summary>
			/// <param name="i32Size">Array size.</param>
			/// <returns>Array of VariantDatas</returns>
			internal static VariantData [] NewVariantDataArray(int i32Size)
			{
				// Every slot is filled with a new instance, so the caller never meets a null
				// element. A size of zero returns an empty array, and a negative size throws.
				VariantData [] aryVariantData = new VariantData[i32Size];

				for(int i32 = 0; i32 < i32Size; i32++)
				{
					aryVariantData[i32] = new VariantData();
				}
				return aryVariantData;
			}

			/// <summary>
			/// De-allocates memory of the public fields of this Item.
			/// </summary>

			public void Reset()
			{
				// Reset does not clear eDataAccessMethod or objVariantArgument; those keep their
				// earlier values.
				sTag = "";
				eType = eItemTypes.invalid;
				aryVariantReadWriteData = null;
				i32ControllerStartIndex = Int32.MinValue;
				i32Elements = Int32.MinValue;
				bSuccess = false;
				i32LastError = 0;
				earyAnalogAttributes  = new eAnalogPointAttributes [0];
				earyDiscreteAttributes  = new eDiscretePointAttributes [0];
				earyPidAttributes  = new ePidAttributes [0];
			}

			/// <summary>
			/// Returns the Tag name  of this Item.
			/// </summary>
			/// <returns>This Item's tag.</returns>
			
			public string GetTag()
			{
				return sTag;
			}

			/// <summary>
			/// Returns the Item's type of this Item. 
			/// </summary>
			/// <returns>Item's type.</returns>
			public eItemTypes GetItemType()
			{
				return eType;
			}

			/// <summary>
			/// Returns the start index of this item. The start index is where the item
			/// is within the controller, and is used when prefixing the Item's tag
			/// with its index to speed up data accesses.
			/// </summary>
			/// <returns>Start index of the Item.</returns>
			
			public Int32 GetStartIndex()
			{
				return i32ControllerStartIndex;
			}

			/// <summary>
			/// Returns the number of elements within an item. THis is if the item is
			/// an array.
			/// </summary>
			/// <returns>Number of elements of item.</returns>
			public int GetNumberofElements()
			{
				return i32Elements;
			}
		}

		#endregion
	}
}
