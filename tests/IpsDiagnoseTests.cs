/*
 * Loads applicator A1, whose device A1 has the children Atom and Flow, and opens the diagnose
 * screen. Checks each listed device's number, name, state text and bullet image, then checks that
 * Enter on a row shows that device's status text in a popup.
 */
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Screens.IPS;
using Xunit;

namespace Tests
{
    public class IpsDiagnoseTests
    {
        [Fact]
        public void ListsTheApplicatorsDevicesWithStateAndBulletAndShowsTheStatusText()
        {
            Model.Load("<model><node address='1' main='true' total='1'/>" +
                "<device name='A1'><child name='Atom' device='Atom' signal='Actual'/><child name='Paint' device='Flow' signal='Actual'/></device>" +
                "<device name='Other'/>" +
                "<device name='FlowPump'><status value='Fault' code='3' text='Pump overload.'/></device>" +
                "<device name='Atom'><status value='Warning' code='1'/><signal name='Actual'/></device>" +
                "<device name='Flow'><signal name='Actual'/></device>" +
                "<device name='AtomAir'><status value='Offline' code='2'/></device>" +
                "<applicator name='A0' device='Other'/><applicator name='A1' device='A1'><signal name='Needle'/></applicator></model>");
            TpuWndIpsDiagnose screen = new TpuWndIpsDiagnose();
            var pendant = Model.Open(screen);
            TpuGrid grid = (TpuGrid)screen.Controls["gridData"];
            // The header plus five rows: A1, Atom, Flow, FlowPump and AtomAir; Other, the device
            // of applicator A0, is not listed.
            Assert.Equal(6, grid.Items.Rows);
            // Column 2 holds the state text with a leading space, and its image index is 0 for
            // Warning, 1 for Fault and Offline, and -1 with no status.
            var rows = Enumerable.Range(1, 5).Select(r => grid.Items[0, r].Text + " " + grid.Items[1, r].Text + ":" + grid.Items[2, r].Text + ":" + grid.Items[2, r]._imageIndex);
            // A device without a status has no state text and no bullet.
            Assert.Equal(new[] { "1 A1::-1", "2 Atom: Warning:0", "3 Flow::-1", "4 FlowPump: Fault:1", "5 AtomAir: Offline:1" }, rows);

            string shown = null;
            TpuPopupBase.Answer = popup => { shown = popup.Text; return "Cancel"; };
            // Three Down presses move from A1 to the FlowPump row; its popup text is captured and
            // the popup is answered with Cancel.
            for (int i = 0; i < 3; i++)
                pendant.Key(Keys.Down);
            pendant.Key(Keys.Enter);
            pendant.WaitIdle();
            TpuPopupBase.Answer = null;
            Assert.Equal("Pump overload.", shown);
            pendant.Close();
        }
    }
}
