// Stand-in for the `ici` library: the IPS nodes of the PIB's network (ici) and the IPS devices
// behind them (ici.ips): signals, parameters, curves, calibrations, parameter sets, boot watch and
// the purger. A plain stand-in for devices: everything it answers comes from the device model.
//
// Node addresses: FullAddress is the chain of the addresses from the top node, joined by '/'
// (e.g. "1/1.2"). Parameter sets: <files>/<device path>/Global.prm (Color -1) and Color<N>.prm,
// one `Owner.Parameter = value` a line. Values written without a type (signals) are bool for
// true/false, int without a decimal point, double otherwise.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using DRAVEVIO.Robotics.Paint.Logging;
using ici.ips;

namespace ici
{
    public enum NodeState
    {
        Booting,
        Active,
        Offline
    }

    public delegate void OnStateChangeDelegate(IciNode node, NodeState newState, NodeState oldState);

    public class LibraryInfo
    {
        public string Name { get; internal set; }
        public Version Version { get; internal set; }
    }

    public class ModuleInfo
    {
        public string Name { get; internal set; }
        public string Version { get; internal set; }

        /// <summary>Name and version, as the system info lists them.</summary>
        public override string ToString()
        {
            return Name + " " + Version;
        }
    }

    public class IciPort
    {
        public List<IciNode> AttachedNodes { get; } = new List<IciNode>();
    }

    public class IciNode
    {
        public string Address { get; internal set; }
        public string FullAddress { get; internal set; }
        public bool IsConfigLoaded { get; internal set; }
        public bool InitDevListCreated { get; internal set; }
        public NodeState State { get; internal set; }
        public LibraryInfo[] Libraries { get; internal set; } = new LibraryInfo[0];
        public string RootId { get; internal set; }
        public List<ModuleInfo> ModuleInfoList { get; } = new List<ModuleInfo>();
        public List<IciPort> AttachedPorts { get; } = new List<IciPort>();

        /// <summary>The boot state the model gives (null when none).</summary>
        internal config_info ModelBootState { get; set; }

        /// <summary>The boot state once reported (null before).</summary>
        internal config_info BootState { get; set; }

        internal bool BootReported { get; set; }
        internal int BootDelay { get; set; }
    }

    public class IciClientNode : IciNode
    {
        public static IciClientNode Instance { get; internal set; }

        /// <summary>The remote nodes, every node of the tree.</summary>
        public List<IciNode> Nodes { get; } = new List<IciNode>();
    }

    /// <summary>
    /// Builds the nodes, units, devices, calibrations and the purger from the device model. The
    /// PIB's loading calls Load first; loading again replaces everything and stops what the old
    /// model still ran (boot reports, calibrations, the purge cycle).
    /// </summary>
    internal static class IciModel
    {
        #region Fields

        internal static readonly object Lock = new object();
        private static int _generation;

        #endregion

        #region Properties

        internal static List<Device> Devices { get; private set; }
        internal static IciNode MainNode { get; private set; }
        /// <summary>Null when the model has no &lt;purger&gt; element.</summary>
        internal static Purger Purger { get; private set; }
        internal static List<Calibrator> Calibrators { get; private set; }
        /// <summary>Every calibration, in the model's order.</summary>
        internal static List<Calibration> Calibrations { get; private set; } = new List<Calibration>();
        /// <summary>The PIB's files, in the model's files folder.</summary>
        internal static DRAVEVIO.Robotics.Paint.IO.FileServices.FileService Files { get; private set; }

        #endregion

        #region Loading

