/*
 * Exercises parameter files for IPS devices. Each test loads the shared Xml model together with
 * one .prm file in P1's folder. The editor test edits Gain on the pendant and checks both the file
 * and the live Parameter. The load test checks how bad lines are counted and reported on the
 * parsed EditParameters set.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.PIB;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Screens.IPS;
using ici.ips;
using Xunit;

namespace Tests
{
    public class ParameterTests
    {
        /// <summary>
        /// P1 has a ranged Gain and a non-settable Mode, and names P1Pump as its child, so P1Pump
        /// lines count as P1's. P2 is a device unrelated to P1.
        /// </summary>
        private const string Xml = @"<model files='Files'>
  <node address='1' state='Active' main='true'/>
  <device name='P1' path='/P1' node='1'>
    <parameter name='Gain' value='4' type='int' min='1' max='10'/>
    <parameter name='Mode' value='1' type='int' settable='false'/>
    <child name='Output' device='P1Pump' signal='Actual'/>
  </device>
  <device name='P1Pump' path='/P1Pump' node='1'>
    <signal name='Actual' value='0.0'/>
    <parameter name='MaxSpeed' value='3000' type='int'/>
  </device>
  <device name='P2' node='1'/>
</model>";

        /// <summary>
        /// Reads the value held by the loaded IPS device rather than the file; First throws if the
        /// device or parameter is absent.
        /// </summary>
        private static Parameter Live(string device, string name)
        {
            return PIB.Instance.IPS.Devices.First(d => d.Name == device).Parameters.First(p => p.Name == name);
        }

        [Fact]
        public void EditedValueIsSavedAndAppliedAndCloseAsksToSave()
        {
            string files = Model.Load(Xml, "P1/Global.prm", "P1.Gain = 4\nP1.Mode = 1\n");
            string file = Path.Combine(files, "P1", "Global.prm");
            TpuPendant pendant = Model.Open(new TpuWndIpsParameterEditor());
            try
            {
                // Tab from the device list to the grid (a single set leaves the set list disabled).
                pendant.Key(Keys.Tab);
                // Answer supplies the value entered in the popup that Enter opens on the selected
                // grid row, here Gain.
                TpuPopupBase.Answer = popup => "8";
                pendant.Key(Keys.Enter);
                pendant.WaitIdle();
                pendant.Press("Apply");
                pendant.WaitIdle();
                Assert.Contains("P1.Gain = 8", File.ReadAllLines(file));
                Assert.Equal(8, Live("P1", "Gain").Value);
                Assert.Equal("Parameters applied successfully.", pendant.Message);

                // A change not applied: closing asks to save; No drops it and closes.
                TpuPopupBase.Answer = popup => "9";
                pendant.Key(Keys.Enter);
                pendant.WaitIdle();
                // Only the save prompt, recognized by its text, gets an answer; any other popup
                // gets null.
                TpuPopupBase.Answer = popup => popup.Text.StartsWith("Parameters modified") ? "No" : null;
                Assert.False(pendant.Close());
                Assert.True(Model.WaitFor(() => pendant.CurrentWindow == null));
                // The file still holds 8 because No discarded the unapplied 9.
                Assert.Contains("P1.Gain = 8", File.ReadAllLines(file));
            }
            finally
            {
                // Answer is static, so it is cleared even when an assert fails.
                TpuPopupBase.Answer = null;
                pendant.Close();
            }
        }

        [Fact]
        public void LoadReportsTheFirstLineOfEachKindOfBadLine()
        {
            Model.Load(Xml, "P1/Color2.prm", string.Join("\n",
                "P1.Gain = 5", "P1Pump.MaxSpeed = 2800", "P2.Gain = 3", "P1.Speed = 1", "P1 Gain 5",
                "Px.Gain = 1", "P1.Gain = fast", "P1.Fast = 2", "", "P1.Mode = 1"));
            EditParameters set = PIB.Instance.Parameters.GetDevices().Single().GetParameters().Single();

            Assert.Equal(2, set.Color);
            // P2 is a device, but neither P1 nor one of its children.
            Assert.Equal(3, set.UnknownDevice);
            Assert.Equal("P2", set.UnknownDeviceTxt);
            Assert.Equal(4, set.UnknownParameter);
            Assert.Equal("P1.Speed", set.UnknownParameterTxt);
            // Not `x.y = value`, and a value that is not of the parameter's type.
            Assert.Equal(5, set.SyntaxError);
            Assert.Equal("P1 Gain 5", set.SyntaxErrorTxt);
            Assert.Equal(new[] { "P1.Gain=5", "P1Pump.MaxSpeed=2800", "P1.Mode=1" }, set.List.Select(p => p.Owner + "." + p.Name + "=" + p.Value));

            Model.Load(Xml, "P1/Global.prm", "P1.Gain = 5\n\nP1.Mode = 1\n");
            set = PIB.Instance.Parameters.GetDevices().Single().GetParameters().Single();
            // With only valid and empty lines, every counter stays -1, and a Global file carries
            // no color.
            Assert.Equal(new[] { -1, -1, -1, -1 }, new[] { set.Color, set.UnknownDevice, set.UnknownParameter, set.SyntaxError });
        }
    }
}
