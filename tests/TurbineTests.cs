/*
 * Tests turbine sensor calibration for applicator A1. Its device has a child A1Atom with SetPoint,
 * Actual and a MinVal–MaxVal range of 0 to 60. Calibrate loads a model, opens the screen and
 * presses Calibrate. The tests then wait for pendant messages and inspect the chart.
 */
using System.Linq;
using DRAVEVIO.Robotics.Paint.PIB;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Charts;
using DRAVEVIO.Robotics.Paint.TPU.Screens.IPS;
using Xunit;

namespace Tests
{
    public class TurbineTests
    {
        private const string Xml = @"<model><node address=""1"" state=""Active"" main=""true""/>
            <device name=""A1"" node=""1""><child name=""Atom"" device=""A1Atom"" signal=""Actual""/></device>
            <device name=""A1Atom"" node=""1""><signal name=""SetPoint"" value=""0.0""/><signal name=""Actual"" value=""0.0""/>
              <parameter name=""MinVal"" value=""0"" type=""double""/><parameter name=""MaxVal"" value=""60"" type=""double""/></device>
            <applicator name=""A1"" enabled=""true"" device=""A1""/>
            <controller><signal name=""A1AtomRSCal""/></controller></model>";

        private static TpuPendant Calibrate(string xml, out TpuWndTurbineSensCalib screen)
        {
            // RampStepTime is static, so it is set before each load and applies to every
            // calibration started here.
            Applicator.RampStepTime = 10;
            Model.Load(xml);
            TpuPendant pendant = Model.Open(screen = new TpuWndTurbineSensCalib());
            pendant.Press("Calibrate");
            return pendant;
        }

        [Fact]
        public void CalibrationSucceedsAndDrawsBothCurves()
        {
            TpuWndTurbineSensCalib screen;
            TpuPendant pendant = Calibrate(Xml, out screen);
            Assert.True(Model.WaitFor(() => pendant.Message == "Calibration succeeded."), pendant.Message);
            ChartXY chart = screen.Controls.OfType<ChartXY>().Single();
            // Curves fill in while the run draws, so the wait requires two curves of more than
            // five points each. The second must pass 30, half of MaxVal.
            Assert.True(Model.WaitFor(() => chart.Curves.Count == 2 && chart.Curves.All(c => c.Points.Count > 5)));
            Assert.Contains(chart.Curves[1].Points, p => p.Y > 30);
            pendant.Close();
        }

        [Fact]
        public void CalibrateAndCloseAreRefusedWhileRunningAndDisabledApplicatorIsReported()
        {
            TpuWndTurbineSensCalib screen;
            TpuPendant pendant = Calibrate(Xml, out screen);
            // While a run is active, a second Calibrate and Close are both refused with the same
            // message; Close succeeds once the run ends.
            pendant.Press("Calibrate");
            Assert.Equal("Operation in progress.", pendant.Message);
            Assert.False(pendant.Close());
            Assert.Equal("Operation in progress.", pendant.Message);
            Assert.True(Model.WaitFor(() => pendant.Message == "Calibration succeeded."), pendant.Message);
            Assert.True(Model.WaitFor(() => pendant.Close()));

            // Only the enabled flag differs, so the run stops at the applicator check.
            pendant = Calibrate(Xml.Replace(@"enabled=""true""", @"enabled=""false"""), out screen);
            Assert.True(Model.WaitFor(() => pendant.Message == "Applicator not enabled."), pendant.Message);
            pendant.Close();
        }
    }
}
