using System;

namespace Pelsarix.Controller
{
	public partial class Controller
	{

		/// <summary>
		/// Endian conversions used to convert binary controller data to host system's values.
		/// </summary>
		internal static class Endian
		{

			/// <summary>
			/// Sets the byte ordering for an int16, uint16, int32, uint32, int64, uint64, real32, or real64
			/// </summary>
			public enum eByteOrdering
			{
				/// <summary>
				/// Network and Reverse name concrete orders on the wire. Internal stands for
				/// whatever order this host uses, and every method resolves it before comparing.
				/// </summary>
				Network,    // MSB first, TCP/IP
				Reverse,    // LSB first
				Internal    // value of the internal type converted to a network or reverse byte order
			}

			/// <summary>
			/// Converts a 32 bit integer to its single value.
			/// </summary>
			/// <param name="i32">Integer to convert.</param>
			/// <returns>Single value.</returns>
			public static Single Int32ToSingle(int i32)
			{
				// These helpers reinterpret the raw bits rather than converting the number. For
				// example, the int 0x3F800000 gives 1.0f, not 1065353216.0f.
				return BitConverter.ToSingle(BitConverter.GetBytes(i32),0);
			}

			/// <summary>
			/// Converts a 32 bit single to its integer value.
			/// </summary>
			/// <param name="f32">Single to convert.</param>
			/// <returns>Integer value.</returns>
			public static int SingleToInt32(Single f32)
			{
				return BitConverter.ToInt32(BitConverter.GetBytes(f32),0);
			}

			/// <summary>
			/// Converts a 32 bit unsigned integer to its single value.
			/// </summary>
			/// <param name="u32">Unsigned integer to convert.</param>
			/// <returns>Single value.</returns>
			public static Single UInt32ToSingle(UInt32 u32)
			{
				return BitConverter.ToSingle(BitConverter.GetBytes(u32),0);
			}

			/// <summary>
			/// Converts a 32 bit single to its unsigned integer value.
			/// </summary>
			/// <param name="f32">Single to convert.</param>
			/// <returns>Unsigned integer value.</returns>
			public static UInt32 SingleToUInt32(Single f32)
			{
				return BitConverter.ToUInt32(BitConverter.GetBytes(f32),0);
			}

			/// <summary>
			/// Converts a 64 bit signed integer to its double value.
			/// </summary>
			/// <param name="i64">Integer to convert.</param>
			/// <returns>Double value.</returns>
			public static double Int64ToDouble(Int64 i64)
			{
				return BitConverter.ToDouble(BitConverter.GetBytes(i64),0);
			}

			/// <summary>
			/// Converts a 64 bit double to its integer value.
			/// </summary>
			/// <param name="f64">Double to convert.</param>
			/// <returns>Integer value.</returns>
			public static Int64 DoubleToInt64(double f64)
			{
				return BitConverter.ToInt64(BitConverter.GetBytes(f64),0);
			}

			/// <summary>
			/// Converts a 64 bit unsigned integer to its double value.
			/// </summary>
			/// <param name="u64">Unsigned integer to convert.</param>
			/// <returns>Double value.</returns>
			public static double UInt64ToDouble(UInt64 u64)
			{
				return BitConverter.ToDouble(BitConverter.GetBytes(u64),0);
			}

			/// <summary>
			/// Converts a 64 bit double to its unsigned integer value.
			/// </summary>
			/// <param name="f64">Double to convert.</param>
			/// <returns>Unsigned integer value.</returns>
			public static UInt64 DoubleToUInt64(double f64)
			{
				return BitConverter.ToUInt64(BitConverter.GetBytes(f64),0);
			}

			/// <summary>
			/// Gets the host system's internal byte ordering for a short, unsigned short, integer,
			/// unsigned integer, long integer, unsigned long integer, single and a double.
			/// Returns eByteOrdering
			/// </summary>
			public static eByteOrdering InternalByteOrder
			{
				get
				{
					// Only two orders are known here, so any host that is not little-endian is
					// treated as Network, that is, MSB first.
					if(BitConverter.IsLittleEndian == false)
					{
						return eByteOrdering.Network; // Converts to Pelsarix's TCP/IP host byte ordering
					}
					return eByteOrdering.Reverse; // Use PC's native byte order
				}
			}

