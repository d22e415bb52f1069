// ControllerStandIn (a stand-in for the controller, see StandIn.cs): one connection, its framing,
// and the words that its commands are made of.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace ControllerStandIn
{
    class Session
    {
        static readonly HashSet<string> Words = new HashSet<string>
        {
            "A", "Rev", "$WhoAmI?", "'", "DROP", "HOST.COUNTED", "HOST.NORMAL", "DEPTH", "EMITL86", "AVAIL",
            "PAVAIL", "FileSpaceFree", "GetSystemTime", "AUTORUN@I", "ERRORCOUNT@", "CLEARERRORS", "ANY.TASKS?",
            "FILENAME", "TIMESTAMP", "DATESTAMP", "PTIME", "PDATE", ".\"", "TX.OBJS", "@!", "F@!T", "$#IN",
            "$TABLE@", "TRange!", "START.T", "STOP.T", "SUSP.T", "CONT.T", "I!MTH", "I!DAY", "I!YRS", "I!HRS",
            "I!MTS", "I!SEC", "_END", "_RUN", "MSG.READ"
        };

        readonly StandIn standIn;
        readonly Socket socket;
        readonly byte[] buffer = new byte[65536];
        int at, length;
        bool counted;
        readonly List<object> stack = new List<object>(); // literals as text, values as long, objects
        readonly Dictionary<string, int> clock = new Dictionary<string, int>(); // the clock parts of a command

        internal Session(StandIn standIn, Socket socket)
        {
            this.standIn = standIn;
            this.socket = socket;
        }

        internal void Serve()
        {
            try
            {
                string line;
                while ((line = ReadLine()) != null)
                    Execute(line);
            }
            catch (Exception) { } // the connection ended
            finally { socket.Close(); }
        }

        #region Reading

        int ReadByte()
        {
            if (at == length)
            {
                at = 0;
                length = Math.Max(0, socket.Receive(buffer));
                if (length == 0)
                    return -1;
            }
            return buffer[at++];
        }

        string ReadLine()
        {
            StringBuilder line = new StringBuilder();
            for (int b = ReadByte(); b != '\r'; b = ReadByte())
            {
                if (b < 0)
                    return null;
                line.Append((char)b);
            }
            return line.ToString();
        }

        byte[] ReadExact(int n)
        {
            byte[] data = new byte[n];
            for (int i = 0; i < n; i++)
            {
                int b = ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                data[i] = (byte)b;
            }
            return data;
        }

        /// <summary>Drops a payload whose size cannot be known.</summary>
        void Drain()
        {
            at = length = 0;
            while (socket.Poll(100000, SelectMode.SelectRead) && socket.Available > 0)
                socket.Receive(buffer);
        }

        /// <summary>
        /// The bytes that follow a command's CR: a string after $#IN, elements and a CR after
        /// TRange!, the item line after TX.OBJS.
        /// </summary>
        byte[] ReadPayload(List<string> tokens)
        {
            int n = tokens.Count;
            if (tokens[n - 1] == "$#IN")
                return ReadExact(BitConverter.ToInt32(ReadExact(4), 0));
            if (tokens[n - 1] == "TX.OBJS")
                return Encoding.ASCII.GetBytes(ReadLine() ?? "");
            if (tokens[n - 1] != "TRange!" || n < 4)
                return null;

            int width = 0;
            lock (standIn.objLock)
            {
                try { width = StandIn.Width(standIn.Resolve(tokens[n - 2])); }
                catch (Refusal) { } // refused again when the command runs
            }
            long end, start;
            if (width > 0 && long.TryParse(tokens[n - 4], out end) && long.TryParse(tokens[n - 3], out start)
                && end >= start && end - start <= 65536)
            {
                byte[] data = ReadExact((int)(end - start) * width);
                ReadExact(1);
                return data;
            }
            Drain();
            return null;
        }

        static List<string> Tokenize(string line)
        {
            List<string> tokens = new List<string>();
            int i = 0;
            while (true)
            {
                while (i < line.Length && line[i] == ' ')
                    i++;
                if (i == line.Length)
                    return tokens;
                int start = i;
                while (i < line.Length && line[i] != ' ')
                    i++;
                tokens.Add(line.Substring(start, i - start));
                if (tokens[tokens.Count - 1] == ".\"")
                {
                    // The text runs from after ." to the closing quote.
                    start = i;
                    int end = line.IndexOf('"', start);
                    if (end < 0)
                        end = line.Length;
                    tokens.Add(line.Substring(start, end - start));
                    i = Math.Min(end + 1, line.Length);
                }
            }
        }

        #endregion

        #region Running a command

        void Execute(string line)
        {
            List<string> tokens = Tokenize(line);
            if (tokens.Count == 0)
                return;
            byte[] payload = ReadPayload(tokens);
            List<byte> output = new List<byte>();
            short status = 0;
            bool next = counted;

            lock (standIn.objLock)
            {
                try
                {
                    clock.Clear();
                    for (int i = 0; i < tokens.Count; i++)
                        next = Run(tokens, ref i, payload, output, next);
                    if (clock.Count > 0)
                        standIn.SetClock(clock);
                }
                catch (Exception e)
                {
                    status = e is Refusal refusal ? refusal.Code : StandIn.Refused;
                    output.Clear();
                    stack.Clear();
                    next = counted;
                    standIn.messages.Add(new Message { When = standIn.Clock, Code = status, Command = line });
                }
            }
            Reply(status, output);
            counted = next;
        }

        /// <summary>Runs tokens[i], and the token it takes after it; gives the framing that follows.</summary>
        bool Run(List<string> tokens, ref int i, byte[] payload, List<byte> output, bool counted)
        {
            string token = tokens[i];
            Obj o;
            switch (token)
            {
                case "A":
                    break;
                case "Rev":
                    Put(output, standIn.Firmware);
                    break;
                case "$WhoAmI?":
                    Put(output, standIn.PartNumber);
                    break;
                case "'":
                    string name = tokens[++i];
                    stack.Add(Words.Contains(name) ? (object)name : StandIn.IsTag(name) ? standIn.Resolve(name) : throw new Refusal(StandIn.Refused));
                    break;
                case "DROP":
                    Pop();
                    break;
                case "HOST.COUNTED":
                    return true;
                case "HOST.NORMAL":
                    return false;
                case "DEPTH":
                    stack.Add((long)stack.Count);
                    break;
                case "EMITL86":
                    I32(output, PopInt());
                    break;
                case "AVAIL":
                case "PAVAIL":
                    stack.Add(standIn.Available(token == "AVAIL"));
                    break;
                case "FileSpaceFree":
                    PopInt();
                    stack.Add(standIn.FileSpaceFree());
                    break;
                case "GetSystemTime":
                    stack.Add((long)standIn.Uptime.TotalSeconds);
                    break;
                case "AUTORUN@I":
                    stack.Add(standIn.Autorun ? 1L : 0L);
                    break;
                case "ERRORCOUNT@":
                    stack.Add((long)standIn.messages.Count);
                    break;
                case "CLEARERRORS":
                    standIn.messages.Clear();
                    break;
                case "ANY.TASKS?":
                    Put(output, standIn.ChartsRunning().ToString(StandIn.Inv));
                    break;
                case "FILENAME":
                    Put(output, standIn.StrategyName);
                    break;
                case "TIMESTAMP":
                    Put(output, File.GetLastWriteTime(standIn.StrategyFile).ToString("HH:mm:ss", StandIn.Inv));
                    break;
                case "DATESTAMP":
                    Put(output, File.GetLastWriteTime(standIn.StrategyFile).ToString("MM/dd/yy", StandIn.Inv));
                    break;
                case "PTIME":
                    Put(output, standIn.Clock.ToString("HH:mm:ss", StandIn.Inv));
                    break;
                case "PDATE":
                    Put(output, standIn.Clock.ToString("MM/dd/yy", StandIn.Inv));
                    break;
                case ".\"":
                    Put(output, tokens[++i]);
                    break;
                case "TX.OBJS":
                    PopText();
                    TransmitObjects(Encoding.ASCII.GetString(payload), output);
                    break;
                case "@!":
                    o = PopObj();
                    standIn.Store(o, PopText());
                    break;
                case "F@!T":
                    o = PopObj();
                    if (o.Kind != "uptimer" && o.Kind != "downtimer")
                        throw new Refusal(StandIn.Refused);
                    o.Float = StandIn.ParseFloat(PopText());
                    o.Since.Restart();
                    break;
                case "$TABLE@":
                    o = PopObj();
                    long index = PopInt();
                    if (!(o.Table is string[]))
                        throw new Refusal(StandIn.Refused);
                    if (index < 0 || index >= o.Table.Length)
                        throw new Refusal(StandIn.OutOfRange);
                    stack.Add(new Element { Table = (string[])o.Table, Index = (int)index });
                    break;
                case "$#IN":
                    object target = Pop();
                    string text = Encoding.ASCII.GetString(payload, 0, Math.Min(payload.Length, 1024));
                    if (target is Element element)
                        element.Table[element.Index] = text;
                    else if (target is Obj s && s.Kind == "string")
                        s.Text = text;
                    else
                        throw new Refusal(StandIn.Refused);
                    break;
                case "TRange!":
                    o = PopObj();
                    long start = PopInt();
                    standIn.StoreTable(o, start, PopInt(), payload);
                    break;
                case "START.T":
                    PopChart().Int = 1;
                    stack.Add(0L);
                    break;
                case "STOP.T":
                    PopChart().Int = 0;
                    break;
                case "SUSP.T":
                case "CONT.T":
                    // A running chart is suspended, a suspended one goes on; the result says
                    // whether it did.
                    o = PopChart();
                    long from = token == "SUSP.T" ? 1 : 3;
                    stack.Add(o.Int == from ? 0L : -1L);
                    if (o.Int == from)
                        o.Int = 4 - from;
                    break;
                case "I!MTH":
                case "I!DAY":
                case "I!YRS":
                case "I!HRS":
                case "I!MTS":
                case "I!SEC":
                    clock[token] = checked((int)PopInt());
                    break;
                case "_END":
                    standIn.End();
                    break;
                case "_RUN":
                    standIn.Run();
                    break;
                case "MSG.READ":
                    // 0 <n> -1 MSG.READ: the oldest n entries, each a refusal's date, time,
                    // status as the error code, and the refused command as the message.
                    Pop();
                    long n = Math.Max(0, Math.Min(PopInt(), standIn.messages.Count));
                    PopInt();
                    I32(output, n);
                    for (int k = 0; k < n; k++)
                    {
                        Message message = standIn.messages[k];
                        I16(output, 0);
                        Put(output, message.When.ToString("MM/dd/yy", StandIn.Inv));
                        Put(output, message.When.ToString("HH:mm:ss", StandIn.Inv));
                        I32(output, 0); // severity
                        I32(output, 0); // block id
                        I32(output, 0); // line number
                        I16(output, message.Code);
                        I16(output, 0); // I/O command
                        I16(output, 0); // subcommand
                        foreach (string field in new[] { "", message.Command, "" }) // task, message, subroutine
                        {
                            I16(output, field.Length);
                            Put(output, field);
                        }
                    }
                    break;
                default:
                    if (StandIn.IsTag(token))
                        stack.Add(standIn.Resolve(token));
                    else if (double.TryParse(token.EndsWith("..", StringComparison.Ordinal) ? token.Substring(0, token.Length - 2) : token,
                                             System.Globalization.NumberStyles.Float, StandIn.Inv, out double _))
                        stack.Add(token);
                    else
                        throw new Refusal(StandIn.Refused); // not a word, a tag or a number
                    break;
            }
            return counted;
        }

        object Pop()
        {
            if (stack.Count == 0)
                throw new Refusal(StandIn.Refused);
            object value = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            return value;
        }

        long PopInt()
        {
            object value = Pop();
            return value is long l ? l : long.Parse((string)value, StandIn.Inv);
        }

        string PopText()
        {
            object value = Pop();
            return value is long l ? l.ToString(StandIn.Inv) : (string)value;
        }

        Obj PopObj()
        {
            return Pop() as Obj ?? throw new Refusal(StandIn.Refused);
        }

        Obj PopChart()
        {
            Obj o = PopObj();
            return o.Kind == "chart" ? o : throw new Refusal(StandIn.Refused);
        }

        #endregion

        #region Output

        /// <summary>TX.OBJS: the header, each item's size and data (or its fault), the header, 0.</summary>
        void TransmitObjects(string request, List<byte> o)
        {
            string[] t = request.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string header = "TX.OBJS" + (t.Length > 0 ? t[0] : "");
            Put(o, header);
            for (int i = 1; i < t.Length; i++)
            {
                long start = 0, count = 0;
                bool table = i + 2 < t.Length && long.TryParse(t[i + 1], out start) && long.TryParse(t[i + 2], out count);
                Obj obj;
                try
                {
                    obj = standIn.Resolve(t[i]);
                    if ((obj.Table != null) != table)
                        throw new Refusal(StandIn.NotFound);
                }
                catch (Refusal refusal)
                {
                    I32(o, refusal.Code);
                    if (table)
                    {
                        I32(o, start);
                        I32(o, count);
                        i += 2;
                    }
                    continue;
                }
                if (table)
                {
                    TableData(obj, start, count, o);
                    i += 2;
                }
                else
                    ObjectData(obj, o);
            }
            Put(o, header);
            I16(o, 0);
        }

        static void TableData(Obj obj, long start, long count, List<byte> o)
        {
            if (start < 0 || count < 0 || start + count > obj.Table.Length)
            {
                I32(o, StandIn.OutOfRange);
                return;
            }
            if (obj.Table is string[] sary)
            {
                // Each element brings its own length; the first one is the item's size.
                if (count == 0)
                    I32(o, 0);
                for (long j = start; j < start + count; j++)
                {
                    I32(o, sary[j].Length);
                    Put(o, sary[j]);
                }
                return;
            }
            I32(o, count * StandIn.Width(obj));
            for (long j = start; j < start + count; j++)
            {
                if (obj.Table is int[] ai) I32(o, ai[j]);
                else if (obj.Table is long[] al) o.AddRange(BitConverter.GetBytes(al[j]));
                else o.AddRange(BitConverter.GetBytes(((float[])obj.Table)[j]));
            }
        }

        static void ObjectData(Obj obj, List<byte> o)
        {
            switch (obj.Kind)
            {
                case "integer32":
                case "chart":
                    I32(o, 4);
                    I32(o, obj.Int);
                    break;
                case "integer64":
                    I32(o, 8);
                    o.AddRange(BitConverter.GetBytes(obj.Int));
                    break;
                case "float32":
                case "uptimer":
                case "downtimer":
                    I32(o, 4);
                    o.AddRange(BitConverter.GetBytes(obj.Kind == "float32" ? obj.Float : StandIn.TimerValue(obj)));
                    break;
                case "string":
                    I32(o, obj.Text.Length);
                    Put(o, obj.Text);
                    break;
                case "apoint":
                    Point(o, 0, Bits(obj.Float), Bits(obj.High), Bits(obj.Low));
                    break;
                case "dpoint":
                    Point(o, (byte)((obj.State ? 4 : 0) | (obj.OnLatch ? 1 : 0) | (obj.OffLatch ? 2 : 0)), obj.Count, 0, 0);
                    break;
                default: // pid
                    // Object type, error, enabled, then the internal values and the unused
                    // external ones: 48 four-byte fields each.
                    I32(o, 391);
                    I32(o, 0);
                    I16(o, 0);
                    o.Add(0);
                    uint[] fields = new uint[96];
                    int[] at = { 0, 1, 3, 4, 5, 6, 14 }; // input setpoint output P I D scantime
                    for (int k = 0; k < at.Length; k++)
                        fields[at[k]] = Bits(obj.Pid[k]);
                    fields[17] = obj.Automan;
                    foreach (uint field in fields)
                        I32(o, field);
                    break;
            }
        }

        /// <summary>The 31-byte point record, enabled 0 so that the internal fields are read.</summary>
        static void Point(List<byte> o, byte latch, uint feature1, uint feature2, uint feature3)
        {
            I32(o, 31);
            I16(o, 0);
            I16(o, 31);
            o.Add(0);
            o.Add(latch);
            o.Add(0);
            foreach (uint feature in new[] { feature1, feature2, feature3 })
            {
                I32(o, feature);
                I32(o, 0);
            }
        }

        static uint Bits(float f32)
        {
            return BitConverter.ToUInt32(BitConverter.GetBytes(f32), 0);
        }

        static void I16(List<byte> o, long value)
        {
            o.AddRange(BitConverter.GetBytes((short)value));
        }

        static void I32(List<byte> o, long value)
        {
            o.AddRange(BitConverter.GetBytes((int)value));
        }

        static void Put(List<byte> o, string text)
        {
            o.AddRange(Encoding.ASCII.GetBytes(text));
        }

        /// <summary>
        /// Normal framing: status, output. Counted: status, length, output, and further blocks of
        /// at most 65535 bytes each behind a status of 0.
        /// </summary>
        void Reply(short status, List<byte> output)
        {
            List<byte> reply = new List<byte>();
            I16(reply, status);
            if (!counted)
                reply.AddRange(output);
            else
            {
                int at = 0;
                do
                {
                    if (at > 0)
                        I16(reply, 0);
                    int n = Math.Min(output.Count - at, 65535);
                    I16(reply, (ushort)n);
                    reply.AddRange(output.GetRange(at, n));
                    at += n;
                } while (at < output.Count);
            }
            socket.Send(reply.ToArray());
        }

        #endregion
    }
}
