using System;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.InteropServices;

namespace Pelsarix.Controller
{
	/// <summary>
	/// These are commands for controllers.  They communicate through an OptoDataLink
	/// Server ( such as the PAC Control OptoDataLink Server) which runs on a computer
	/// and talks over a serial 485 port or Ethernet to each individual distributed controller.
	/// </summary>
	/// <remarks>
	/// The commands are built around <see cref="Item"/> which is the primary 
	/// interface/structure/class. The are around performing Read and Writes through the OptoDataLink
	/// Server.  Each call will automatically establish a connection through TCP to the server ( if
	/// not already connected), performs the Read or Write request, parses the return string and
	/// returns back a success or failure value.  In addition if the command is supposed to return
	/// a value then the <see cref="Item"/> will be updated with those values. This
	/// makes integration with ASP.NET pages easier since dead objects can be attached to pages.
	/// Each thread should use its own instance of the class to ensure thread safety ( command are
	/// buffered in the class instance).  Each <see cref="Item"/> returns back 
	/// whether the transfer was successful and it's last error.  There are dedicated GetData functions
	/// for each supported data type.
	/// </remarks>
	public partial class Controller : IDisposable
	{
		#region Classes
		/// <summary>
		/// Class provides a self contained read or write package/class/data storage.
		/// </summary>
		/// <remarks>
		/// The class buffers both raw and logical response data returned from the Remote Controller.
		/// The class also handles the command buffering for writing and reading and also returns
		/// whether a read or write operation was successful.
		/// </remarks>
		public partial class Item
		{
			#region Attributes
			/// <summary>
			/// Supported analog point attributes
			/// </summary>
			[Flags]
			public enum eAnalogPointAttributes { 
				/// <summary>
				/// Despite [Flags], the members are sequential (1, 2, 3), so maximum equals
				/// eu|minimum. They are compared one at a time as single values, never combined as
				/// a mask.
				/// </summary>
				invalid = 0, 
				eu, 
				minimum, 
				maximum 
			}
			/// <summary>
			/// Supported discrete point attributes.
			/// </summary>
			[Flags]
			public enum eDiscretePointAttributes { 
				/// <summary>
				/// The [Flags] marking does not hold here either: counter is 4 but offlatch is 3,
				/// which equals state|onlatch. Pass each attribute as a separate array element.
				/// </summary>
				invalid = 0, 
				state, 
				onlatch, 
				offlatch, 
				counter 
			}
			/// <summary>
			/// Supported items types for reading or writing
			/// </summary>
			public enum eItemTypes { 
				invalid = 0, 
				integer32, 
				pinteger32, 
				integer64, 
				pinteger64, 
				float32, 
				pfloat32, 
				uptimer, 
				puptimer, 
				downtimer, 
				pdowntimer,
				stringvariable, 
				pstringvariable,
				integer32table, 
				pinteger32table, 
				integer64table, 
				pinteger64table,
				float32table, 
				pfloat32table, 
				stringtable, 
				pstringtable,
				chart, 
				pchart,
				powerupclear, 
				firmwareversion, 
				partnumber, 
				stackdepth, 
				volatilememory,
				nonvolatilememory, 
				filememory, 
				uptimeseconds, 
				strategyname, 
				strategytimestamp,
				strategydatestamp, 
				autorunstatus, 
				timedate,
				startchart, 
				pstartchart, 
				stopchart, 
				pstopchart,
				suspendchart,
				psuspendchart,
				continuechart,
				pcontinuechart,
				chartsrunningcount, 
				writedatetimefromlocalpctime, 
				writedatetimefromuserdata, 
				getobjectinfo,
				getmessagequeuecount, 
				getmessagequeue, 
				clearallmessages,
				apoint,
				papoint,
				dpoint,
				pdpoint,
				startstrategy,
				stopstrategy,
				pid,
				ppid
			}
			/// <summary>
			/// Supported PID attributes.
			/// </summary>
			public enum ePidAttributes { 
				input = 0, 
				setpoint, 
				output, 
				gain, 
				integral, 
				derivative, 
				scanrate, 
				automanual
			}
			#endregion