			/// <summary>
			///  Converts data from one endian format to another for a short.
			/// </summary>
			/// <param name="eInputOrder">Byte ordering of the input data.</param>
			/// <param name="eOutputOrder">Byte ordering of the returned data.</param>
			/// <param name="byaryData">Data array containing the data to convert.</param>
			/// <param name="i32StartIndex">Starting index in the array of the data to convert.</param>
			/// <param name="i16Value">Converted data.</param>
			public static void ToValue(eByteOrdering eInputOrder,eByteOrdering eOutputOrder,byte [] byaryData,ref int i32StartIndex,out Int16 i16Value)
			{
				// Map the internal to the native
				if (eInputOrder == eByteOrdering.Internal) eInputOrder = InternalByteOrder;
				// Once Internal is mapped, the two orders are compared. Equal orders read the
				// bytes as they stand, and different orders swap them.
				if (eOutputOrder == eByteOrdering.Internal) eOutputOrder = InternalByteOrder;

				if (eInputOrder == eOutputOrder)
				{
					i16Value = BitConverter.ToInt16(byaryData,i32StartIndex);
				}
				else
				{
					// The swap is done in place, so byaryData is changed by this call. Reading the
					// same bytes a second time would swap them back and decode a wrong value.
					Array.Reverse(byaryData,i32StartIndex,2);
					i16Value = BitConverter.ToInt16(byaryData,i32StartIndex);
				}
				// The index moves past the 2 bytes it consumed, so calls can be chained to walk a
				// packed record field by field.
				i32StartIndex += 2;
			}

			/// <summary>
			/// Converts data from one endian format to another for a short.
			/// </summary>
			/// <param name="eInputOrder">Byte ordering of the input data.</param>
			/// <param name="eOutputOrder">Byte ordering of the returned data.</param>
			/// <param name="byaryData">Data array containing the data to convert.</param>
			/// <param name="i32StartIndex">Starting index in the array of the data to convert.</param>
			/// <param name="u16Value">Converted data.</param>
			public static void ToValue(eByteOrdering eInputOrder,eByteOrdering eOutputOrder,byte [] byaryData,ref int i32StartIndex,out UInt16 u16Value)
			{
				// Map the internal to the native
				if (eInputOrder == eByteOrdering.Internal) eInputOrder = InternalByteOrder;
				if (eOutputOrder == eByteOrdering.Internal) eOutputOrder = InternalByteOrder;

				if (eInputOrder == eOutputOrder)
				{
					u16Value = BitConverter.ToUInt16(byaryData,i32StartIndex);
				}
				else
				{
					// The swap is done in place, so the caller's buffer keeps the swapped bytes
					// after this call.
					Array.Reverse(byaryData,i32StartIndex,2);
					u16Value = BitConverter.ToUInt16(byaryData,i32StartIndex);
				}
				i32StartIndex += 2;
			}

			/// <summary>
			/// Converts data from one endian format to another for an int.
			/// </summary>
			/// <param name="eInputOrder">Byte ordering of the input data.</param>
			/// <param name="eOutputOrder">Byte ordering of the returned data.</param>
			/// <param name="byaryData">Data array containing the data to convert.</param>
			/// <param name="i32StartIndex">Starting index in the array of the data to convert.</param>
			/// <param name="i32Value">Converted data.</param>
			public static void ToValue(eByteOrdering eInputOrder,eByteOrdering eOutputOrder,byte [] byaryData,ref int i32StartIndex,out Int32 i32Value)
			{
				// Map the internal to the native
				if (eInputOrder == eByteOrdering.Internal) eInputOrder = InternalByteOrder;
				if (eOutputOrder == eByteOrdering.Internal) eOutputOrder = InternalByteOrder;

				if (eInputOrder == eOutputOrder)
				{
					i32Value = BitConverter.ToInt32(byaryData,i32StartIndex);
				}
				else
				{
					// The 4 bytes are reversed inside the caller's array; for example, 00 00 00 01
					// in Network order becomes 01 00 00 00 and reads as 1 on a little-endian host.
					Array.Reverse(byaryData,i32StartIndex,4);
					i32Value = BitConverter.ToInt32(byaryData,i32StartIndex);
				}
				// The index always moves forward by the size of the type, even when no swap
				// happened.
				i32StartIndex += 4;
			}

