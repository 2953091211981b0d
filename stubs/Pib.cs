// Stand-in for the PIB board's library (DRAVEVIO.Robotics.Paint.PIB): the board with its IPS
// manager, applicators, brush devices and brush tables, network adapter, drive units, parameter
// sets and the file services over the board's files (IO.FileServices, IPS.Util). A plain stand-in
// for a device: the board is loaded from the device model file, its files live in the folder that
// the model names.
//
// PIB paths: a path on the PIB's files is '/'-separated and relative to the model's files folder
// (the PIB's root); a leading '/' is optional, '\' is read as '/', '..' is refused. FileInfo.FullPath
// is always written "/folder/file" (e.g. "/Brush1/Table1.bt"). Device.Path is the device's folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using DRAVEVIO.Robotics.Paint.IPS.Util;
using DRAVEVIO.Robotics.Paint.Logging;
using SysIO = System.IO;

namespace DRAVEVIO.Robotics.Paint.PIB
{
    public class PIB
    {
        public static PIB Instance { get; private set; }

        #region Loading

        /// <summary>Loads the device model file: the board, its IPS nodes and the controller.</summary>
        public static PIB Load(string modelFile)
        {
            string fullName = SysIO.Path.GetFullPath(modelFile);
            XElement root = XDocument.Load(fullName).Root;
            // The files folder is named relative to the model file; "Files" when not named.
            string filesFolder = SysIO.Path.GetFullPath(SysIO.Path.Combine(SysIO.Path.GetDirectoryName(fullName), ici.IciModel.Str(root, "files", "Files")));

            ici.IciModel.Load(root, filesFolder);

            PIB pib = new PIB();
            pib.FileServices = ici.IciModel.Files;

            pib.IPS = new IpsManager();
            pib.IPS.MainNode = ici.IciModel.MainNode;
            pib.IPS.Purger = ici.IciModel.Purger;
            pib.IPS.Calibrators.AddRange(ici.IciModel.Calibrators);
            pib.IPS.Devices.AddRange(ici.IciModel.Devices);

            pib.Applicators = root.Elements("applicator").Select(x => Applicator.FromModel(x)).ToArray();

            // The first brush device is the active one.
            pib.ActiveBrushDevice = root.Elements("brushdevice").Select(x => BrushDevice.FromModel(x, pib)).FirstOrDefault();

            pib.Network = new PibNetwork();
            foreach (XElement x in root.Elements("adapter"))
            {
                Adapter adapter = Adapter.FromModel(x, pib.FileServices);
                adapter.BuildAdapter();
                pib.Network.Adapters.Add(adapter);
            }

            pib.Util = new PibUtil();
            pib.Util.Idrive = new IdriveUtil();
            foreach (XElement x in root.Elements("idrive"))
            {
                pib.Util.Idrive.Add((uint)ici.IciModel.Dbl(x, "macId", 0), ici.IciModel.Str(x, "serial", string.Empty));
            }

            pib.Parameters = new PibParameters(pib);

            DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller.Load(root.Element("controller"), pib.Applicators.FirstOrDefault());

            Instance = pib;
            return pib;
        }

        #endregion

        public IpsManager IPS { get; internal set; }
        public BrushDevice ActiveBrushDevice { get; internal set; }
        public Applicator[] Applicators { get; internal set; }
        public PibNetwork Network { get; internal set; }
        public PibParameters Parameters { get; internal set; }
        public PibUtil Util { get; internal set; }
        public FileService FileServices { get; internal set; }
    }

    public class IpsManager
    {
        public event ici.OnStateChangeDelegate OnStateChange;

        public ici.IciNode MainNode { get; internal set; }
        public ici.ips.Purger Purger { get; internal set; }
        public List<ici.ips.Calibrator> Calibrators { get; } = new List<ici.ips.Calibrator>();
        public List<ici.ips.Device> Devices { get; } = new List<ici.ips.Device>();
    }

