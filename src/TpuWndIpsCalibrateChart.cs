/*
 * Draws a chart of one IPS device's calibrated curve and its matching dynamic curve, with
 * compensation limit lines on the calibrated one. TpuInitializeData picks the two device curves by
 * the CurveNo signal and subscribes to curve changes and limit parameter changes.
 * TpuInitializeDataFinished sets the header and calls UpdateGraph, which rebuilds both chart
 * curves from the device data. Later curve changes rerun UpdateGraph, while a limit parameter
 * change only updates that limit's value in place. Shortcut commands toggle the dynamic curve, its
 * plot and the limit lines, and TpuDeactivate removes the subscriptions made during
 * initialization.
 */
namespace DRAVEVIO.Robotics.Paint.TPU.Screens.IPS
{
    using DRAVEVIO.Robotics.Paint;
    using DRAVEVIO.Robotics.Paint.Logging;
    using DRAVEVIO.Robotics.Paint.TPU;
    using DRAVEVIO.Robotics.Paint.TPU.Controls;
    using DRAVEVIO.Robotics.Paint.TPU.Controls.Charts;
    using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Base;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Text;
    using Point = DRAVEVIO.Robotics.Paint.TPU.Controls.Charts.Point;

    /// <summary>
    /// A window for the IPS calibration and dynamic curves.
    /// </summary>
    public class TpuWndIpsCalibrateChart : TpuWindowBasePaint
    {
        /// <summary>
        /// The calibration curve.
        /// </summary>
        private IPSCurve _calIPSCurve;

        /// <summary>
        /// The dynamic curve.
        /// </summary>
        private IPSCurve _dynIPSCurve;

        /// <summary>
        /// The calibration.
        /// </summary>
        private ici.ips.Calibration _calibration;

        /// <summary>
        /// The device.
        /// </summary>
        private ici.ips.Device _device;

        /// <summary>
        /// The calibrated curve.
        /// </summary>
        private ici.ips.XYCurve _calibratedCurve;

        /// <summary>
        /// The dynamic curve.
        /// </summary>
        private ici.ips.XYCurve _dynamicCurve;

        /// <summary>
        /// The device connection.
        /// </summary>
        private ici.ips.DeviceConnection _deviceConnection;

        /// <summary>
        /// The minimum y value.
        /// </summary>
        private double m_YMin;

        /// <summary>
        /// The maximum y value.
        /// </summary>
        private double m_YMax = 1;

        /// <summary>
        /// The compensation absolute limit parameter.
        /// </summary>
        private ici.ips.Parameter parameterCompAbsLim;

        /// <summary>
        /// The compensation relative limit parameter.
        /// </summary>
        private ici.ips.Parameter parameterCompRelLim;

        /// <summary>
        /// The warning limit parameter.
        /// </summary>
        private ici.ips.Parameter parameterCompWarnLim;

        /// <summary>
        /// The chart XY control.
        /// </summary>
        private ChartXY ChartXY;

        /// <summary>
        /// Initializes a new instance of the <see cref="TpuWndIpsCalibrateChart"/> class.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="calibration">The calibration.</param>
        public TpuWndIpsCalibrateChart(ici.ips.Device device, ici.ips.Calibration calibration)
        {
            this.InitializeComponent();
            this._device = device;
            this._calibration = calibration;
            // The two chart curve objects are made once and then reused: UpdateGraph only refills
            // their points and styles, and the limit handlers find the calibrated one by reference
            // in ChartXY.Curves.
            this._calIPSCurve = new IPSCurve();
            this._dynIPSCurve = new IPSCurve();
        }