			/// <summary>
			/// Converts data from one endian format to another for an unsigned int.
			/// </summary>
			/// <param name="eInputOrder">Byte ordering of the input data.</param>
			/// <param name="eOutputOrder">Byte ordering of the returned data.</param>
			/// <param name="byaryData">Data array containing the data to convert.</param>
			/// <param name="i32StartIndex">Starting index in the array of the data to convert.</param>
			/// <param name="u32Value">Converted data.</param>
			public static void ToValue(eByteOrdering eInputOrder,eByteOrdering eOutputOrder,byte [] byaryData,ref int i32StartIndex,out UInt32 u32Value)
			{
				// Map the internal to the native
				if (eInputOrder == eByteOrdering.Internal) eInputOrder = InternalByteOrder;
				if (eOutputOrder == eByteOrdering.Internal) eOutputOrder = InternalByteOrder;

				if (eInputOrder == eOutputOrder)
				{
					u32Value = BitConverter.ToUInt32(byaryData,i32StartIndex);
				}
				else
				{
					// The swap is done in place, so the caller's buffer keeps the swapped bytes
					// after this call.
					Array.Reverse(byaryData,i32StartIndex,4);
					u32Value = BitConverter.ToUInt32(byaryData,i32StartIndex);
				}
				i32StartIndex += 4;
			}

			/// <summary>
			/// Converts data from one endian format to another for a long.
			/// </summary>
			/// <param name="eInputOrder">Byte ordering of the input data.</param>
			/// <param name="eOutputOrder">Byte ordering of the returned data.</param>
			/// <param name="byaryData">Data array containing the data to convert.</param>
			/// <param name="i32StartIndex">Starting index in the array of the data to convert.</param>
			/// <param name="i64Value">Converted data.</param>
			public static void ToValue(eByteOrdering eInputOrder,eByteOrdering eOutputOrder,byte [] byaryData,ref int i32StartIndex,out Int64 i64Value)
			{
				// Map the internal to the native
				if (eInputOrder == eByteOrdering.Internal) eInputOrder = InternalByteOrder;
				if (eOutputOrder == eByteOrdering.Internal) eOutputOrder = InternalByteOrder;

				if (eInputOrder == eOutputOrder)
				{
					i64Value = BitConverter.ToInt64(byaryData,i32StartIndex);
				}
				else
				{
					// All 8 bytes are reversed in place inside the caller's array, and the index
					// then moves forward by 8.
					Array.Reverse(byaryData,i32StartIndex,8);
					i64Value = BitConverter.ToInt64(byaryData,i32StartIndex);
				}
				i32StartIndex += 8;
			}

			/// <summary>
			/// Converts data from one endian format to another for an unsigned long.
			/// </summary>
			/// <param name="eInputOrder">Byte ordering of the input data.</param>
			/// <param name="eOutputOrder">Byte ordering of the returned data.</param>
			/// <param name="byaryData">Data array containing the data to convert.</param>
			/// <param name="i32StartIndex">Starting index in the array of the data to convert.</param>
			/// <param name="u64Value">Converted data.</param>
			public static void ToValue(eByteOrdering eInputOrder,eByteOrdering eOutputOrder,byte [] byaryData,ref int i32StartIndex,out UInt64 u64Value)
			{
				// Map the internal to the native
				if (eInputOrder == eByteOrdering.Internal) eInputOrder = InternalByteOrder;
				if (eOutputOrder == eByteOrdering.Internal) eOutputOrder = InternalByteOrder;

				if (eInputOrder == eOutputOrder)
				{
					u64Value = BitConverter.ToUInt64(byaryData,i32StartIndex);
				}
				else
				{
					// The swap is done in place, so the caller's buffer keeps the swapped bytes
					// after this call.
					Array.Reverse(byaryData,i32StartIndex,8);
					u64Value = BitConverter.ToUInt64(byaryData,i32StartIndex);
				}
				i32StartIndex += 8;
			}