			#region VariantData
			/// <summary>
			/// Class holds data in a variant data structure.
			/// CLR doesn't have native variant data support in C# unfortunately.  This is a
			/// mirror of what the variant data structure would be.
			/// </summary>
			// Why can't CLR get a decent variant type in this language?
			internal class VariantData
			{
				/// <summary>
				/// Bool data.
				/// </summary>
				internal bool b;
				/// <summary>
				/// 32-Bit integer value
				/// </summary>
				internal Int32 i32;
				/// <summary>
				/// 64-Bit integer value
				/// </summary>
				internal Int64 i64;
				/// <summary>
				/// 32-bit float
				/// </summary>
				internal float f32;
				/// <summary>
				/// Single string
				/// </summary>
				internal string s;
				/// <summary>
				/// Array of 32-bit integers
				/// </summary>
				internal Int32[] i32ary;
				/// <summary>
				/// Array of 64-bit integers
				/// </summary>
				internal Int64[] i64ary;
				/// <summary>
				/// Array of 32-bit floats.
				/// </summary>
				internal float[] f32ary;
				/// <summary>
				/// Array of Strings.
				/// </summary>
				internal string[] sary;
				/// <summary>
				/// Class for holding point data.
				/// </summary>
				internal DataPointInformation apoint;
				/// <summary>
				/// Class for holding point data.
				/// </summary>
				internal DataPointInformation dpoint;
				/// <summary>
				/// Class for holding PID data.
				/// </summary>
				internal PacPid pid;
				/// <summary>
				/// Entries of the controller's message queue.
				/// </summary>
				internal MessageEntry[] msgary;

