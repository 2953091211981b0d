namespace DRAVEVIO.Robotics.Paint.TPU.Screens.IPS
{
	using System;
	using System.Threading;
	using System.Text;
	using DRAVEVIO.Robotics.Paint.Logging;
	using DRAVEVIO.Robotics.Paint.PIB;
	using DRAVEVIO.Robotics.Paint.TPU.Controls;
	using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Base;

	/// <summary>
	/// Window that shows the brush channel factors and lets the user adjust them.
	/// </summary>
	public class TpuWndBrushFactors : TpuWindowBasePaint
	{
		#region private fields

		private AutoResetEvent _factorsUpdated = new AutoResetEvent(false);
		private DRAVEVIO.Robotics.Paint.PIB.BrushDevice _brushDevice;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private TpuGrid gridData;

		#endregion

		public TpuWndBrushFactors()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#region public properties

		/// <summary>
		/// Get/set brush device to be used in window
		/// </summary>
		public BrushDevice SelectedBrushDevice
		{
			get { return _brushDevice; }
			set
			{
				if (_brushDevice == null)
				{
					_brushDevice = PIB.ActiveBrushDevice;
				}
				_brushDevice = value;
			}
		}

		#endregion

		#region public override methods

		public override bool Valid
		{
			get
			{
				return base.Valid;
			}
		}


		#endregion

		#region tpu overridables

		/// <summary>
		/// Selects the active brush device and subscribes to its brush factor changes
		/// </summary>
		protected override object TpuInitializeData()
		{
			try
			{
				base.TpuInitializeData();

				// select first brushdevice in pib
				if (PIB != null && this.SelectedBrushDevice == null)
				{
					this.SelectedBrushDevice = PIB.ActiveBrushDevice;
					// Handlers are attached only when no device was selected yet, so a repeated
					// initialization does not subscribe twice.
					foreach (BrushChannelInfo channel in this.SelectedBrushDevice.BrushChannelsInfo)
					{
						// subscribe to the event OnBrushFactorChanged
						channel.OnBrushFactorChanged += this.UpdateGridView;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
			// No data is passed on. TpuInitializeDataFinished reads the device from the field
			// instead.
			return null;
		}

		/// <summary>
		/// Change factor value in grid if onBrushFactorChanged event is raised
		/// </summary>
		/// <param name="brushChannel"></param>
		private void UpdateGridView(BrushChannelInfo brushChannel)
		{
			// The factor-changed event may arrive on a non-UI thread. Invoke marshals to the UI
			// thread and blocks the raising thread until the grid is rebuilt. The whole list is
			// redrawn, and the single channel argument is ignored.
			if (InvokeRequired)
			{
				Invoke(new Action(() => this.SetChannelsInfo(this.SelectedBrushDevice.BrushChannelsInfo)));
				return;
			}
			SetChannelsInfo(this.SelectedBrushDevice.BrushChannelsInfo);
		}

		/// <summary>
		/// Handles completion of initializing data, and updates grid with query result
		/// </summary>
		protected override void TpuInitializeDataFinished(object data)
		{
			try
			{
				base.TpuInitializeDataFinished(data);

				// The device stays null when PIB was unavailable during initialization. In that
				// case the grid keeps its designer state.
				if (this.SelectedBrushDevice != null)
				{
					SetChannelsInfo(this.SelectedBrushDevice.BrushChannelsInfo);
				}
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
		}

		/// <summary>
		/// Deactivates window and unsubscribes from brush factor changes
		/// </summary>
		protected override void TpuDeactivate()
		{
			try
			{
				base.TpuDeactivate();

				if (this.SelectedBrushDevice != null)
				{
					foreach (BrushChannelInfo channel in this.SelectedBrushDevice.BrushChannelsInfo)
					{
						// unsubscribe to the event OnBrushFactorChanged
						channel.OnBrushFactorChanged -= this.UpdateGridView;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
		}

		#endregion

		#region private methods

		/// <summary>
		/// Sets data to grid
		/// </summary>
		/// <param name="lstBrushChannelInfo"> list of brush channels</param>
		private void SetChannelsInfo(BrushChannelInfo[] lstBrushChannelInfo)
		{
			try
			{
				gridData.Items.Clear();
				// grid with header
				gridData.Items.SetSize(3, lstBrushChannelInfo.Length + 1);
				gridData.Items.GetColumnInfo(0).Width = 200;
				gridData.Items.GetColumnInfo(1).Width = 60;
				gridData.Items.GetColumnInfo(2).Width = 60;
				gridData.Items.GetColumnInfo(0).Alignment = TpuGrid.TpuGridColumnInfo.TextAlignment.eLeft;
				gridData.Items.GetColumnInfo(1).Alignment = TpuGrid.TpuGridColumnInfo.TextAlignment.eRight;
				gridData.Items.GetColumnInfo(2).Alignment = TpuGrid.TpuGridColumnInfo.TextAlignment.eLeft;

				gridData.RowsHeader = 1;
				gridData.ColumnsHeader = 0;

				// headers
				gridData.Items[0, 0].Text = this.GetString("Channel");
				gridData.Items[1, 0].Text = this.GetString("Value");
				gridData.Items[2, 0].Text = this.GetString("Unit");

				for (int i = 0; i < lstBrushChannelInfo.Length; i++)
				{
					// values
					gridData.Items[0, i + gridData.RowsHeader].Text = lstBrushChannelInfo[i].Name;
					// The Tag keeps the channel object alongside its displayed name.
					gridData.Items[0, i + gridData.RowsHeader].Tag = lstBrushChannelInfo[i];
					gridData.Items[1, i + gridData.RowsHeader].Text = lstBrushChannelInfo[i].BrushOffset.Value.ToString();
					gridData.Items[2, i + gridData.RowsHeader].Text = lstBrushChannelInfo[i].BrushOffset.Unit;
				}
				// make sure that grid is updated after the values are set
				gridData.Invalidate();
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
		}

		#endregion

		public override void OnTpuCommand(TpuShortcutBar.TpuShortcut sender)
		{
			try
			{
				base.OnTpuCommand(sender);

				// A new Factor service instance is created for every command and handed to the
				// queued work item.
				DRAVEVIO.Robotics.Paint.Controller.IRC5.Paint.Factor factorService = new DRAVEVIO.Robotics.Paint.Controller.IRC5.Paint.Factor();

				// The channel name is read here on the UI thread, before queuing, so the
				// background work never touches the grid.
				string name = gridData.Items[0, gridData.Row].Text;

				if (factorService == null)
				{
					return;
				}

				// The header row holds no channel.
				if (gridData.Row < gridData.RowsHeader)
				{
					return;
				}

				int value = 0;
				bool absoluteValue = false;

				// An unrecognized shortcut ID leaves value at 0 with a relative change, so a zero
				// delta is still queued.
				switch (sender.ID)
				{
					case "Factor.Decrease1":
						value = -1;
						break;
					case "Factor.Increase1":
						value = 1;
						break;
					case "Factor.Decrease10":
						value = -10;
						break;
					case "Factor.Increase10":
						value = 10;
						break;
					// Reset works differently from the other cases: 100 is sent as an absolute
					// factor instead of a delta.
					case "Factor.Hundred":
						value = 100;
						absoluteValue = true;
						break;
				}

				// The factor is sent on a thread-pool thread so the controller call does not block
				// the panel. SetFactor logs its own exceptions, as the surrounding try block does not
				// cover that thread.
				ThreadPool.QueueUserWorkItem((x) =>
				{
					SetFactor(name, factorService, value, absoluteValue);
				});
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
		}

		private void SetFactor(string name, DRAVEVIO.Robotics.Paint.Controller.IRC5.Paint.Factor factorService, int value, bool absoluteValue)
		{
			try
			{
				factorService.SetBrushFactor(name, value, absoluteValue);
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
		}

		/// <summary>
		/// Disposes resources
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Designer generated

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.gridData = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid();
			this.SuspendLayout();
			// 
			// gridData
			// 
			this.gridData.BackColor = System.Drawing.Color.White;
			this.gridData.Background = System.Drawing.Color.White;
			this.gridData.Column = 0;
			this.gridData.ColumnsHeader = 0;
			this.gridData.DoubleBuffered = true;
			this.gridData.Location = new System.Drawing.Point(0, 0);
			this.gridData.Name = "gridData";
			this.gridData.Row = 0;
			this.gridData.RowsHeader = 1;
			this.gridData.ScrollBars = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuScrollableControlBase.enumScrollBars.Neither;
			this.gridData.Size = new System.Drawing.Size(320, 192);
			this.gridData.TabIndex = 0;
			this.gridData.Transparent = false;
			this.gridData.WholeLineSelection = true;
			// 
			// TpuWndBrushFactors
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.gridData);
			this.Name = "TpuWndBrushFactors";
			this.Size = new System.Drawing.Size(320, 192);
			this.ResumeLayout(false);

		}

		#endregion
	}

}
