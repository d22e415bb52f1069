/*
 * Checks the controller library's pure helpers without a live connection: firmware version
 * parsing, byte-order conversion, the growable byte buffer, Item read setup and tag prefixes,
 * object code mapping, and the typed data getters. Each test builds its inputs by hand. The Item
 * getters read data written straight into aryVariantReadWriteData after SetFlags, not data from a
 * read. A setup call must come before GetTag or any getter, because the setup fixes both the tag
 * prefix and the attributes a getter will accept.
 */
using System;
using Xunit;
using Pelsarix.Controller;
using static Pelsarix.Controller.Controller;

namespace Pelsarix.Controller.Tests
{
    // Rules the jobs rest on that need no controller.
    public class RuleTests
    {
        [Fact]
        public void FirmwareVersionWeighsTheReleaseLetterAndRefusesShortText()
        {
            // "R9.02C" gives 9.0202 and "R9.02d" gives 9.0203, so the trailing letter adds 0.0001
            // per step past A, and lower case counts like upper case; "R10.1A" gives 10.01, so the
            // minor part is read as hundredths.
            double f64;
            Assert.True(Controller.ConvertFirmwareVersionToDouble("R9.02C", out f64));
            Assert.Equal(9.0202, f64, 6);
            Assert.True(Controller.ConvertFirmwareVersionToDouble("R9.02d", out f64));
            Assert.Equal(9.0203, f64, 6);
            Assert.True(Controller.ConvertFirmwareVersionToDouble("R10.1A", out f64));
            Assert.Equal(10.01, f64, 6);

            // Text shorter than the full form fails, null fails without throwing, and on failure
            // the out value is set to 0.
            Assert.False(Controller.ConvertFirmwareVersionToDouble("R9.0", out f64));
            Assert.Equal(0, f64);
            Assert.False(Controller.ConvertFirmwareVersionToDouble(null, out f64));
            Assert.Equal(0, f64);
        }

        [Fact]
        public void EndianReadsAndWritesBothByteOrders()
        {
            byte[] aby = { 0x01, 0x02, 0x03, 0x04 };
            int i = 0;
            int i32;
            // Reverse order takes the first byte as least significant, so 01 02 03 04 becomes
            // 0x04030201; the index moves past the four bytes read.
            Endian.ToValue(Endian.eByteOrdering.Reverse, Endian.eByteOrdering.Internal, aby, ref i, out i32);
            Assert.Equal(0x04030201, i32);
            Assert.Equal(4, i);

            aby = new byte[] { 0x01, 0x02, 0x03, 0x04 };
            i = 0;
            // Network order takes the first byte as most significant.
            Endian.ToValue(Endian.eByteOrdering.Network, Endian.eByteOrdering.Internal, aby, ref i, out i32);
            Assert.Equal(0x01020304, i32);

            byte[] abyOut = new byte[10];
            i = 2;
            // Writing starts at index 2, so the first two bytes stay zero and the index ends at 2
            // + 8 = 10; Reverse puts the least significant byte first.
            Endian.FromValue((Int64)0x0102030405060708, Endian.eByteOrdering.Internal, Endian.eByteOrdering.Reverse, ref abyOut, ref i);
            Assert.Equal(10, i);
            Assert.Equal(new byte[] { 0, 0, 8, 7, 6, 5, 4, 3, 2, 1 }, abyOut);

            i = 0;
            // An Int16 writes only two bytes, overwriting the first two of the array from the
            // previous step.
            Endian.FromValue((Int16)0x0102, Endian.eByteOrdering.Internal, Endian.eByteOrdering.Network, ref abyOut, ref i);
            Assert.Equal(new byte[] { 1, 2 }, new[] { abyOut[0], abyOut[1] });

            i = 0;
            byte[] abyFloat = new byte[4];
            // A float written in network order and read back in network order keeps its value.
            Endian.FromValue(1.5f, Endian.eByteOrdering.Internal, Endian.eByteOrdering.Network, ref abyFloat, ref i);
            i = 0;
            float f32;
            Endian.ToValue(Endian.eByteOrdering.Network, Endian.eByteOrdering.Internal, abyFloat, ref i, out f32);
            Assert.Equal(1.5f, f32);
        }

        [Fact]
        public void ByteBucketGrowsPastItsSizeAndKeepsItsBytes()
        {
            // The start size of 4 is too small: 3 bytes plus 6 more gives 9. The second Fill
            // copies 6 bytes from offset 1, skipping the leading 9. The backing array grows to 16.
            ByteBucket bucket = new ByteBucket(4);
            bucket.Fill(new byte[] { 1, 2, 3 }, 0, 3);
            bucket.Fill(new byte[] { 9, 4, 5, 6, 7, 8, 9 }, 1, 6);
            Assert.Equal(16, bucket.byaryBucket.Length);

            byte[] aby;
            // Retrieve returns only the 9 filled bytes, not the 16-byte backing array.
            bucket.Retrieve(out aby);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }, aby);

