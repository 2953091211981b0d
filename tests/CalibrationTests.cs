/*
 * Runs a PaintFlow calibration of device Flow through the pendant. OpenData loads a model with a
 * chosen step time and Gain default and opens the calibration data window. The tests then edit the
 * Offset argument, start the run and follow the state of the Calibration object. One test lets the
 * run finish and reads the new curve and the report; the other uses a long step time so the run
 * can be aborted while busy. Popups are answered through TpuPopupBase.Answer, which each test
 * clears in finally.
 */
using System.Drawing;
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
    public class CalibrationTests
    {
        // The calibrated device is on a node attached below the main node.
        private const string Xml = @"<model files='Files'><node address='1' state='Active' main='true'><port><node address='1.5'/></port></node>
  <device name='Flow' node='1.5'><signal name='CurveNo' value='0'/>
    <curve step='10' points='0 0 0'/><curve step='10' points='0 0 0'/>
    <calibration calibrator='PaintFlow' stepTime='{0}'>
      <argument name='Offset' default='1' min='0' max='10'/><argument name='Gain' default='{1}' min='0' max='5'/>
    </calibration></device></model>";

        /// <summary>Opens TpuWndIpsCalibrate, selects the calibration and opens its data with Calibrate.</summary>
        private static TpuPendant OpenData(string stepTime, string gain)
        {
            // {0} fills stepTime and {1} the Gain default; the three-point curves with step 10
            // have x = 0, 10 and 20.
            Model.Load(string.Format(Xml, stepTime, gain));
            TpuPendant pendant = Model.Open(new TpuWndIpsCalibrate());
            // Tab and Down select the device's only calibration before Calibrate opens
            // TpuWndSetCalibrationData.
            pendant.Key(Keys.Tab);
            pendant.Key(Keys.Down);
            pendant.Press("Calibrate");
            pendant.WaitIdle();
            Assert.IsType<TpuWndSetCalibrationData>(pendant.CurrentWindow);
            return pendant;
        }

        private static Calibration TheCalibration()
        {
            // Flow has exactly one calibration; Single throws if there are none or more than one.
            return Calibration.GetCalibrations(PIB.Instance.IPS.Devices.Single(d => d.Name == "Flow")).Single();
        }

        [Fact]
        public void StartWithYesRunsToDoneWithReportAndNewCurve()
        {
            TpuPendant pendant = OpenData("5", "2");
            try
            {
                // Offset is typed as 3, Gain keeps 2: the new curve is 3 + 2x at x = 0, 10, 20.
                TpuPopupBase.Answer = p => p is TpuPopupNumPad ? "3" : "Yes";
                // Down then Enter edits the Offset row and the num pad gets 3; Start's
                // confirmation gets Yes, and the screen returns to TpuWndIpsCalibrate while the
                // run goes on.
                pendant.Key(Keys.Down);
                pendant.Key(Keys.Enter);
                pendant.WaitIdle();
                pendant.Press("Start");
                pendant.WaitIdle();
                Assert.IsType<TpuWndIpsCalibrate>(pendant.CurrentWindow);
                Calibration calibration = TheCalibration();
                Assert.True(Model.WaitFor(() => calibration.State == CalibrationState.Done));
                // Each point is 3 + 2x: 3 at 0, 23 at 10 and 43 at 20; the three points also make
                // the report's Step 3/3.
                Assert.Equal(new[] { 3f, 23f, 43f }, calibration.Device.Curves[0].Points);

                pendant.Press("Report");
                pendant.WaitIdle();
                TpuHtmlViewer viewer = pendant.CurrentWindow.Controls.OfType<TpuHtmlViewer>().Single();
                Assert.Contains("Offset = 3, Gain = 2", viewer.Html);
                Assert.Contains("Step 3/3", viewer.Html);
            }
            finally
            {
                TpuPopupBase.Answer = null;
            }
        }

        [Fact]
        public void AbortCancelsAndOutOfRangeArgumentIsRed()
        {
            // A step time of 1000 keeps the run Busy long enough to press Abort.
            TpuPendant pendant = OpenData("1000", "9");
            try
            {
                // Gain's default 9 is above its max 5; Offset typed as 20 is above its max 10.
                TpuGrid grid = pendant.CurrentWindow.Controls.OfType<TpuGrid>().Single();
                Assert.Equal(Color.Red, grid.Items[1, 2].Color);
                Assert.Equal(Color.Black, grid.Items[1, 1].Color);
                TpuPopupBase.Answer = p => p is TpuPopupNumPad ? "20" : "Yes";
                pendant.Key(Keys.Down);
                pendant.Key(Keys.Enter);
                pendant.WaitIdle();
                Assert.Equal(Color.Red, grid.Items[1, 1].Color);

                pendant.Press("Start");
                Calibration calibration = TheCalibration();
                Assert.True(Model.WaitFor(() => calibration.State == CalibrationState.Busy));
                pendant.WaitIdle();
                pendant.Press("Abort");
                // Abort sets Aborted at once, checked without WaitFor, and the report records it.
                Assert.Equal(CalibrationState.Aborted, calibration.State);
                Assert.Contains("Aborted", calibration.Report);
            }
            finally
            {
                TpuPopupBase.Answer = null;
            }
        }
    }
}
