/*
 * Lists the IPS devices of one applicator with their status in a grid and shows a device's status
 * text when its row is entered. TpuActivate builds the status icons and the header row,
 * TpuInitializeData finds the devices and queues each row through BeginInvoke to AddItem, and
 * TpuInitializeDataFinished re-enables the view that initialization disabled. Each data row keeps
 * its device in the Tag of the name column, which gridData_OnEnter reads back to show the popup.
 * TpuDeactivate clears the grid, which the next activation rebuilds.
 */
namespace DRAVEVIO.Robotics.Paint.TPU.Screens.IPS
{
    using DRAVEVIO.Robotics.Paint;
    using DRAVEVIO.Robotics.Paint.Logging;
    using DRAVEVIO.Robotics.Paint.PIB;
    using DRAVEVIO.Robotics.Paint.TPU;
    using DRAVEVIO.Robotics.Paint.TPU.Controls;
    using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Base;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A window IPS diagnose.
    /// </summary>
    public class TpuWndIpsDiagnose : TpuWindowBasePaint
    {
        /// <summary>
        /// The image list.
        /// </summary>
        private ImageList m_ImageList;

        /// <summary>
        /// A container.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The data grid view control.
        /// </summary>
        private TpuGrid gridData;

        /// <summary>
        /// Initializes a new instance of the <see cref="TpuWndIpsDiagnose"/> class.
        /// </summary>
        public TpuWndIpsDiagnose()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Activate the TPU.
        /// </summary>
        protected override void TpuActivate()
        {
            base.TpuActivate();
            try
            {
                #region ImageList definition

                // The list of an earlier activation is released before its successor is made.
                if (this.m_ImageList != null)
                {
                    this.m_ImageList.Dispose();
                }
                this.m_ImageList = new System.Windows.Forms.ImageList();
                this.m_ImageList.ImageSize = new System.Drawing.Size(16, 16);
                try
                {
                    // Image index 0 is the green bullet and index 1 the red one, which AddItem
                    // picks by status code; if loading fails the error is logged and the grid runs
                    // with fewer icons.
                    this.m_ImageList.Images.Add(new Bitmap(this.ResourceFolder + "BulletGreen32.gif"));
                    this.m_ImageList.Images.Add(new Bitmap(this.ResourceFolder + "BulletRed32.gif"));
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }

                #endregion

                // Items is indexed as column then row, so the grid starts with three columns and
                // one row, which RowsHeader marks as the header.
                this.gridData.Items.SetSize(3, 1);
                this.gridData.RowsHeader = 1;

                this.gridData.Items[0, 0].Text = string.Empty;
                this.gridData.Items[1, 0].Text = this.GetString("Device");
                this.gridData.Items[2, 0].Text = this.GetString("State");

                this.gridData.Items.GetColumnInfo(0).Width = 30;
                this.gridData.Items.GetColumnInfo(1).Width = 150;
                // The state column takes the width left over; e.g. a 320-pixel grid leaves 320 -
                // 150 - 30 = 140 pixels.
                this.gridData.Items.GetColumnInfo(2).Width = this.gridData.Width - 150 - 30;

                this.gridData.Items.GetColumnInfo(0).Alignment = TpuGrid.TpuGridColumnInfo.TextAlignment.Center;
                this.gridData.Items.GetColumnInfo(1).Alignment = TpuGrid.TpuGridColumnInfo.TextAlignment.Left;
                this.gridData.Items.GetColumnInfo(2).Alignment = TpuGrid.TpuGridColumnInfo.TextAlignment.Left;

                this.gridData.ImageList = this.m_ImageList;

                // TruncRows keeps only the header, dropping any data rows still present before new
                // ones are added.
                this.gridData.Items.TruncRows(1);
                this.gridData.TpuInvalidate();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Initializes the data.
        /// </summary>
        /// <returns>The initialized data.</returns>
        protected override object TpuInitializeData()
        {
            base.TpuInitializeData();

            try
            {
                List<string> applicatorList = new List<string>();
                // The view stays disabled until TpuInitializeDataFinished, while the rows are
                // still being queued.
                this.EnableView(false);

                // Only the first applicator with a Needle signal is used: the loop breaks after
                // handling it, and also when its IPS device has no children.
                for (int i = 0; i < TpuWindowBasePaint.PIB.Applicators.Length; i++)
                {
                    DRAVEVIO.Robotics.Paint.PIB.Applicator applicator = TpuWindowBasePaint.PIB.Applicators[i];
                    if (applicator != null)
                    {
                        if (applicator.GetSignal("Needle") != null)
                        {
                            // Rows are posted with BeginInvoke so AddItem runs on the window's
                            // thread in the order queued, which can be after this method has
                            // returned.
                            this.BeginInvoke(new DRAVEVIO.Robotics.Paint.Handler<ici.ips.Device>(this.AddItem), applicator.IPSDevice);
                            if (applicator.IPSDevice.Children == null)
                            {
                                break;
                            }

                            for (int j = 0; j < applicator.IPSDevice.Children.Length; j++)
                            {
                                // Each child's owning device name is kept as a prefix for the
                                // search below, and that owner is added as a row as well.
                                applicatorList.Add(applicator.IPSDevice.Children[j].Signal.Owner.Name);
                                this.BeginInvoke(new DRAVEVIO.Robotics.Paint.Handler<ici.ips.Device>(this.AddItem), applicator.IPSDevice.Children[j].Signal.Owner);
                            }

                            break;
                        }
                    }
                }

                // Any IPS device whose name begins with a kept name but is not equal to it is
                // added; e.g. with the name A1, a device A1Sub is added and A1 itself is not. A
                // device matching several names is queued once per match.
                foreach (ici.ips.Device ipsDevice in TpuWindowBasePaint.PIB.IPS.Devices)
                {
                    foreach (string name in applicatorList)
                    {
                        if (!ipsDevice.Name.Equals(name) && ipsDevice.Name.StartsWith(name))
                        {
                            this.BeginInvoke(new DRAVEVIO.Robotics.Paint.Handler<ici.ips.Device>(this.AddItem), ipsDevice);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            // No data is handed on to TpuInitializeDataFinished.
            return null;
        }

        /// <summary>
        /// This method is called when initialize data is completed.
        /// </summary>
        /// <param name="data">The initializes TPU data.</param>
        protected override void TpuInitializeDataFinished(object data)
        {
            try
            {
                base.TpuInitializeDataFinished(data);
                this.EnableView(true);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Window deactivation.
        /// </summary>
        protected override void TpuDeactivate()
        {
            base.TpuDeactivate();
            // Clearing the items removes the header row too, which TpuActivate sets up again on
            // the next activation.
            this.gridData.Items.Clear();
        }

        /// <summary>
        /// Adds an item to the data grid view control.
        /// </summary>
        /// <param name="ipsDevice">The IPS device.</param>
        private void AddItem(ici.ips.Device ipsDevice)
        {
            try
            {
                // A null device is skipped without adding a row.
                if (ipsDevice == null)
                {
                    return;
                }

                // AddRow's result minus one is taken as the new row's index; row 0 is the header,
                // so the first device row is 1 and is selected as soon as it appears.
                int index = this.gridData.Items.AddRow() - 1;

                if (index == 1)
                {
                    this.gridData.Row = 1;
                }

                // Column 0 shows the row number, and the name cell's Tag keeps the device for
                // gridData_OnEnter.
                this.gridData.Items[0, index].Text = index.ToString();
                this.gridData.Items[1, index].Tag = ipsDevice;
                this.gridData.Items[1, index].Text = ipsDevice.Name;

                if (ipsDevice.Status != null)
                {
                    this.gridData.Items[2, index].Text = " " + this.GetString(ipsDevice.Status.Value.ToString());

                    // Status codes above 1 get the red icon, codes up to 1 the green one; without
                    // a Status the state cell stays blank with no icon.
                    if (ipsDevice.Status.Code > 1)
                    {
                        this.gridData.Items[2, index].ImageIndex = 1;
                    }
                    else
                    {
                        this.gridData.Items[2, index].ImageIndex = 0;
                    }
                }

                this.gridData.TpuInvalidate();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Handles the Enter event of the gridData control.
        /// </summary>
        private void gridData_OnEnter()
        {
            try
            {
                if (this.InvokeRequired)
                {
                    // The grid event can come off the window's thread, so the handler posts itself
                    // back with BeginInvoke and returns.
                    this.BeginInvoke(new TpuGrid.TpuGrid_OnEnter(this.gridData_OnEnter));
                    return;
                }

                // Guards against a selected row beyond the current items, such as after the grid
                // was cleared.
                if (this.gridData.Row > this.gridData.Items.Rows - 1)
                {
                    return;
                }

                TpuGrid.TpuGridItem item = this.gridData.Items[1, this.gridData.Row];
                if (item == null)
                {
                    return;
                }

                // Rows without a device Tag, such as the header row, open no popup.
                ici.ips.Device ipsDevice = item.Tag as ici.ips.Device;
                if (ipsDevice == null)
                {
                    return;
                }

                // The popup shows the device's StatusText.
                this.TpuShowPopup(new TpuPopupMessage(ipsDevice.StatusText, Buttons.Bottom1, Buttons.Cancel));
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here before the base class cleans up.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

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
            this.gridData.ScrollBars = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuScrollableControlBase.enumScrollBars.None;
            this.gridData.Size = new System.Drawing.Size(320, 192);
            this.gridData.TabIndex = 1;
            this.gridData.Transparent = true;
            this.gridData.WholeLineSelection = true;
            this.gridData.OnEnter += new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid.TpuGrid_OnEnter(this.gridData_OnEnter);
            //
            // TpuWndIpsDiagnose
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.gridData);
            this.Name = "TpuWndIpsDiagnose";
            this.Size = new System.Drawing.Size(320, 192);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
