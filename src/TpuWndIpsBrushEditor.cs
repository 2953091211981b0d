/*
 * Edits a brush table of the selected brush device in a grid: one header row of channel names, a
 * numbering column 0, one row per brush, and a trailing blank row that creates a new brush when a
 * value is entered there. Shortcut commands either open popups directly or queue background jobs.
 * Every popup result comes back through TpuPopupFinished, which routes by popup type and Tag.
 * SelectedBrushDevice, SelectedBrushTable and m_nIdleBrush are shared by UI handlers and queued
 * jobs, and the jobs hand grid work back through BeginInvoke or Invoke. Holding the Test button
 * hot-edits the brush under the cursor, and releasing it restores the idle brush.
 */
using System;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using ici.cf;
using ici.ips;
using ici.ips.util;

using DRAVEVIO.Robotics.Paint.Convert;
using DRAVEVIO.Robotics.Paint.PIB;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Screens;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Base;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Paint;
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Controls;
using DRAVEVIO.Robotics.Paint.Controls.IO.FileServices;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Ips;

using Brush = DRAVEVIO.Robotics.Paint.PIB.Brush;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.IPS
{
    public partial class TpuWndIpsBrushEditor : TpuWindowBasePaint
    {
        #region Private enums

        /// <summary>
        /// Per-value edit state, stored in each BrushData.Tag rather than in the grid.
        /// StatusToColor turns it into the cell text colour: black for Normal, blue for Changed,
        /// red for OutOfRange. NormalizeGridChangedChannelStatus casts Tag straight back to this
        /// enum, so every shown BrushData must have its Tag set first. LoadTable and AddBrushToGrid
        /// both make sure of that.
        /// </summary>
        private enum BrushDataStatus
        {
            /// <summary>
            /// OutOfRange is given by AddBrushToGrid whenever a value lies outside its channel's
            /// Min..Max. It overrides Changed, so an edited value that is also out of range shows
            /// red, not blue.
            /// </summary>
            Normal, Changed, OutOfRange
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Set only when the Table.Open browser returns a selection, and read back through
        /// Selection. Loading a table by any other path (new, save as, initial load) leaves it
        /// unchanged.
        /// </summary>
        private FileInfo m_Selection;

        /// <summary>
        /// Loaded at most once, in TpuInitializeData, and used as the icon of the "bt" filter in
        /// the Open and Delete browsers. If loading throws, the error is logged and the field stays
        /// null, so the filters are built with a null icon.
        /// </summary>
        private Bitmap m_iconBrushFiles;

        /// <summary>
        /// Brush number (the 1-based grid row, 0 meaning none) that SetBrush sends when the Test
        /// button is released. IdleBrush toggles it between the cursor row and 0, and TpuDeactivate
        /// resets it to 0. It is also shown in the right info label.
        /// </summary>
        private int m_nIdleBrush;

        #endregion

        #region Constructors

        /// <summary>
        /// The designer call must come first, because everything else in the window works on
        /// gridData and the info labels it creates.
        /// </summary>
        public TpuWndIpsBrushEditor()
        {
            InitializeComponent();

            // The two accessibility handlers, tied to ControllerState.Running and
            // ControllerMode.ControllerManual100, are registered only if a controller exists when
            // the window is constructed. Without one the window gets neither handler.
            if (Controller != null)
            {
                this.AddAccessibilityHandler(new DRAVEVIO.Robotics.Paint.TPU.Screens.RobotBase.AccessibilityRestrictorControllerState(Controller, ControllerState.Running));
                AddAccessibilityHandler(new DRAVEVIO.Robotics.Paint.TPU.Screens.RobotBase.AccessibilityControllerMode(Controller, ControllerMode.ControllerManual100));
            }
        }
        
        #endregion

        #region Public properties

        /// <summary>
        /// May be set by the caller before the window initialises. If it is still null then,
        /// TpuInitializeData falls back to PIB.ActiveBrushDevice. When it is null, OnTpuCommand
        /// ignores every command.
        /// </summary>
        public BrushDevice SelectedBrushDevice { get; set; }

        /// <summary>
        /// Replaced by LoadTable, and cleared when the table's file is found to be missing. Save,
        /// Apply, SetBrush and the numbering in column 0 all work on whatever table is held here.
        /// </summary>
        public BrushTable SelectedBrushTable { get; set; }

        public FileInfo Selection { get { return m_Selection; } }

        #endregion

        #region Functions

        // ---------------------------------------------------------------------
        //   TpuActivate
        // ---------------------------------------------------------------------
        protected override void TpuActivate()
        {
            try
            {
                // The base activation runs first. The view is then disabled until
                // TpuInitializeDataFinished enables it again, so the grid cannot be used while the
                // table is still loading.
                base.TpuActivate();
                base.EnableView(false);
                
                // These handlers give the Test shortcut its press-and-hold behaviour.
                // TpuDeactivate removes them, so they are live only while the window is active.
                Menu.OnCommnadDown += Menu_OnCommnadDown;
                Menu.OnCommnadUp += Menu_OnCommnadUp;

                // Mirrors the applicator's enabled state into the "Appl" menu item. The matching
                // unsubscribe is in TpuDeinitializeData, not TpuDeactivate.
                PaintController.ActiveMechanicalUnit.ActiveApplicator.EnabledChanged += ActiveApplicator_EnabledChanged;
            }
            catch (Exception err)
            {
                Log.Exception(err);
            }
        }

        // ---------------------------------------------------------------------
        //   TpuInitializeData
        // ---------------------------------------------------------------------
        protected override object TpuInitializeData()
        {           
            try
            {
                base.TpuInitializeData();

                // Without a PIB no device or table is chosen, and the grid stays empty.
                if (PIB != null)
                {
                    try
                    {
                        // Guarded so that initialising again does not reload the bitmap once it is
                        // loaded.
                        if (m_iconBrushFiles == null)
                        {
                            m_iconBrushFiles = new Bitmap(ResourceFolder + "Palette16.gif");
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Exception(exc);
                    }

                    if (SelectedBrushDevice == null)
                    {
                        SelectedBrushDevice = PIB.ActiveBrushDevice;
                    }

                    // A table handed in by the caller is kept only if its file still exists on the
                    // device. Otherwise the title, grid and labels are cleared through the UI
                    // thread and the table is dropped. In the kept case only the window title is
                    // updated here.
                    if (SelectedBrushDevice != null && SelectedBrushTable != null)
                    {
                        if (!SelectedBrushDevice.PIB.FileServices.FileExists(SelectedBrushTable.FileInfo.FullPath))
                        {
                            BeginInvoke(new Handler(ClearInfo));
                            SelectedBrushTable = null;
                        }
                        else
                        {
                            BeginInvoke(new Handler<string>(SetWindowTitle), SelectedBrushTable.Name);
                        }
                    }
                    else if (SelectedBrushDevice != null && SelectedBrushTable == null && SelectedBrushDevice.BrushTable > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(SelectedBrushDevice.Device.Path);
                        sb.Append("/Table");
                        sb.Append(SelectedBrushDevice.BrushTable);
                        sb.Append(".bt");

                        if (SelectedBrushDevice.PIB.FileServices != null)
                        {
                            File file = SelectedBrushDevice.PIB.FileServices.GetFile(sb.ToString());

                            if (file != null)
                            {
                                FileInfo info = FileInfo.From(file);
                                if (info != null)
                                {
                                    // Loading is posted to the UI thread because LoadTable fills
                                    // gridData directly. A path that does not resolve to a File or
                                    // FileInfo leaves the grid empty without any message.
                                    this.BeginInvoke(new Handler<BrushDevice, FileInfo>(LoadTable), SelectedBrushDevice, info);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }

            // No data is passed on; TpuInitializeDataFinished ignores its argument apart from
            // handing it to the base.
            return null;
        }

        // ---------------------------------------------------------------------
        //   TpuInitializeDataFinished
        // ---------------------------------------------------------------------
        protected override void TpuInitializeDataFinished(object data)
        {
            try
            {
                base.TpuInitializeDataFinished(data);

                // Fills the range and idle-brush labels for the cell the cursor is already on. A
                // freshly loaded grid never raises a cursor-changed event by itself.
                if (gridData.Items.Rows > 0)
                {
                    gridData_OnCursorChanged(new Point(gridData.Column, gridData.Row));
                }

                base.EnableView(true);
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        // ---------------------------------------------------------------------
        //   TpuDeinitializeData
        // ---------------------------------------------------------------------
        protected override void TpuDeinitializeData()
        {
            try
            {
                base.TpuDeinitializeData();

                // A brush number left on the device is reset on the way out. SetBrush with 0 skips
                // hot editing and only writes BrushNumber = 0. SetBrush returns early when no
                // table is selected, so in that case the reset does nothing.
                if (SelectedBrushDevice != null && SelectedBrushDevice.BrushNumber > 0)
                {
                    base.QueueJob(SetBrush, 0);
                }

                PaintController.ActiveMechanicalUnit.ActiveApplicator.EnabledChanged -= ActiveApplicator_EnabledChanged;
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        // ---------------------------------------------------------------------
        //   TpuDeactivate
        // ---------------------------------------------------------------------
        protected override void TpuDeactivate()
        {
            try
            {
                // The menu handlers are detached first, so the simulated release below comes only
                // from this explicit call.
                base.TpuDeactivate();
                Menu.OnCommnadDown -= Menu_OnCommnadDown;
                Menu.OnCommnadUp -= Menu_OnCommnadUp;

                try
                {
                    //Execute ShortcutBar-menu job(s), this is neccessary when a TPU-popup interrupts the
                    //ongoing activation and causes intrecate events.
                    this.Menu_OnCommnadUp(this.Menu, this.Menu.GetItem("Test"));
                }
                catch (Exception err)
                {
                    Log.Exception(err);
                }
                m_nIdleBrush = 0; //IdleBrush = 0.
                // Clears the IdleBrush menu toggle to match the zeroed field, so the next
                // activation starts with no idle brush.
                MenuIdleBrushSelected = false;
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        // ---------------------------------------------------------------------
        //   ActiveApplicator_EnabledChanged
        // ---------------------------------------------------------------------
        private void ActiveApplicator_EnabledChanged(Applicator sender, bool value)
        {
            try
            {
                // The event can arrive on a non-UI thread. The handler re-posts itself to the UI
                // thread before it touches the menu.
                if (InvokeRequired)
                {
                    BeginInvoke(new Handler<Applicator, bool>(ActiveApplicator_EnabledChanged), sender, value);
                    return;
                }

                // The menu only reflects the applicator state. The "Appl" command toggles the
                // applicator in a job, and this event then updates the button.
                MenuEnableApplSelected = value;
            }
            catch (Exception exc)
            {
                Log.Exception(exc);
            }
        }

        // ---------------------------------------------------------------------
        //   LoadTable
        // ---------------------------------------------------------------------
        private void LoadTable(BrushDevice sender, FileInfo fileInfo)
        {
            try
            {
                // The table is always built for SelectedBrushDevice; sender is only passed on to
                // the overload that draws the grid.
                LoadTable(sender, new BrushTable(SelectedBrushDevice, fileInfo));
            }
            catch (Exception exc)
            {
                Log.Exception(exc);
            }
        }

        // ---------------------------------------------------------------------
        //   LoadTable
        // ---------------------------------------------------------------------
        private void LoadTable(BrushDevice sender, BrushTable value)
        {
            try
            {
                // Existing brush rows are cleared before the null checks, so a call with a null
                // sender or table still leaves a grid that has only its header.
                if (gridData.Items.Rows > gridData.RowsHeader)
                {
                    gridData.Items.Clear();
                }

                if (sender == null)
                {
                    return;
                }

                if (value == null)
                {
                    return;
                }

                // Rebuilds the header and column widths from the device's channel list, which also
                // clears the grid again. Brushes can then be laid out column by column against
                // these headers.
                SetChannelsInfo(sender.BrushChannelsInfo);

                SelectedBrushTable = value;

                BeginInvoke(new Handler<string>(SetWindowTitle), value.Name);

                // Each brush is drawn first; then every value's Tag is set to Normal. A cell
                // already drawn red or blue keeps that colour, while its data counts as unchanged
                // from then on.
                foreach (Brush brush in value)
                {
                    AddBrushToGrid(brush);

                    for (int i = 0; i < brush.Data.Length; i++)
                    {
                        if (brush.Data[i] != null)
                        {
                            brush.Data[i].Tag = BrushDataStatus.Normal;
                        }
                    }
                }

                // The trailing blank row has no BrushData in its cells. Entering a value there
                // makes SetSelectedGridItem create a new brush.
                gridData.Items.AddRow();

                // The cursor goes to the first data row and the first channel column, provided
                // they exist.
                int rowsHeader = gridData.RowsHeader;
                if (gridData.Items.Rows > rowsHeader)
                {
                    gridData.Row = rowsHeader;
                }

                int colsHeader = gridData.ColumnsHeader;
                if (gridData.Items.Columns > colsHeader)
                {
                    gridData.Column = colsHeader;
                }

                gridData.Invalidate();

                // Loading a table also makes it the device's current table, by its index.
                SelectedBrushDevice.BrushTable = SelectedBrushTable.Index;
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        #region GridData

        // ---------------------------------------------------------------------
        //   SetChannelInfo
        // ---------------------------------------------------------------------
        private void SetChannelsInfo(BrushChannelInfo[] lstBrushChannelInfo)
        {
            try
            {
                // SetSize gets one column per channel plus the numbering column 0 and a single
                // row, so only the header row exists after this call.
                gridData.Items.Clear();
                gridData.Items.SetSize(lstBrushChannelInfo.Length + 1, 1);

                gridData.Items[0, 0].Text = this.GetString("Hash");
                gridData.Items.GetColumnInfo(0).Width = 24;
                gridData.Items.GetColumnInfo(0).Alignment = TpuGrid.TpuGridColumnInfo.TextAlignment.Center;

                for (int i = 0; i < lstBrushChannelInfo.Length; i++)
                {
                    gridData.Items[i + 1, 0].Text = lstBrushChannelInfo[i].Name;
                    // The header cell's Tag holds the channel info. GetBrushChannelInfo reads it
                    // back for range checks, the range label and the numpad caption.
                    gridData.Items[i + 1, 0].Tag = lstBrushChannelInfo[i];
                    gridData.Items.GetColumnInfo(i + 1).Alignment = TpuGrid.TpuGridColumnInfo.TextAlignment.Center;
                }

                gridData.RowsHeader = 1;
                gridData.ColumnsHeader = 1;

                // The width left after column 0 is split evenly, and the integer remainder is
                // added to column 0. Example: grid width 320, column 0 width 24 and 5 channels
                // give 296 / 5 = 59 per channel, and column 0 becomes 24 + (320 - 24 - 295) = 25.
                // With no channels the division throws, the error is logged, and the grid is left
                // without widths.
                int nWidth = (gridData.Width - gridData.Items.GetColumnInfo(0).Width) / lstBrushChannelInfo.Length;
                for (int i = 0; i < lstBrushChannelInfo.Length; i++)
                {
                    gridData.Items.GetColumnInfo(i + 1).Width = nWidth;
                }
                gridData.Items.GetColumnInfo(0).Width += gridData.Width - gridData.Items.GetColumnInfo(0).Width - (nWidth * lstBrushChannelInfo.Length);

                gridData.Invalidate();
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        // ---------------------------------------------------------------------
        //   AddBrushToGrid
        // ---------------------------------------------------------------------
        private void AddBrushToGrid(Brush brush)
        {
            try
            {
                // The result of AddRow minus RowsHeader is used as the grid row. That row number
                // is also shown in column 0 and serves as the brush number for SetBrush.
                int nRow = gridData.Items.AddRow() - gridData.RowsHeader;

                AddBrushToGrid(brush, nRow);
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        // ---------------------------------------------------------------------
        //   AddBrushToGrid
        // ---------------------------------------------------------------------
        private void AddBrushToGrid(Brush brush, int row)
        {
            try
            {
                // A null brush leaves the row just added empty.
                if (brush == null)
                {
                    return;
                }

                // Column 0 is the '#' column. That cell's Tag holds the Brush for its row.
                gridData.Items[0, row].Text = row.ToString();
                // Column 0 shows the row number. Its Tag holds the Brush, which
                // SetSelectedGridItem reads back to edit that row.
                gridData.Items[0, row].Tag = brush;

                // Value i goes into grid column i + ColumnsHeader, so channel i lines up with
                // header column i + 1. A null entry leaves its cell untouched.
                for (int i = 0; i < brush.Data.Length; i++)
                {
                    if (brush.Data[i] != null)
                    {
                        // An existing Changed or OutOfRange mark is kept; only values that have no
                        // status yet get Normal.
                        if (brush.Data[i].Tag == null)
                        {
                            brush.Data[i].Tag = BrushDataStatus.Normal;
                        }

                        // The range check uses the header column i + 1. This matches the cell
                        // column because SetChannelsInfo sets ColumnsHeader to 1.
                        if (BrushChannelOutOfRange(i + 1, brush.Data[i].Value))
                        {
                            brush.Data[i].Tag = BrushDataStatus.OutOfRange;
                        }

                        // The cell's Tag holds the BrushData itself, so a later edit changes the
                        // brush object directly, not a copy of the text.
                        gridData.Items[i + gridData.ColumnsHeader, row].Text = DRAVEVIO.Robotics.Paint.Convert.Convert.ToString(brush.Data[i].Value);
                        gridData.Items[i + gridData.ColumnsHeader, row].Color = StatusToColor((BrushDataStatus)brush.Data[i].Tag);
                        gridData.Items[i + gridData.ColumnsHeader, row].Tag = brush.Data[i];
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        // ---------------------------------------------------------------------
        //   BrushChannelOutOfRange
        // ---------------------------------------------------------------------
        private bool BrushChannelOutOfRange(int index, double value)
        {
            try
            {
                // Returns false when the column has no channel info: without limits, no value
                // counts as out of range.
                BrushChannelInfo bci = GetBrushChannelInfo(index);

                if (bci == null)
                {
                    return false;
                }

                // The bounds are inclusive. With Min 0 and Max 500, a value of 500 is in range and
                // 500.5 is out.
                if (value < bci.Min || value > bci.Max)
                {
                    return true;
                }

                return false;
            }
            catch (Exception exc)
            {
                Log.Exception(exc);

                // A failing check counts as out of range, so the value shows red instead of
                // looking valid.
                return true;
            }
        }

        // ---------------------------------------------------------------------
        //   GetBrushChannelInfo
        // ---------------------------------------------------------------------
        private BrushChannelInfo GetBrushChannelInfo(int column)
        {
            // Column 0 (the numbering) and columns past the last channel return null. Callers use
            // this to do nothing on those columns.
            if (column > 0 && column < gridData.Items.Columns)
            {
                // RowsHeader - 1 is the last header row, which with RowsHeader 1 is row 0, where
                // SetChannelsInfo stores the channel infos.
                return gridData.Items[column, gridData.RowsHeader - 1].Tag as BrushChannelInfo;
            }

            return null;
        }

        // ---------------------------------------------------------------------
        //   GetSelectedGridItem
        // ---------------------------------------------------------------------
        private TpuGrid.TpuGridItem GetSelectedTpuGridItem()
        {
            // Always the cell under the grid cursor. Paste and numpad results both write to this
            // cell, not to the cell that was current when the popup opened.
            return gridData.Items[gridData.Column, gridData.Row];
        }

        #endregion

        #region TPU-events

        // ---------------------------------------------------------------------
        //   OnCursorChanged
        // ---------------------------------------------------------------------
        private void gridData_OnCursorChanged(Point cursor)
        {
            try
            {
                // A call from a non-UI thread is re-posted, so the labels are only written on the
                // UI thread.
                if (InvokeRequired)
                {
                    this.BeginInvoke(new TpuGrid.TpuGrid_OnCursorChanged(gridData_OnCursorChanged), cursor);
                    return;
                }

                // Cleared first, so on column 0 or an unknown column the left label ends up empty,
                // while the right label keeps its previous text.
                lblInfoLeft.Text = string.Empty;

                BrushChannelInfo bci = GetBrushChannelInfo(cursor.X);

                if (bci == null)
                {
                    return;
                }

                // Min and Max are cut down to whole numbers for display only; the range check
                // itself uses the full values.
                lblInfoLeft.Text = string.Format(this.GetString("Range"), (int)bci.Min, (int)bci.Max, bci.Unit);
                lblInfoRight.Text = string.Format(this.GetString("IdleBrush"), m_nIdleBrush);
                lblInfoLeft.TpuInvalidate();
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        // ---------------------------------------------------------------------
        //   OnCommand
        // ---------------------------------------------------------------------
        public override void OnTpuCommand(TpuShortcutBar.TpuShortcut sender)
        {
            try
            {
                base.OnTpuCommand(sender);

                // With no brush device none of the commands can work, so all of them are ignored.
                if (SelectedBrushDevice == null)
                {
                    return;
                }

                switch (sender.ID)
                {
                    case "Table.New":
                        try
                        {
                            // The Busy indicator stays up until the job shows a result message or
                            // a popup (which hides it), or hides it itself.
                            base.TpuShowWaitingMessage(enumIndicatorText.Busy);
                            // The command ID is passed on as the job's argument. It ends up as the
                            // AlphaPad's Tag, and TpuPopupFinished switches on that Tag.
                            base.QueueJob(NewTable, sender.ID);
                        }
                        catch (Exception exc)
                        {
                            Log.Exception(exc);
                        }
                        break;

                    case "Table.Open":
                        try
                        {
                            // The Tag set here lets TpuPopupFinished tell an Open selection from a
                            // Delete selection, since both use the same browser type.
                            TpuPopupBrowser popup = new TpuPopupBrowser(SelectedBrushDevice.PIB.FileServices, FilePath.GetFrom(SelectedBrushDevice.Device), string.Empty, this.GetString("OpenTable"));
                            popup.Tag = "Table.Open";
                            popup.AddFilter(new Filter("bt", m_iconBrushFiles));
                            
                            TpuShowPopup(popup);
                        }
                        catch (Exception exc)
                        {
                            Log.Exception(exc);
                        }
                        break;

                    case "Table.Apply":
                        try
                        {
                            base.TpuShowWaitingMessage(enumIndicatorText.Busy);
                            // The current table is captured when the job is queued. When it is
                            // null, Apply just hides the Busy message.
                            base.QueueJob(Apply, SelectedBrushTable);
                        }
                        catch (Exception exc)
                        {
                            Log.Exception(exc);
                        }
                        break;

                    case "Table.Save":
                        try
                        {
                            base.TpuShowWaitingMessage(enumIndicatorText.Busy);
                            base.QueueJob(Save, SelectedBrushTable);
                        }
                        catch (Exception exc)
                        {
                            Log.Exception(exc);
                        }
                        break;

                    case "Table.SaveAs":
                        try
                        {
                            base.TpuShowWaitingMessage(enumIndicatorText.Busy);
                            base.QueueJob(SaveAs, sender.ID);
                        }
                        catch (Exception exc)
                        {
                            Log.Exception(exc);
                        }
                        break;

                case "Table.Delete":
                        try
                        {
                            // Unlike Open, this browser is rooted at Device.Path directly. Its
                            // selection only leads to a confirmation popup, not an immediate
                            // delete.
                            TpuPopupBrowser popup = new TpuPopupBrowser(SelectedBrushDevice.PIB.FileServices, SelectedBrushDevice.Device.Path, string.Empty, this.GetString("DeleteTable"));
                            popup.Tag = "Table.Delete";
                            popup.AddFilter(new Filter("bt", m_iconBrushFiles));

                            TpuShowPopup(popup);
                        }
                        catch (Exception exc)
                        {
                            Log.Exception(exc);
                        }
                        break;

                    case "Edit.Copy":
                        try
                        {
                            TpuGrid.TpuGridItem gridItem = GetSelectedTpuGridItem();

                            if (gridItem != null && gridItem.Text != null)
                            {
                                // The cell's display text is copied, not the stored double value.
                                Clipboard.SetDataObject(gridItem.Text);
                            }
                        }
                        catch (Exception exc)
                        {
                            Log.Exception(exc);
                        }
                        break;

                    case "Edit.Paste":
                        try
                        {
                            IDataObject dataObject = Clipboard.GetDataObject();

                            // Pasted text goes through the same path as numpad input. Text that
                            // cannot be converted throws, and the error is logged with the cell
                            // unchanged.
                            if (dataObject.GetDataPresent(DataFormats.Text))
                            {
                                SetSelectedGridItem(DRAVEVIO.Robotics.Paint.Convert.Convert.ToDouble((string)dataObject.GetData(DataFormats.Text)));
                            }
                        }
                        catch (Exception exc)
                        {
                            Log.Exception(exc);
                        }
                        break;

                    case "Appl":
                        try
                        {
                            // The toggle runs as a job. The menu button follows later through
                            // ActiveApplicator_EnabledChanged, not here.
                            QueueJob(ActiveApplicatorEnable, null);
                        }
                        catch (Exception exc)
                        {
                            Log.Exception(exc);
                        }
                        break;

                    case "IdleBrush":
                        try
                        {
                            // Runs directly on the UI thread; only the SetBrush it triggers is
                            // queued.
                            IdleBrush();
                        }
                        catch (Exception exc)
                        {
                            Log.Exception(exc);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        // ---------------------------------------------------------------------
        //   SetSelectedGridItem
        // ---------------------------------------------------------------------
        private bool SetSelectedGridItem(double value)
        {
            // Grid columns are shifted by the header column to index brush.Data, while the grid
            // row is used as it is for the column-0 lookup.
            TpuGrid.TpuGridItem gridItem = GetSelectedTpuGridItem();
            if (gridItem != null)
            {
                // Get selected column from TpuGrid
                int column = gridData.Column - gridData.ColumnsHeader;
                // Get selected row from TpuGrid
                int row = gridData.Row;

                // Retrieve a reference to the Brush Data for the selected cell in TpuGrid
                BrushData bd = gridItem.Tag as BrushData;
                Brush brush;
                // A cell without BrushData (usually the trailing blank row) gets a new brush from
                // the table. Another blank row is appended, so there is always an empty row to add
                // the next brush.
                if (bd == null)
                {
                    // No brush data for this cell. Create a new brush for the brush table
                    brush = SelectedBrushTable.CreateNewBrush();
                    gridData.Items.AddRow();
                    if (brush != null)
                    {
                        bd = brush.Data[column];
                    }
                }
                else
                {
                    brush = gridData.Items[0, row].Tag as Brush;
                }
                
                try
                {
                    // Check if brush is valid
                    if (brush == null)
                    {
                        Log.Msg(Log.Severity.Error, "Failed to create new brush");
                        return false;
                    }
                    // Check if value has changed
                    if (bd.Value != value)
                    {
                        bd.Value = value;
                        bd.Tag = BrushDataStatus.Changed;
                    }

                    // Update brush data grid
                    brush.Data[column] = bd;    // Update brush data
                    gridItem.Tag = bd;          // Update TpuGridItem
                    gridData.Items[0, row].Tag = brush; // Update Brush
                    
                    // Finally update TpuGrid
                    AddBrushToGrid(brush, row);
                    gridData.Invalidate();
                    return true;
                }
                catch (Exception exc)
                {
                    Log.Exception(exc);
                }
            }
            return false;
        }

        // ---------------------------------------------------------------------
        //   ShowTpuPopupBrowser
        // ---------------------------------------------------------------------
        private void ShowTpuPopupBrowser()
        {
            try
            {
                // This browser gets no Tag. TpuPopupFinished matches neither Table.Open nor
                // Table.Delete for its selection, so choosing a file there has no effect.
                TpuPopupBrowser popup = new TpuPopupBrowser(SelectedBrushDevice.PIB.FileServices, SelectedBrushDevice.Device.Path, SelectedBrushDevice.Name);
                popup.AddFilter(new Filter("bt", m_iconBrushFiles));

                TpuShowPopup(popup);
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        // ---------------------------------------------------------------------
        //   ActiveApplicatorEnable
        // ---------------------------------------------------------------------
        private void ActiveApplicatorEnable(object user)
        {
            try
            {
                // Toggles the applicator based on its state at the moment the job runs.
                if (PaintController.ActiveMechanicalUnit.ActiveApplicator.Enabled)
                {
                    PaintController.ActiveMechanicalUnit.ActiveApplicator.Disable();
                }
                else
                {
                    PaintController.ActiveMechanicalUnit.ActiveApplicator.Enable();
                }
            }
            catch (Exception exc)
            {
                Log.Exception(exc);
            }
        }

        // ---------------------------------------------------------------------
        //   Menu_OnCommnadDown
        // ---------------------------------------------------------------------
        private void Menu_OnCommnadDown(TpuShortcutBar.TpuShortcutMenu sender, TpuShortcutBar.TpuShortcut value)
        {
            try
            {
                // Only the Test item has press-and-hold behaviour; every other item is handled by
                // OnTpuCommand.
                if (value.ID != "Test")
                {
                    return;
                }

                value.Selected = true;
                // The grid row is the 1-based brush number because the grid has one header row.
                // Holding Test on row 2 therefore hot-edits SelectedBrushTable[1] and sets
                // BrushNumber 2.
                base.QueueJob(SetBrush, gridData.Row);
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        // ---------------------------------------------------------------------
        //   Menu_OnCommnadUp
        // ---------------------------------------------------------------------
        private void Menu_OnCommnadUp(TpuShortcutBar.TpuShortcutMenu sender, TpuShortcutBar.TpuShortcut value)
        {
            try
            {
                if (value.ID != "Test")
                {
                    return;
                }

                // Releasing Test returns the device to the idle brush, or to brush 0 when none is
                // set.
                base.QueueJob(SetBrush, m_nIdleBrush);
                value.Selected = false;
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        // ---------------------------------------------------------------------
        //   OnEnter
        // ---------------------------------------------------------------------
        private void gridData_OnEnter()
        {
            try
            {
                TpuGrid.TpuGridItem gridItem = GetSelectedTpuGridItem();
                if (gridItem == null)
                {
                    return;
                }

                double value = 0;

                // Empty or unreadable cell text opens the numpad at 0 instead of failing.
                if (gridItem.Text != null && gridItem.Text.Length > 0)
                {
                    try
                    {
                        value = DRAVEVIO.Robotics.Paint.Convert.Convert.ToDouble(gridItem.Text);
                    }
                    catch
                    {
                        value = 0;
                    }
                }

                BrushChannelInfo bci = GetBrushChannelInfo(gridData.Column);
                // The numbering column and columns without channel info do not open the numpad.
                if (bci == null)
                {
                    return;
                }

                // The result is applied when the popup closes, in TpuPopupFinished.
                TpuShowPopup(TpuPopupNumPad.Instance.Set(value, bci.Name + ":", gridItem));
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        #endregion

        #region TPU-commands

        private void SaveAs(object obj)
        {
            try
            {
                // Save As needs a source table. Without one, only the Busy message from
                // OnTpuCommand is removed.
                if (SelectedBrushTable != null)
                {
                    string topText = string.Empty;

                    if (Menu != null)
                    {
                        topText = this.Menu.GetItem("Table.SaveAs").Text + " :";
                    }

                    // The popup has to be shown on the UI thread. The command ID goes along as the
                    // AlphaPad's Tag for TpuPopupFinished.
                    this.BeginInvoke(new Handler<string, string, object>(PopupEditString), topText, GenerateNewTableName(), obj);
                }
                else
                {
                    base.TpuHideMessage();
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        private void PopupEditString(string text, string value, object tag)
        {
            try
            {
                // Hides the Busy message that OnTpuCommand showed before queueing the job.
                TpuHideMessage();

                // A shared AlphaPad instance is reused, so its Text, Value and Tag are overwritten
                // on every use.
                TpuPopupAlphaPad popup = TpuPopupAlphaPad.Instance;

                popup.Text = text;
                popup.Value = value;
                popup.Tag = tag;
                // Symbols are turned off, leaving letters and digits, which is all the
                // "table<digits>" pattern checked later needs.
                popup.SetSymbolsEnabled = false;

                TpuShowPopup(popup);
            }
            catch (Exception exc)
            {
                Log.Exception(exc);
            }
        }

        private void NewTable(object obj)
        {
            try
            {
                string topText = string.Empty;

                if (this.Menu != null)
                {
                    topText = this.Menu.GetItem("Table.New").Text + " :";
                }

                this.BeginInvoke(new Handler<string, string, object>(PopupEditString), topText, GenerateNewTableName(), obj);
            }
            catch (Exception err)
            {
                Log.Exception(err);
            }
        }

        private string GenerateNewTableName()
        {
            try
            {
                // Suggests a name from the first free index; an unused index of 4 gives "Table4".
                return "Table" + SelectedBrushDevice.GetUnusedBrushIndex();
            }
            catch (Exception exc)
            {
                Log.Exception(exc);
            }

            // "?" fails the table-name pattern in TpuPopupFinished, so accepting it as given ends
            // in the InvalidTableName message.
            return "?";
        }

        // ---------------------------------------------------------------------
        //   Save
        // ---------------------------------------------------------------------
        private void Save(object obj)
        {
            try
            {
                // A null table (none loaded) falls through to hiding the Busy message.
                if (obj is BrushTable table)
                {
                    if (table.Save())
                    {
                        base.TpuShowMessage(string.Format(this.GetString("Saved"), table.Name), enumIndicatorType.IndAccept);
                        // Only after a successful save do blue Changed cells turn black;
                        // out-of-range marks stay.
                        this.BeginInvoke(new Handler(NormalizeGridChangedChannelStatus));
                    }
                    else
                    {
                        base.TpuShowMessage(string.Format(this.GetString("SavingFailed"), table.Name), enumIndicatorType.IndReject);
                    }
                }
                else
                {
                    base.TpuHideMessage();
                }
            }
            catch (Exception exc)
            {
                Log.Exception(exc);
            }
        }

        // ---------------------------------------------------------------------
        //   Apply
        // ---------------------------------------------------------------------
        private void Apply(object obj)
        {
            try
            {
                if (obj is BrushTable table)
                {
                    // Apply saves first and switches the device to the table only if the save
                    // succeeds. After a failed save the device keeps its previous table.
                    if (table.Save())
                    {
                        SelectedBrushDevice.BrushTable = table.Index;
                        base.TpuShowMessage(string.Format(this.GetString("AppliedSucessfully"), table.Name), enumIndicatorType.IndAccept);
                        this.BeginInvoke(new Handler(NormalizeGridChangedChannelStatus));
                    }
                    else
                    {
                        base.TpuShowMessage(string.Format(this.GetString("FailedToApply"), table.Name), enumIndicatorType.IndReject);
                    }
                }
                else
                {
                    base.TpuHideMessage();
                }
            }
            catch (Exception exc)
            {
                Log.Exception(exc);
            }
        }

        private void IdleBrush()
        {
            try
            {
                if (SelectedBrushTable == null)
                {
                    return;
                }

                // Works as a toggle: pressing while the item is selected clears the idle brush
                // back to 0.
                if (MenuIdleBrushSelected)
                {
                    m_nIdleBrush = 0;
                }
                else if (SelectedBrushTable.Count >= gridData.Row)
                {
                    m_nIdleBrush = gridData.Row;
                }
                else
                {
                    return;
                }

                // The new idle brush is sent to the device at once, not only on the next Test
                // release.
                base.QueueJob(SetBrush, m_nIdleBrush);

                if (gridData.Items.Rows > 0)
                {
                    // Refreshes the right label, which shows the new idle brush number.
                    gridData_OnCursorChanged(new Point(gridData.Column, gridData.Row));
                }

                MenuIdleBrushSelected = !MenuIdleBrushSelected;
            }
            catch (Exception exc)
            {
                Log.Exception(exc);
            }
        }

        #endregion

        #region Private properties

        private bool MenuIdleBrushSelected
        {
            get
            {
                try
                {
                    // Reads the toggle state of the "IdleBrush" menu item, which stands in for a
                    // separate bool field. If the lookup fails, the toggle counts as off.
                    return this.Menu.GetItem("IdleBrush").Selected;
                }
                catch (Exception exc)
                {
                    Log.Exception(exc);

                    return false;
                }
            }
            set
            {
                try
                {
                    this.Menu.GetItem("IdleBrush").Selected = value;
                    // The menu is invalidated so the new selection is redrawn right away.
                    this.Menu.Invalidate();
                }
                catch (Exception exc)
                {
                    Log.Exception(exc);
                }
            }
        }

        private bool MenuEnableApplSelected
        {
            get
            {
                try
                {
                    // Same pattern for the "Appl" item, which mirrors the applicator's enabled
                    // state.
                    return this.Menu.GetItem("Appl").Selected;
                }
                catch (Exception exc)
                {
                    Log.Exception(exc);

                    return false;
                }
            }
            set
            {
                try
                {
                    this.Menu.GetItem("Appl").Selected = value;
                    this.Menu.Invalidate();
                }
                catch (Exception exc)
                {
                    Log.Exception(exc);
                }
            }
        }

        #endregion

        #region Private functions

        private void SetBrush(object index)
        {
            try
            {
                if (SelectedBrushTable == null)
                {
                    return;
                }

                // The argument must be a boxed int; every caller in the window queues an int row
                // or brush number.
                int nIndex = (int)index;
                // 0 means no brush: nothing is hot-edited and only BrushNumber is written as 0. A
                // positive number n selects the table entry n - 1.
                if (nIndex > 0)
                {
                    Brush brush = SelectedBrushTable[nIndex - 1];
                    if (brush != null)
                    {
                        SelectedBrushDevice.HotEditBrush(brush);
                    }
                }
                // BrushNumber has its own try, so an error while writing it is logged on its own
                // without hiding the hot-edit result.
                try
                {
                    SelectedBrushDevice.BrushNumber = nIndex;
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }
            }
            catch (Exception err)
            {
                Log.Exception(err);
            }
        }

        protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
        {
            try
            {
                base.TpuPopupFinished(tpuPopup);

                TpuPopupNumPad popupNumPad = tpuPopup as TpuPopupNumPad;
                if (popupNumPad != null)
                {
                    // Cancelling the numpad leaves the cell unchanged.
                    if (popupNumPad.DialogResult == System.Windows.Forms.DialogResult.Cancel)
                    {
                        return;
                    }

                    SetSelectedGridItem(popupNumPad.Value);
                }

                TpuPopupAlphaPad popupAlphaPad = tpuPopup as TpuPopupAlphaPad;
                if (popupAlphaPad != null)
                {
                    string tag = popupAlphaPad.Tag as string;

                    switch (tag)
                    {
                        case "Table.New":
                            {
                                if (popupAlphaPad.DialogResult == System.Windows.Forms.DialogResult.Cancel)
                                {
                                    break;
                                }

                                // Case-insensitive and not anchored, so the first "table" followed
                                // by digits anywhere in the text counts. "Table12" gives 12,
                                // "myTABLE7x" gives 7, and "Paint" fails. A digit run too long for
                                // an int throws when parsed, and the error is logged by the outer
                                // catch.
                                Match match = Regex.Match(popupAlphaPad.Value, @"(?i)table(?<Index>\d+)");

                                int indexNew = 0;

                                if (match.Success)
                                {
                                    indexNew = System.Int32.Parse(match.Groups["Index"].Value);                                    

                                    // The create-and-load step is wrapped as an action so it can
                                    // run either at once or later, after confirmation. The
                                    // captured indexNew keeps the parsed number.
                                    System.Action handler = delegate()
                                    {
                                        BrushTable bt = SelectedBrushDevice.CreateNewBrushTable(indexNew);                                            
                                        LoadTable(SelectedBrushDevice, bt.FileInfo);
                                    };

                                    // An existing table with that index is replaced only if the
                                    // user answers Yes. The action travels with the message and is
                                    // run in the TpuPopupMessage branch below.
                                    if (SelectedBrushDevice.GetBrushTable(indexNew) != null)
                                    {
                                        base.TpuShowPopup(
                                            new TpuPopupMessage(
                                                string.Format(this.GetString("TableAlreadyExistsReplace"), indexNew),
                                                Buttons.Yes | Buttons.No,
                                                Buttons.No,
                                                handler));
                                        break;
                                    }
                                    else
                                    {
                                        handler();
                                    }
                                }
                                else
                                {
                                    base.TpuShowMessage(string.Format(this.GetString("InvalidTableName"), popupAlphaPad.Value), enumIndicatorType.IndReject);
                                }
                            }
                            break;

                        case "Table.SaveAs":
                            {
                                if (popupAlphaPad.DialogResult == System.Windows.Forms.DialogResult.Cancel)
                                {
                                    break;
                                }

                                // As for "Table.New", a name without "table<digits>" is
                                // rejected, and an existing table is replaced only on Yes.
                                Match match = Regex.Match(popupAlphaPad.Value, @"(?i)table(?<Index>\d+)");

                                int indexNew = 0;

                                if (match.Success)
                                {
                                    indexNew = System.Int32.Parse(match.Groups["Index"].Value);
                                }
                                else
                                {
                                    base.TpuShowMessage(string.Format(this.GetString("InvalidTableName"), popupAlphaPad.Value), enumIndicatorType.IndReject);
                                    break;
                                }

                                System.Action handler = delegate()
                                {
                                    // Unlike New, the current table is passed as the second
                                    // argument. The table created from it is then loaded in place
                                    // of the current one.
                                    BrushTable brushTable = SelectedBrushDevice.CreateNewBrushTable(indexNew, SelectedBrushTable);
                                    LoadTable(SelectedBrushDevice, brushTable.FileInfo);
                                };

                                if (SelectedBrushDevice.GetBrushTable(indexNew) != null)
                                {
                                    base.TpuShowPopup(new TpuPopupMessage(string.Format(this.GetString("TableAlreadyExistsReplace"), indexNew), Buttons.Yes | Buttons.No, Buttons.No, handler));
                                    break;
                                }
                                handler();
                            }
                            break;
                    }
                    // An AlphaPad result is fully handled here and never reaches the message or
                    // browser branches.
                    return;
                }

                TpuPopupMessage popupMessage = tpuPopup as TpuPopupMessage;
                if (popupMessage != null)
                {
                    // Messages that carry an action are the replace confirmations from New and
                    // Save As. Only Yes runs the action; every other answer drops it.
                    System.Action handler = popupMessage.Tag as System.Action;
                    if (handler != null)
                    {
                        if (popupMessage.Result == Buttons.Yes)
                        {
                            handler();
                        }
                        return;
                    }

                    // A FileInfo tag marks the delete confirmation. A message with no tag is the
                    // save-changes prompt from TpuCanCloseWindow.
                    FileInfo info = popupMessage.Tag as FileInfo;
                    switch (popupMessage.Result)
                    {
                        case DRAVEVIO.Robotics.Paint.Buttons.Yes:
                            if (info != null)
                            {
                                QueueJob(Delete, info);
                                // Queued after the delete, so the check runs against the device as
                                // the delete left it and drops the current table if its file was
                                // the one deleted.
                                QueueJob(VerifyIfSelectedBrushTableStillExists, null);
                            }
                            else
                            {
                                base.TpuShowWaitingMessage(enumIndicatorText.Busy);
                                // Yes on the save prompt saves the current table and then queues
                                // closing the window.
                                QueueJob(Save, SelectedBrushTable);
                                QueueJob(_TpuFinishWindow, null);
                            }
                            break;

                        case DRAVEVIO.Robotics.Paint.Buttons.No:
                            // No on the save prompt closes without saving. No on a delete
                            // confirmation does nothing.
                            if (info == null)
                            {
                                QueueJob(_TpuFinishWindow, null);
                            }
                            break;

                        case DRAVEVIO.Robotics.Paint.Buttons.Cancel:
                            break;
                    }
                    return;
                }

                TpuPopupBrowser popupBrowser = tpuPopup as TpuPopupBrowser;
                if (popupBrowser != null)
                {
                    // A null selection means the browser was closed without choosing, and nothing
                    // happens.
                    if (popupBrowser.Selection != null)
                    {
                        string tag = popupBrowser.Tag as string;
                        switch (tag)
                        {
                            case "Table.Open":
                                m_Selection = popupBrowser.Selection;
                                LoadTable(SelectedBrushDevice, m_Selection);
                                break;

                            case "Table.Delete":
                                // The chosen FileInfo is passed to the confirmation message and
                                // comes back in the FileInfo branch above when the user answers.
                                this.TpuShowPopup(new TpuPopupMessage(string.Format(this.GetString("AreYouSureYouWantToDelete"), popupBrowser.Selection.Name), Buttons.Yes | Buttons.No, Buttons.No, popupBrowser.Selection));
                                break;
                        }
                    }
                    return;
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        private void VerifyIfSelectedBrushTableStillExists(object obj)
        {
            try
            {
                // When the current table's file has been removed, the title, grid and labels are
                // cleared, the device's table index is reset to 0, and the table is dropped.
                if (!SelectedBrushDevice.PIB.FileServices.FileExists(SelectedBrushTable.FileInfo.FullPath))
                {
                    this.BeginInvoke(new Handler(ClearInfo));
                    if (SelectedBrushDevice != null)
                    {
                        SelectedBrushDevice.BrushTable = 0;
                    }
                    SelectedBrushTable = null;
                }
            }
            catch (Exception exc)
            {
                Log.Exception(exc);
            }
        }

        private void Delete(object obj)
        {
            try
            {
                FileInfo info = obj as FileInfo;
                if (info == null)
                {
                    return;
                }

                // Directories and files go through different services. Only failure is reported; a
                // successful delete shows no message.
                if (info.IsDirectory)
                {
                    if (!SelectedBrushDevice.PIB.FileServices.DeleteDirectory(info.FullPath))
                    {
                        base.TpuShowMessage(string.Format(this.GetString("DeleteFailed"), info.Name), enumIndicatorType.IndReject);
                    }
                }
                else
                {
                    if (!SelectedBrushDevice.PIB.FileServices.DeleteFile(info.FullPath))
                    {
                        base.TpuShowMessage(string.Format(this.GetString("DeleteFailed"), info.Name), enumIndicatorType.IndReject);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        private void _TpuFinishWindow(object obj)
        {
            // Runs as a queued job, so the window closes only after the jobs queued before it
            // (such as Save). The close itself is posted to the UI thread.
            this.BeginInvoke(new Handler(base.TpuFinishWindow));
        }

        private void SetGridItemColor(int column, int row, BrushDataStatus status)
        {
            try
            {
                gridData.Items[column, row].Color = StatusToColor(status);
                // Only the one cell is invalidated, not the whole grid.
                gridData.InvalidateCell(column, row);
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        private Color StatusToColor(BrushDataStatus status)
        {
            switch (status)
            {
                case BrushDataStatus.Normal: return Color.Black;
                case BrushDataStatus.Changed: return Color.Blue;
                case BrushDataStatus.OutOfRange: return Color.Red;
                // Any value outside the three statuses shows grey.
                default: return Color.Gray;
            }
        }

        private void NormalizeGridChangedChannelStatus()
        {
            try
            {
                if (SelectedBrushTable == null)
                {
                    return;
                }

                BrushData bd = null;
                int nRow = 0;

                // The brush's position in the table plus RowsHeader gives its grid row, and the
                // data index plus ColumnsHeader gives its column. nRow is counted for null brushes
                // too, so later rows stay aligned.
                foreach (Brush brush in SelectedBrushTable)
                {
                    if (brush != null)
                    {
                        for (int nCol = 0; nCol < brush.Data.Length; nCol++)
                        {
                            bd = brush.Data[nCol];
                            // Only Changed values are reset. OutOfRange values keep their red
                            // colour after a save.
                            if (bd != null && (BrushDataStatus)bd.Tag == BrushDataStatus.Changed)
                            {
                                bd.Tag = BrushDataStatus.Normal;
                                this.Invoke(new Handler<int, int, BrushDataStatus>(SetGridItemColor), nCol + gridData.ColumnsHeader, nRow + gridData.RowsHeader, BrushDataStatus.Normal);
                            }
                        }
                    }
                    nRow++;
                }
            }
            catch (Exception exc)
            {
                Log.Exception(exc);
            }
        }

        private void ClearInfo()
        {
            try
            {
                this.SetWindowTitle(string.Empty);
                // Clears the whole grid including the header row, so no channel columns remain
                // until a table is loaded again.
                this.gridData.Items.Clear();
                this.lblInfoLeft.Text = string.Empty;
                this.lblInfoRight.Text = string.Empty;
            }
            catch (Exception exc)
            {
                Log.Exception(exc);
            }
        }

        #endregion

        public override bool TpuCanCloseWindow()
        {
            try
            {
                // A modified table keeps the window open and asks Yes/No/Cancel, with Yes as the
                // default. The answer is handled in TpuPopupFinished, which may save and then
                // close the window.
                if (SelectedBrushTable != null && SelectedBrushTable.Modified)
                {
                    TpuShowPopup(new TpuPopupMessage(this.GetString("BrushesModifiedSaveChanges"), Buttons.Cancel | Buttons.No | Buttons.Yes, Buttons.Yes));
                    return false;
                }
            }
            catch (Exception exc)
            {
                Log.Exception(exc);
            }

            return base.TpuCanCloseWindow();
        }
        
        #endregion
    }
}