			/// <summary>
			/// Converts data from one endian format to another for a single.
			/// </summary>
			/// <param name="eInputOrder">Byte ordering of the input data.</param>
			/// <param name="eOutputOrder">Byte ordering of the returned data.</param>
			/// <param name="byaryData">Data array containing the data to convert.</param>
			/// <param name="i32StartIndex">Starting index in the array of the data to convert.</param>
			/// <param name="f32Value">Converted data.</param>
			public static void ToValue(eByteOrdering eInputOrder,eByteOrdering eOutputOrder,byte [] byaryData,ref int i32StartIndex,out Single f32Value)
			{
				// Map the internal to the native
				if (eInputOrder == eByteOrdering.Internal) eInputOrder = InternalByteOrder;
				if (eOutputOrder == eByteOrdering.Internal) eOutputOrder = InternalByteOrder;

				if (eInputOrder == eOutputOrder)
				{
					f32Value = BitConverter.ToSingle(byaryData,i32StartIndex);
				}
				else
				{
					// The float's 4 bytes are reversed before decoding. Both orders must be
					// resolved first, because an unresolved Internal would never equal Network or
					// Reverse.
					Array.Reverse(byaryData,i32StartIndex,4);
					f32Value = BitConverter.ToSingle(byaryData,i32StartIndex);
				}
				i32StartIndex += 4;
			}

			/// <summary>
			/// Converts data from one endian format to another for a double.
			/// </summary>
			/// <param name="eInputOrder">Byte ordering of the input data.</param>
			/// <param name="eOutputOrder">Byte ordering of the returned data.</param>
			/// <param name="byaryData">Data array containing the data to convert.</param>
			/// <param name="i32StartIndex">Starting index in the array of the data to convert.</param>
			/// <param name="f64Value">Converted data.</param>
			public static void ToValue(eByteOrdering eInputOrder,eByteOrdering eOutputOrder,byte [] byaryData,ref int i32StartIndex,out Double f64Value)
			{
				// Map the internal to the native
				if (eInputOrder == eByteOrdering.Internal) eInputOrder = InternalByteOrder;
				if (eOutputOrder == eByteOrdering.Internal) eOutputOrder = InternalByteOrder;

				if (eInputOrder == eOutputOrder)
				{
					f64Value = BitConverter.ToDouble(byaryData,i32StartIndex);
				}
				else
				{
					// The double's 8 bytes are reversed in place before decoding, so the source
					// buffer is left changed.
					Array.Reverse(byaryData,i32StartIndex,8);
					f64Value = BitConverter.ToDouble(byaryData,i32StartIndex);
				}
				i32StartIndex += 8;
			}

			/// <summary>
			/// Converts data from one endian format to another and stores it in the output data array, an array of bytes.
			/// </summary>
			/// <param name="i16Value">short value to convert.</param>
			/// <param name="eInputOrder">Byte ordering of the input data.</param>
			/// <param name="eOutputOrder">Byte ordering of the returned data.</param>
			/// <param name="byaryData">Data array that receives the new data.</param>
			/// <param name="i32StartIndex">Starting index in the array to store the data.</param>
			public static void FromValue(Int16 i16Value,eByteOrdering eInputOrder,eByteOrdering eOutputOrder,ref byte [] byaryData,ref int i32StartIndex)
			{
				// Map the internal to the native
				if (eInputOrder == eByteOrdering.Internal) eInputOrder = InternalByteOrder;
				if (eOutputOrder == eByteOrdering.Internal) eOutputOrder = InternalByteOrder;

				// GetBytes returns a new array in the host's order, so swapping it leaves the
				// caller's value and the buffer untouched until the copy below.
				byte [] byary = BitConverter.GetBytes(i16Value);

				if (eInputOrder != eOutputOrder)
				{
					Array.Reverse(byary); // Place bytes in correct order
				}

				// The destination must already hold at least 2 bytes from i32StartIndex, because
				// Array.Copy does not grow it even though it is passed by ref.
				Array.Copy(byary, 0, byaryData,i32StartIndex,byary.Length);

				// The index moves forward by the number of bytes written, so successive FromValue
				// calls pack fields next to each other.
				i32StartIndex += 2;
			}

