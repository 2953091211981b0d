/*
 * Shows the progress of a purge on one screen with a progress bar, min and max labels, a status
 * line and a purge control. TpuInitialize takes the purger from PIB.IPS and returns true only when
 * it exists and reports a purge as existing. TpuInitializeData subscribes to three purger events,
 * and TpuInitializeDataFinished hands the purger to the purge control. TpuDeactivate and
 * TpuDeinitializeData undo those two steps. Each event handler re-posts itself to the UI thread
 * with BeginInvoke when it is called from another thread, then updates the controls and logs any
 * exception instead of throwing it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Resources;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Base;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Ips;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.IPS
{
	public class TpuWndPurge : TpuWindowBasePaint
	{
		/// <summary>
		/// Set in TpuInitialize and read by the data setup, the teardown and the handlers; setup
		/// and teardown log an error when it is null instead of failing.
		/// </summary>
		private ici.ips.Purger _purger;

		private System.ComponentModel.IContainer components;
		private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuProgressBar progressPurge;
		private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel lblMin;
		private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel lblMax;
		private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel lblStatus;
		private DRAVEVIO.Robotics.Paint.TPU.Controls.Ips.TpuPurge tpuPurge1;

		protected override bool TpuInitialize(ITpuApplication iTpuApplication, XmlNode xmlConfiguration)
		{
			base.TpuInitialize(iTpuApplication, xmlConfiguration);

			this._purger = PIB.IPS.Purger;
			// The result of base.TpuInitialize is ignored; the screen's answer depends only on the
			// purger.
			if ((this._purger != null) && (this._purger.IsPurgeExisting == ici.ips.Existing.yes))
				return true;
			else
				return false;
		}

		public TpuWndPurge() : base()
		{
			InitializeComponent();
		}

		protected override void TpuDeactivate()
		{
			try
			{
				base.TpuDeactivate();

				// Detaches the purger from the purge control; TpuInitializeDataFinished attaches
				// it again.
				tpuPurge1.SetPurger(null);
			}
			catch (Exception e)
			{
				Log.Exception(e);
			}
		}

		protected override void TpuDeinitializeData()
		{
			base.TpuDeinitializeData();

			try
			{
				if (this._purger != null)
				{
					// Removal uses the same handler methods that TpuInitializeData added, so the
					// purger stops calling into this window.
					this._purger.CfgTimeChanged -= new ici.ips.Purger.Handler<int>(this._purger_CfgTimeChanged);
					this._purger.PurgeStateChanged -= new ici.ips.Purger.Handler<ici.ips.PurgeState>(this._purger_PurgeStateChanged);
					this._purger.PurgeTimerChanged -= new ici.ips.Purger.Handler<int>(this._purger_PurgeTimerChanged);
				}
				else
				{
					Log.Msg(Log.Severity.Error, "internal error! -> _purger == null");
				}
			}
			catch (Exception e)
			{
				Log.Exception(e);
			}
		}

		protected override object  TpuInitializeData()
		{
			try
			{
				base.TpuInitializeData();

				if (this._purger != null)
				{
					// These subscriptions are undone one for one in TpuDeinitializeData.
					this._purger.CfgTimeChanged += new ici.ips.Purger.Handler<int>(this._purger_CfgTimeChanged);
					this._purger.PurgeStateChanged += new ici.ips.Purger.Handler<ici.ips.PurgeState>(this._purger_PurgeStateChanged);
					this._purger.PurgeTimerChanged += new ici.ips.Purger.Handler<int>(this._purger_PurgeTimerChanged);
				}
				else
				{
					Log.Msg(Log.Severity.Error, "internal error! -> _purger == null");
				}
			}
			catch (Exception e)
			{
				Log.Exception(e);
			}
			// There is no data to pass on; TpuInitializeDataFinished receives this null.
			return null;
		}

		protected override void TpuInitializeDataFinished(object data)
		{
			try
			{
				base.TpuInitializeDataFinished(data);

				tpuPurge1.SetPurger(this._purger);
			}
			catch (Exception e)
			{
				Log.Exception(e);
			}
		}

		private void _purger_PurgeTimerChanged(int value)
		{
			try
			{
				if (this.InvokeRequired)
				{
					// A call from another thread posts itself with the same value and returns, so
					// the control update below only runs on the UI thread.
					BeginInvoke(new ici.ips.Purger.Handler<int>(_purger_PurgeTimerChanged), value);
					return;
				}

				// The bar grows as the timer value falls: with CfgTime 60 and a timer value of 45
				// it shows 15, and at 0 it shows 60, which is the bar's Max once
				// _purger_CfgTimeChanged has received the same time.
				this.progressPurge.Value = this._purger.CfgTime - value;
			}
			catch (Exception e)
			{
				Log.Exception(e);
			}
		}

		private void _purger_PurgeStateChanged(ici.ips.PurgeState value)
		{
			try
			{
				if (this.InvokeRequired)
				{
					BeginInvoke(new ici.ips.Purger.Handler<ici.ips.PurgeState>(_purger_PurgeStateChanged), value);
					return;
				}

				Log.Msg(Log.Severity.Info, "PurgeState: " + value.ToString());

				switch (value)
				{
					case ici.ips.PurgeState.idle:
						this.lblStatus.Text = "Waiting for normal pressure...";
						break;

					case ici.ips.PurgeState.ehDesired:
						this.lblStatus.Text = "Waiting for high flow...";
						break;

					case ici.ips.PurgeState.purging:
						this.lblStatus.Text = "Purging...";
						break;

					case ici.ips.PurgeState.ecDesired:
						this.lblStatus.Text = "Waiting for normal flow...";
						break;

					case ici.ips.PurgeState.completed:
						this.lblStatus.Text = "Purging complete.";
						break;

					case ici.ips.PurgeState.non_EX:
						this.lblStatus.Text = "Non EX.";
						break;

					default:
						// An unmapped state ends in the catch below and is only logged, so the
						// previous status text stays.
						throw new Exception("Unknown Purge state:" + value.ToString());
				}

				this.lblStatus.Invalidate();
			}
			catch (Exception e)
			{
				Log.Exception(e);
			}
		}

		private void _purger_CfgTimeChanged(int value)
		{
			try
			{
				if (this.InvokeRequired)
				{
					BeginInvoke(new ici.ips.Purger.Handler<int>(_purger_CfgTimeChanged), value);
					return;
				}

				// Max and the right-hand label follow the configured time, while lblMin stays at
				// its fixed "0".
				this.progressPurge.Max = value;
				this.lblMax.Text = value.ToString();
			}
			catch (Exception e)
			{
				Log.Exception(e);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				if (components != null)
					components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.progressPurge = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuProgressBar();
			this.lblMin = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
			this.lblMax = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
			this.lblStatus = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
			this.tpuPurge1 = new DRAVEVIO.Robotics.Paint.TPU.Controls.Ips.TpuPurge();
			this.SuspendLayout();
			// 
			// progressPurge
			// 
			this.progressPurge.DoubleBuffered = true;
			this.progressPurge.Location = new System.Drawing.Point(0, 172);
			this.progressPurge.Name = "progressPurge";
			this.progressPurge.ShowValue = true;
			this.progressPurge.Size = new System.Drawing.Size(320, 20);
			this.progressPurge.TabIndex = 22;
			this.progressPurge.Transparent = true;
			this.progressPurge.Value = 0;
			// 
			// lblMin
			// 
			this.lblMin.Alignment = System.Drawing.StringAlignment.Near;
			this.lblMin.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblMin.DoubleBuffered = false;
			this.lblMin.LineAlignment = System.Drawing.StringAlignment.Center;
			this.lblMin.Location = new System.Drawing.Point(3, 145);
			this.lblMin.Name = "lblMin";
			this.lblMin.Size = new System.Drawing.Size(30, 20);
			this.lblMin.TabIndex = 7;
			this.lblMin.Text = "0";
			this.lblMin.Transparent = true;
			// 
			// lblMax
			// 
			this.lblMax.Alignment = System.Drawing.StringAlignment.Far;
			this.lblMax.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblMax.DoubleBuffered = false;
			this.lblMax.LineAlignment = System.Drawing.StringAlignment.Center;
			this.lblMax.Location = new System.Drawing.Point(287, 145);
			this.lblMax.Name = "lblMax";
			this.lblMax.Size = new System.Drawing.Size(30, 20);
			this.lblMax.TabIndex = 8;
			this.lblMax.Text = "0";
			this.lblMax.Transparent = true;
			// 
			// lblStatus
			// 
			this.lblStatus.Alignment = System.Drawing.StringAlignment.Center;
			this.lblStatus.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblStatus.DoubleBuffered = false;
			this.lblStatus.LineAlignment = System.Drawing.StringAlignment.Center;
			this.lblStatus.Location = new System.Drawing.Point(3, 118);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(314, 20);
			this.lblStatus.TabIndex = 18;
			this.lblStatus.Transparent = true;
			// 
			// tpuPurge1
			// 
			this.tpuPurge1.Location = new System.Drawing.Point(0, 0);
			this.tpuPurge1.Name = "tpuPurge1";
			this.tpuPurge1.Size = new System.Drawing.Size(320, 112);
			this.tpuPurge1.TabIndex = 23;
			this.tpuPurge1.Text = "tpuPurge1";
			// 
			// TpuWndPurge
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Controls.Add(this.tpuPurge1);
			this.Controls.Add(this.lblStatus);
			this.Controls.Add(this.lblMax);
			this.Controls.Add(this.lblMin);
			this.Controls.Add(this.progressPurge);
			this.Name = "TpuWndPurge";
			this.Size = new System.Drawing.Size(320, 192);
			this.ResumeLayout(false);

		}
	}
}