				/// <summary>
				/// Method initializes all internal items.
				/// </summary>
				internal VariantData( )
				{
					Reset();
				}
				/// <summary>
				/// Method resets all internal states to default.
				/// </summary>
				internal void Reset( )
				{
					b = false;
					// The minimum values act as "nothing read yet" markers so they can be told
					// apart from a real zero. Arrays go back to null for the same reason.
					i32 = Int32.MinValue;
					i64 = Int64.MinValue;
					f32 = float.MinValue;
					s = "";
					i32ary = null;
					i64ary = null;
					f32ary = null;
					sary = null;
				}
			}
			#endregion
			#region Methods
			#region GetData
			#region Simple Data
			/// <summary>
			/// Retrieves a simple bool ( boolean table element) out of the internal buffers.  Returns
			/// true on success.
			/// </summary>
			/// <param name="bValue">bool to extract</param>
			/// <returns>Success or Failure</returns>
			public bool GetData( out bool bValue )
			{
				bValue = false;
				// The out value is set before the success check, so on failure callers always get
				// the default (false, 0 or null) instead of a value left from an earlier exchange.
				if ( bSuccess == false )
					return ( false );
				// Every GetData overload reads only the first result slot and does not check that
				// the item type matches the requested type. A mismatched call returns the Reset
				// defaults, such as MinValue or null, while still reporting true.
				bValue = aryVariantReadWriteData[ 0 ].b;
				return ( true );
			}
			/// <summary>
			/// Retrieves a simple Int32 ( Supports Int32 Variable, Int32 Table, and Pointer to Int32 Variable) out of the
			/// internal buffers.  Returns true on success.
			/// </summary>
			/// <param name="i32">Int32 to extract</param>
			/// <returns>Success or Failure</returns>
			public bool GetData( out Int32 i32 )
			{
				i32 = 0;
				if ( bSuccess == false )
					return ( false );
				i32 = aryVariantReadWriteData[ 0 ].i32;
				return ( true );
			}
			/// <summary>
			/// Retrieves a simple Int64 ( Supports Int64 Variable, Int64 Table, and Pointer to Int64 Variable) out of the
			/// internal buffers.  Returns true on success.
			/// </summary>
			/// <param name="i64">Int64 to extract</param>
			/// <returns>Success or Failure</returns>
			public bool GetData( out Int64 i64 )
			{
				i64 = 0;
				if ( bSuccess == false )
					return ( false );
				i64 = aryVariantReadWriteData[ 0 ].i64;
				return ( true );
			}
			/// <summary>
			/// Retrieves a simple float ( Supports float Variable, float Table, and Pointer to float Variable) out of the
			/// internal buffers.  Returns true on success.
			/// </summary>
			/// <param name="f32">float to extract</param>
			/// <returns>Success or Failure</returns>
			public bool GetData( out float f32 )
			{
				f32 = 0f;
				if ( bSuccess == false )
					return ( false );
				f32 = aryVariantReadWriteData[ 0 ].f32;
				return ( true );
			}
			/// <summary>
			/// Retrieves a simple String ( String Variable) out of the internal buffers.  Returns true
			/// on success.
			/// </summary>
			/// <param name="s">string to extract</param>
			/// <returns>Success or Failure</returns>
			public bool GetData( out String s )
			{
				s = null;
				if ( bSuccess == false )
					return ( false );
				s = aryVariantReadWriteData[ 0 ].s;
				return ( true );
			}
			#endregion
			#region Tables
			/// <summary>
			/// Retrieves a simple Int32 table ( Int32 Table, and Pointer to Int32 Table) out of the internal buffers.
			/// Returns true on success.
			/// </summary>
			/// <param name="i32ary">Int32 array to extract</param>
			/// <returns>Success or Failure</returns>
			public bool GetData( out Int32[] i32ary )
			{
				i32ary = null;
				if ( bSuccess == false )
					return ( false );
				i32ary = aryVariantReadWriteData[ 0 ].i32ary;
				return ( true );
			}
			/// <summary>
			///  Retrieves a simple Int64 table ( Int64 Table, and Pointer to Int64 Table) out of the internal buffers.
			///  Returns true on success.
			/// </summary>
			/// <param name="i64ary">Int64 array to extract</param>
			/// <returns>Success or Failure</returns>
			public bool GetData( out Int64[] i64ary )
			{
				i64ary = null;
				if ( bSuccess == false )
					return ( false );
				i64ary = aryVariantReadWriteData[ 0 ].i64ary;
				return ( true );
			}
			/// <summary>
			/// Retrieves a simple float table ( float Table, and Pointer to float Table) out of the internal buffers.
			/// Returns true on success.
			/// </summary>
			/// <param name="f32ary">float array to extract</param>
			/// <returns>Success or Failure</returns>
			public bool GetData( out float[] f32ary )
			{
				f32ary = null;
				if ( bSuccess == false )
					return ( false );
				f32ary = aryVariantReadWriteData[ 0 ].f32ary;
				return ( true );
			}
			/// <summary>
			/// Retrieves an array of Strings from a String table ( String Table, and Pointer to String Table) out of the internal buffers.
			/// Returns true on success.
			/// </summary>
			/// <param name="sary">String array to extract</param>
			/// <returns>Success or Failure</returns>
			public bool GetData( out String[] sary )
			{
				sary = null;
				if ( bSuccess == false )
					return ( false );
				sary = aryVariantReadWriteData[ 0 ].sary;
				return ( true );
			}
			#endregion
			#region Miscellaneous items
			/// <summary>
			/// Retrieves an integer strategy chart status (Must be a chart!) out of the internal buffers.
			/// Returns true on success.
			/// </summary>
			/// <param name="ChartStatus">Chart status to extract</param>
			/// <returns>Success or Failure</returns>
			public bool GetData( out eChartStatus ChartStatus )
			{
				Int32 i32Status;
				ChartStatus = eChartStatus.Stopped;
				// The chart status is only defined for chart items; other item types fail even
				// after a successful exchange, so a stray integer is never read as a status.
				if ( bSuccess == false || (this.eType != eItemTypes.chart && this.eType != eItemTypes.pchart) )
					return ( false );
				i32Status = aryVariantReadWriteData[ 0 ].i32;
				// Only the low two bits carry the run state. Any higher bits are ignored, so a
				// status of 5 reads as Running and both 2 and 3 read as Suspended.
				switch ( i32Status & 3 ) {
					case 0:
						ChartStatus = eChartStatus.Stopped;
						break;
					case 1:
						ChartStatus = eChartStatus.Running;
						break;
					case 2:
					case 3:
						ChartStatus = eChartStatus.Suspended;
						break;
				}
				return ( true );
			}
			#endregion
			#region DataPoint
			/// <summary>
			/// Retrieves an analog data point attribute ( must be a analog data point) out of the
			/// internal buffers.  Returns true on success.
			/// </summary>
			/// <param name="AnalogAttribute">Analog attribute to extract</param>
			/// <param name="f32Value">Value to get</param>
			/// <returns>Success or Failure</returns>
			public bool GetAnalogData( eAnalogPointAttributes AnalogAttribute, out float f32Value )
			{
				f32Value = 0f;
				if ( bSuccess == false || (this.eType != eItemTypes.apoint && this.eType != eItemTypes.papoint) )
					return ( false );
				// The requested attribute must be one of those given to SetAnalogRead. If it was
				// not requested, the read fails rather than returning a value that was never
				// fetched.
				for ( int i = 0; ; i++ ) {
					if ( i == this.earyAnalogAttributes.Length )
						return ( false );
					if ( this.earyAnalogAttributes[ i ] == AnalogAttribute )
						break;
				}
				// Attribute values are only decoded for the Version1 access method. NotSet and
				// Version2 always report failure, even when the exchange succeeded.
				switch ( this.eDataAccessMethod ) {
					case FastDataAccessEnumerations.NotSet:
					case FastDataAccessEnumerations.Version2:
						return ( false );
					case FastDataAccessEnumerations.Version1:
						switch ( AnalogAttribute ) {
							case eAnalogPointAttributes.eu:
								// The eu attribute maps to the point's analog state, its
								// engineering-unit reading.
								f32Value = this.aryVariantReadWriteData[ 0 ].apoint.GetAnalogState;
								break;
							case eAnalogPointAttributes.maximum:
								f32Value = this.aryVariantReadWriteData[ 0 ].apoint.GetAnalogMaximum;
								break;
							case eAnalogPointAttributes.minimum:
								f32Value = this.aryVariantReadWriteData[ 0 ].apoint.GetAnalogMinimum;
								break;
							default:
								return ( false );
						}
						return ( true );
					default:
						return ( false );
				}
			}
			/// <summary>
			/// Retrieves an discrete data point attribute ( must be a discrete point) out of the
			/// internal buffers.  Returns true on success.
			/// </summary>
			/// <param name="DiscreteAttribute">Discrete attribute to extract</param>
			/// <param name="bValue">Value to get</param>
			/// <returns>Success or Failure</returns>
			public bool GetDiscreteData( eDiscretePointAttributes DiscreteAttribute, out bool bValue )
			{
				bValue = false;
				if ( bSuccess == false || (this.eType != eItemTypes.dpoint && this.eType != eItemTypes.pdpoint) )
					return ( false );
				// Fails unless this attribute was among those requested in SetDiscreteRead.
				for ( int i = 0; ; i++ ) {
					if ( i == this.earyDiscreteAttributes.Length )
						return ( false );
					if ( this.earyDiscreteAttributes[ i ] == DiscreteAttribute )
						break;
				}
				switch ( this.eDataAccessMethod ) {
					case FastDataAccessEnumerations.NotSet:
					case FastDataAccessEnumerations.Version2:
						return ( false );
					case FastDataAccessEnumerations.Version1:
						// Only state and the two latches are boolean. Asking for counter through
						// this overload returns false; use the Int32 overload for it.
						switch ( DiscreteAttribute ) {
							case eDiscretePointAttributes.state:
								bValue = aryVariantReadWriteData[ 0 ].dpoint.GetDiscreteState;
								break;
							case eDiscretePointAttributes.onlatch:
								bValue = aryVariantReadWriteData[ 0 ].dpoint.GetDiscreteOnLatch;
								break;
							case eDiscretePointAttributes.offlatch:
								bValue = aryVariantReadWriteData[ 0 ].dpoint.GetDiscreteOffLatch;
								break;
							default:
								return ( false );
						}
						return ( true );
					default:
						return ( false );
				}
			}
			/// <summary>
			/// Retrieves an discrete data point attribute ( must be a discrete point) out of the
			/// internal buffers.  Returns true on success.
			/// </summary>
			/// <param name="DiscreteAttribute">Discrete attribute to extract</param>
			/// <param name="i32Value">Value to get</param>
			/// <returns>Success or Failure</returns>
			public bool GetDiscreteData( eDiscretePointAttributes DiscreteAttribute, out Int32 i32Value )
			{
				i32Value = 0;
				if ( bSuccess == false || (this.eType != eItemTypes.dpoint && this.eType != eItemTypes.pdpoint) )
					return ( false );
				for ( int i = 0; ; i++ ) {
					if ( i == this.earyDiscreteAttributes.Length )
						return ( false );
					if ( this.earyDiscreteAttributes[ i ] == DiscreteAttribute )
						break;
				}
				switch ( this.eDataAccessMethod ) {
					case FastDataAccessEnumerations.NotSet:
					case FastDataAccessEnumerations.Version2:
						return ( false );
					case FastDataAccessEnumerations.Version1:
						// Counter is the only discrete attribute returned as an integer; the
						// boolean attributes fail here.
						if ( DiscreteAttribute == eDiscretePointAttributes.counter ) {
							i32Value = aryVariantReadWriteData[ 0 ].dpoint.GetDiscreteCounter;
							return ( true );
						} else
							return ( false );
					default:
						return ( false );
				}
			}
			#endregion
			#region PID
			/// <summary>
			/// Retrieves an PID attribute that is float point based ( must be a PID) out of the internal buffers.
			/// Returns true on success.
			/// </summary>
			/// <param name="PidAttribute">PID attribute to extract</param>
			/// <param name="f32Value">Value to get</param>
			/// <returns>Success or Failure</returns>
			public bool GetPidData( ePidAttributes PidAttribute, out float f32Value )
			{
				f32Value = 0f;
				if ( bSuccess == false || ( (this.eType != eItemTypes.pid) && (this.eType != eItemTypes.ppid)) )
					return ( false );
				// Fails unless the attribute was among those requested in SetPidRead.
				for ( int i = 0; ; i++ ) {
					if ( i == this.earyPidAttributes.Length )
						return ( false );
					if ( this.earyPidAttributes[ i ] == PidAttribute )
						break;
				}
				// Unlike the point readers, PID values do not depend on the data access method.
				// automanual falls to the default and fails here because it is boolean; use the
				// bool overload for it.
				switch ( PidAttribute ) {
					case ePidAttributes.input:
						f32Value = this.aryVariantReadWriteData[ 0 ].pid.GetPidInput;
						break;
					case ePidAttributes.setpoint:
						f32Value = this.aryVariantReadWriteData[ 0 ].pid.GetPidSetpoint;
						break;
					case ePidAttributes.output:
						f32Value = this.aryVariantReadWriteData[ 0 ].pid.GetPidOutput;
						break;
					case ePidAttributes.gain:
						f32Value = this.aryVariantReadWriteData[ 0 ].pid.GetPidPTerm;
						break;
					case ePidAttributes.integral:
						f32Value = this.aryVariantReadWriteData[ 0 ].pid.GetPidITerm;
						break;
					case ePidAttributes.derivative:
						f32Value = this.aryVariantReadWriteData[ 0 ].pid.GetPidDTerm;
						break;
					case ePidAttributes.scanrate:
						f32Value = this.aryVariantReadWriteData[ 0 ].pid.GetPidScanTime;
						break;
					default:
						return ( false );
				}
				return ( true );
			}
			/// <summary>
			/// Retrieves an PID attribute that is boolean based ( must be a PID) out of the internal buffers.
			/// Returns true on success.
			/// </summary>
			/// <param name="PidAttribute">PID attribute to extract</param>
			/// <param name="bValue">Value to get</param>
			/// <returns>Success or Failure</returns>
			public bool GetPidData( ePidAttributes PidAttribute, out bool bValue )
			{
				bValue = false;
				if ( bSuccess == false || ( (this.eType != eItemTypes.pid) && (this.eType != eItemTypes.ppid)) )
					return ( false );
				for ( int i = 0; ; i++ ) {
					if ( i == this.earyPidAttributes.Length )
						return ( false );
					if ( this.earyPidAttributes[ i ] == PidAttribute )
						break;
				}
				// automanual is the only boolean PID attribute; every other attribute fails in
				// this overload.
				if ( PidAttribute == ePidAttributes.automanual ) {
					bValue = this.aryVariantReadWriteData[ 0 ].pid.GetPidIsAutomaticMode;
					return ( true );
				} else
					return ( false );
			}
			#endregion
			#endregion
			#region Internals
			/// <summary>
			/// Prepares the tag name with the correct character for the different data types
			/// </summary>
			/// <param name="sTag">Tag name</param>
			/// <param name="eType">Item type</param>
			/// <returns>Tag with item type character added as a prefix</returns>
			internal static string AddTagExtension( string sTag, eItemTypes eType )
			{
				// The prefix character tells the server which kind of object the tag names.
				// Scalars and timers share one prefix, and numeric tables share another that
				// differs from string tables. Every pointer type uses PTR_ regardless of what it
				// points to. Control, status and message types have no tag form and yield an empty
				// string.
				switch ( eType ) {
					case eItemTypes.integer32:
					case eItemTypes.integer64:
					case eItemTypes.float32:
					case eItemTypes.uptimer:
					case eItemTypes.downtimer:
						return ( "^" + sTag );
					case eItemTypes.stringvariable:
						return ( "*" + sTag );
					case eItemTypes.integer32table:
					case eItemTypes.integer64table:
					case eItemTypes.float32table:
						return ( "}" + sTag );
					case eItemTypes.stringtable:
						return ( "{" + sTag );
					case eItemTypes.chart:
						return ( "&" + sTag );
					case eItemTypes.apoint:
					case eItemTypes.dpoint:
						return ( "~" + sTag );
					case eItemTypes.pid:
						return ( "|" + sTag );
					case eItemTypes.pinteger32:
					case eItemTypes.pinteger64:
					case eItemTypes.pfloat32:
					case eItemTypes.puptimer:
					case eItemTypes.pdowntimer:
					case eItemTypes.pstringvariable:
					case eItemTypes.pinteger32table:
					case eItemTypes.pinteger64table:
					case eItemTypes.pfloat32table:
					case eItemTypes.pstringtable:
					case eItemTypes.pchart:
					case eItemTypes.papoint:
					case eItemTypes.pdpoint:
					case eItemTypes.ppid:
						return ( "PTR_" + sTag );
					default:
						return ( "" );
				}
			}
			/// <summary>
			/// Method prepares an item to read.
			/// </summary>
			/// <param name="eType">Type of item to read</param>
			/// <returns>Success or failure of the operation</returns>
			internal bool SetRead( eItemTypes eType )
			{
				// Clears any earlier results and attributes before the new request, so stale data
				// cannot be read as the answer to this one.
				Reset();
				if ( eType == eItemTypes.invalid )
					return ( false );
				this.eType = eType;
				return ( true );
			}
			/// <summary>
			/// Method validates an item tag to read or write.
			/// </summary>
			/// <param name="sTag">Tag name of the item to read or write</param>
			/// <returns>Success or failure of the operation</returns>
			internal bool ValidateTag( ref String sTag )
			{
				// Null, empty or blank tags are rejected. Surrounding whitespace is trimmed before
				// the type prefix is added, so " Tank1 " and "Tank1" build the same tag.
				if ( string.IsNullOrWhiteSpace( sTag ) )
					return ( false );
				sTag = sTag.Trim();
				return ( true );
			}
			#endregion
			#region Read
			#region Analog
			/// <summary>
			/// Method prepares an item to read an analog data point attribute
			/// </summary>
			/// <param name="sNewTag">Tag name of the item to read</param>
			/// <param name="eNewType">Type of the item to read</param>
			/// <param name="earyNewAnalogAttributes">Analog attributes to read</param>
			/// <param name="i32AttributeLength">Number of elements in the analog attributes to read</param>
			/// <returns>Success or failure to setup command data</returns>
			public bool SetAnalogRead( string sNewTag, eItemTypes eNewType, eAnalogPointAttributes[] earyNewAnalogAttributes, Int32 i32AttributeLength )
			{
				Reset();
				if ( ValidateTag( ref sNewTag ) == false )
					return ( false );
				if ( eNewType != eItemTypes.apoint && eNewType != eItemTypes.papoint )
					return ( false );
				// i32AttributeLength must be positive and no larger than the array, so only the
				// first i32AttributeLength entries are requested. A null array throws here instead
				// of returning false.
				if ( (earyNewAnalogAttributes.Length < i32AttributeLength) || i32AttributeLength <= 0 )
					return ( false );
				this.eType = eNewType;
				this.sTag = AddTagExtension( sNewTag, eNewType );
				// The attributes are copied so later changes to the caller's array do not alter
				// what this item reads or what GetAnalogData accepts.
				this.earyAnalogAttributes = new eAnalogPointAttributes[ i32AttributeLength ];
				Array.Copy( earyNewAnalogAttributes, this.earyAnalogAttributes, i32AttributeLength );
				return ( true );
			}
			#endregion
			#region Discrete
			/// <summary>
			/// Method prepares an item to read an discrete data point attribute
			/// </summary>
			/// <param name="sNewTag">Tag name of the item to read</param>
			/// <param name="eNewType">Type of the item to read</param>
			/// <param name="earyNewDiscreteAttributes">Discrete attributes to read</param>
			/// <param name="i32AttributeLength">Number of elements in the discrete attributes to read</param>
			/// <returns>Success or failure to setup command data</returns>
			public bool SetDiscreteRead( string sNewTag, eItemTypes eNewType, eDiscretePointAttributes[] earyNewDiscreteAttributes, Int32 i32AttributeLength )
			{
				Reset();
				if ( ValidateTag( ref sNewTag ) == false )
					return ( false );
				if ( eNewType != eItemTypes.dpoint && eNewType != eItemTypes.pdpoint )
					return ( false );
				// Same length rule as the analog read: positive and within the array.
				if ( (earyNewDiscreteAttributes.Length < i32AttributeLength) || i32AttributeLength <= 0 )
					return ( false );
				this.eType = eNewType;
				this.sTag = AddTagExtension( sNewTag, eNewType );
				// The attributes are copied so the caller's array can be reused.
				this.earyDiscreteAttributes = new eDiscretePointAttributes[ i32AttributeLength ];
				Array.Copy( earyNewDiscreteAttributes, this.earyDiscreteAttributes, i32AttributeLength );
				return ( true );
			}
			#endregion
			#region PID
			/// <summary>
			/// Method prepares an item to read an PID attribute
			/// </summary>
			/// <param name="sNewTag">Tag name of the item to read</param>
			/// <param name="eNewType">Type of the item to read</param>
			/// <param name="earyNewAttributes">PID attributes to read</param>
			/// <param name="i32AttributeLength">Number of elements in the PID attributes to read</param>
			/// <returns>Success or failure to setup command data</returns>
			public bool SetPidRead( string sNewTag, eItemTypes eNewType, ePidAttributes[] earyNewAttributes, int i32AttributeLength )
			{
				Reset();
				if ( ValidateTag( ref sNewTag ) == false )
					return ( false );
				if ( ( (eNewType != eItemTypes.pid) && (eNewType != eItemTypes.ppid)) )
					return ( false );
				// Same length rule as the other attribute reads: positive and within the array.
				if ( (earyNewAttributes.Length < i32AttributeLength) || i32AttributeLength <= 0 )
					return ( false );
				this.eType = eNewType;
				this.sTag = AddTagExtension( sNewTag, eNewType );
				this.earyPidAttributes = new ePidAttributes[ i32AttributeLength ];
				Array.Copy( earyNewAttributes, this.earyPidAttributes, i32AttributeLength );
				return ( true );
			}
			#endregion
			#region Items
			/// <summary>
			/// Method prepares an item to read
			/// </summary>
			/// <param name="sNewTag">Tag name of the item to write</param>
			/// <param name="eNewType">Type of the item to write</param>
			/// <returns>Success or failure to setup command data</returns>
			public bool SetRead( string sNewTag, eItemTypes eNewType )
			{
				Reset();
				// Tables need a start index and count, so they are refused here and must use the
				// four-argument SetRead. The tag is not validated or trimmed on this path, and an
				// invalid type is accepted with an empty tag.
				switch ( eNewType ) {
					case eItemTypes.integer32table:
					case eItemTypes.pinteger32table:
					case eItemTypes.integer64table:
					case eItemTypes.pinteger64table:
					case eItemTypes.float32table:
					case eItemTypes.pfloat32table:
					case eItemTypes.stringtable:
					case eItemTypes.pstringtable:
						return ( false );
					default:
						this.sTag = AddTagExtension( sNewTag, eNewType );
						eType = eNewType;
						return ( true );
				}
			}
			/// <summary>
			/// Method prepares an item to read ( tables only)
			/// </summary>
			/// <param name="sTag">Tag name of the item to write</param>
			/// <param name="eType">Type of the item to write</param>
			/// <param name="i32StartIndex">Start index to read</param>
			/// <param name="i32Elements">Number of elements to read</param>
			/// <returns>Success or failure to setup command data</returns>
			public bool SetRead( string sTag, eItemTypes eType, Int32 i32StartIndex, Int32 i32Elements )
			{
				Reset();
				// Neither the tag, the type nor the index range is checked here, and this overload
				// always reports true.
				this.sTag = AddTagExtension( sTag, eType );
				this.eType = eType;
				this.i32ControllerStartIndex = i32StartIndex;
				this.i32Elements = i32Elements;
				return ( true );
			}
			#endregion
			#endregion
			#endregion
			#region Properties
			/// <summary>
			/// Was last Read/Write operation successful ?
			/// </summary>
			public Boolean SuccessfulRead {
				get { return ( bSuccess ); }
			}
			/// <summary>
			/// If Last Read/Write Operation was not successful, this is the last error code reported for the item.
			/// </summary>
			public Int32 ErrorResult {
				get { return ( i32LastError ); }
			}
			#endregion
			#region Internals
			/// <summary>
			/// Retrieves the results back from the Controller and OptoDataLink Server
			/// </summary>
			/// <param name="bSuccess">Was last Read/Write operation successful?</param>
			/// <param name="i32LastError">If Last Read/Write Operation was not successful, this is the last error code reported for the item.</param>
			internal void SetFlags( bool bSuccess, Int32 i32LastError )
			{
				// Both flags are replaced together, so ErrorResult always belongs to the exchange
				// whose success is reported.
				this.i32LastError = i32LastError;
				this.bSuccess = bSuccess;
			}
			#endregion
		}
		#endregion
		#region Enumerations
		/// <summary>
		/// Enumeration provides the state of a strategy chart.
		/// </summary>
		public enum eChartStatus { 
			Stopped, 
			Running, 
			Suspended 
		};
		/// <summary>
		/// Method returns a counted read status indicator.
		/// </summary>
		internal enum eReceiveCountedMode {
			StripSize, StripErrorSize
		}
		/// <summary>
		/// Method provides whether fast data access version 1 or version 2 is open for debugging.
		/// </summary>
		public enum FastDataAccessEnumerations {
			/// <summary>
			/// These values are explicit, so NotSet sits below Version1 and reads as -1 if stored
			/// as a number.
			/// </summary>
			NotSet = -1, Version1 = 0, Version2 = 1
		}
		/// <summary>
		/// Method returns possible error enumerations
		/// </summary>
		public enum ErrorResponse {
			Success, ArgumentFault, ItemFault, CommunicationFault
		}
		#endregion
		#region Internal Item Classes
		/// <summary>
		/// Class provides a ByteBucket class which is essentially a dynamic array.
		/// </summary>
		// Why can't .net provide a decent dynamic array?
		internal class ByteBucket
		{
			/// <summary>
			/// Byte array containing the fixed array
			/// </summary>
			internal byte[] byaryBucket;