			/// <summary>
			/// Converts data from one endian format to another and stores it in the output data array, an array of bytes.
			/// </summary>
			/// <param name="u16Value">unsigned short value to convert.</param>
			/// <param name="eInputOrder">Byte ordering of the input data.</param>
			/// <param name="eOutputOrder">Byte ordering of the returned data.</param>
			/// <param name="byaryData">Data array that receives the new data.</param>
			/// <param name="i32StartIndex">Starting index in the array to store the data.</param>
			public static void FromValue(UInt16 u16Value,eByteOrdering eInputOrder,eByteOrdering eOutputOrder,ref byte [] byaryData,ref int i32StartIndex)
			{
				// Map the internal to the native
				if (eInputOrder == eByteOrdering.Internal) eInputOrder = InternalByteOrder;
				if (eOutputOrder == eByteOrdering.Internal) eOutputOrder = InternalByteOrder;

				byte [] byary = BitConverter.GetBytes(u16Value);

				if (eInputOrder != eOutputOrder)
				{
					Array.Reverse(byary); // Place bytes in correct order
				}

				// The destination must already have room for 2 bytes at i32StartIndex, or
				// Array.Copy throws.
				Array.Copy(byary, 0, byaryData,i32StartIndex,byary.Length);

				i32StartIndex += 2;
			}

			/// <summary>
			/// Converts data from one endian format to another and stores it in the output data array, an array of bytes.
			/// </summary>
			/// <param name="i32Value">int value to convert.</param>
			/// <param name="eInputOrder">Byte ordering of the input data.</param>
			/// <param name="eOutputOrder">Byte ordering of the returned data.</param>
			/// <param name="byaryData">Data array that receives the new data.</param>
			/// <param name="i32StartIndex">Starting index in the array to store the data.</param>
			public static void FromValue(Int32 i32Value,eByteOrdering eInputOrder,eByteOrdering eOutputOrder,ref byte [] byaryData,ref int i32StartIndex)
			{
				// Map the internal to the native
				if (eInputOrder == eByteOrdering.Internal) eInputOrder = InternalByteOrder;
				if (eOutputOrder == eByteOrdering.Internal) eOutputOrder = InternalByteOrder;

				byte [] byary = BitConverter.GetBytes(i32Value);

				// For example, with input Internal on a little-endian host and output Network, the
				// value 1 is written as 00 00 00 01.
				if (eInputOrder != eOutputOrder)
				{
					Array.Reverse(byary); // Place bytes in correct order
				}

				// The destination must already have room for 4 bytes at i32StartIndex, or
				// Array.Copy throws.
				Array.Copy(byary, 0, byaryData,i32StartIndex,byary.Length);

				i32StartIndex += 4;
			}

			/// <summary>
			/// Converts data from one endian format to another and stores it in the output data array, an array of bytes.
			/// </summary>
			/// <param name="u32Value">unsigned int value to convert.</param>
			/// <param name="eInputOrder">Byte ordering of the input data.</param>
			/// <param name="eOutputOrder">Byte ordering of the returned data.</param>
			/// <param name="byaryData">Data array that receives the new data.</param>
			/// <param name="i32StartIndex">Starting index in the array to store the data.</param>
			public static void FromValue(UInt32 u32Value,eByteOrdering eInputOrder,eByteOrdering eOutputOrder,ref byte [] byaryData,ref int i32StartIndex)
			{
				// Map the internal to the native
				if (eInputOrder == eByteOrdering.Internal) eInputOrder = InternalByteOrder;
				if (eOutputOrder == eByteOrdering.Internal) eOutputOrder = InternalByteOrder;

				byte [] byary = BitConverter.GetBytes(u32Value);

				if (eInputOrder != eOutputOrder)
				{
					Array.Reverse(byary); // Place bytes in correct order
				}

				// The destination must already have room for 4 bytes at i32StartIndex, or
				// Array.Copy throws.
				Array.Copy(byary, 0, byaryData,i32StartIndex,byary.Length);

				i32StartIndex += 4;
			}

			/// <summary>
			/// Converts data from one endian format to another and stores it in the output data array, an array of bytes.
			/// </summary>
			/// <param name="i64Value">long value to convert.</param>
			/// <param name="eInputOrder">Byte ordering of the input data.</param>
			/// <param name="eOutputOrder">Byte ordering of the returned data.</param>
			/// <param name="byaryData">Data array that receives the new data.</param>
			/// <param name="i32StartIndex">Starting index in the array to store the data.</param>
			public static void FromValue(Int64 i64Value,eByteOrdering eInputOrder,eByteOrdering eOutputOrder,ref byte [] byaryData,ref int i32StartIndex)
			{
				// Map the internal to the native
				if (eInputOrder == eByteOrdering.Internal) eInputOrder = InternalByteOrder;
				if (eOutputOrder == eByteOrdering.Internal) eOutputOrder = InternalByteOrder;

				byte [] byary = BitConverter.GetBytes(i64Value);

				if (eInputOrder != eOutputOrder)
				{
					Array.Reverse(byary); // Place bytes in correct order
				}

				// The destination must already have room for 8 bytes at i32StartIndex, or
				// Array.Copy throws.
				Array.Copy(byary, 0, byaryData,i32StartIndex,byary.Length);

				i32StartIndex += 8;
			}

