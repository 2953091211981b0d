// Stand-in for the pendant's shared base libraries: the common delegates and button flags, logging,
// the resource manager that reads each class's strings from the resource folder, number conversion,
// IPS unit texts and the collection type. Small shared types of the paint system live here.
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

// Tests may drive the stand-ins' internal hooks (node states, controller state, ramp step time).
[assembly: InternalsVisibleTo("Tests")]

namespace DRAVEVIO.Robotics.Paint
{
    /// <summary>Buttons of a message popup; combined with |.</summary>
    [Flags]
    public enum Buttons
    {
        None = 0,
        Ok = 1,
        OK = Ok,
        Cancel = 2,
        Yes = 4,
        No = 8,
        Abort = 16,
        Question = 32,
        Bottom1 = 64,
        CancelYesNo = Cancel | Yes | No
    }

    public delegate void Handler();
    public delegate void Handler<T>(T arg);
    public delegate void Handler<T1, T2>(T1 arg1, T2 arg2);
    public delegate void Handler<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);
}

namespace DRAVEVIO.Robotics.Paint.Logging
{
    /// <summary>Writes the pendant's log lines to standard error.</summary>
    public static class Log
    {
        public enum Severity
        {
            Critical,
            Error,
            ERROR = Error,
            Info,
            Debug
        }

        public static void Exception(System.Exception ex)
        {
            Console.Error.WriteLine("[Exception] " + ex);
        }

        /// <summary>Runs the action; an exception it throws is logged (stand-ins' threads and event calls).</summary>
        internal static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (System.Exception ex)
            {
                Exception(ex);
            }
        }

        public static void Msg(Severity severity, string message)
        {
            Console.Error.WriteLine("[" + severity + "] " + message);
        }
    }
}

namespace DRAVEVIO.Robotics.Paint.Resources
{
    /// <summary>
    /// Loads the strings of a class from the resource folder: the file &lt;ClassName&gt;.txt, one
    /// <c>Key=Text</c> a line.
    /// </summary>
    public class ResourceManager
    {
        private static readonly ResourceManager _instance = new ResourceManager();
        private readonly Dictionary<string, Resources> _loaded = new Dictionary<string, Resources>();

        public static ResourceManager Instance
        {
            get { return _instance; }
        }

        /// <summary>The folder of the resources, ending with a separator; CodeBase, as a test runner may shadow-copy the assembly.</summary>
        public static string Folder
        {
            get { return Path.Combine(Path.GetDirectoryName(new Uri(typeof(ResourceManager).Assembly.CodeBase).LocalPath), "Resources") + Path.DirectorySeparatorChar; }
        }

        public Resources LoadResources(object owner)
        {
            string name = owner.GetType().Name;
            lock (_loaded)
            {
                Resources res;
                if (!_loaded.TryGetValue(name, out res))
                {
                    res = new Resources(Path.Combine(Folder, name + ".txt"));
                    _loaded[name] = res;
                }
                return res;
            }
        }
    }

    public class Resources
    {
        private readonly Dictionary<string, string> _strings = new Dictionary<string, string>();

        internal Resources(string file)
        {
            if (!File.Exists(file))
                return;
            foreach (string line in File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                    _strings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>The text of the key; the key itself when the class has no such string.</summary>
        public string GetString(string id)
        {
            string s;
            return _strings.TryGetValue(id, out s) ? s : id;
        }
    }
}

namespace DRAVEVIO.Robotics.Paint.Convert
{
    /// <summary>Number texts in the pendant's invariant format.</summary>
    public static class Convert
    {
        public static string ToString(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>At most digits decimals, without trailing zeros (3000, 2.5).</summary>
        public static string ToString(double value, int digits)
        {
            return value.ToString("0." + new string('#', digits), CultureInfo.InvariantCulture);
        }

        public static double ToDouble(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>An IPS unit code with its text; the texts come from the device model.</summary>
    public struct IpsUnit
    {
        private static readonly Dictionary<uint, string> _texts = new Dictionary<uint, string>();
        private readonly uint _code;

        private IpsUnit(uint code)
        {
            _code = code;
        }

        public static explicit operator IpsUnit(uint code)
        {
            return new IpsUnit(code);
        }

        public string Text
        {
            get
            {
                string s;
                lock (_texts)
                    return _texts.TryGetValue(_code, out s) ? s : string.Empty;
            }
        }

        /// <summary>Sets the text of a unit code (the device model's units).</summary>
        public static void Define(uint code, string text)
        {
            lock (_texts)
                _texts[code] = text;
        }
    }
}

namespace DRAVEVIO.Robotics.Paint.Collections
{
    public class Collection<T>
    {
        private readonly List<T> _items;

        public Collection(IEnumerable<T> items)
        {
            _items = new List<T>(items);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}

// Namespaces that the screens import and use nothing of; a namespace exists only with a type in it.
namespace DRAVEVIO.Robotics.Paint.Properties { internal class Namespace { } }
namespace ici.cf { internal class Namespace { } }
namespace ici.ips.util { internal class Namespace { } }
