/*
 * Opens the calibration chart for device Flow, checks the points and limit values of the two
 * curves it draws, and then toggles the limit lines and the dynamic curve with the chart buttons.
 */
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Charts;
using DRAVEVIO.Robotics.Paint.TPU.Screens.IPS;
using Xunit;

namespace Tests
{
    public class CalibrationChartTests
    {
        [Fact]
        public void ChartShowsCalibratedAndDynamicCurvesWithLimits()
        {
            // CurveNo is 1 and the header reads Curve1; the chart's curves come from the second
            // and fourth curve elements, and the values 25, 10 and 5 become the absolute, relative
            // and warning limits.
            Model.Load(@"<model files='Files'><node address='1' state='Active' main='true'/>
  <device name='Flow' node='1'><signal name='CurveNo' value='1'/>
    <parameter name='CompAbsLim' value='25' type='double'/><parameter name='CompRelLim' value='10' type='double'/>
    <parameter name='CompWarnLim' value='5' type='double'/>
    <curve points='0 0'/><curve step='50' minX='10' points='12 68'/><curve points='0 0'/><curve step='50' points='10 64'/>
    <calibration calibrator='PaintFlow'/></device></model>");
            TpuPendant pendant = Model.Open(new TpuWndIpsCalibrate());
            pendant.Key(Keys.Tab);
            pendant.Key(Keys.Down);
            pendant.Press("Chart");
            pendant.WaitIdle();
            ChartXY chart = pendant.CurrentWindow.Controls.OfType<ChartXY>().Single();
            Assert.Equal("Flow Curve1", chart.Header);

            IPSCurve calibrated = (IPSCurve)chart.Curves[0];
            // Each curve's x starts at its minX, or 0 when none is given, and steps by 50: the
            // calibrated curve gives (10, 12) and (60, 68), and the dynamic curve gives (0, 10)
            // and (50, 64).
            Assert.Equal(new[] { 10.0, 12, 60, 68 }, calibrated.Points.SelectMany(p => new[] { p.X, p.Y }));
            Assert.Equal(new[] { 0.0, 10, 50, 64 }, chart.Curves[1].Points.SelectMany(p => new[] { p.X, p.Y }));
            Assert.Equal(new[] { 25.0, 10, 5 }, new[] { calibrated.AbsLimit.Value, calibrated.RelLimit.Value, calibrated.WarnLimit.Value });

            // Limits switches the absolute and relative lines on, WarnLim the warning lines, Curve hides the dynamic curve.
            pendant.Press("Limits");
            pendant.Press("WarnLim");
            pendant.Press("Curve");
            Assert.True(calibrated.AbsLimit.Enable && calibrated.RelLimit.Enable && calibrated.WarnLimit.Enable);
            Assert.False(chart.Curves[1].Enable);
        }
    }
}
