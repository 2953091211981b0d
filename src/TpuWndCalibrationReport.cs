/*
 * Shows one calibration's report as HTML in a message box and refreshes it whenever calibration
 * progress is reported.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Ips;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.IPS
{
    public class TpuWndCalibrationReport : TpuWndMessageBox
    {
        private ici.ips.Calibration _calibration;

        /// <summary>
        /// Subscribes to the static progress event, reads Handle so the window handle exists, then
        /// renders the current report once before any event arrives.
        /// </summary>
        public TpuWndCalibrationReport(string title, string text, Buttons buttons, Image icon, ici.ips.Calibration calibration) :
            base(title, text, buttons, icon, null)
        {
            _calibration = calibration;
            ici.ips.Calibration.OnProgress += new ici.ips.ChangedEventHandler<ici.ips.Calibration>(Calibration_OnProgress);
            IntPtr h = this.Handle;
            Calibration_OnProgress(_calibration);
        }

        #region TpuControlBase

        protected override void TpuDeactivate()
        {
            base.TpuDeactivate();
            // A new delegate for the same method and instance compares equal, so this removes the
            // constructor's handler. Until then the static event keeps this window reachable.
            ici.ips.Calibration.OnProgress -= new ici.ips.ChangedEventHandler<ici.ips.Calibration>(Calibration_OnProgress);
        }

        #endregion

        /// <summary>
        /// Reads _calibration, not sender. An empty report leaves the viewer as it was, newlines
        /// become &lt;br&gt;, and the viewer is set only when the text changed.
        /// </summary>
        private void Calibration_OnProgress(ici.ips.Calibration sender)
        {
            if (_calibration != null)
            {
                string s = string.Empty;
                if (_calibration.Report.Length > 0)
                {
                    s = _calibration.Report;
                    s = s.Replace("\n", "<br>");

                    if (s != null && tpuHtmlViewer.Html != s)
                        tpuHtmlViewer.Html = s;
                }
            }
        }
        public delegate void GuiDelegate();
    }
}
