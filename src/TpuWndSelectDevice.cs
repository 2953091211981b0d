/*
 * Shows a list of devices in a grid with a row-number column and a name column, lets the operator
 * pick one, and exposes the choice through SelectedIPSDevice. The collection given to the
 * constructor is kept until TpuInitializeData posts AddIpsDevices to the UI thread. AddIpsDevices
 * adds one row per device and keeps each Device in its name cell's Tag. TpuActivate builds the
 * header row first, and TpuDeactivate empties the grid. Entering a data row copies its Device into
 * the selection and finishes the window.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Collections;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using static DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Base;
using ici.ips;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.IPS
{
    public class TpuWndSelectDevice : TpuWindowBasePaint
    {
		/// <summary>
		/// Null until gridData_OnEnter accepts a row whose Tag is a Device, so a caller reading it
		/// after the window closes may get null.
		/// </summary>
		public Device SelectedIPSDevice
		{
			get { return m_SelectedIPSDevice; }
		}

		public TpuWndSelectDevice(Collection<Device> lstDevices)
		{
			InitializeComponent();
			m_lstDevices = lstDevices;
		}

        #region "TpuWindowBase Member Overrides"

        protected override void TpuActivate()
        {
            try
            {
                base.TpuActivate();

                // Two columns and one row: column 0 holds a row number, column 1 the name, and row
                // 0 is the header that TruncRows(1) keeps later.
                gridData.Items.SetSize(2, 1);

                gridData.RowsHeader = 1;
                gridData.Items[1, 0].Text = GetString("Name");

                gridData.Items.GetColumnInfo(0).Width = 30;
                // Column 1 takes the width left over, e.g. 320 - 30 = 290 with the designer's grid
                // size.
                gridData.Items.GetColumnInfo(1).Width = gridData.Width - gridData.Items.GetColumnInfo(0).Width;

                gridData.Items.GetColumnInfo(0).Alignment = TpuGridColumnInfo.TextAlignment.Left;
                gridData.Items.GetColumnInfo(1).Alignment = TpuGridColumnInfo.TextAlignment.Left;

                gridData.TpuInvalidate();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        protected override void TpuDeactivate()
        {
            try
            {
                base.TpuDeactivate();

                // Drops every row, including the header; TpuActivate sets the size and header
                // again.
                gridData.Items.Clear();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        private delegate void AddIpsDevicesEventHandler(Collection<Device> devices);

        private void AddIpsDevices(Collection<Device> devices)
        {
            try
            {
                // Keeps only the header row so repeated calls don't stack duplicate devices; an
                // empty collection leaves just the header.
                gridData.Items.TruncRows(1);

                int intRow;

                foreach (Device dev in devices)
                {
                    // AddRow's result minus one is used as the new row's index, and the same index
                    // is written as that row's number in column 0.
                    intRow = gridData.Items.AddRow() - 1;
                    gridData.Items[0, intRow].Text = intRow.ToString();
                    // The Device goes in the Tag so gridData_OnEnter can recover it from the
                    // selected row; the header row has no Tag.
                    gridData.Items[1, intRow].Tag = dev;
                    gridData.Items[1, intRow].Text = dev.Name;
                }

                gridData.TpuInvalidate();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        protected override object TpuInitializeData()
        {
            try
            {
                base.TpuInitializeData();

                // Posted with BeginInvoke so the grid is filled on the UI thread; this method
                // returns before the rows exist.
                BeginInvoke(new AddIpsDevicesEventHandler(AddIpsDevices), m_lstDevices);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return null;
        }

        #endregion "TpuWindowBase Member Overrides"

        #region "Event Handlers GUI Controls"

        private void gridData_OnEnter()
        {
            try
            {
                // The grid event may arrive off the UI thread; re-posting the same handler makes
                // the rest run on it.
                if (InvokeRequired)
                {
                    BeginInvoke(new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid.TpuGrid_OnEnter(gridData_OnEnter));
                    return;
                }

                if (gridData.Row > gridData.Items.Rows - 1)
                {
                    return;
                }

                // Rows without a Tag, such as the header, are ignored and the window stays open.
                if (gridData.Items[1, gridData.Row].Tag == null)
                {
                    return;
                }

                Device dev = gridData.Items[1, gridData.Row].Tag as Device;
                if (dev != null)
                {
                    m_SelectedIPSDevice = dev;
                }
                // The window finishes even when the Tag is not a Device, and the previous
                // selection is then left unchanged.
                TpuFinishWindow();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        #endregion "Event Handlers GUI Controls"

		#region Fields

        private Device m_SelectedIPSDevice;
        private Collection<Device> m_lstDevices;

        private IContainer components;
        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid gridData;

		#endregion

		#region Generated code

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">if true, dispose managed resources</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}


		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support.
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
        this.gridData.OnEnter += new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid.TpuGrid_OnEnter(this.gridData_OnEnter);
        this.gridData.Row = 0;
        this.gridData.RowsHeader = 1;
        this.gridData.ScrollBars = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuScrollableControlBase.enumScrollBars.None;
        this.gridData.Size = new System.Drawing.Size(320, 192);
        this.gridData.TabIndex = 0;
        this.gridData.Transparent = true;
        this.gridData.WholeLineSelection = true;
        // 
        // TpuWndSelectCalibrationDevice
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        this.BackColor = System.Drawing.Color.White;
        this.Controls.Add(this.gridData);
        this.Name = "TpuWndSelectCalibrationDevice";
        this.Size = new System.Drawing.Size(320, 192);
        this.ResumeLayout(false);

        }
		
		#endregion
		#endregion
	}
}
