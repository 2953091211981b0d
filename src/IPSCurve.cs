using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

using DRAVEVIO.Robotics.Paint.TPU.Controls.Charts;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.IPS
{
    /// <summary>
    /// One limit of an IPS curve: its value and whether its lines are drawn.
    /// </summary>
    public class CurveLimit
    {
        public double Value { get; set; }

        public bool Enable { get; set; }
    }

    /// <summary>
    /// A chart curve of an IPS device that draws its enabled compensation limits as lines beside
    /// the curve: the absolute limit shifts each point by plus and minus its value, the relative
    /// and the warning limit by plus and minus that percent of each point's value.
    /// </summary>
    public class IPSCurve : Curve
    {
        public CurveLimit AbsLimit { get; } = new CurveLimit();

        public CurveLimit RelLimit { get; } = new CurveLimit();

        public CurveLimit WarnLimit { get; } = new CurveLimit();

        #region Curve

        protected override void Draw(Graphics g, Func<double, double, PointF> map)
        {
            base.Draw(g, map);

            DrawLimit(g, map, AbsLimit, (y, v) => v, DashStyle.Dot);
            DrawLimit(g, map, RelLimit, (y, v) => Math.Abs(y) * v / 100.0, DashStyle.DashDot);
            DrawLimit(g, map, WarnLimit, (y, v) => Math.Abs(y) * v / 100.0, DashStyle.DashDotDot);
        }

        #endregion

        private void DrawLimit(Graphics g, Func<double, double, PointF> map, CurveLimit limit, Func<double, double, double> offset, DashStyle style)
        {
            if (!limit.Enable || Points == null || Points.Count < 2)
                return;

            using (Pen pen = new Pen(Color, 1f) { DashStyle = style })
            {
                // One line above and one below the curve.
                foreach (int sign in new[] { 1, -1 })
                    g.DrawLines(pen, Points.Select(p => map(p.X, p.Y + sign * offset(p.Y, limit.Value))).ToArray());
            }
        }
    }
}