    public class PibNetwork
    {
        public List<Adapter> Adapters { get; } = new List<Adapter>();

        internal PibNetwork()
        {
        }
    }

    public class PibParameters
    {
        private readonly PIB _pib;

        internal PibParameters(PIB pib)
        {
            _pib = pib;
        }

        /// <summary>The IPS devices that have at least one parameter set.</summary>
        public ici.ips.Device[] GetDevices()
        {
            return _pib.IPS.Devices.Where(d => d.GetParameters().Count > 0).ToArray();
        }
    }

    public class PibUtil
    {
        public IdriveUtil Idrive { get; internal set; }

        internal PibUtil()
        {
        }
    }

    public class IdriveUtil
    {
        private readonly List<IdriveNode> _nodes = new List<IdriveNode>();

        public IdriveNode[] GetIdrives()
        {
            lock (_nodes)
            {
                return _nodes.ToArray();
            }
        }

        internal void Add(uint macId, string serial)
        {
            lock (_nodes)
            {
                _nodes.Add(new IdriveNode(this, macId, serial));
            }
        }

        /// <summary>Gives the unit its MacId unless another unit has it or it is above 63.</summary>
        internal bool SetMacID(IdriveNode node, uint macId)
        {
            lock (_nodes)
            {
                if (macId > 63 || _nodes.Any(n => n != node && n.MacID == macId))
                {
                    return false;
                }
                node.MacID = macId;
                return true;
            }
        }
    }

    #region Applicator

    public class Applicator
    {
        /// <summary>Milliseconds per step of the rotation sensor calibration's ramp (tests may shorten it).</summary>
        internal static int RampStepTime = 50;

        /// <summary>Steps up and as many down of the ramp.</summary>
        internal const int RampSteps = 20;

        private readonly object _calibrationLock = new object();
        private bool _enabled;
        private Handler<Applicator, bool> _enabledChanged;

        /// <summary>A handler that subscribes is told the current state at once.</summary>
        public event Handler<Applicator, bool> EnabledChanged
        {
            add { _enabledChanged += value; Log.Run(() => value(this, _enabled)); }
            remove { _enabledChanged -= value; }
        }

        public ici.ips.Device IPSDevice { get; internal set; }

        public bool Enabled
        {
            get { return _enabled; }
        }

        /// <summary>The applicator's signals (e.g. Needle).</summary>
        internal List<ici.ips.Signal> Signals { get; } = new List<ici.ips.Signal>();

        /// <summary>True when the model marks the rotation sensor failed.</summary>
        internal bool SensorFailed { get; set; }

        internal static Applicator FromModel(XElement x)
        {
            Applicator appl = new Applicator();
            appl._enabled = ici.IciModel.Bool(x, "enabled", true);
            appl.SensorFailed = ici.IciModel.Bool(x, "sensorFailed", false);
            appl.IPSDevice = ici.IciModel.FindDevice(ici.IciModel.Str(x, "device", null));
            foreach (XElement s in x.Elements("signal"))
            {
                appl.Signals.Add(new ici.ips.Signal { Name = ici.IciModel.Str(s, "name", string.Empty), Owner = appl.IPSDevice });
            }
            return appl;
        }

        public void Enable()
        {
            SetEnabled(true);
        }

        public void Disable()
        {
            SetEnabled(false);
        }

        private void SetEnabled(bool value)
        {
            if (_enabled == value)
            {
                return;
            }
            _enabled = value;
            _enabledChanged?.Invoke(this, value);
        }

