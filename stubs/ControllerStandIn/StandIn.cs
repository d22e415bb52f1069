// ControllerStandIn: a plain stand-in for the PAC controller that Pelsarix.Controller drives over
// TCP. It is not the device and no part of the library: it is written from what src/ sends and
// parses (../shared/controller-protocol.md), listens on 127.0.0.1 and answers each command from its
// own state, which a strategy file declares (strategy.txt beside it by default).
//
//   mono ControllerStandIn.exe [--port N] [--firmware TEXT] [--part TEXT] [strategy file]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ControllerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 22001;
            string firmware = StandIn.DefaultFirmware, part = StandIn.DefaultPartNumber, file = StandIn.DefaultStrategyFile;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                    case "--firmware": firmware = args[++i]; break;
                    case "--part": part = args[++i]; break;
                    default: file = args[i]; break;
                }
            }
            StandIn standIn = new StandIn(file, firmware, part);
            standIn.Start(port);
            Console.WriteLine("Controller stand-in listening on 127.0.0.1:" + standIn.Port + " (" + firmware + ", " + part + ", " + file + ")");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>A refused command: its non-zero status.</summary>
    class Refusal : Exception
    {
        public readonly short Code;
        public Refusal(short code) { Code = code; }
    }

    /// <summary>One object of the strategy.</summary>
    class Obj
    {
        public string Kind, Name;
        public long Int;            // integer32, integer64, chart status (bit 0 running, bit 1 suspended)
        public float Float;         // float32, analog value, timer value last written
        public float High, Low;     // analog: highest and lowest value held
        public bool State, OnLatch, OffLatch;
        public uint Count;          // discrete: changes to on
        public Stopwatch Since;     // timers: time since the last write
        public string Text = "";
        public Array Table;         // int[], long[], float[] or string[]
        public float[] Pid;         // input setpoint output gain integral derivative scanrate
        public uint Automan;
        public string TargetName;   // pointer
        public Obj Target;
    }

    /// <summary>An element of a string table, as $TABLE@ leaves it for $#IN.</summary>
    class Element
    {
        public string[] Table;
        public int Index;
    }

    class Message
    {
        public DateTime When;
        public short Code;
        public string Command;
    }

    public class StandIn : IDisposable
    {
        public const string DefaultFirmware = "R9.05A";
        public const string DefaultPartNumber = "PAC-STAND-IN";
        public static readonly string DefaultStrategyFile =
            Path.Combine(Path.GetDirectoryName(new Uri(typeof(StandIn).Assembly.CodeBase).LocalPath), "strategy.txt");

        internal const short NotFound = -28, NullPointer = -69, OutOfRange = -12, Refused = -1;
        const long VolatileCapacity = 16L << 20, NonVolatileCapacity = 2L << 20;
        internal static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal readonly object objLock = new object(); // guards all that follows, shared by the connections
        readonly Dictionary<string, Obj> objects = new Dictionary<string, Obj>(StringComparer.Ordinal);
        readonly List<Obj> charts = new List<Obj>();
        internal readonly List<Message> messages = new List<Message>();
        readonly Stopwatch uptime = Stopwatch.StartNew();
        DateTime clockSet = DateTime.Now;
        readonly Stopwatch clockRun = Stopwatch.StartNew();
        internal readonly string StrategyFile, Firmware, PartNumber;
        internal string StrategyName = "";
        internal bool Autorun;

        TcpListener listener;
        readonly List<Socket> sockets = new List<Socket>();
        public int Port { get; private set; }

        public StandIn(string strategyFile, string firmware = DefaultFirmware, string partNumber = DefaultPartNumber)
        {
            StrategyFile = strategyFile;
            Firmware = firmware;
            PartNumber = partNumber;
            Load();
        }

        void Load()
        {
            foreach (string raw in File.ReadAllLines(StrategyFile))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == '#')
                    continue;
                string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f[0] == "strategy") { StrategyName = f[1]; continue; }
                if (f[0] == "autorun") { Autorun = f[1] == "1"; continue; }

                Obj o = new Obj { Kind = f[0], Name = f[1] };
                string first = f.Length > 2 ? f[2] : "0";
                switch (o.Kind)
                {
                    case "integer32":
                    case "integer64":
                        o.Int = long.Parse(first, Inv);
                        break;
                    case "float32":
                    case "uptimer":
                    case "downtimer":
                    case "apoint":
                        o.Float = o.High = o.Low = float.Parse(first, Inv);
                        o.Since = Stopwatch.StartNew();
                        break;
                    case "dpoint":
                        o.State = first != "0";
                        break;
                    case "string":
                        o.Text = f.Length > 2 ? line.Substring(line.IndexOf(f[2], f[0].Length + f[1].Length, StringComparison.Ordinal)) : "";
                        break;
                    case "integer32table":
                    case "integer64table":
                    case "float32table":
                    case "stringtable":
                        int size = int.Parse(first, Inv);
                        o.Table = o.Kind == "integer32table" ? new int[size] : o.Kind == "integer64table" ? new long[size]
                                : o.Kind == "float32table" ? (Array)new float[size] : new string[size];
                        for (int i = 0; i < size; i++)
                            SetElement(o, i, i + 3 < f.Length ? f[i + 3] : (o.Kind == "stringtable" ? "" : "0"));
                        break;
                    case "chart":
                        charts.Add(o);
                        break;
                    case "pid":
                        o.Pid = new float[7];
                        for (int i = 0; i < 7; i++)
                            o.Pid[i] = float.Parse(f[2 + i], Inv);
                        o.Automan = uint.Parse(f[9], Inv);
                        break;
                    case "pointer":
                        o.TargetName = f.Length > 2 ? f[2] : null;
                        break;
                    default:
                        throw new FormatException(StrategyFile + ": unknown kind " + o.Kind);
                }
                objects.Add(o.Name, o);
            }
            foreach (Obj o in objects.Values)
                if (o.TargetName != null)
                    o.Target = objects[o.TargetName];
            if (Autorun)
                Run();
        }

        static void SetElement(Obj o, int i, string value)
        {
            if (o.Table is int[] ai) ai[i] = int.Parse(value, Inv);
            else if (o.Table is long[] al) al[i] = long.Parse(value, Inv);
            else if (o.Table is float[] af) af[i] = float.Parse(value, Inv);
            else ((string[])o.Table)[i] = value;
        }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        void Accept()
        {
            while (true)
            {
                Socket socket;
                try { socket = listener.AcceptSocket(); }
                catch (Exception) { return; } // stopped
                socket.NoDelay = true;
                lock (sockets) sockets.Add(socket);
                new Thread(() => new Session(this, socket).Serve()) { IsBackground = true }.Start();
            }
        }

        public void Dispose()
        {
            listener?.Stop();
            lock (sockets)
                foreach (Socket socket in sockets)
                    socket.Close();
        }

        #region The controller's state; the callers hold objLock

        /// <summary>A tag is a kind's mark and a name, or PTR_ and a pointer's name.</summary>
        internal Obj Resolve(string tag)
        {
            Obj o;
            if (tag.StartsWith("PTR_", StringComparison.Ordinal))
            {
                if (!objects.TryGetValue(tag.Substring(4), out o) || o.Kind != "pointer")
                    throw new Refusal(NotFound);
                if (o.Target == null)
                    throw new Refusal(NullPointer);
                return o.Target;
            }
            if (tag.Length < 2 || !objects.TryGetValue(tag.Substring(1), out o) || Mark(o.Kind) != tag[0])
                throw new Refusal(NotFound);
            return o;
        }

        internal static bool IsTag(string token)
        {
            return token.StartsWith("PTR_", StringComparison.Ordinal) || "^*}{&~|".IndexOf(token[0]) >= 0;
        }

        static char Mark(string kind)
        {
            switch (kind)
            {
                case "integer32": case "integer64": case "float32": case "uptimer": case "downtimer": return '^';
                case "string": return '*';
                case "integer32table": case "integer64table": case "float32table": return '}';
                case "stringtable": return '{';
                case "chart": return '&';
                case "apoint": case "dpoint": return '~';
                case "pid": return '|';
                default: return '\0';
            }
        }

        /// <summary>Bytes an element of a numeric table takes on the wire; 0 for other kinds.</summary>
        internal static int Width(Obj o)
        {
            return o.Table is long[] ? 8 : o.Table is int[] || o.Table is float[] ? 4 : 0;
        }

        internal static float TimerValue(Obj o)
        {
            float f32Elapsed = (float)o.Since.Elapsed.TotalSeconds;
            return o.Kind == "uptimer" ? o.Float + f32Elapsed : Math.Max(0f, o.Float - f32Elapsed);
        }

        internal void Store(Obj o, string value)
        {
            switch (o.Kind)
            {
                case "integer32":
                    o.Int = int.Parse(value, Inv);
                    break;
                case "integer64":
                    if (!value.EndsWith("..", StringComparison.Ordinal))
                        throw new Refusal(Refused);
                    o.Int = long.Parse(value.Substring(0, value.Length - 2), Inv);
                    break;
                case "float32":
                    o.Float = ParseFloat(value);
                    break;
                case "apoint":
                    o.Float = ParseFloat(value);
                    o.High = Math.Max(o.High, o.Float);
                    o.Low = Math.Min(o.Low, o.Float);
                    break;
                case "dpoint":
                    bool bState = int.Parse(value, Inv) != 0;
                    if (bState && !o.State) { o.OnLatch = true; o.Count++; }
                    if (!bState && o.State) o.OffLatch = true;
                    o.State = bState;
                    break;
                default:
                    throw new Refusal(Refused);
            }
        }

        internal static float ParseFloat(string value)
        {
            return float.Parse(value, NumberStyles.Float, Inv);
        }

        internal void StoreTable(Obj o, long start, long end, byte[] data)
        {
            if (Width(o) == 0)
                throw new Refusal(Refused);
            if (start < 0 || end < start || end > o.Table.Length)
                throw new Refusal(OutOfRange);
            for (int i = 0; i < end - start; i++)
            {
                if (o.Table is int[] ai) ai[start + i] = BitConverter.ToInt32(data, 4 * i);
                else if (o.Table is long[] al) al[start + i] = BitConverter.ToInt64(data, 8 * i);
                else ((float[])o.Table)[start + i] = BitConverter.ToSingle(data, 4 * i);
            }
        }

        /// <summary>Charts: 0 stopped, 1 running, 3 running and suspended.</summary>
        internal void Run()
        {
            End();
            if (charts.Count > 0)
                charts[0].Int = 1;
        }

        internal void End()
        {
            foreach (Obj chart in charts)
                chart.Int = 0;
        }

        internal int ChartsRunning()
        {
            int n = 0;
            foreach (Obj chart in charts)
                if (chart.Int == 1) n++;
            return n;
        }

        internal DateTime Clock
        {
            get { return clockSet.AddTicks(clockRun.Elapsed.Ticks); }
        }

        /// <summary>Sets the parts of the clock that one command names, I!MTH to I!SEC, together.</summary>
        internal void SetClock(Dictionary<string, int> parts)
        {
            DateTime c = Clock;
            int value;
            if (parts.TryGetValue("I!YRS", out value) && (value < 0 || value > 99))
                throw new Refusal(OutOfRange);
            clockSet = new DateTime(parts.TryGetValue("I!YRS", out value) ? 2000 + value : c.Year,
                                    parts.TryGetValue("I!MTH", out value) ? value : c.Month,
                                    parts.TryGetValue("I!DAY", out value) ? value : c.Day,
                                    parts.TryGetValue("I!HRS", out value) ? value : c.Hour,
                                    parts.TryGetValue("I!MTS", out value) ? value : c.Minute,
                                    parts.TryGetValue("I!SEC", out value) ? value : c.Second);
            clockRun.Restart();
        }

        internal long Used()
        {
            long used = new FileInfo(StrategyFile).Length;
            foreach (Obj o in objects.Values)
            {
                if (o.Table is string[] sary) foreach (string s in sary) used += s.Length;
                else if (o.Table != null) used += o.Table.Length * Width(o);
                else used += o.Kind == "integer64" ? 8 : o.Kind == "string" ? o.Text.Length
                           : o.Kind == "apoint" || o.Kind == "dpoint" ? 31 : o.Kind == "pid" ? 391 : 4;
            }
            return used;
        }

        internal long Available(bool bVolatile)
        {
            return (bVolatile ? VolatileCapacity : NonVolatileCapacity) - Used();
        }

        internal long FileSpaceFree()
        {
            string full = Path.GetFullPath(StrategyFile), root = "";
            long free = 0;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                try
                {
                    string name = drive.RootDirectory.FullName;
                    if (full.StartsWith(name, StringComparison.Ordinal) && name.Length > root.Length)
                    {
                        free = drive.AvailableFreeSpace;
                        root = name;
                    }
                }
                catch (Exception) { } // a drive that cannot be read holds no strategy
            }
            return Math.Min(free, int.MaxValue);
        }

        internal TimeSpan Uptime { get { return uptime.Elapsed; } }

        #endregion
    }
}