        /// <summary>
        /// Initializes the data.
        /// </summary>
        /// <returns>The initialized data.</returns>
        protected override object TpuInitializeData()
        {
            base.TpuInitializeData();

            // The CurveNo signal value selects which device curves are shown; without that signal
            // neither curve is chosen, UpdateGraph leaves both chart curves without points, and no
            // CurveChanged subscription is made.
            ici.ips.Signal signalCurveNo = DRAVEVIO.Robotics.Paint.IPS.Util.Util.FindSignal(this._device.Signals, "CurveNo");

            if (signalCurveNo != null)
            {
                this._calibratedCurve = this._device.Curves[(int)signalCurveNo.Value];
                // Dynamic curves sit in the second half of Curves, one per calibrated curve, so
                // the offset is half the array length; e.g. with 8 curves and CurveNo 2 the
                // calibrated curve is index 2 and the dynamic curve is index 6.
                this._dynamicCurve = this._device.Curves[(int)signalCurveNo.Value + (this._device.Curves.Length / 2)];

                // CurveChanged is subscribed through the type, so it is a static event: a change
                // to any curve triggers a full redraw, and the static event keeps a reference to
                // this window until TpuDeactivate removes the handler.
                ici.ips.XYCurve.CurveChanged += this.XYCurve_CurveChanged;
            }

            if (this._device != null)
            {
                // Each limit parameter is optional; only those found are subscribed here, and the
                // same null checks guard their use in UpdateGraph and their removal in
                // TpuDeactivate.
                this.parameterCompAbsLim = DRAVEVIO.Robotics.Paint.IPS.Util.Util.FindParameter(this._device.Parameters, "CompAbsLim");
                this.parameterCompRelLim = DRAVEVIO.Robotics.Paint.IPS.Util.Util.FindParameter(this._device.Parameters, "CompRelLim");
                this.parameterCompWarnLim = DRAVEVIO.Robotics.Paint.IPS.Util.Util.FindParameter(this._device.Parameters, "CompWarnLim");
                if (this.parameterCompAbsLim != null)
                {
                    // All three parameters share one handler, which tells them apart by the
                    // sender's Name.
                    this.parameterCompAbsLim.ValueChanged += this.TpuWndIpsCalibrateChart_ValueChanged;
                }

                if (this.parameterCompRelLim != null)
                {
                    this.parameterCompRelLim.ValueChanged += this.TpuWndIpsCalibrateChart_ValueChanged;
                }

                if (this.parameterCompWarnLim != null)
                {
                    this.parameterCompWarnLim.ValueChanged += this.TpuWndIpsCalibrateChart_ValueChanged;
                }
            }

            // The signal is returned as the initialization result; TpuInitializeDataFinished casts
            // its data argument back to a signal to put the curve number in the header.
            return signalCurveNo;
        }

        /// <summary>
        /// Handles the CurveChanged event of the XYCurve control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        private void XYCurve_CurveChanged(ici.ips.XYCurve sender)
        {
            // The sender is ignored: both curves and all limits are rebuilt, whichever curve
            // changed.
            this.UpdateGraph();
        }