        internal static void Load(XElement root, string filesFolder)
        {
            int generation;
            IciClientNode client = new IciClientNode { Address = string.Empty, FullAddress = string.Empty, State = NodeState.Active, RootId = string.Empty };
            lock (Lock)
            {
                // Stops the old model: pending boot reports, running calibrations, the purge cycle.
                generation = ++_generation;
                Calibrations.ForEach(c => c.Stop());
                Purger?.Stop();

                Files = new DRAVEVIO.Robotics.Paint.IO.FileServices.FileService(filesFolder);
                MainNode = null;
                ReadModules(client, root.Element("client"));

                // The top nodes are attached to the client node through its one port.
                IciPort port = new IciPort();
                client.AttachedPorts.Add(port);
                foreach (XElement x in root.Elements("node"))
                {
                    port.AttachedNodes.Add(ReadNode(x, null, client));
                }
                if (MainNode == null)
                {
                    MainNode = client.Nodes.FirstOrDefault();
                }

                foreach (XElement x in root.Elements("unit"))
                {
                    DRAVEVIO.Robotics.Paint.Convert.IpsUnit.Define((uint)Int(x, "code", 0), Str(x, "text", string.Empty));
                }

                XElement[] deviceElements = root.Elements("device").ToArray();
                Devices = deviceElements.Select(x => ReadDevice(x, client)).ToList();
                Calibrators = new List<Calibrator>();
                Calibrations = new List<Calibration>();
                for (int i = 0; i < deviceElements.Length; i++)
                {
                    ReadChildrenAndCalibrations(Devices[i], deviceElements[i]);
                }

                XElement purger = root.Element("purger");
                Purger = purger == null ? null : new Purger(purger);

                IciClientNode.Instance = client;
            }

            // Each node reports its boot state after its delay (at once without one).
            foreach (IciNode node in client.Nodes)
            {
                IciNode n = node;
                if (n.BootDelay <= 0)
                {
                    BootWatch.Report(n, generation);
                }
                else
                {
                    StartThread("BootWatch", () => { Thread.Sleep(n.BootDelay); BootWatch.Report(n, generation); });
                }
            }
            Purger?.Start();
        }

        internal static bool IsCurrent(int generation)
        {
            return generation == _generation;
        }

        private static IciNode ReadNode(XElement x, IciNode parent, IciClientNode client)
        {
            IciNode node = new IciNode();
            node.Address = Str(x, "address", string.Empty);
            node.FullAddress = parent == null ? node.Address : parent.FullAddress + "/" + node.Address;
            node.State = EnumOf(x, "state", NodeState.Active);
            node.RootId = Str(x, "rootId", string.Empty);
            node.BootDelay = Int(x, "bootDelay", 0);
            if (x.Attribute("total") != null)
            {
                // Without `loaded`, every file that did not fail is loaded.
                uint total = (uint)Int(x, "total", 0);
                uint failed = (uint)Int(x, "failed", 0);
                node.ModelBootState = new config_info { files_total = total, files_failed = failed, files_loaded = (uint)Int(x, "loaded", (int)Math.Max(0, total - (long)failed)) };
            }
            ReadModules(node, x);
            if (MainNode == null && Bool(x, "main", false))
            {
                MainNode = node;
            }
            client.Nodes.Add(node);

            foreach (XElement p in x.Elements("port"))
            {
                IciPort port = new IciPort();
                node.AttachedPorts.Add(port);
                foreach (XElement n in p.Elements("node"))
                {
                    port.AttachedNodes.Add(ReadNode(n, node, client));
                }
            }
            return node;
        }

        private static void ReadModules(IciNode node, XElement x)
        {
            if (x == null)
            {
                return;
            }
            node.Libraries = x.Elements("library").Select(l => new LibraryInfo { Name = Str(l, "name", string.Empty), Version = VersionOf(Str(l, "version", null)) }).ToArray();
            node.ModuleInfoList.AddRange(x.Elements("module").Select(m => new ModuleInfo { Name = Str(m, "name", string.Empty), Version = Str(m, "version", string.Empty) }));
        }