        /// <summary>
        /// Runs the atomizer's rotation sensor calibration and blocks until it ends: the Atom
        /// device's SetPoint is ramped up and down inside its MinVal..MaxVal range and Actual
        /// follows it. Returns 0 when done, -1 when the sensor failed, -6 when the applicator is
        /// not enabled, -7 when it has no Atom device.
        /// </summary>
        public int CalibrateRotationSensor()
        {
            try
            {
                ici.ips.DeviceConnection atom = IPSDevice == null ? null : DRAVEVIO.Robotics.Paint.IPS.Util.Util.FindChild(IPSDevice.Children, "Atom");
                ici.ips.Device device = atom == null || atom.Signal == null ? null : atom.Signal.Owner;
                if (device == null)
                {
                    return -7;
                }
                if (!Enabled)
                {
                    return -6;
                }

                lock (_calibrationLock)
                {
                    ici.ips.Signal setPoint = DRAVEVIO.Robotics.Paint.IPS.Util.Util.FindSignal(device.Signals, "SetPoint");
                    ici.ips.Signal actual = DRAVEVIO.Robotics.Paint.IPS.Util.Util.FindSignal(device.Signals, "Actual");
                    double min = ToDouble(DRAVEVIO.Robotics.Paint.IPS.Util.Util.FindParameter(device.Parameters, "MinVal"), 0);
                    double max = ToDouble(DRAVEVIO.Robotics.Paint.IPS.Util.Util.FindParameter(device.Parameters, "MaxVal"), min + 100);

                    // The ramp stays inside the open range: from 10 % to 90 % of it and back.
                    double low = min + (max - min) * 0.1;
                    double high = min + (max - min) * 0.9;
                    double speed = ToDouble(actual, low);

                    for (int i = 0; i <= 2 * RampSteps; i++)
                    {
                        int step = i <= RampSteps ? i : 2 * RampSteps - i;
                        double sp = low + (high - low) * step / RampSteps;
                        if (setPoint != null)
                        {
                            setPoint.Value = sp;
                        }
                        // A failed sensor reports no speed change.
                        if (actual != null && !SensorFailed)
                        {
                            speed += (sp - speed) * 0.5;
                            actual.Value = speed;
                        }
                        Thread.Sleep(RampStepTime);
                    }
                }
                return SensorFailed ? -1 : 0;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return -1;
        }

        private static double ToDouble(ici.ips.SignalBase signal, double def)
        {
            try
            {
                return signal == null || signal.Value == null ? def : System.Convert.ToDouble(signal.Value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return def;
            }
        }

        /// <summary>The applicator's signal of that name, or null.</summary>
        public object GetSignal(string name)
        {
            return Signals.FirstOrDefault(s => s.Name == name);
        }
    }

    #endregion

    #region Brush devices

    public class BrushDevice
    {
        public PIB PIB { get; internal set; }
        public string Name { get; internal set; }
        public ici.ips.Device Device { get; internal set; }
        public BrushChannelInfo[] BrushChannelsInfo { get; internal set; }
        public int BrushTable { get; set; }
        public int BrushNumber { get; set; }

        internal static BrushDevice FromModel(XElement x, PIB pib)
        {
            BrushDevice bd = new BrushDevice();
            bd.PIB = pib;
            bd.Name = ici.IciModel.Str(x, "name", string.Empty);
            bd.Device = ici.IciModel.FindDevice(ici.IciModel.Str(x, "device", null));
            bd.BrushTable = (int)ici.IciModel.Dbl(x, "table", 0);
            bd.BrushChannelsInfo = x.Elements("channel").Select(c => new BrushChannelInfo
            {
                Name = ici.IciModel.Str(c, "name", string.Empty),
                Min = ici.IciModel.Dbl(c, "min", 0),
                Max = ici.IciModel.Dbl(c, "max", 0),
                Unit = ici.IciModel.Str(c, "unit", string.Empty),
                BrushOffset = new BrushOffset { Value = ici.IciModel.Dbl(c, "factor", 100), Unit = ici.IciModel.Str(c, "factorUnit", "%") }
            }).ToArray();
            return bd;
        }

        /// <summary>The PIB path of table n: &lt;Device.Path&gt;/Table&lt;n&gt;.bt.</summary>
        internal string TablePath(int index)
        {
            return (Device == null ? string.Empty : Device.Path) + "/Table" + index + ".bt";
        }

        /// <summary>The lowest table index from 1 up that has no file.</summary>
        public int GetUnusedBrushIndex()
        {
            int n = 1;
            while (PIB.FileServices.FileExists(TablePath(n)))
            {
                n++;
            }
            return n;
        }

        /// <summary>Sends the brush's values to the device: a device signal named after a channel follows the channel's value.</summary>
        public void HotEditBrush(Brush brush)
        {
            if (brush == null || Device == null)
            {
                return;
            }
            for (int i = 0; i < BrushChannelsInfo.Length; i++)
            {
                ici.ips.Signal signal = DRAVEVIO.Robotics.Paint.IPS.Util.Util.FindSignal(Device.Signals, BrushChannelsInfo[i].Name);
                if (signal != null)
                {
                    signal.Value = brush.Data[i].Value;
                }
            }
        }

        /// <summary>Writes an empty table n (replacing one) and returns it.</summary>
        public BrushTable CreateNewBrushTable(int index)
        {
            return CreateNewBrushTable(index, null);
        }

        /// <summary>Writes table n with a copy of source's brushes (empty without source) and returns it.</summary>
        public BrushTable CreateNewBrushTable(int index, BrushTable source)
        {
            string path = TablePath(index);
            string text = source == null ? string.Empty : DRAVEVIO.Robotics.Paint.PIB.BrushTable.Format(source);
            if (!PIB.FileServices.WriteText(path, text))
            {
                return null;
            }
            return new BrushTable(this, FileInfo.From(PIB.FileServices.GetFile(path)));
        }

        /// <summary>Table n, or null when it has no file.</summary>
        public BrushTable GetBrushTable(int index)
        {
            File file = PIB.FileServices.GetFile(TablePath(index));
            if (file == null || file.IsDirectory)
            {
                return null;
            }
            return new BrushTable(this, FileInfo.From(file));
        }
    }

    public class BrushChannelInfo
    {
        public event Handler<BrushChannelInfo> OnBrushFactorChanged;

        public string Name { get; internal set; }
        public BrushOffset BrushOffset { get; internal set; }
        public double Min { get; internal set; }
        public double Max { get; internal set; }
        public string Unit { get; internal set; }

        /// <summary>Sets the channel's factor and raises OnBrushFactorChanged.</summary>
        internal void SetFactor(double value)
        {
            BrushOffset.Value = value;
            OnBrushFactorChanged?.Invoke(this);
        }
    }

    public class BrushOffset
    {
        public double Value { get; internal set; }
        public string Unit { get; internal set; }
    }

    /// <summary>A brush table file: one brush a line, one value per channel in channel order.</summary>
    public class BrushTable
    {
        private readonly List<Brush> _brushes = new List<Brush>();
        private readonly BrushDevice _device;

        public BrushTable(BrushDevice device, FileInfo fileInfo)
        {
            _device = device;
            FileInfo = fileInfo;
            Name = SysIO.Path.GetFileNameWithoutExtension(fileInfo.Name);
            Match match = Regex.Match(Name, @"(?i)table(?<Index>\d+)");
            Index = match.Success ? int.Parse(match.Groups["Index"].Value, CultureInfo.InvariantCulture) : 0;

            string text = device.PIB.FileServices.ReadText(fileInfo.FullPath) ?? string.Empty;
            BrushChannelInfo[] channels = device.BrushChannelsInfo;
            foreach (string line in text.Split('\n'))
            {
                string[] values = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (values.Length == 0)
                {
                    continue;
                }
                // A value missing at the end of a line is the channel's Min.
                Brush brush = NewBrush();
                for (int i = 0; i < channels.Length && i < values.Length; i++)
                {
                    brush.Data[i]._value = double.Parse(values[i], NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                _brushes.Add(brush);
            }
        }

        /// <summary>The brush at the 0-based index; null past the table's end.</summary>
        public Brush this[int index]
        {
            get { return index >= 0 && index < _brushes.Count ? _brushes[index] : null; }
        }

        public int Count
        {
            get { return _brushes.Count; }
        }

        public string Name { get; private set; }
        public FileInfo FileInfo { get; private set; }
        public int Index { get; private set; }
        public bool Modified { get; internal set; }

        /// <summary>Writes the table to its file; false when it cannot.</summary>
        public bool Save()
        {
            if (!_device.PIB.FileServices.WriteText(FileInfo.FullPath, Format(this)))
            {
                return false;
            }
            Modified = false;
            return true;
        }

        /// <summary>Appends a brush with each channel at its Min.</summary>
        public Brush CreateNewBrush()
        {
            Brush brush = NewBrush();
            _brushes.Add(brush);
            Modified = true;
            return brush;
        }

        private Brush NewBrush()
        {
            return new Brush { Data = _device.BrushChannelsInfo.Select(c => new BrushData(this, c.Min)).ToArray() };
        }

        /// <summary>The file text of the table's brushes.</summary>
        internal static string Format(BrushTable table)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Brush brush in table._brushes)
            {
                sb.Append(string.Join(" ", brush.Data.Select(d => d.Value.ToString("R", CultureInfo.InvariantCulture))));
                sb.Append('\n');
            }
            return sb.ToString();
        }

        /// <summary>The brushes, for foreach.</summary>
        public IEnumerator<Brush> GetEnumerator()
        {
            return _brushes.GetEnumerator();
        }
    }

    public class Brush
    {
        public BrushData[] Data { get; internal set; }
    }

    public class BrushData
    {
        private readonly BrushTable _table;
        internal double _value;

        internal BrushData(BrushTable table, double value)
        {
            _table = table;
            _value = value;
        }

        public object Tag { get; set; }

        /// <summary>The channel's value; a change marks the table modified.</summary>
        public double Value
        {
            get { return _value; }
            set
            {
                if (_value == value)
                {
                    return;
                }
                _value = value;
                _table.Modified = true;
            }
        }
    }

    #endregion
}

namespace DRAVEVIO.Robotics.Paint.IO.FileServices
{
    /// <summary>A file on the PIB.</summary>
    public class File
    {
        /// <summary>Its PIB path, "/folder/file".</summary>
        internal string Path { get; set; }
        internal bool IsDirectory { get; set; }
    }