        /// <summary>
        /// This method is called when initialize data is completed.
        /// </summary>
        /// <param name="data">The initializes TPU data.</param>
        protected override void TpuInitializeDataFinished(object data)
        {
            try
            {
                // The as cast yields null for any other data, in which case the header simply has
                // no curve number.
                ici.ips.Signal signalCurveNo = data as ici.ips.Signal;

                base.TpuInitializeDataFinished(data);

                StringBuilder sb = new StringBuilder();

                sb.Append(this._device.Name);
                sb.Append(" ");
                sb.Append(this.GetString("Curve"));

                if (signalCurveNo != null)
                {
                    // The number follows the localized word with no separator; e.g. a device named
                    // Pump1, a localized text of Curve and a value of 3 give the header Pump1
                    // Curve3.
                    sb.Append(signalCurveNo.Value.ToString());
                }

                this.ChartXY.Header = sb.ToString();

                // The first full draw happens here, after the header is set; later full draws come
                // from CurveChanged.
                this.UpdateGraph();
            }
            catch (Exception ex)
            {
                // A failure here is logged rather than thrown, leaving the chart as far as it got.
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Graphics updating.
        /// </summary>
        private void UpdateGraph()
        {
            // AutoScale is switched on here, overriding the false value set in
            // InitializeComponent.
            this.ChartXY.AutoScale = true;

            // Styles are reapplied on every call, so each redraw restores the calibrated curve as
            // a dashed line in a fixed color and the dynamic curve as a solid line with its plot
            // enabled, even if the Plot command had turned that plot off.
            this._calIPSCurve.Color = Color.FromArgb(93, 115, 2);
            this._calIPSCurve.DashStyle = DashStyle.Dash;
            this._calIPSCurve.Name = this.GetString("Calibrated");

            this._dynIPSCurve.DashStyle = DashStyle.Solid;
            this._dynIPSCurve.Name = this.GetString("Dynamic");
            this._dynIPSCurve.Plot.Enable = true;

            // Axis labels come from signal units: the x axis from the SetPoint signal, the y axis
            // from the signal of the Output connection among the SetPoint owner's children; e.g. a
            // unit of bar yields the label [bar].
            ici.ips.Signal setPointSignal = DRAVEVIO.Robotics.Paint.IPS.Util.Util.FindSignal(this._device.Signals, "SetPoint");
            if (setPointSignal != null)
            {
                this.ChartXY.XAxisLabel = "[" + setPointSignal.Unit + "]";
                this._deviceConnection = DRAVEVIO.Robotics.Paint.IPS.Util.Util.FindChild(setPointSignal.Owner.Children, "Output");
                if (this._deviceConnection != null)
                {
                    this.ChartXY.YAxisLabel = "[" + this._deviceConnection.Signal.Unit + "]";

                    // MinVal and MaxVal are read only when the Output connection is found; a
                    // missing parameter keeps the previous value, at first 0 for the minimum and 1
                    // for the maximum.
                    ici.ips.Parameter parameterMinVal = DRAVEVIO.Robotics.Paint.IPS.Util.Util.FindParameter(this._device.Parameters, "MinVal");

                    if (parameterMinVal != null)
                    {
                        this.m_YMin = (double)parameterMinVal.Value;
                    }

                    ici.ips.Parameter parameterMaxVal = DRAVEVIO.Robotics.Paint.IPS.Util.Util.FindParameter(this._device.Parameters, "MaxVal");

                    if (parameterMaxVal != null)
                    {
                        this.m_YMax = (double)parameterMaxVal.Value;
                    }
                }
            }

            // With no device curve chosen, the chart curve keeps whatever points it held before.
            if (this._calibratedCurve != null)
            {
                List<Point> calibratedCurveValues = new List<Point>();

                for (int i = 0; i < this._calibratedCurve.Points.Length; i++)
                {
                    // Device curves store only y values at evenly spaced x, so x is rebuilt as
                    // MinX plus Step times the index; e.g. MinX 10 and Step 5 put points 0 to 3 at
                    // x 10, 15, 20 and 25.
                    calibratedCurveValues.Add(new Point(this._calibratedCurve.Step * i + this._calibratedCurve.MinX, this._calibratedCurve.Points[i]));
                }

                this._calIPSCurve.Points = calibratedCurveValues;
            }

            if (this._dynamicCurve != null)
            {
                List<Point> dynamicCurveValues = new List<Point>();

                for (int i = 0; i < this._dynamicCurve.Points.Length; i++)
                {
                    dynamicCurveValues.Add(new Point(this._dynamicCurve.Step * i + this._dynamicCurve.MinX, this._dynamicCurve.Points[i]));
                }

                this._dynIPSCurve.Points = dynamicCurveValues;
            }

            // Clearing and re-adding puts the calibrated curve at index 0 and the dynamic curve at
            // index 1, and keeps repeated calls from adding the same curve twice.
            this.ChartXY.Curves.Clear();
            this.ChartXY.Curves.Add(this._calIPSCurve);
            this.ChartXY.Curves.Add(this._dynIPSCurve);

            // Limit values are set on the calibrated curve only, each taken from its parameter's
            // current value as a double.
            if (this.parameterCompAbsLim != null)
            {
                int index = this.ChartXY.Curves.IndexOf(this._calIPSCurve);

                if (index != -1)
                {
                    ((IPSCurve)this.ChartXY.Curves[index]).AbsLimit.Value = (double)this.parameterCompAbsLim.Value;
                }
            }

            if (this.parameterCompRelLim != null)
            {
                int index = this.ChartXY.Curves.IndexOf(this._calIPSCurve);

                if (index != -1)
                {
                    ((IPSCurve)this.ChartXY.Curves[index]).RelLimit.Value = (double)this.parameterCompRelLim.Value;
                }
            }

            if (this.parameterCompWarnLim != null)
            {
                int index = this.ChartXY.Curves.IndexOf(this._calIPSCurve);

                if (index != -1)
                {
                    ((IPSCurve)this.ChartXY.Curves[index]).WarnLimit.Value = (double)this.parameterCompWarnLim.Value;
                }
            }

            // Invalidate requests a repaint with the rebuilt curves and limits.
            this.ChartXY.Invalidate();
        }

        /// <summary>
        /// Window deactivation.
        /// </summary>
        protected override void TpuDeactivate()
        {
            try
            {
                base.TpuDeactivate();

                // Removing the static CurveChanged handler stops further redraws of this window
                // once it is deactivated.
                ici.ips.XYCurve.CurveChanged -= this.XYCurve_CurveChanged;

                // These null checks mirror those used when subscribing, so only handlers that were
                // added are removed.
                if (this.parameterCompAbsLim != null)
                {
                    this.parameterCompAbsLim.ValueChanged -= this.TpuWndIpsCalibrateChart_ValueChanged;
                }

                if (this.parameterCompRelLim != null)
                {
                    this.parameterCompRelLim.ValueChanged -= this.TpuWndIpsCalibrateChart_ValueChanged;
                }

                if (this.parameterCompWarnLim != null)
                {
                    this.parameterCompWarnLim.ValueChanged -= this.TpuWndIpsCalibrateChart_ValueChanged;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Value changed event of a signal, updates values in the user interface.
        /// </summary>
        /// <param name="sender">The signal whose value changed.</param>
        private void TpuWndIpsCalibrateChart_ValueChanged(ici.ips.SignalBase sender)
        {
            // Parameter changes can arrive off the window's thread, so the handler posts itself to
            // that thread with BeginInvoke and returns at once.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DRAVEVIO.Robotics.Paint.Handler<ici.ips.SignalBase>(this.TpuWndIpsCalibrateChart_ValueChanged), sender);
                return;
            }

            try
            {
                // Until UpdateGraph has added the calibrated curve the lookup returns -1 and the
                // change is ignored; the next full redraw reads the value from the parameter
                // instead.
                int index = this.ChartXY.Curves.IndexOf(this._calIPSCurve);

                if (index != -1)
                {
                    // The sender's Name decides which limit is updated; any other name changes no
                    // limit but still repaints.
                    switch (sender.Name)
                    {
                        case "CompAbsLim":
                            ((IPSCurve)this.ChartXY.Curves[index]).AbsLimit.Value = (double)sender.Value;
                            break;
                        case "CompRelLim":
                            ((IPSCurve)this.ChartXY.Curves[index]).RelLimit.Value = (double)sender.Value;
                            break;
                        case "CompWarnLim":
                            ((IPSCurve)this.ChartXY.Curves[index]).WarnLimit.Value = (double)sender.Value;
                            break;
                    }

                    this.ChartXY.Invalidate();
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Called when the TPU has produced a command.
        /// </summary>
        /// <param name="sender">Is the sender.</param>
        public override void OnTpuCommand(DRAVEVIO.Robotics.Paint.TPU.Controls.TpuShortcutBar.TpuShortcut sender)
        {
            base.OnTpuCommand(sender);

            try
            {
                int index;

                switch (sender.ID)
                {
                    case "Curve":
                        try
                        {
                            // The dynamic curve is looked up by reference; if it is not in the
                            // chart the index is -1, and any exception from that is logged by the
                            // inner catch so the command simply does nothing.
                            index = this.ChartXY.Curves.IndexOf(this._dynIPSCurve);
                            // Enable is flipped, so successive Curve commands show and hide the
                            // dynamic curve in turn.
                            if (this.ChartXY.Curves[index].Enable)
                            {
                                this.ChartXY.Curves[index].Enable = false;
                            }
                            else
                            {
                                this.ChartXY.Curves[index].Enable = true;
                            }

                            this.ChartXY.TpuInvalidate();
                        }
                        catch (Exception ex)
                        {
                            Log.Exception(ex);
                        }

                        break;
                    case "Plot":
                        try
                        {
                            // Toggles only the plot of the dynamic curve, leaving the curve itself
                            // as it is.
                            index = this.ChartXY.Curves.IndexOf(this._dynIPSCurve);
                            if (this.ChartXY.Curves[index].Plot.Enable)
                            {
                                this.ChartXY.Curves[index].Plot.Enable = false;
                            }
                            else
                            {
                                this.ChartXY.Curves[index].Plot.Enable = true;
                            }

                            this.ChartXY.TpuInvalidate();
                        }
                        catch (Exception ex)
                        {
                            Log.Exception(ex);
                        }

                        break;
                    case "Limits":
                        try
                        {
                            index = this.ChartXY.Curves.IndexOf(this._calIPSCurve);

                            // The menu item's Selected state is flipped first and then copied to
                            // the limits, so the menu entry and the absolute and relative limit
                            // lines stay in step; the warning limit has its own WarnLim command.
                            this.Menu.GetItem("Limits").Selected = !this.Menu.GetItem("Limits").Selected;
                            ((IPSCurve)this.ChartXY.Curves[index]).AbsLimit.Enable = this.Menu.GetItem("Limits").Selected;
                            ((IPSCurve)this.ChartXY.Curves[index]).RelLimit.Enable = this.Menu.GetItem("Limits").Selected;

                            this.ChartXY.TpuInvalidate();
                        }
                        catch (Exception ex)
                        {
                            Log.Exception(ex);
                        }

                        break;
                    case "WarnLim":
                        try
                        {
                            index = this.ChartXY.Curves.IndexOf(this._calIPSCurve);

                            // Same pattern as Limits, but only for the warning limit line of the
                            // calibrated curve.
                            this.Menu.GetItem("WarnLim").Selected = !this.Menu.GetItem("WarnLim").Selected;
                            ((IPSCurve)this.ChartXY.Curves[index]).WarnLimit.Enable = this.Menu.GetItem("WarnLim").Selected;

                            this.ChartXY.TpuInvalidate();
                        }
                        catch (Exception ex)
                        {
                            Log.Exception(ex);
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ChartXY = new DRAVEVIO.Robotics.Paint.TPU.Controls.Charts.ChartXY();
            this.SuspendLayout();
            //
            // ChartXY
            //
            this.ChartXY.AutoScale = false;
            this.ChartXY.BackColor = System.Drawing.Color.White;
            this.ChartXY.DoubleBuffered = true;
            this.ChartXY.Header = string.Empty;
            this.ChartXY.Location = new System.Drawing.Point(0, 0);
            this.ChartXY.Name = "ChartXY";
            this.ChartXY.ShowHeader = true;
            this.ChartXY.ShowXAxisLabel = true;
            this.ChartXY.ShowYAxisLabel = true;
            this.ChartXY.Size = new System.Drawing.Size(320, 192);
            this.ChartXY.Spacing = 30D;
            this.ChartXY.TabIndex = 0;
            this.ChartXY.Transparent = false;
            this.ChartXY.XAxisLabel = string.Empty;
            this.ChartXY.XMax = 100D;
            this.ChartXY.XMin = 0D;
            this.ChartXY.YAxisLabel = string.Empty;
            this.ChartXY.YMax = 100D;
            this.ChartXY.YMin = 0D;
            //
            // TpuWndIpsCalibrateChart
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.ChartXY);
            this.Name = "TpuWndIpsCalibrateChart";
            this.Size = new System.Drawing.Size(320, 192);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