        private static Device ReadDevice(XElement x, IciClientNode client)
        {
            Device device = new Device();
            device.Name = Str(x, "name", string.Empty);
            device.Path = Str(x, "path", "/" + device.Name);

            // Without `node` the device is on the main node.
            string address = Str(x, "node", null);
            device.Node = address == null ? MainNode : (client.Nodes.FirstOrDefault(n => n.FullAddress == address) ?? client.Nodes.FirstOrDefault(n => n.Address == address));
            if (device.Node == null)
            {
                Log.Msg(Log.Severity.Error, "Device model: device " + device.Name + " names unknown node " + address);
            }

            XElement status = x.Element("status");
            if (status != null)
            {
                device.Status = new DeviceStatus { Value = EnumOf(status, "value", DeviceStatusValue.Ok), Code = Int(status, "code", 0) };
            }
            device.StatusText = Str(status, "text", string.Empty);

            device.Signals = x.Elements("signal").Select(s => new Signal { Name = Str(s, "name", string.Empty), Owner = device, Unit = Str(s, "unit", string.Empty), Value = ParseValue(Str(s, "value", "0"), null) }).ToArray();
            device.Parameters = x.Elements("parameter").Select(p => ReadParameter(p, device)).ToArray();
            device.Curves = x.Elements("curve").Select(c => new XYCurve
            {
                Step = (float)Dbl(c, "step", 1),
                MinX = (float)Dbl(c, "minX", 0),
                Points = Str(c, "points", string.Empty).Split(new[] { ' ', '\t', '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray()
            }).ToArray();
            return device;
        }

        private static Parameter ReadParameter(XElement x, Device device)
        {
            string text = Str(x, "value", "0");
            Type type;
            switch (Str(x, "type", string.Empty).ToLowerInvariant())
            {
                case "bool": type = typeof(bool); break;
                case "int": type = typeof(int); break;
                case "double": type = typeof(double); break;
                default: type = ParseValue(text, null).GetType(); break;
            }
            Parameter parameter = new Parameter(type)
            {
                Name = Str(x, "name", string.Empty),
                Owner = device,
                Unit = Str(x, "unit", string.Empty),
                Settable = Bool(x, "settable", true),
                Min = Dbl(x, "min", double.NegativeInfinity),
                Max = Dbl(x, "max", double.PositiveInfinity)
            };
            object value = ParseValue(text, type);
            if (value == null)
            {
                Log.Msg(Log.Severity.Error, "Device model: bad value of parameter " + device.Name + "." + parameter.Name);
                value = Activator.CreateInstance(type);
            }
            parameter.Value = value;
            return parameter;
        }

        private static void ReadChildrenAndCalibrations(Device device, XElement x)
        {
            List<DeviceConnection> children = new List<DeviceConnection>();
            foreach (XElement c in x.Elements("child"))
            {
                // A child connection points at a signal of another device, whose owner is that device.
                Device target = FindDevice(Str(c, "device", null));
                Signal signal = target == null ? null : target.Signals.FirstOrDefault(s => s.Name == Str(c, "signal", null));
                if (signal == null)
                {
                    Log.Msg(Log.Severity.Error, "Device model: child " + Str(c, "name", string.Empty) + " of " + device.Name + " names no signal of a device");
                    continue;
                }
                children.Add(new DeviceConnection { Name = Str(c, "name", string.Empty), Signal = signal });
            }
            device.Children = children.ToArray();

            foreach (XElement c in x.Elements("calibration"))
            {
                string name = Str(c, "calibrator", string.Empty);
                Calibrator calibrator = Calibrators.FirstOrDefault(k => k.Name == name);
                if (calibrator == null)
                {
                    calibrator = new Calibrator { Name = name };
                    Calibrators.Add(calibrator);
                }
                Calibration calibration = new Calibration(device, calibrator, Int(c, "stepTime", 500), c.Elements("argument").Select(a => new CalibrationArgument
                {
                    Name = Str(a, "name", string.Empty),
                    Default = (float)Dbl(a, "default", 0),
                    MinVal = (float)Dbl(a, "min", float.MinValue),
                    MaxVal = (float)Dbl(a, "max", float.MaxValue),
                    Unit = (uint)Int(a, "unit", 0)
                }).ToArray());
                Calibrations.Add(calibration);
            }
        }

        #endregion

        #region Helpers

        internal static Device FindDevice(string name)
        {
            return name == null ? null : Devices.FirstOrDefault(d => d.Name == name);
        }

        /// <summary>
        /// A value of the given type (bool, int or double) read from its text, null when it is not
        /// one; without a type: bool for true/false, int without a decimal point, else double.
        /// </summary>
        internal static object ParseValue(string text, Type type)
        {
            text = text.Trim();
            bool b;
            int i;
            double d;
            if ((type == null || type == typeof(bool)) && bool.TryParse(text, out b))
                return b;
            if ((type == null || type == typeof(int)) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                return i;
            if ((type == null || type == typeof(double)) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d;
            return type == null ? (object)text : null;
        }

        internal static string FormatValue(object value)
        {
            return value is double ? ((double)value).ToString("R", CultureInfo.InvariantCulture) : System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static string Format(float value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }

        internal static void StartThread(string name, Action start)
        {
            new Thread(() => Log.Run(start)) { IsBackground = true, Name = name }.Start();
        }

        private static Version VersionOf(string text)
        {
            // Missing parts count as 0, so "1.0" equals 1.0.0.0.
            Version v;
            if (!Version.TryParse(text, out v))
            {
                return new Version(0, 0, 0, 0);
            }
            return new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
        }

        internal static string Str(XElement x, string name, string def)
        {
            XAttribute a = x == null ? null : x.Attribute(name);
            return a == null ? def : a.Value;
        }

        internal static double Dbl(XElement x, string name, double def)
        {
            double d;
            return double.TryParse(Str(x, name, null), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : def;
        }

        internal static int Int(XElement x, string name, int def)
        {
            return (int)Math.Round(Dbl(x, name, def));
        }

        internal static bool Bool(XElement x, string name, bool def)
        {
            bool b;
            return bool.TryParse(Str(x, name, null), out b) ? b : def;
        }

        internal static T EnumOf<T>(XElement x, string name, T def) where T : struct
        {
            T e;
            return Enum.TryParse(Str(x, name, null), true, out e) ? e : def;
        }

        #endregion
    }
}

namespace ici.ips
{
    public delegate void ChangedEventHandler<T>(T sender);

    public delegate void BootProgressHandler(IciNode progress_node, config_info old_state);

    /// <summary>
    /// Follows the nodes' configuration boot. A node reports its state from the model after its
    /// boot delay; a handler that subscribes is told at once of every node that already reported.
    /// </summary>
    public static class BootWatch
    {
        private static BootProgressHandler _onProgress;

        public static event BootProgressHandler OnProgress
        {
            add
            {
                IciNode[] reported;
                lock (IciModel.Lock)
                {
                    _onProgress += value;
                    reported = IciClientNode.Instance.Nodes.Where(n => n.BootReported).ToArray();
                }
                foreach (IciNode node in reported)
                {
                    Log.Run(() => value(node, node.BootState));
                }
            }
            remove
            {
                lock (IciModel.Lock)
                {
                    _onProgress -= value;
                }
            }
        }

        /// <summary>The node's configuration state; null before it reported or when it has none.</summary>
        public static config_info GetState(IciNode node)
        {
            return node.BootState;
        }

        /// <summary>
        /// The node reports its boot state: config state from the model, IsConfigLoaded when every
        /// file loaded, InitDevListCreated when the node is active.
        /// </summary>
        internal static void Report(IciNode node, int generation)
        {
            config_info old;
            BootProgressHandler handler;
            lock (IciModel.Lock)
            {
                if (!IciModel.IsCurrent(generation))
                {
                    return;
                }
                old = node.BootState;
                config_info m = node.ModelBootState;
                node.BootState = m == null ? null : new config_info { files_total = m.files_total, files_loaded = m.files_loaded, files_failed = m.files_failed };
                node.IsConfigLoaded = m != null && m.files_failed == 0 && m.files_loaded >= m.files_total;
                node.InitDevListCreated = node.State == NodeState.Active;
                node.BootReported = true;
                handler = _onProgress;
            }
            if (handler != null)
            {
                Log.Run(() => handler(node, old));
            }
        }
    }

    public class config_info
    {
        public uint files_total;
        public uint files_loaded;
        public uint files_failed;
    }

    public enum Existing
    {
        No,
        Yes,
        yes = Yes
    }

    public enum PurgeState
    {
        Initializing,
        idle = Initializing,
        WaitingForHighFlow,
        ehDesired = WaitingForHighFlow,
        Purging,
        purging = Purging,
        WaitingForNormalFlow,
        ecDesired = WaitingForNormalFlow,
        PurgingComplete,
        completed = PurgingComplete,
        NonEx,
        non_EX = NonEx
    }

    /// <summary>
    /// The cell's purger. One that exists in an Ex cell runs its cycle from load, one tick at a
    /// time: Initializing, WaitingForHighFlow, Purging while the purge timer counts down from
    /// CfgTime to 0, WaitingForNormalFlow, PurgingComplete, then Purged. A non-Ex cell stays NonEx.
    /// A handler that subscribes is told the current value at once, as screens open mid-cycle.
    /// </summary>
    public class Purger
    {
        #region Fields

        public delegate void Handler<T>(T value);

        private readonly object _lock = new object();
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);
        private readonly int _tick;
        private Handler<PurgeState> _purgeStateChanged;
        private Handler<int> _purgeTimerChanged;
        private PurgeState _purgeState;
        private readonly int _cfgTime;
        private int _purgeTimer;

        #endregion

        internal Purger(XElement x)
        {
            IsPurgeExisting = IciModel.Bool(x, "existing", true) ? Existing.Yes : Existing.No;
            _tick = Math.Max(1, IciModel.Int(x, "tick", 1000));
            _cfgTime = _purgeTimer = Math.Max(0, IciModel.Int(x, "cfgTime", 0));
            _purgeState = IciModel.Bool(x, "ex", true) ? PurgeState.Initializing : PurgeState.NonEx;
        }

        #region Events

        public event Handler<int> CfgTimeChanged
        {
            add { Log.Run(() => value(CfgTime)); }
            remove { }
        }

        public event Handler<PurgeState> PurgeStateChanged
        {
            add { lock (_lock) _purgeStateChanged += value; Log.Run(() => value(PurgeState)); }
            remove { lock (_lock) _purgeStateChanged -= value; }
        }

        public event Handler<int> PurgeTimerChanged
        {
            add { lock (_lock) _purgeTimerChanged += value; Log.Run(() => value(PurgeTimer)); }
            remove { lock (_lock) _purgeTimerChanged -= value; }
        }

        #endregion

        #region Properties

        public Existing IsPurgeExisting { get; internal set; }
        public bool Purged { get; internal set; }

        public PurgeState PurgeState
        {
            get { return _purgeState; }
            internal set { Handler<PurgeState> h; lock (_lock) { _purgeState = value; h = _purgeStateChanged; } if (h != null) Log.Run(() => h(value)); }
        }

        /// <summary>The configured purge time; it does not change after load.</summary>
        public int CfgTime
        {
            get { return _cfgTime; }
        }

        /// <summary>The purge time left.</summary>
        internal int PurgeTimer
        {
            get { return _purgeTimer; }
            set { Handler<int> h; lock (_lock) { _purgeTimer = value; h = _purgeTimerChanged; } if (h != null) Log.Run(() => h(value)); }
        }

        #endregion

        #region Cycle

        internal void Start()
        {
            if (IsPurgeExisting == Existing.Yes && PurgeState != PurgeState.NonEx)
            {
                IciModel.StartThread("Purger", Cycle);
            }
        }

        internal void Stop()
        {
            _stop.Set();
        }

        private void Cycle()
        {
            if (!Tick()) return;
            PurgeState = PurgeState.WaitingForHighFlow;
            if (!Tick()) return;
            PurgeTimer = CfgTime;
            PurgeState = PurgeState.Purging;
            while (PurgeTimer > 0)
            {
                if (!Tick()) return;
                PurgeTimer = PurgeTimer - 1;
            }
            if (!Tick()) return;
            PurgeState = PurgeState.WaitingForNormalFlow;
            if (!Tick()) return;
            PurgeState = PurgeState.PurgingComplete;
            Purged = true;
        }

        /// <summary>Waits one tick; false when the purger was stopped (a new model was loaded).</summary>
        private bool Tick()
        {
            return !_stop.WaitOne(_tick);
        }

        #endregion
    }

    public enum CalibrationState
    {
        Unknown,
        Busy,
        Done,
        Aborted
    }

    public struct CalibrationArgument
    {
        public string Name { get; set; }
        public float Default { get; set; }
        public float MinVal { get; set; }
        public float MaxVal { get; set; }
        public uint Unit { get; set; }
    }

    public class Calibrator
    {
        public string Name { get; internal set; }

        /// <summary>This calibrator's calibrations of the devices on that node and on the nodes attached below it.</summary>
        public IEnumerable<Calibration> GetCalibrations(IciNode node)
        {
            return IciModel.Calibrations.Where(c => c.Calibrator == this && (c.Device.Node == node ||
                (node != null && c.Device.Node != null && c.Device.Node.FullAddress.StartsWith(node.FullAddress + "/", StringComparison.Ordinal)))).ToArray();
        }
    }

    /// <summary>
    /// A calibration of a device. Start runs it on its own thread, one step per point of the
    /// device's calibrated curve (Curves[CurveNo]); at the end the curve's points are the
    /// polynomial of the arguments, y = a0 + a1*x + a2*x*x + ..., at each point's x.
    /// </summary>
    public class Calibration
    {
        #region Fields

        private readonly object _lock = new object();
        private readonly CalibrationArgument[] _arguments;
        private readonly int _stepTime;
        private int _run;

        #endregion

        internal Calibration(Device device, Calibrator calibrator, int stepTime, CalibrationArgument[] arguments)
        {
            Device = device;
            Calibrator = calibrator;
            _stepTime = Math.Max(0, stepTime);
            _arguments = arguments;
        }

        public static event ChangedEventHandler<Calibration> OnProgress;

        #region Properties

        public Device Device { get; private set; }
        public Calibrator Calibrator { get; private set; }
        public CalibrationState State { get; private set; }
        public int PercentDone { get; private set; }
        public string Report { get; private set; } = string.Empty;

        #endregion

        #region Methods

        public static IEnumerable<Calibration> GetCalibrations(Device device)
        {
            return IciModel.Calibrations.Where(c => c.Device == device).ToArray();
        }

        /// <summary>The arguments with their defaults from the model; a new array each call.</summary>
        public CalibrationArgument[] GetArguments()
        {
            return (CalibrationArgument[])_arguments.Clone();
        }

        /// <summary>Starts the calibration with these argument values, one per argument in order; nothing while it runs.</summary>
        public void Start(float[] args)
        {
            int run;
            string used = string.Join(", ", _arguments.Select((a, i) => a.Name + " = " + IciModel.Format(args[i])));
            lock (_lock)
            {
                if (State == CalibrationState.Busy)
                {
                    return;
                }
                run = ++_run;
                State = CalibrationState.Busy;
                PercentDone = 0;
                Report = Calibrator.Name + " of " + Device.Name + " started with " + used + "\n";
            }
            RaiseProgress();
            IciModel.StartThread("Calibration", () => Run(run, args, used));
        }

        private void Run(int run, float[] values, string used)
        {
            Signal curveNo = Device.Signals.FirstOrDefault(s => s.Name == "CurveNo");
            int index = curveNo == null ? -1 : System.Convert.ToInt32(curveNo.Value, CultureInfo.InvariantCulture);
            XYCurve curve = index >= 0 && index < Device.Curves.Length ? Device.Curves[index] : null;
            float[] points = new float[curve == null ? 0 : curve.Points.Length];
            int steps = Math.Max(1, points.Length);

            for (int i = 0; i < steps; i++)
            {
                Thread.Sleep(_stepTime);
                string line;
                if (i < points.Length)
                {
                    float x = curve.MinX + curve.Step * i;
                    double y = 0;
                    for (int j = values.Length - 1; j >= 0; j--)
                    {
                        y = y * x + values[j];
                    }
                    points[i] = (float)y;
                    line = string.Format("Step {0}/{1}: curve {2} point x = {3}: y = {4} ({5})", i + 1, steps, index, IciModel.Format(x), IciModel.Format(points[i]), used);
                }
                else
                {
                    line = string.Format("Step {0}/{1}: no calibrated curve ({2})", i + 1, steps, used);
                }
                lock (_lock)
                {
                    if (run != _run)
                    {
                        return;
                    }
                    PercentDone = 100 * (i + 1) / steps;
                    Report += line + "\n";
                }
                RaiseProgress();
            }

            lock (_lock)
            {
                if (run != _run)
                {
                    return;
                }
                if (curve != null)
                {
                    curve.Points = points;
                }
                State = CalibrationState.Done;
                Report += "Done\n";
            }
            if (curve != null)
            {
                XYCurve.RaiseCurveChanged(curve);
            }
            RaiseProgress();
        }

        /// <summary>Stops a running calibration: it is aborted.</summary>
        public void Cancel()
        {
            lock (_lock)
            {
                if (State != CalibrationState.Busy)
                {
                    return;
                }
                _run++;
                State = CalibrationState.Aborted;
                Report += "Aborted at " + PercentDone + " %\n";
            }
            RaiseProgress();
        }

        /// <summary>Ends a run silently (a new model was loaded).</summary>
        internal void Stop()
        {
            lock (_lock)
            {
                _run++;
            }
        }

        private void RaiseProgress()
        {
            ChangedEventHandler<Calibration> handler = OnProgress;
            if (handler != null)
            {
                Log.Run(() => handler(this));
            }
        }

        #endregion
    }

    public enum DeviceStatusValue
    {
        Ok,
        Warning,
        Fault,
        Offline
    }

    public class DeviceStatus
    {
        public DeviceStatusValue Value { get; internal set; }
        public int Code { get; internal set; }
    }

    public class Device
    {
        private static readonly Regex SetFileName = new Regex(@"^(Global|Color(\d+))\.prm$", RegexOptions.IgnoreCase);

        public string Name { get; internal set; }
        public string Path { get; internal set; }
        public Signal[] Signals { get; internal set; }
        public Parameter[] Parameters { get; internal set; }
        public XYCurve[] Curves { get; internal set; }
        public DeviceConnection[] Children { get; internal set; }
        public DeviceStatus Status { get; internal set; }
        public string StatusText { get; internal set; }

        /// <summary>The node the device is on.</summary>
        internal IciNode Node { get; set; }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The device's parameter sets, read from its folder: Global.prm (Color -1) first, then
        /// Color&lt;N&gt;.prm by colour.
        /// </summary>
        public IList<EditParameters> GetParameters()
        {
            List<EditParameters> sets = new List<EditParameters>();
            try
            {
                string folder = IciModel.Files.Local(Path);
                if (Directory.Exists(folder))
                {
                    foreach (string file in Directory.GetFiles(folder))
                    {
                        Match m = SetFileName.Match(System.IO.Path.GetFileName(file));
                        if (m.Success)
                        {
                            sets.Add(new EditParameters(this, m.Groups[2].Success ? int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) : -1, file));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return sets.OrderBy(s => s.Color).ToList();
        }
    }

    public class DeviceConnection
    {
        public string Name { get; internal set; }
        public Signal Signal { get; internal set; }
    }

    public class SignalBase
    {
        private object _value;

        public event ChangedEventHandler<SignalBase> ValueChanged;

        public string Name { get; internal set; }

        public object Value
        {
            get { return _value; }
            internal set
            {
                _value = Coerce(value);
                ValueChanged?.Invoke(this);
            }
        }

        internal virtual object Coerce(object value)
        {
            return value;
        }
    }

    public class DeviceValue : SignalBase
    {
        public Device Owner { get; internal set; }
        public string Unit { get; internal set; }
    }

    public class Signal : DeviceValue
    {
    }

    /// <summary>A device parameter; its value keeps its type (bool, int or double).</summary>
    public class Parameter : DeviceValue
    {
        internal Parameter(Type type)
        {
            ValueType = type;
        }

        public bool Settable { get; internal set; }

        internal Type ValueType { get; private set; }
        internal double Min { get; set; }
        internal double Max { get; set; }

        internal override object Coerce(object value)
        {
            return value == null ? null : System.Convert.ChangeType(value, ValueType, CultureInfo.InvariantCulture);
        }

        /// <summary>True for a bool, or a number inside min..max.</summary>
        internal bool IsLegal(object value)
        {
            if (value is bool)
                return ValueType == typeof(bool);
            double d = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return d >= Min && d <= Max;
        }
    }

    public class XYCurve
    {
        public static event ChangedEventHandler<XYCurve> CurveChanged;

        public float[] Points { get; internal set; }
        public float Step { get; internal set; }
        public float MinX { get; internal set; }

        internal static void RaiseCurveChanged(XYCurve curve)
        {
            ChangedEventHandler<XYCurve> handler = CurveChanged;
            if (handler != null)
            {
                Log.Run(() => handler(curve));
            }
        }
    }

    /// <summary>
    /// A parameter set: a text file on the PIB, one `Owner.Parameter = value` a line, where Owner
    /// is the device or one of its child devices. Lines that are not good are kept as they are.
    /// </summary>
    public class EditParameters
    {
        private static readonly Regex LineFormat = new Regex(@"^\s*([^.=\s]+)\.([^.=\s]+)\s*=\s*(\S(.*\S)?)\s*$");
        private readonly Device _device;
        private readonly string _file;
        private List<string> _lines = new List<string>();

        internal EditParameters(Device device, int color, string file)
        {
            _device = device;
            _file = file;
            Color = color;
            Load();
        }

        #region Properties

        public int Color { get; private set; }
        public bool Modified { get; internal set; }
        public List<EditParameter> List { get; } = new List<EditParameter>();
        public int UnknownDevice { get; private set; } = -1;
        public int UnknownParameter { get; private set; } = -1;
        public int SyntaxError { get; private set; } = -1;
        public string UnknownDeviceTxt { get; private set; }
        public string UnknownParameterTxt { get; private set; }
        public string SyntaxErrorTxt { get; private set; }

        #endregion

        #region Methods

        /// <summary>Writes the set back to its file; false when it cannot.</summary>
        public bool Save()
        {
            try
            {
                List<string> lines = new List<string>(_lines);
                foreach (EditParameter p in List)
                {
                    lines[p.Line - 1] = p.Owner + "." + p.Name + " = " + IciModel.FormatValue(p.Value);
                }
                File.WriteAllLines(_file, lines.ToArray());
                _lines = lines;
                Modified = false;
                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return false;
            }
        }

        /// <summary>Reads the set from its file again; edits are dropped.</summary>
        public void Load()
        {
            List.Clear();
            Modified = false;
            UnknownDevice = UnknownParameter = SyntaxError = -1;
            UnknownDeviceTxt = UnknownParameterTxt = SyntaxErrorTxt = null;
            try
            {
                _lines = File.ReadAllLines(_file).ToList();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                _lines = new List<string>();
            }

            // The owners are the device and the devices its child connections point to.
            Device[] owners = new[] { _device }.Concat(_device.Children.Select(c => c.Signal.Owner)).Distinct().ToArray();
            for (int n = 1; n <= _lines.Count; n++)
            {
                string text = _lines[n - 1].Trim();
                if (text.Length == 0)
                {
                    continue;
                }
                Match m = LineFormat.Match(text);
                Device owner = m.Success ? owners.FirstOrDefault(d => d.Name == m.Groups[1].Value) : null;
                Parameter parameter = owner == null ? null : owner.Parameters.FirstOrDefault(p => p.Name == m.Groups[2].Value);
                object value = parameter == null ? null : IciModel.ParseValue(m.Groups[3].Value, parameter.ValueType);
                if (m.Success && owner == null)
                {
                    if (UnknownDevice < 0)
                    {
                        UnknownDevice = n;
                        UnknownDeviceTxt = m.Groups[1].Value;
                    }
                }
                else if (m.Success && parameter == null)
                {
                    if (UnknownParameter < 0)
                    {
                        UnknownParameter = n;
                        UnknownParameterTxt = m.Groups[1].Value + "." + m.Groups[2].Value;
                    }
                }
                else if (value == null)
                {
                    // Not `x.y = value`, or a value that is not of the parameter's type.
                    if (SyntaxError < 0)
                    {
                        SyntaxError = n;
                        SyntaxErrorTxt = text;
                    }
                }
                else
                {
                    List.Add(new EditParameter(this, n, owner.Name, parameter, value));
                }
            }
        }

        /// <summary>
        /// Writes the values into the live parameters (raising ValueChanged). False when a value
        /// is illegal or differs from a parameter that is not settable; those are not written.
        /// </summary>
        public bool Activate()
        {
            bool ok = true;
            foreach (EditParameter p in List)
            {
                if (!p.IsLegalValue || (!p.Parameter.Settable && !p.Value.Equals(p.Parameter.Value)))
                {
                    ok = false;
                }
                else if (p.Parameter.Settable)
                {
                    p.Parameter.Value = p.Value;
                }
            }
            return ok;
        }

        #endregion
    }

    public class EditParameter
    {
        private readonly EditParameters _set;
        private object _value;

        internal EditParameter(EditParameters set, int line, string owner, Parameter parameter, object value)
        {
            _set = set;
            _value = value;
            Line = line;
            Owner = owner;
            Name = parameter.Name;
            Parameter = parameter;
            Signal = parameter;
        }

        public string Owner { get; private set; }
        public string Name { get; private set; }
        public Parameter Parameter { get; private set; }
        public DeviceValue Signal { get; private set; }

        /// <summary>The 1-based line of the set's file.</summary>
        internal int Line { get; private set; }

        /// <summary>The value, of the parameter's type; setting it marks the set modified.</summary>
        public object Value
        {
            get { return _value; }
            set
            {
                _value = Parameter.Coerce(value);
                _set.Modified = true;
            }
        }

        /// <summary>True when the value is inside the parameter's min..max range.</summary>
        public bool IsLegalValue
        {
            get { return Parameter.IsLegal(_value); }
        }
    }
}
