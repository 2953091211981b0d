/*
 * Opens the device selection screen on three loaded devices and checks that Return closes it with
 * the highlighted row's device.
 */
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Collections;
using DRAVEVIO.Robotics.Paint.PIB;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Screens.IPS;
using Xunit;

namespace Tests
{
    public class SelectDeviceTests
    {
        [Fact]
        public void EnteringRowFinishesWithThatDevice()
        {
            Model.Load(@"<model files='Files'><node address='1' state='Active' main='true'/>
                <device name='Atom' path='/Atom' node='1'/><device name='Flow' path='/Flow' node='1'/><device name='Pump' path='/Pump' node='1'/></model>");
            TpuWndSelectDevice screen = new TpuWndSelectDevice(new Collection<ici.ips.Device>(PIB.Instance.IPS.Devices));
            TpuPendant pendant = Model.Open(screen);
            // The first Return keeps the screen open. After two Down presses, the second Return
            // closes it with Flow, the second device in load order.
            pendant.Key(Keys.Return);
            pendant.WaitIdle();
            Assert.Same(screen, pendant.CurrentWindow);
            pendant.Key(Keys.Down);
            pendant.Key(Keys.Down);
            pendant.Key(Keys.Return);
            Assert.True(Model.WaitFor(() => pendant.CurrentWindow == null));
            Assert.Equal("Flow", screen.SelectedIPSDevice.Name);
        }
    }
}
