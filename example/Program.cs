// The start: does the pendant program's part for the IPS screens. It loads a device model, then
// opens the screen named on the command line in a pendant window, or runs the diagnosis entries, or
// prints the system-info trees.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DRAVEVIO.Robotics.Paint.Collections;
using DRAVEVIO.Robotics.Paint.PIB;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Screens;
using DRAVEVIO.Robotics.Paint.TPU.Screens.IPS;
using DRAVEVIO.Robotics.Paint.TPU.Screens.SystemInfo;

namespace Example
{
    /// <summary>
    /// Each mode looks up its types by reflection in the screens assembly, so a new screen,
    /// diagnosis entry or system-info node with a parameterless constructor is found without a
    /// change here.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Windows Forms windows and dialogs opened from this thread need a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: Example.exe SCREEN|Diagnosis|SystemInfo [MODEL]");
                // Exit code 2 marks a usage error, as it does in Screen for an unknown screen; 1
                // marks a failed check or a screen that did not open.
                return 2;
            }
            // Without a second argument the model is Sample/Model.xml in the folder of the
            // assembly that holds PIB; for example, "Example.exe TpuWndPurge" loads that file.
            string model = args.Length > 1 ? args[1] : Path.Combine(Path.GetDirectoryName(typeof(PIB).Assembly.Location), "Sample", "Model.xml");
            // Runs before every mode because the screens read the loaded model, as Screen does
            // through PIB.Instance for the device list.
            PIB.Load(model);
            // TpuWndPurge serves only to find the assembly in which all screens, diagnosis entries
            // and system-info nodes are searched.
            Assembly screens = typeof(TpuWndPurge).Assembly;
            int result;
            // Any first argument other than these two exact, case-sensitive keywords is taken as a
            // screen's type name.
            if (args[0] == "Diagnosis")
                result = Diagnosis(screens);
            else if (args[0] == "SystemInfo")
                result = SystemInfo(screens);
            else
                result = Screen(screens, args[0]);
            // Ends the pendant's UI and worker threads too.
            Environment.Exit(result);
            return result;
        }

        /// <summary>Runs every diagnosis entry and prints its check and result.</summary>
        private static int Diagnosis(Assembly screens)
        {
            int failed = 0;
            // Only concrete types are created, each through its parameterless constructor.
            foreach (Type type in screens.GetTypes().Where(t => typeof(ITpuTpuWndDiagnosisEntry).IsAssignableFrom(t) && !t.IsAbstract))
            {
                ITpuTpuWndDiagnosisEntry entry = (ITpuTpuWndDiagnosisEntry)Activator.CreateInstance(type);
                bool ok = entry.Check();
                Console.WriteLine(entry.CheckText + ": " + (ok ? "passed" : "failed"));
                if (!ok)
                {
                    // Every line of the details is indented by two spaces under its check; for
                    // example, "a" NEWLINE "b" prints as "  a" and "  b".
                    Console.WriteLine("  " + entry.ErrorDetails.Trim().Replace(Environment.NewLine, Environment.NewLine + "  "));
                    failed++;
                }
            }
            // One failed entry among any number makes the exit code 1.
            return failed == 0 ? 0 : 1;
        }

        /// <summary>Initializes every system-info node and prints its tree, indented by depth.</summary>
        private static int SystemInfo(Assembly screens)
        {
            // One pendant is shared by the Init of every node.
            TpuPendant pendant = new TpuPendant();
            foreach (Type type in screens.GetTypes().Where(t => typeof(ISystemInfoNode).IsAssignableFrom(t) && !t.IsAbstract))
            {
                ISystemInfoNode node = (ISystemInfoNode)Activator.CreateInstance(type);
                // A node whose Init fails is named and skipped; a node that is not a property item
                // is initialized but prints nothing.
                if (!node.Init(pendant))
                    Console.WriteLine(type.Name + ": Init failed");
                else if (node is ITpuPropertyItem)
                    Print((ITpuPropertyItem)node, 0);
            }
            // Init failures do not change the exit code.
            return 0;
        }

        private static void Print(ITpuPropertyItem item, int depth)
        {
            // Each level indents by two spaces and a null Value prints the name alone; for
            // example, a child at depth 2 with Value 5 prints as "    Name = 5".
            Console.WriteLine(new string(' ', depth * 2) + item.Name + (item.Value != null ? " = " + item.Value : string.Empty));
            // A null Children list ends the recursion just as an empty one does.
            if (item.Children != null)
                foreach (ITpuPropertyItem child in item.Children)
                    Print(child, depth + 1);
        }

        /// <summary>Opens the screen in the pendant window and waits until it is closed.</summary>
        private static int Screen(Assembly screens, string name)
        {
            // The name must match the type name exactly; the first match in GetTypes order is
            // used.
            Type type = screens.GetTypes().FirstOrDefault(t => t.Name == name && typeof(TpuWindowBase).IsAssignableFrom(t));
            if (type == null)
            {
                Console.WriteLine("No screen " + name + ". Screens: " + string.Join(", ",
                    screens.GetTypes().Where(t => typeof(TpuWindowBase).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null).Select(t => t.Name).OrderBy(n => n)));
                return 2;
            }
            TpuWindowBase screen;
            // This screen has no parameterless constructor here; it gets a copy of the model's IPS
            // device list.
            if (type == typeof(TpuWndSelectDevice))
                screen = new TpuWndSelectDevice(new Collection<ici.ips.Device>(PIB.Instance.IPS.Devices));
            else if (type.GetConstructor(Type.EmptyTypes) != null)
                screen = (TpuWindowBase)Activator.CreateInstance(type);
            else
            {
                Console.WriteLine(name + " is opened only from another screen (TpuWndIpsCalibrate).");
                return 2;
            }
            TpuPendant pendant = new TpuPendant();
            // Open returning false gives exit code 1, unlike the usage errors, which give 2.
            if (!pendant.Open(screen, null))
            {
                Console.WriteLine(name + " was not opened: it is not available on this model.");
                return 1;
            }
            // Blocks until the pendant window is closed, so the selection below is the final one.
            pendant.WaitClosed();
            if (screen is TpuWndSelectDevice)
            {
                ici.ips.Device device = ((TpuWndSelectDevice)screen).SelectedIPSDevice;
                Console.WriteLine(device != null ? "Selected device: " + device.Name : "No device selected.");
            }
            return 0;
        }
    }
}