    public class FileInfo
    {
        public static FileInfo From(File file)
        {
            return new FileInfo { FullPath = file.Path, Name = file.Path.Substring(file.Path.LastIndexOf('/') + 1), IsDirectory = file.IsDirectory };
        }

        public string FullPath { get; internal set; }
        public string Name { get; internal set; }
        public bool IsDirectory { get; internal set; }
    }

    public static class FilePath
    {
        /// <summary>The device's folder on the PIB.</summary>
        public static string GetFrom(ici.ips.Device device)
        {
            return device == null ? null : device.Path;
        }
    }

    /// <summary>The PIB's files, kept in the folder that the device model names.</summary>
    public class FileService
    {
        internal FileService(string folder)
        {
            Folder = folder;
        }

        /// <summary>The local folder that holds the PIB's files.</summary>
        internal string Folder { get; private set; }

        /// <summary>The PIB path in its one written form "/a/b" ("/" for the root), or null when it leaves the root.</summary>
        internal static string Normalize(string path)
        {
            string[] parts = (path ?? string.Empty).Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Where(p => p != ".").ToArray();
            if (parts.Contains(".."))
            {
                return null;
            }
            return "/" + string.Join("/", parts);
        }

        /// <summary>The local path of a PIB path, or null.</summary>
        internal string Local(string path)
        {
            string norm = Normalize(path);
            return norm == null ? null : SysIO.Path.Combine(Folder, norm.Substring(1).Replace('/', SysIO.Path.DirectorySeparatorChar));
        }

