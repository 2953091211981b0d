// Stand-in for the robot controller's library (DRAVEVIO.Robotics.Paint.Controller.IRC5): the
// controller with its state, mode and IO signals, the paint controller's mechanical unit and the
// factor service. A plain stand-in: the controller is loaded from the device model file.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DRAVEVIO.Robotics.Paint.PIB;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5
{
    public enum ControllerMode
    {
        Normal,
        ControllerManual,
        ControllerManual100
    }

    public enum ControllerState
    {
        Stopped,
        Running
    }

    public class Controller
    {
        public static Controller Instance { get; internal set; }

        public IOSystem IOSystem { get; } = new IOSystem();
        public ControllerState State { get; private set; }
        public ControllerMode Mode { get; private set; }

        /// <summary>
        /// Builds the controller from the model's &lt;controller&gt; element (defaults without one)
        /// and the paint controller, whose mechanical unit's active applicator is the given one.
        /// </summary>
        internal static void Load(XElement x, Applicator applicator)
        {
            Controller controller = new Controller();
            controller.State = ici.IciModel.EnumOf(x, "state", ControllerState.Running);
            controller.Mode = ici.IciModel.EnumOf(x, "mode", ControllerMode.ControllerManual);
            if (x != null)
            {
                controller.IOSystem.Signals.AddRange(x.Elements("signal").Select(s => ici.IciModel.Str(s, "name", string.Empty)));
            }

            Paint.PaintController paint = new Paint.PaintController();
            paint.ActiveMechanicalUnit = new Paint.MechanicalUnit { ActiveApplicator = applicator };

            Instance = controller;
            Paint.PaintController.Instance = paint;
        }
    }

    public class IOSystem
    {
        /// <summary>The names of the controller's IO signals.</summary>
        internal List<string> Signals { get; } = new List<string>();

        /// <summary>The signal of that name (its name), or null.</summary>
        public object GetSignal(string name)
        {
            return Signals.Contains(name) ? name : null;
        }
    }
}

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Paint
{
    /// <summary>The factor service: sets the brush factor of a channel of the PIB's active brush device.</summary>
    public class Factor
    {
        /// <summary>Sets the channel's factor to value (absolute) or adds value; an unknown name changes nothing.</summary>
        public void SetBrushFactor(string channelName, int value, bool absolute)
        {
            BrushDevice device = DRAVEVIO.Robotics.Paint.PIB.PIB.Instance.ActiveBrushDevice;
            BrushChannelInfo channel = device == null ? null : device.BrushChannelsInfo.FirstOrDefault(c => c.Name == channelName);
            if (channel == null)
            {
                return;
            }
            channel.SetFactor(absolute ? value : channel.BrushOffset.Value + value);
        }
    }

    public class PaintController
    {
        public static PaintController Instance { get; internal set; }

        public MechanicalUnit ActiveMechanicalUnit { get; internal set; }
    }

    public class MechanicalUnit
    {
        public DRAVEVIO.Robotics.Paint.PIB.Applicator ActiveApplicator { get; internal set; }
    }
}