			/// <summary>
			/// Length of the data inside the array
			/// </summary>
			internal Int32 i32DataLength;

			/// <summary>
			/// Method initializes a byte bucket which basically is a dynamic byte array.
			/// </summary>
			/// <param name="i32InitialSize">Initial maximum length of buffer.</param>
			internal ByteBucket( Int32 i32InitialSize )
			{
				this.i32DataLength = 0;
				this.byaryBucket = new byte[ i32InitialSize ];
			}

			/// <summary>
			/// Method clears the bucket.
			/// </summary>
			internal void Empty( )
			{
				// Only the logical length is reset; the buffer keeps its capacity and old bytes,
				// which later fills overwrite.
				this.i32DataLength = 0;
			}

			/// <summary>
			/// Methods adds in new bytes to the byte buffer.
			/// </summary>
			/// <param name="byarySource">Byte array of data to append to the internal bucket</param>
			/// <param name="i32SourceStart">Starting index in source array</param>
			/// <param name="i32Length">Length of data to copy</param>
			internal void Fill( byte[] byarySource, Int32 i32SourceStart, Int32 i32Length )
			{
				// Grows when the new data would reach or pass the current capacity, so a fill that
				// exactly fills the buffer still triggers a resize. The size doubles until it
				// fits, so a 16-byte bucket holding 10 bytes that receives 30 more grows 16 -> 32
				// -> 64. An initial size of zero would never grow here and the loop would not end.
				if ( (this.i32DataLength + i32Length) >= this.byaryBucket.Length ) {
					int i32NewSize = this.byaryBucket.Length;
					while ( this.i32DataLength + i32Length > i32NewSize ) {
						i32NewSize += i32NewSize;
					}
					byte[] byaryNew = new Byte[ i32NewSize ];
					// Only the first i32DataLength bytes are carried over; anything past the
					// logical length is stale and is dropped.
					Array.Copy( this.byaryBucket, 0, byaryNew, 0, i32DataLength );
					this.byaryBucket = byaryNew;
				}
				Array.Copy( byarySource, i32SourceStart, this.byaryBucket, i32DataLength, i32Length );
				this.i32DataLength += i32Length;
			}

			/// <summary>
			/// Method compacts the internal bucket and then returns it back in a trimmed array.
			/// </summary>
			/// <param name="byary">Returned dynamic data</param>
			internal void Retrieve( out byte[] byary )
			{
				// Returns a fresh array trimmed to the logical length, so callers never see the
				// unused capacity or share the internal buffer.
				byary = new byte[ this.i32DataLength ];
				Array.Copy( this.byaryBucket, 0, byary, 0, i32DataLength );
			}
		}
		#endregion
	}
}