        public bool FileExists(string path)
        {
            string local = Local(path);
            return local != null && SysIO.File.Exists(local);
        }

        /// <summary>The file or folder at that path, or null when there is none.</summary>
        public File GetFile(string path)
        {
            string local = Local(path);
            if (local == null)
            {
                return null;
            }
            bool dir = SysIO.Directory.Exists(local);
            if (!dir && !SysIO.File.Exists(local))
            {
                return null;
            }
            return new File { Path = Normalize(path), IsDirectory = dir };
        }

        public bool DeleteDirectory(string path)
        {
            try
            {
                string local = Local(path);
                if (local == null || !SysIO.Directory.Exists(local) || local.TrimEnd(SysIO.Path.DirectorySeparatorChar) == Folder.TrimEnd(SysIO.Path.DirectorySeparatorChar))
                {
                    return false;
                }
                SysIO.Directory.Delete(local, true);
                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return false;
        }

        public bool DeleteFile(string path)
        {
            try
            {
                string local = Local(path);
                if (local == null || !SysIO.File.Exists(local))
                {
                    return false;
                }
                SysIO.File.Delete(local);
                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return false;
        }

        /// <summary>The files of a folder on the PIB.</summary>
        public FileInfo[] GetFiles(string path)
        {
            string local = Local(path);
            if (local == null || !SysIO.Directory.Exists(local))
            {
                return new FileInfo[0];
            }
            string folder = Normalize(path).TrimEnd('/');
            return SysIO.Directory.GetFiles(local).Select(f => new FileInfo { Name = SysIO.Path.GetFileName(f), FullPath = folder + "/" + SysIO.Path.GetFileName(f) }).ToArray();
        }

        /// <summary>The text of a file, or null when it is absent or cannot be read.</summary>
        internal string ReadText(string path)
        {
            try
            {
                string local = Local(path);
                return local != null && SysIO.File.Exists(local) ? SysIO.File.ReadAllText(local) : null;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return null;
        }

        /// <summary>Writes a file (and its folders); false when it cannot.</summary>
        internal bool WriteText(string path, string text)
        {
            try
            {
                string local = Local(path);
                if (local == null || Normalize(path) == "/")
                {
                    return false;
                }
                SysIO.Directory.CreateDirectory(SysIO.Path.GetDirectoryName(local));
                SysIO.File.WriteAllText(local, text);
                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return false;
        }
    }
}

namespace DRAVEVIO.Robotics.Paint.IPS.Util
{
    public static class Util
    {
        public static ici.ips.Signal FindSignal(ici.ips.Signal[] signals, string name)
        {
            return signals?.FirstOrDefault(s => s.Name == name);
        }

        public static ici.ips.Parameter FindParameter(ici.ips.Parameter[] parameters, string name)
        {
            return parameters?.FirstOrDefault(p => p.Name == name);
        }

        public static ici.ips.DeviceConnection FindChild(ici.ips.DeviceConnection[] children, string name)
        {
            return children?.FirstOrDefault(c => c.Name == name);
        }
    }

    public enum LANAdapterMethod
    {
        Manual,
        Dhcp
    }

    /// <summary>
    /// The PIB's network adapter. Its settings are stored on the PIB's files, in
    /// /Network/&lt;Name&gt;.cfg (one key=value a line: method, address, mask, gateway), first written
    /// from the device model. The addresses are data only, never contacted.
    /// </summary>
    public class Adapter
    {
        private LANAdapterMethod _method;
        private IPAddress _address;
        private long _mask;
        private IPAddress _gateway;
        private FileService _files;
        private string _modelSettings;

        public string Name { get; internal set; }

        public LANAdapterMethod LANAdapterMethod
        {
            get { return _method; }
            set { _method = value; Modified = true; }
        }

        public IPAddress IPAddress
        {
            get { return _address; }
            set { _address = value; Modified = true; }
        }

        public long SubNetMask
        {
            get { return _mask; }
            set { _mask = value; Modified = true; }
        }

        public IPAddress Gateway
        {
            get { return _gateway; }
            set { _gateway = value; Modified = true; }
        }

        public bool Modified { get; internal set; }

        /// <summary>The PIB path of the stored settings.</summary>
        internal string SettingsPath
        {
            get { return "/Network/" + Name + ".cfg"; }
        }

        internal static Adapter FromModel(XElement x, FileService files)
        {
            Adapter adapter = new Adapter();
            adapter._files = files;
            adapter.Name = ici.IciModel.Str(x, "name", "LAN");
            adapter._modelSettings = Settings(
                ici.IciModel.Str(x, "method", LANAdapterMethod.Manual.ToString()),
                ici.IciModel.Str(x, "address", "0.0.0.0"),
                ici.IciModel.Str(x, "mask", "0.0.0.0"),
                ici.IciModel.Str(x, "gateway", "0.0.0.0"));
            return adapter;
        }

        private static string Settings(string method, string address, string mask, string gateway)
        {
            return "method=" + method + "\naddress=" + address + "\nmask=" + mask + "\ngateway=" + gateway + "\n";
        }

        /// <summary>Reads the stored settings into the adapter (written from the model when absent).</summary>
        public bool BuildAdapter()
        {
            try
            {
                if (!_files.FileExists(SettingsPath) && !_files.WriteText(SettingsPath, _modelSettings))
                {
                    return false;
                }
                string text = _files.ReadText(SettingsPath);
                if (text == null)
                {
                    return false;
                }
                Dictionary<string, string> values = new Dictionary<string, string>();
                foreach (string line in text.Split('\n'))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                    {
                        values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
                string s;
                LANAdapterMethod method;
                _method = values.TryGetValue("method", out s) && Enum.TryParse(s, true, out method) ? method : LANAdapterMethod.Manual;
                _address = IPAddress.Parse(values.TryGetValue("address", out s) ? s : "0.0.0.0");
                _mask = MaskFromText(values.TryGetValue("mask", out s) ? s : "0.0.0.0");
                _gateway = IPAddress.Parse(values.TryGetValue("gateway", out s) ? s : "0.0.0.0");
                Modified = false;
                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return false;
        }

        /// <summary>Stores the current values on the PIB; false when it cannot.</summary>
        public bool Save()
        {
            if (_address == null || _gateway == null)
            {
                return false;
            }
            return _files.WriteText(SettingsPath, Settings(_method.ToString(), _address.ToString(), MaskToText(_mask), _gateway.ToString()));
        }

        /// <summary>A mask packed as the screen packs it: the first octet in bits 24..31.</summary>
        internal static long MaskFromText(string text)
        {
            byte[] b = IPAddress.Parse(text).GetAddressBytes();
            return ((long)b[0] << 24) + ((long)b[1] << 16) + ((long)b[2] << 8) + b[3];
        }

        internal static string MaskToText(long mask)
        {
            return string.Join(".", new[] { 24, 16, 8, 0 }.Select(shift => ((mask >> shift) & 0xFF).ToString(CultureInfo.InvariantCulture)));
        }
    }

    public class IdriveNode
    {
        private readonly DRAVEVIO.Robotics.Paint.PIB.IdriveUtil _owner;

        internal IdriveNode(DRAVEVIO.Robotics.Paint.PIB.IdriveUtil owner, uint macId, string serial)
        {
            _owner = owner;
            MacID = macId;
            SerialNumber = serial;
        }

        public uint MacID { get; internal set; }
        public string SerialNumber { get; internal set; }

        /// <summary>Changes the MacId; false when another unit has it or it is above 63.</summary>
        public bool SetMacID(uint macId)
        {
            return _owner.SetMacID(this, macId);
        }
    }
}
