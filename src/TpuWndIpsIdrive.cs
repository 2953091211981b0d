/*
 * Lists the Idrive nodes with their MAC ID and serial number and lets the user change a node's MAC
 * ID. TpuActivate sets up the header row, TpuInitializeData reads the nodes, and each row is added
 * on the control's thread through BeginInvoke. Enter on a row, or the MacId shortcut, opens a
 * number pad. On OK, SetMacID runs as a queued job and, on success, cuts the grid back to its
 * header and reads the nodes again.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Base;
using DRAVEVIO.Robotics.Paint.IPS.Util;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.IPS
{
    public class TpuWndIpsIdrive : TpuWindowBasePaint
    {
        private System.ComponentModel.IContainer components = null;
        private TpuGrid gridData;

        public TpuWndIpsIdrive()
        {
            InitializeComponent();
        }

        #region TpuWindowBase

        protected override void TpuActivate()
        {
            base.TpuActivate();

            try
            {
                // Two columns and one row; Items is indexed as [column, row], and row 0 holds the
                // headers.
                gridData.Items.SetSize(2, 1);

                gridData.RowsHeader = 1;

                gridData.Items[0, 0].Text = GetString("MacId");
                gridData.Items[1, 0].Text = GetString("Serial");

                // Column 1 is 160 wide and column 0 takes the rest; at the designer width of 320,
                // both are 160.
                gridData.Items.GetColumnInfo(0).Width = gridData.Width - 160;
                gridData.Items.GetColumnInfo(1).Width = 160;
                gridData.Items.GetColumnInfo(0).Alignment = TpuGrid.TpuGridColumnInfo.TextAlignment.Left;
                gridData.Items.GetColumnInfo(1).Alignment = TpuGrid.TpuGridColumnInfo.TextAlignment.Left;

                // Drops any data rows so that only the header remains before nodes are added.
                gridData.Items.TruncRows(1);

                gridData.TpuInvalidate();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        protected override object TpuInitializeData()
        {
            base.TpuInitializeData();
            try
            {

                AddItems(null);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return null;
        }

        protected override void TpuInitializeDataFinished(object data)
        {
            try
            {
                base.TpuInitializeDataFinished(data);
                EnableView(true);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        protected override void TpuDeactivate()
        {
            base.TpuDeactivate();
            gridData.Items.Clear();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Takes an object so that it fits WorkHandler when SetMacID queues it. Each node is posted
        /// with BeginInvoke, so rows are added later, on the control's thread, in node order.
        /// </summary>
        private void AddItems(object obj)
        {
            try
            {
                IdriveNode[] nodes = PIB.Util.Idrive.GetIdrives();

                for (int n = 0; n < nodes.Length; n++)
                {
                    BeginInvoke(new Handler<IdriveNode>(AddItem), nodes[n]);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        private void AddItem(IdriveNode item)
        {
            try
            {
                // AddRow's result minus one is the new row's index. With the header at row 0,
                // index 1 is the first data row, and it gets selected.
                int iRow = gridData.Items.AddRow() - 1;

                if (iRow == 1)
                    gridData.Row = 1;

                // The node is kept in the row's first cell so that gridData_OnEnter can find it
                // again.
                gridData.Items[0, iRow].Tag = item;
                gridData.Items[0, iRow].Text = item.MacID.ToString();
                gridData.Items[1, iRow].Text = item.SerialNumber.ToString();
                gridData.InvalidateCell(0, iRow);
                gridData.InvalidateCell(1, iRow);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Re-posts itself with BeginInvoke when called off the control's thread. It returns when
        /// the selected row is past the last one or its first cell holds no IdriveNode. Otherwise
        /// it opens the pad with the current MAC ID, and TpuPopupFinished reads the node back from
        /// the pad's Tag.
        /// </summary>
        private void gridData_OnEnter()
        {
            try
            {
                if (this.InvokeRequired)
                    BeginInvoke(new TpuGrid.TpuGrid_OnEnter(gridData_OnEnter));
                else
                {
                    if (gridData.Row > gridData.Items.Rows - 1)
                        return;

                    TpuGrid.TpuGridItem gridItem = gridData.Items[0, gridData.Row];

                    if (gridItem is null)
                        return;

                    IdriveNode node = gridItem.Tag as IdriveNode;
                    if (node is null)
                        return;

                    TpuShowPopup(TpuPopupNumPad.Instance.Set(node.MacID, GetString("MacId") + ":" + node.MacID.ToString(), node));
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        #endregion

        #region Palette

        public override void OnTpuCommand(TpuShortcutBar.TpuShortcut sender)
        {
            base.OnTpuCommand(sender);

            switch (sender.ID)
            {
                case "MacId":
                    {
                        gridData_OnEnter();
                    }
                    break;
            }
        }

        #endregion

        #region Popups

        protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
        {
            base.TpuPopupFinished(tpuPopup);

            // Acts only on an OK number pad. The waiting message stays up until SetMacID hides it
            // or shows an error, and it is hidden here if queuing the job throws.
            if (tpuPopup is TpuPopupNumPad numPad && numPad.DialogResult == DialogResult.OK)
            {
                IdriveNode node = numPad.Tag as IdriveNode;
                if (node != null)
                {
                    try
                    {
                        TpuShowWaitingMessage(enumIndicatorText.WaitingForResponse);
                        QueueJob2(new WorkHandler2(SetMacID), node, numPad.Value);
                    }
                    catch
                    {
                        TpuHideMessage();
                    }
                }
            }
        }

        /// <summary>
        /// valueObject has to be a boxed double; the cast to uint drops any fraction, so 12.0
        /// becomes 12. On success, a blocking Invoke cuts the grid to its header on the control's
        /// thread before AddItems is queued, so the old rows are gone before new ones are posted.
        /// </summary>
        private void SetMacID(object nodeObject, object valueObject)
        {
            IdriveNode node = nodeObject as IdriveNode;
            double macID = (double)valueObject;

            if (node.SetMacID((uint)macID))
            {
                TpuHideMessage();
                Invoke(new Handler<int>(TruncRows), 1);
                QueueJob(new WorkHandler(AddItems), null);
            }
            else
            {
                TpuShowMessage(GetString("FailedToSetMacID"), enumIndicatorType.Error);
            }
        }

        private void TruncRows(int row)
        {
            gridData.Items.TruncRows(row);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Invalid when the base is invalid or no Idrive node exists; an exception is logged and
        /// also makes it invalid.
        /// </summary>
        public override bool Valid
        {
            get
            {
                try
                {
                    if (!base.Valid)
                        return false;

                    return (PIB.Util.Idrive.GetIdrives().Length > 0);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                return false;
            }
        }

        #endregion

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out one 320 by 192 grid with a header row and whole-line selection, and wires its
        /// Enter event to gridData_OnEnter.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridData = new TpuGrid();
            this.SuspendLayout();
            this.gridData.BackColor = System.Drawing.Color.White;
            this.gridData.Background = System.Drawing.Color.White;
            this.gridData.Column = 0;
            this.gridData.ColumnsHeader = 0;
            this.gridData.DoubleBuffered = true;
            this.gridData.Location = new System.Drawing.Point(0, 0);
            this.gridData.Name = "gridData";
            this.gridData.Row = 0;
            this.gridData.RowsHeader = 1;
            this.gridData.ScrollBars = TpuScrollableControlBase.enumScrollBars.None;
            this.gridData.Size = new System.Drawing.Size(320, 192);
            this.gridData.TabIndex = 1;
            this.gridData.Transparent = true;
            this.gridData.WholeLineSelection = true;
            this.gridData.OnEnter += new TpuGrid.TpuGrid_OnEnter(this.gridData_OnEnter);
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.gridData);
            this.Name = "TpuWndIpsIdrive";
            this.Size = new System.Drawing.Size(320, 192);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
