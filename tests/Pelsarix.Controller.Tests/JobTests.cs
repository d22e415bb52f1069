using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ControllerStandIn;
using Xunit;
using static Pelsarix.Controller.Controller;

namespace Pelsarix.Controller.Tests
{
    /// <summary>A stand-in on a free loopback port and a Controller with a session open on it.</summary>
    sealed class Connected : IDisposable
    {
        /// <summary>
        /// Assigned once in the constructor; Dispose stops it last, after the Controller has let go
        /// of its session.
        /// </summary>
        public readonly StandIn StandIn;
        public readonly Controller Controller = new Controller();

        public Connected(string sFirmware = StandIn.DefaultFirmware)
        {
            StandIn = new StandIn(StandIn.DefaultStrategyFile, sFirmware);
            StandIn.Start(0);
            // 2000 is the connect timeout handed to OpenSession; asserting here makes a failed
            // connect fail the test at its setup rather than at a later job.
            Assert.Equal(ErrorResponse.Success, Controller.OpenSession("127.0.0.1", StandIn.Port, 2000));
        }

        public void Dispose()
        {
            Controller.CloseSession();
            Controller.Dispose();
            StandIn.Dispose();
        }
    }

    /// <summary>Each job run through Controller against the stand-in, as a caller would.</summary>
    public class JobTests
    {
        /// <summary>
        /// Both firmware versions must open in Version1 data access on a blocking socket; they
        /// differ only in whether replies are counted (bResponseTracking).
        /// </summary>
        [Theory]
        [InlineData("R9.05A", true)]
        [InlineData("R9.02C", false)]
        public void SessionOpensInTheFramingTheFirmwareHas(string sFirmware, bool bCounted)
        {
            using (Connected c = new Connected(sFirmware))
            {
                Assert.Equal(FastDataAccessEnumerations.Version1, c.Controller.DataAccessMethod);
                Assert.True(c.Controller.Tcp.ClientSocket.Blocking);
                Assert.Equal(bCounted, c.Controller.bResponseTracking);
                // A part number and a variable read prove the session works in the framing chosen,
                // not merely that it opened.
                string sPart;
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.partnumber, out sPart));
                Assert.Equal(StandIn.DefaultPartNumber, sPart);
                int i32;
                Assert.Equal(ErrorResponse.Success, c.Controller.Read32BitIntegerVariable("Counter", false, out i32));
                Assert.Equal(42, i32);
            }
        }

        [Fact]
        public void SessionToAPortWithNothingListeningFails()
        {
            // Binding port 0 and reading the endpoint back yields a port the OS just handed out;
            // stopping the listener leaves that port free with nothing listening on it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int i32Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (Controller controller = new Controller())
            {
                // A 200 ms timeout keeps the refused connect short; the result must be
                // CommunicationFault, not an exception.
                Assert.Equal(ErrorResponse.CommunicationFault, controller.OpenSession("127.0.0.1", i32Port, 200));
            }
            // After a session's connect, a port that cannot be fails at once, not after the timeout.
            using (new Connected())
            using (Controller controller = new Controller())
            {
                Stopwatch watch = Stopwatch.StartNew();
                // 65536 is one past the largest TCP port, 65535.
                Assert.Equal(ErrorResponse.CommunicationFault, controller.OpenSession("127.0.0.1", 65536, 2000));
                // The bound of 1000 ms is half the 2000 ms timeout, so a failure that waited out
                // the timeout would fail this assert.
                Assert.InRange(watch.ElapsedMilliseconds, 0, 1000);
            }
        }

        [Fact]
        public void ReadItemGivesTheControllersTexts()
        {
            using (Connected c = new Connected())
            {
                string s;
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.firmwareversion, out s));
                Assert.Equal(StandIn.DefaultFirmware, s);
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.partnumber, out s));
                Assert.Equal(StandIn.DefaultPartNumber, s);
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.strategyname, out s));
                Assert.Equal("StandInDemo", s);

                DateTime written = File.GetLastWriteTime(StandIn.DefaultStrategyFile);
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.strategytimestamp, out s));
                Assert.Equal(written.ToString("HH:mm:ss", CultureInfo.InvariantCulture), s);
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.strategydatestamp, out s));
                Assert.Equal(written.ToString("MM/dd/yy", CultureInfo.InvariantCulture), s);

                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.timedate, out s));
                // The clock text is the time, four spaces, then a two-digit-year date, as the
                // ParseExact pattern spells out.
                DateTime clock = DateTime.ParseExact(s, "HH:mm:ss'    'MM/dd/yy", CultureInfo.InvariantCulture);
                // Five seconds either way allows for the round trip and for the seconds lost in
                // formatting.
                Assert.InRange((clock - DateTime.Now).TotalSeconds, -5, 5);

                // stackdepth is a number, so asking for it through the string overload gives
                // ArgumentFault; the int overload in the next test succeeds.
                Assert.Equal(ErrorResponse.ArgumentFault, c.Controller.ReadItem(Item.eItemTypes.stackdepth, out s));
            }
        }

        [Fact]
        public void ReadItemGivesTheControllersNumbers()
        {
            using (Connected c = new Connected())
            {
                int i32;
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.stackdepth, out i32));
                Assert.Equal(0, i32);
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.volatilememory, out i32));
                // 16 << 20 is 16,777,216 bytes; the value must be positive and no larger.
                Assert.InRange(i32, 1, 16 << 20);
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.nonvolatilememory, out i32));
                // 2 << 20 is 2,097,152 bytes.
                Assert.InRange(i32, 1, 2 << 20);
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.filememory, out i32));
                Assert.True(i32 > 0);
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.uptimeseconds, out i32));
                Assert.InRange(i32, 0, 60);
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.autorunstatus, out i32));
                Assert.Equal(1, i32);
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.chartsrunningcount, out i32));
                Assert.Equal(1, i32);
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.getmessagequeuecount, out i32));
                Assert.Equal(0, i32);
            }
        }

        [Fact]
        public void ReadItemPucSucceeds()
        {
            using (Connected c = new Connected())
            {
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItemPuc());
            }
        }

        /// <summary>
        /// The two cases run the same writes and reads once by name and once through the P-prefixed
        /// pointers with bPointer set.
        /// </summary>
        [Theory]
        [InlineData("", false)]
        [InlineData("P", true)]
        public void VariablesReadBackWhatWasWritten(string sPrefix, bool bPointer)
        {
            using (Connected c = new Connected())
            {
                Controller controller = c.Controller;
                Assert.Equal(ErrorResponse.Success, controller.Write32BitIntegerVariable(sPrefix + "Counter", bPointer, -7));
                int i32;
                Assert.Equal(ErrorResponse.Success, controller.Read32BitIntegerVariable(sPrefix + "Counter", bPointer, out i32));
                Assert.Equal(-7, i32);

                // 9000000000123 is beyond the range of a 32-bit integer, so only a full 64-bit
                // path returns it intact.
                Assert.Equal(ErrorResponse.Success, controller.Write64BitIntegerVariable(sPrefix + "Total", bPointer, 9000000000123L));
                long i64;
                Assert.Equal(ErrorResponse.Success, controller.Read64BitIntegerVariable(sPrefix + "Total", bPointer, out i64));
                Assert.Equal(9000000000123L, i64);

                Assert.Equal(ErrorResponse.Success, controller.Write32BitFloatVariable(sPrefix + "Temperature", bPointer, -3.25f));
                float f32;
                Assert.Equal(ErrorResponse.Success, controller.Read32BitFloatVariable(sPrefix + "Temperature", bPointer, out f32));
                Assert.Equal(-3.25f, f32);

                Assert.Equal(ErrorResponse.Success, controller.WriteStringVariable(sPrefix + "Greeting", bPointer, "good day"));
                string s;
                Assert.Equal(ErrorResponse.Success, controller.ReadStringVariable(sPrefix + "Greeting", bPointer, out s));
                Assert.Equal("good day", s);

                Assert.Equal(ErrorResponse.Success, controller.WriteUpTimerVariable(sPrefix + "Elapsed", bPointer, 5f));
                Assert.Equal(ErrorResponse.Success, controller.WriteDownTimerVariable(sPrefix + "Countdown", bPointer, 100f));
                // 300 ms lets both timers run: the up timer must reach at least 5.2 (5 plus 0.3,
                // less 0.1 slack) and the down timer drop to at most 99.8.
                Thread.Sleep(300);
                Assert.Equal(ErrorResponse.Success, controller.ReadUpTimerVariable(sPrefix + "Elapsed", bPointer, out f32));
                Assert.InRange(f32, 5.2f, 10f);
                Assert.Equal(ErrorResponse.Success, controller.ReadDownTimerVariable(sPrefix + "Countdown", bPointer, out f32));
                Assert.InRange(f32, 95f, 99.8f);

                // "Missing" has no prefix in either case, so both the plain and the pointer read
                // fail with ItemFault.
                Assert.Equal(ErrorResponse.ItemFault, controller.Read32BitIntegerVariable("Missing", bPointer, out i32));
            }
        }

        [Fact]
        public void TablesReadBackWhatWasWritten()
        {
            using (Connected c = new Connected())
            {
                Controller controller = c.Controller;
                // Writing 3 values from index 2 leaves indices 0, 1 and 5 as they were, which the
                // read from 0 with count 6 shows as 1, 2 and 0.
                Assert.Equal(ErrorResponse.Success, controller.Write32BitIntegerTable("Levels", false, new[] { 7, -8, 9 }, 2, 3));
                int[] ai;
                Assert.Equal(ErrorResponse.Success, controller.Read32BitIntegerTable("Levels", false, 0, 6, out ai));
                Assert.Equal(new[] { 1, 2, 7, -8, 9, 0 }, ai);

                // Written through the pointer PTotals and read back from Totals itself, so the
                // pointer write must land in its target table.
                Assert.Equal(ErrorResponse.Success, controller.Write64BitIntegerTable("PTotals", true, new[] { 1L << 40, -5L }, 6, 2));
                long[] al;
                // Reading from index 5 takes one element before the written ones, which stays 0.
                Assert.Equal(ErrorResponse.Success, controller.Read64BitIntegerTable("Totals", false, 5, 3, out al));
                Assert.Equal(new[] { 0L, 1L << 40, -5L }, al);

                // 300 elements take two TRange! batches of at most 250.
                float[] af = new float[300];
                for (int i = 0; i < af.Length; i++)
                    af[i] = i * 0.5f;
                // 300 elements from index 50 fill indices 50 to 349, and the read back goes
                // through the pointer PCurve.
                Assert.Equal(ErrorResponse.Success, controller.Write32BitFloatTable("Curve", false, af, 50, 300));
                float[] afRead;
                Assert.Equal(ErrorResponse.Success, controller.Read32BitFloatTable("PCurve", true, 50, 300, out afRead));
                Assert.Equal(af, afRead);

                // The empty string in the middle must survive as its own element, not merge or
                // shift its neighbours.
                Assert.Equal(ErrorResponse.Success, controller.WriteStringTable("Names", false, new[] { "one", "", "three" }, 1, 3));
                string[] asNames;
                Assert.Equal(ErrorResponse.Success, controller.ReadStringTable("Names", false, 0, 5, out asNames));
                // Index 0 keeps the strategy's "alpha" and index 4 was never written, so it reads
                // back empty.
                Assert.Equal(new[] { "alpha", "one", "", "three", "" }, asNames);

                // 51 elements from index 350 run past the end of Curve, which the 350 elements
                // written above did not.
                Assert.Equal(ErrorResponse.ItemFault, controller.Read32BitFloatTable("Curve", false, 350, 51, out afRead));
                // A failed table read sets its out array to null rather than handing back a
                // partial result.
                Assert.Null(afRead);
            }
        }

        [Fact]
        public void ChartStatusFollowsItsCommands()
        {
            using (Connected c = new Connected())
            {
                // Commands and expected statuses are paired by index, so each status is read right
                // after its own command.
                Item.eItemTypes[] commands = { Item.eItemTypes.startchart, Item.eItemTypes.suspendchart,
                                               Item.eItemTypes.continuechart, Item.eItemTypes.stopchart };
                eChartStatus[] expected = { eChartStatus.Running, eChartStatus.Suspended, eChartStatus.Running, eChartStatus.Stopped };
                for (int i = 0; i < commands.Length; i++)
                {
                    Assert.Equal(ErrorResponse.Success, c.Controller.WriteChartStatus("Pumping", commands[i]));
                    eChartStatus status;
                    Assert.Equal(ErrorResponse.Success, c.Controller.ReadChartStatus("Pumping", false, out status));
                    Assert.Equal(expected[i], status);
                }
            }
        }

        [Fact]
        public void StrategyStopsAndStarts()
        {
            using (Connected c = new Connected())
            {
                int i32;
                // Stopping the strategy drops the running chart count from 1 to 0, and starting it
                // brings it back to 1.
                Assert.Equal(ErrorResponse.Success, c.Controller.WriteStopControllerStrategy());
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.chartsrunningcount, out i32));
                Assert.Equal(0, i32);
                Assert.Equal(ErrorResponse.Success, c.Controller.WriteStartControllerStrategy());
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.chartsrunningcount, out i32));
                Assert.Equal(1, i32);
            }
        }

        [Fact]
        public void ClockTakesTheUsersAndThePcsDateAndTime()
        {
            using (Connected c = new Connected())
            {
                string s;
                // The six numbers are month, day, two-digit year, hour, minute and second, as the
                // clock text read back shows.
                Assert.Equal(ErrorResponse.Success, c.Controller.WriteDateTimeFromUser(new[] { 2, 29, 28, 23, 59, 30 }));
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.timedate, out s));
                // The seconds may have ticked on between write and read, so any second from 30 to
                // 39 passes.
                Assert.Matches(@"^23:59:3\d    02/29/28$", s);

                Assert.Equal(ErrorResponse.Success, c.Controller.WriteControllerDateTimeUsingPcLocalTime());
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.timedate, out s));
                DateTime clock = DateTime.ParseExact(s, "HH:mm:ss'    'MM/dd/yy", CultureInfo.InvariantCulture);
                Assert.InRange((clock - DateTime.Now).TotalSeconds, -5, 5);

                // Five numbers instead of six give ArgumentFault.
                Assert.Equal(ErrorResponse.ArgumentFault, c.Controller.WriteDateTimeFromUser(new[] { 1, 2, 3, 4, 5 }));
            }
        }

        [Fact]
        public void MessageQueueClearsAfterARefusal()
        {
            using (Connected c = new Connected())
            {
                int i32;
                Assert.Equal(ErrorResponse.CommunicationFault, c.Controller.Write32BitIntegerVariable("Missing", false, 1));
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.getmessagequeuecount, out i32));
                Assert.Equal(1, i32);
                Assert.Equal(ErrorResponse.Success, c.Controller.WriteClearControllerMessageQueue());
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.getmessagequeuecount, out i32));
                Assert.Equal(0, i32);
            }
        }

        [Fact]
        public void MessageQueueGivesTheRefusedCommands()
        {
            using (Connected c = new Connected())
            {
                Assert.Equal(ErrorResponse.CommunicationFault, c.Controller.Write32BitIntegerVariable("Missing", false, 5));
                Assert.Equal(ErrorResponse.CommunicationFault, c.Controller.Write32BitFloatTable("Curve", false, new float[2], 399, 2));

                MessageEntry[] entries;
                // Asking for up to 10 entries returns only the 2 queued, oldest first.
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadMessageQueue(10, out entries));
                Assert.Equal(2, entries.Length);
                Assert.Equal(-28, entries[0].i16ErrorCode);
                // The message holds the refused command text itself, with the written value, or
                // the table range, ahead of the name.
                Assert.Equal("5 ^Missing @!", entries[0].sObjectNameOrMessage);
                Assert.Equal(-12, entries[1].i16ErrorCode);
                Assert.Equal("401 399 }Curve TRange!", entries[1].sObjectNameOrMessage);
                string sClock;
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadItem(Item.eItemTypes.timedate, out sClock));
                // Substring(12) skips the eight time characters and four spaces of the clock text,
                // leaving the date the entry should carry.
                Assert.Equal(sClock.Substring(12), entries[1].sDate);
                Assert.Matches(@"^\d\d:\d\d:\d\d$", entries[1].sTime);
                Assert.Equal("", entries[1].sTaskName);

                Assert.Equal(ErrorResponse.Success, c.Controller.WriteClearControllerMessageQueue());
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadMessageQueue(10, out entries));
                // After clearing, the same read succeeds with an empty array rather than null.
                Assert.Empty(entries);
            }
        }

        [Fact]
        public void AnalogPointKeepsItsValueAndItsRange()
        {
            using (Connected c = new Connected())
            {
                Assert.Equal(ErrorResponse.Success, c.Controller.WriteAnalogPointAttribute("TankLevel", false, Item.eAnalogPointAttributes.eu, 30.25f));
                // Written through the pointer PTank, yet the group read of TankLevel below sees
                // it, so PTank targets TankLevel.
                Assert.Equal(ErrorResponse.Success, c.Controller.WriteAnalogPointAttribute("PTank", true, Item.eAnalogPointAttributes.eu, 7.5f));

                Item[] items = NewItemList(1);
                Item.eAnalogPointAttributes[] attributes = { Item.eAnalogPointAttributes.eu, Item.eAnalogPointAttributes.minimum, Item.eAnalogPointAttributes.maximum };
                // The last argument is the count of attributes taken from the array, here all 3.
                Assert.True(items[0].SetAnalogRead("TankLevel", Item.eItemTypes.apoint, attributes, 3));
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadGroupItems(items, 0, 1));
                float f32;
                Assert.True(items[0].GetAnalogData(Item.eAnalogPointAttributes.eu, out f32));
                Assert.Equal(7.5f, f32);
                Assert.True(items[0].GetAnalogData(Item.eAnalogPointAttributes.minimum, out f32));
                // The two writes leave the minimum at the lower value 7.5 and the maximum at the
                // higher value 30.25.
                Assert.Equal(7.5f, f32);
                Assert.True(items[0].GetAnalogData(Item.eAnalogPointAttributes.maximum, out f32));
                Assert.Equal(30.25f, f32);

                // The maximum is refused as a write target with ArgumentFault.
                Assert.Equal(ErrorResponse.ArgumentFault, c.Controller.WriteAnalogPointAttribute("TankLevel", false, Item.eAnalogPointAttributes.maximum, 1f));
            }
        }

        [Fact]
        public void DiscretePointKeepsItsStateLatchesAndCounter()
        {
            using (Connected c = new Connected())
            {
                // Three state writes, true, false through the pointer PPump, then true again, set
                // both latches and bring the counter to 2.
                Assert.Equal(ErrorResponse.Success, c.Controller.WriteDiscretePointAttribute("PumpRunning", false, Item.eDiscretePointAttributes.state, true));
                Assert.Equal(ErrorResponse.Success, c.Controller.WriteDiscretePointAttribute("PPump", true, Item.eDiscretePointAttributes.state, false));
                Assert.Equal(ErrorResponse.Success, c.Controller.WriteDiscretePointAttribute("PumpRunning", false, Item.eDiscretePointAttributes.state, true));

                Item[] items = NewItemList(1);
                Item.eDiscretePointAttributes[] attributes = { Item.eDiscretePointAttributes.state, Item.eDiscretePointAttributes.onlatch,
                                                               Item.eDiscretePointAttributes.offlatch, Item.eDiscretePointAttributes.counter };
                // 4 is the number of attributes taken from the array.
                Assert.True(items[0].SetDiscreteRead("PumpRunning", Item.eItemTypes.dpoint, attributes, 4));
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadGroupItems(items, 0, 1));
                bool b;
                Assert.True(items[0].GetDiscreteData(Item.eDiscretePointAttributes.state, out b));
                Assert.True(b);
                Assert.True(items[0].GetDiscreteData(Item.eDiscretePointAttributes.onlatch, out b));
                Assert.True(b);
                Assert.True(items[0].GetDiscreteData(Item.eDiscretePointAttributes.offlatch, out b));
                Assert.True(b);
                int i32;
                Assert.True(items[0].GetDiscreteData(Item.eDiscretePointAttributes.counter, out i32));
                Assert.Equal(2, i32);
            }
        }

        [Fact]
        public void PidGivesTheStrategysValues()
        {
            using (Connected c = new Connected())
            {
                Item[] items = NewItemList(1);
                // Enum.GetValues returns the attributes in ascending value order, which must match
                // the order of the strategy's numbers for the loop below.
                Item.ePidAttributes[] attributes = (Item.ePidAttributes[])Enum.GetValues(typeof(Item.ePidAttributes));
                Assert.True(items[0].SetPidRead("FlowLoop", Item.eItemTypes.pid, attributes, attributes.Length));
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadGroupItems(items, 0, 1));

                // pid FlowLoop 10 12.5 40 1.2 0.5 0.1 0.25 0, in the strategy file
                float[] expected = { 10f, 12.5f, 40f, 1.2f, 0.5f, 0.1f, 0.25f };
                // Only the first seven attributes are floats; automanual is read separately as a
                // bool.
                for (int i = 0; i < expected.Length; i++)
                {
                    float f32;
                    Assert.True(items[0].GetPidData(attributes[i], out f32));
                    Assert.Equal(expected[i], f32);
                }
                bool bAutomatic;
                Assert.True(items[0].GetPidData(Item.ePidAttributes.automanual, out bAutomatic));
                Assert.True(bAutomatic);
            }
        }

        [Fact]
        public void GroupReadOfManyMixedItemsFailsOnlyTheUnknownOne()
        {
            using (Connected c = new Connected())
            {
                Item[] items = NewItemList(100);
                // Five item kinds repeat every five slots across the 100 items, mixing plain,
                // pointer, table, string and 64-bit reads.
                for (int i = 0; i < items.Length; i += 5)
                {
                    items[i].SetRead("Counter", Item.eItemTypes.integer32);
                    items[i + 1].SetRead("PTemperature", Item.eItemTypes.pfloat32);
                    items[i + 2].SetRead("Levels", Item.eItemTypes.integer32table, 0, 4);
                    items[i + 3].SetRead("Greeting", Item.eItemTypes.stringvariable);
                    items[i + 4].SetRead("Total", Item.eItemTypes.integer64);
                }
                // Slot 59 (55 + 4) replaced a Total read, which is why the check below skips it.
                items[59].SetRead("Missing", Item.eItemTypes.float32);

                // Read before the group read, so the difference after it counts the commands the
                // group read sent.
                int i32FirstSequenceId = c.Controller.i32TxObjsSequenceId;
                // The whole group read still returns Success although one item fails.
                Assert.Equal(ErrorResponse.Success, c.Controller.ReadGroupItems(items, 0, items.Length));
                // More than one step means the 100 items were split over several commands.
                Assert.True(c.Controller.i32TxObjsSequenceId > i32FirstSequenceId + 1); // more than one command

                Assert.False(items[59].SuccessfulRead);
                Assert.Equal(-28, items[59].ErrorResult);
                for (int i = 0; i < items.Length; i += 5)
                {
                    int i32;
                    Assert.True(items[i].GetData(out i32));
                    Assert.Equal(42, i32);
                    float f32;
                    Assert.True(items[i + 1].GetData(out f32));
                    Assert.Equal(21.5f, f32);
                    int[] ai;
                    Assert.True(items[i + 2].GetData(out ai));
                    Assert.Equal(new[] { 1, 2, 3, 4 }, ai);
                    string s;
                    Assert.True(items[i + 3].GetData(out s));
                    Assert.Equal("hello", s);
                    if (i + 4 != 59)
                    {
                        long i64;
                        Assert.True(items[i + 4].GetData(out i64));
                        Assert.Equal(1234567890123L, i64);
                    }
                }
            }
        }

        [Fact]
        public void ErrorLogGivesFailedCallsNewestFirst()
        {
            using (StandIn standIn = new StandIn(StandIn.DefaultStrategyFile))
            using (Controller controller = new Controller())
            {
                int i32;
                // This failure logs the closed-connection message that is popped last.
                Assert.Equal(ErrorResponse.CommunicationFault, controller.Read32BitIntegerVariable("Counter", false, out i32));

                standIn.Start(0);
                Assert.Equal(ErrorResponse.Success, controller.OpenSession("127.0.0.1", standIn.Port, 2000));
                Item[] items = NewItemList(1);
                // powerupclear is refused as a group read item, giving ItemFault and the second
                // log entry.
                items[0].SetRead(Item.eItemTypes.powerupclear);
                Assert.Equal(ErrorResponse.ItemFault, controller.ReadGroupItems(items, 0, 1));
                Assert.Equal(2, controller.MessageLogCount);

                string s;
                // Pops come newest first: the group read message before the connection message.
                Assert.True(controller.PopMessageLogged(out s));
                Assert.Contains("Invalid group read item requested", s);
                Assert.True(controller.PopMessageLogged(out s));
                Assert.Contains("TCP connection to the controller is closed.", s);
                // Once empty, PopMessageLogged returns false and the count stays at 0.
                Assert.False(controller.PopMessageLogged(out s));
                Assert.Equal(0, controller.MessageLogCount);
            }
        }
    }
}