            // After Empty the next Fill starts again at position 0.
            bucket.Empty();
            bucket.Fill(new byte[] { 42 }, 0, 1);
            bucket.Retrieve(out aby);
            Assert.Equal(new byte[] { 42 }, aby);
        }

        [Fact]
        public void ItemReadSetupsRefuseWrongTypesTagsAndLengths()
        {
            Item item = new Item();
            // Type invalid is refused, and so are table types given only a tag and a type; a plain
            // integer32 is accepted and its tag gets the "^" prefix.
            Assert.False(item.SetRead(Item.eItemTypes.invalid));
            Assert.False(item.SetRead("Tbl", Item.eItemTypes.integer32table));
            Assert.False(item.SetRead("Tbl", Item.eItemTypes.pstringtable));
            Assert.True(item.SetRead("Var", Item.eItemTypes.integer32));
            Assert.Equal("^Var", item.GetTag());

            var analog = new[] { Item.eAnalogPointAttributes.eu, Item.eAnalogPointAttributes.maximum };
            // Refused here are a non-analog type, an empty tag, a length of 3 beyond the two
            // attributes given, and a length of 0.
            Assert.False(item.SetAnalogRead("Tank", Item.eItemTypes.dpoint, analog, 2));
            Assert.False(item.SetAnalogRead("", Item.eItemTypes.apoint, analog, 2));
            Assert.False(item.SetAnalogRead("Tank", Item.eItemTypes.apoint, analog, 3));
            Assert.False(item.SetAnalogRead("Tank", Item.eItemTypes.apoint, analog, 0));
            // A refused setup leaves the item's type invalid, not the integer32 set earlier.
            Assert.Equal(Item.eItemTypes.invalid, item.GetItemType());
            // The tag's spaces are trimmed before the "~" prefix is added, and a length of 1 uses
            // only the first of the two attributes.
            Assert.True(item.SetAnalogRead(" Tank ", Item.eItemTypes.apoint, analog, 1));
            Assert.Equal("~Tank", item.GetTag());

            var discrete = new[] { Item.eDiscretePointAttributes.state };
            // Refused here are an analog type, a null tag, and a length of 2 beyond the single
            // attribute; the pointer type pdpoint is accepted and tagged with "PTR_".
            Assert.False(item.SetDiscreteRead("Pump", Item.eItemTypes.apoint, discrete, 1));
            Assert.False(item.SetDiscreteRead(null, Item.eItemTypes.dpoint, discrete, 1));
            Assert.False(item.SetDiscreteRead("Pump", Item.eItemTypes.dpoint, discrete, 2));
            Assert.True(item.SetDiscreteRead("Pump", Item.eItemTypes.pdpoint, discrete, 1));
            Assert.Equal("PTR_Pump", item.GetTag());

            var pid = new[] { Item.ePidAttributes.input };
            // A non-PID type and a negative length are refused.
            Assert.False(item.SetPidRead("Loop", Item.eItemTypes.chart, pid, 1));
            Assert.False(item.SetPidRead("Loop", Item.eItemTypes.pid, pid, -1));
            Assert.True(item.SetPidRead("Loop", Item.eItemTypes.pid, pid, 1));
            Assert.Equal("|Loop", item.GetTag());
        }

        [Fact]
        public void ObjectEnumGivesAValidTypeForEachKnownObjectCode()
        {
            bool bValid, bTable, bString, bPointer;
            Item.eItemTypes eType;
            Controller controller = new Controller();
            // The same object code maps to integer32 for a plain name and to pinteger32 when the
            // name carries "PTR_"; code 1 is reported as not valid.
            controller.GetObjectEnum("Counter", 8388608, 0, out bValid, out eType, out bTable, out bString, out bPointer);
            Assert.True(bValid);
            Assert.Equal(Item.eItemTypes.integer32, eType);
            controller.GetObjectEnum("PTR_Counter", 8388608, 0, out bValid, out eType, out bTable, out bString, out bPointer);
            Assert.Equal(Item.eItemTypes.pinteger32, eType);
            controller.GetObjectEnum("Counter", 1, 0, out bValid, out eType, out bTable, out bString, out bPointer);
            Assert.False(bValid);
        }

        [Fact]
        public void TagExtensionMarksEachKind()
        {
            // Integer32 and downtimer share "^"; each pointer type gets "PTR_"; timedate has no
            // prefix and returns an empty string in place of the tag.
            Assert.Equal("^T", Item.AddTagExtension("T", Item.eItemTypes.integer32));
            Assert.Equal("^T", Item.AddTagExtension("T", Item.eItemTypes.downtimer));
            Assert.Equal("*T", Item.AddTagExtension("T", Item.eItemTypes.stringvariable));
            Assert.Equal("}T", Item.AddTagExtension("T", Item.eItemTypes.float32table));
            Assert.Equal("{T", Item.AddTagExtension("T", Item.eItemTypes.stringtable));
            Assert.Equal("&T", Item.AddTagExtension("T", Item.eItemTypes.chart));
            Assert.Equal("~T", Item.AddTagExtension("T", Item.eItemTypes.dpoint));
            Assert.Equal("|T", Item.AddTagExtension("T", Item.eItemTypes.pid));
            Assert.Equal("PTR_T", Item.AddTagExtension("T", Item.eItemTypes.pstringtable));
            Assert.Equal("PTR_T", Item.AddTagExtension("T", Item.eItemTypes.ppid));
            Assert.Equal("", Item.AddTagExtension("T", Item.eItemTypes.timedate));
        }

        [Fact]
        public void ChartStatusReadsTheLowTwoBitsOfAChartOnly()
        {
            Item item = new Item();
            item.SetRead("Chart", Item.eItemTypes.chart);
            // The value array is filled by hand in place of a controller read.
            item.aryVariantReadWriteData = Item.NewVariantDataArray(1);
            item.SetFlags(true, 0);
            // Only the low two bits count: 0 is stopped, 1 running, 2 and 3 suspended, and 5
            // (binary 101) has low bits 01, so it reads as running.
            int[] ai = { 0, 1, 2, 3, 5 };
            eChartStatus[] expected = { eChartStatus.Stopped, eChartStatus.Running, eChartStatus.Suspended, eChartStatus.Suspended, eChartStatus.Running };
            for (int i = 0; i < ai.Length; i++)
            {
                item.aryVariantReadWriteData[0].i32 = ai[i];
                eChartStatus status;
                Assert.True(item.GetData(out status));
                Assert.Equal(expected[i], status);
            }

            // With the type no longer chart, the chart status getter returns false.
            item.eType = Item.eItemTypes.integer32;
            eChartStatus notAChart;
            Assert.False(item.GetData(out notAChart));
        }

        [Fact]
        public void PointAndPidDataRefuseAnAttributeNotRequested()
        {
            Item analog = new Item();
            analog.SetAnalogRead("Tank", Item.eItemTypes.apoint, new[] { Item.eAnalogPointAttributes.eu }, 1);
            analog.aryVariantReadWriteData = Item.NewVariantDataArray(1);
            // Under Version1 access the analog eu value is held as float bits in u32IntFeature1,
            // so 2.5f is stored through SingleToUInt32.
            analog.aryVariantReadWriteData[0].apoint = new DataPointInformation { u32IntFeature1 = Endian.SingleToUInt32(2.5f) };
            analog.eDataAccessMethod = FastDataAccessEnumerations.Version1;
            analog.SetFlags(true, 0);
            float f32;
            Assert.True(analog.GetAnalogData(Item.eAnalogPointAttributes.eu, out f32));
            Assert.Equal(2.5f, f32);
            // Maximum was not requested at setup, so the getter refuses it even though data
            // exists.
            Assert.False(analog.GetAnalogData(Item.eAnalogPointAttributes.maximum, out f32));

            Item discrete = new Item();
            discrete.SetDiscreteRead("Pump", Item.eItemTypes.dpoint, new[] { Item.eDiscretePointAttributes.state }, 1);
            discrete.aryVariantReadWriteData = Item.NewVariantDataArray(1);
            discrete.aryVariantReadWriteData[0].dpoint = new DataPointInformation { u8IntLatch = 0x05, u32IntFeature1 = 3 };
            discrete.eDataAccessMethod = FastDataAccessEnumerations.Version1;
            discrete.SetFlags(true, 0);
            bool b;
            Assert.True(discrete.GetDiscreteData(Item.eDiscretePointAttributes.state, out b));
            Assert.True(b);
            // Only state was requested, so onlatch through the bool overload and counter through
            // the int overload both fail.
            Assert.False(discrete.GetDiscreteData(Item.eDiscretePointAttributes.onlatch, out b));
            int i32;
            Assert.False(discrete.GetDiscreteData(Item.eDiscretePointAttributes.counter, out i32));

            Item pid = new Item();
            pid.SetPidRead("Loop", Item.eItemTypes.pid, new[] { Item.ePidAttributes.setpoint }, 1);
            pid.aryVariantReadWriteData = Item.NewVariantDataArray(1);
            pid.aryVariantReadWriteData[0].pid = new PacPid();
            // The setpoint is placed in the PID's Ival block as 4f.
            pid.aryVariantReadWriteData[0].pid.Ival.f32Pid_Setpoint = 4f;
            pid.SetFlags(true, 0);
            Assert.True(pid.GetPidData(Item.ePidAttributes.setpoint, out f32));
            Assert.Equal(4f, f32);
            Assert.False(pid.GetPidData(Item.ePidAttributes.input, out f32));
            // Input and automanual were not requested and fail; automanual goes through the bool
            // overload.
            Assert.False(pid.GetPidData(Item.ePidAttributes.automanual, out b));
        }
    }
}