			/// <summary>
			/// Converts data from one endian format to another and stores it in the output data array, an array of bytes.
			/// </summary>
			/// <param name="u64Value">unsigned long value to convert.</param>
			/// <param name="eInputOrder">Byte ordering of the input data.</param>
			/// <param name="eOutputOrder">Byte ordering of the returned data.</param>
			/// <param name="byaryData">Data array that receives the new data.</param>
			/// <param name="i32StartIndex">Starting index in the array to store the data.</param>
			public static void FromValue(UInt64 u64Value,eByteOrdering eInputOrder,eByteOrdering eOutputOrder,ref byte [] byaryData,ref int i32StartIndex)
			{
				// Map the internal to the native
				if (eInputOrder == eByteOrdering.Internal) eInputOrder = InternalByteOrder;
				if (eOutputOrder == eByteOrdering.Internal) eOutputOrder = InternalByteOrder;

				byte [] byary = BitConverter.GetBytes(u64Value);

				if (eInputOrder != eOutputOrder)
				{
					Array.Reverse(byary); // Place bytes in correct order
				}

				// The destination must already have room for 8 bytes at i32StartIndex, or
				// Array.Copy throws.
				Array.Copy(byary, 0, byaryData,i32StartIndex,byary.Length);

				i32StartIndex += 8;
			}

			/// <summary>
			/// Converts data from one endian format to another and stores it in the output data array, an array of bytes.
			/// </summary>
			/// <param name="f32Value">single value to convert.</param>
			/// <param name="eInputOrder">Byte ordering of the input data.</param>
			/// <param name="eOutputOrder">Byte ordering of the returned data.</param>
			/// <param name="byaryData">Data array that receives the new data.</param>
			/// <param name="i32StartIndex">Starting index in the array to store the data.</param>
			public static void FromValue(Single f32Value,eByteOrdering eInputOrder,eByteOrdering eOutputOrder,ref byte [] byaryData,ref int i32StartIndex)
			{
				// Map the internal to the native
				if (eInputOrder == eByteOrdering.Internal) eInputOrder = InternalByteOrder;
				if (eOutputOrder == eByteOrdering.Internal) eOutputOrder = InternalByteOrder;

				byte [] byary = BitConverter.GetBytes(f32Value);

				if (eInputOrder != eOutputOrder)
				{
					Array.Reverse(byary); // Place bytes in correct order
				}

				// The float's raw bits are written, not a rounded integer, and 4 bytes are used.
				Array.Copy(byary, 0, byaryData,i32StartIndex,byary.Length);

				i32StartIndex += 4;
			}

			/// <summary>
			/// Converts data from one endian format to another and stores it in the output data array, an array of bytes.
			/// </summary>
			/// <param name="f64Value">double value to convert.</param>
			/// <param name="eInputOrder">Byte ordering of the input data.</param>
			/// <param name="eOutputOrder">Byte ordering of the returned data.</param>
			/// <param name="byaryData">Data array that receives the new data.</param>
			/// <param name="i32StartIndex">Starting index in the array to store the data.</param>
			public static void FromValue(double f64Value,eByteOrdering eInputOrder,eByteOrdering eOutputOrder,ref byte [] byaryData,ref int i32StartIndex)
			{
				// Map the internal to the native
				if (eInputOrder == eByteOrdering.Internal) eInputOrder = InternalByteOrder;
				if (eOutputOrder == eByteOrdering.Internal) eOutputOrder = InternalByteOrder;

				byte [] byary = BitConverter.GetBytes(f64Value);

				if (eInputOrder != eOutputOrder)
				{
					Array.Reverse(byary); // Place bytes in correct order
				}

				// The double's raw bits are written and 8 bytes are used. The destination must
				// already have that room.
				Array.Copy(byary, 0, byaryData, i32StartIndex, byary.Length);

				i32StartIndex += 8;
			}
		}
	}
}
