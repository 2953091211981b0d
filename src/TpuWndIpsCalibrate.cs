/*
 * Lets the operator pick an IPS device, see its calibrations and act on the one in the current
 * grid row, while showing that calibration's progress. TpuInitializeData gathers each device once
 * from the calibrations of every calibrator on the main node and fills the device list box. Moving
 * the list cursor rebuilds the grid with one row per calibration of that device. Moving the grid
 * cursor picks the calibration whose progress drives the progress bar and the Calibrate shortcut.
 * The static Calibration.OnProgress event is subscribed in TpuActivate and removed in
 * TpuDeactivate, and the UI work it triggers is queued onto the UI thread with BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Base;
using DRAVEVIO.Robotics.Paint.TPU.Screens.RobotBase;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.IPS
{
  public class TpuWndIpsCalibrate : TpuWindowBasePaint
  {
    /// <summary>
    /// Device chosen in the list box; progress events for any other device are ignored.
    /// </summary>
    private ici.ips.Device _ipsDevice;
    /// <summary>
    /// Calibration under the grid cursor; null when the cursor is on the header row or a cell
    /// without a calibration tag.
    /// </summary>
    private ici.ips.Calibration _calibration;
    /// <summary>
    /// Distinct devices from TpuInitializeData; this list is also the choice set of the device
    /// popup.
    /// </summary>
    private readonly List<ici.ips.Device> _ipsDevices = new List<ici.ips.Device>();
    private System.ComponentModel.IContainer components;
    private TpuRectangle tpuRectangle;
    private TpuGrid gridData;
    private TpuListBox lbDevices;
    private TpuLabel lblDevice;
    private TpuProgressBar tpuProgressBar;

    /// <summary> 
    /// Standardkonstruktor
    /// </summary>
    public TpuWndIpsCalibrate()
    {
      InitializeComponent();
      if (Controller != null)
        AddAccessibilityHandler(new AccessibilityControllerMode(Controller, ControllerMode.Normal));
    }

    protected override void TpuActivate()
    {
      base.TpuActivate();
      try
      {
        // Subscribes to a static event, so it must be matched by the unsubscribe in TpuDeactivate;
        // otherwise the event keeps this window reachable and keeps calling it.
        ici.ips.Calibration.OnProgress += Calibration_OnProgress;

        // Resets the grid to a single column whose only row is the header; AddCalibration appends
        // the data rows below it.
        this.gridData.Items.Clear();
        this.gridData.Items.SetSize(1, 1);
        this.gridData.RowsHeader = 1;
        this.gridData.Items[0, 0].Text = GetString("Type");
        this.gridData.Items.GetColumnInfo(0).Width = this.gridData.Width;
        this.gridData.Items.GetColumnInfo(0).Alignment = TpuGrid.TpuGridColumnInfo.TextAlignment.Left;
        gridData.TpuInvalidate();

        TpuFocusFirst();
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    public delegate void GuiDelegate();

    private void Calibration_OnProgress(ici.ips.Calibration sender)
    {

      // Acts only on events for the selected device, matching names without regard to case
      // ("Pump1" matches "PUMP1"), and ignores the Unknown state; the UI changes are queued with
      // BeginInvoke.
      if (sender != null && sender.Device != null && _ipsDevice != null &&
          sender.Device.Name.Equals(_ipsDevice.Name, StringComparison.OrdinalIgnoreCase) &&
          sender.State != ici.ips.CalibrationState.Unknown)
      {
        GuiDelegate progressAction = delegate
        {
          // The bar is shown only while Busy; the property is written only when it actually
          // changes.
          if (tpuProgressBar.Visible != (sender.State == ici.ips.CalibrationState.Busy))
            tpuProgressBar.Visible = sender.State == ici.ips.CalibrationState.Busy;

          // The cast drops any fractional part of the percentage.
          tpuProgressBar.Value = (int)sender.PercentDone;
          // Calibrate stays disabled while Busy; gridData_OnEnter checks this flag before opening
          // the calibration-data window.
          SetShortcutEnabled(!(sender.State == ici.ips.CalibrationState.Busy), "Calibrate");
        };

        BeginInvoke(progressAction);
      }
    }

    protected override object TpuInitializeData()
    {
      try
      {
          base.TpuInitializeData();
          // The view stays disabled until TpuInitializeDataFinished enables it again; clearing the
          // list keeps a repeated initialisation from duplicating devices.
          this.EnableView(false);
          _ipsDevices.Clear();
        foreach (ici.ips.Calibrator calibrator in PIB.IPS.Calibrators)
        {
          foreach (ici.ips.Calibration calibration in calibrator.GetCalibrations(PIB.IPS.MainNode))
          {
            // A device can show up under several calibrators; Contains lets each one be added only
            // once.
            if (!_ipsDevices.Contains(calibration.Device))
            {
              _ipsDevices.Add(calibration.Device);
              // The list box item is added through BeginInvoke, so it is created on the UI thread.
              BeginInvoke(new AddDeviceEventHandler(AddDevice), calibration.Device);
            }
          }
        }
      }
      catch (Exception x)
      {
        Log.Exception(x);
      }
      return null;
    }

    protected override void TpuInitializeDataFinished(object data)
    {
      try
      {
        base.TpuInitializeDataFinished(data);
        this.lbDevices.TpuInvalidate();

        // When devices exist, the cursor handler runs for the current list position so the grid is
        // filled for that device.
        if (this.lbDevices.Items.Count > 0)
        {
          lbDevices_OnCursorChanged(this.lbDevices.Cursor);
        }
        this.EnableView(true);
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

        // Clearing the list box lets the next initialisation refill it, while _ipsDevices is
        // cleared only in TpuInitializeData.
        ici.ips.Calibration.OnProgress -= Calibration_OnProgress;
        lbDevices.Items.Clear();
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    private void gridData_OnCursorChanged(Point cursor)
    {
      try
      {
        // X is the column and Y is the row; a cursor outside the grid is ignored.
        if ((cursor.X < 0) || (cursor.X > gridData.Items.Columns - 1))
          return;
        if ((cursor.Y < 0) || (cursor.Y > gridData.Items.Rows - 1))
          return;
        var item = this.gridData.Items[cursor.X, cursor.Y];

        if (item == null)
          return;
        // Overwritten even when the cell holds no calibration, so a header cell sets this to null
        // and falls into the reset branch.
        _calibration = item.Tag as ici.ips.Calibration;
        if (_calibration != null && _calibration.Device != null && _ipsDevice != null &&
            _calibration.Device.Name.Equals(_ipsDevice.Name, StringComparison.OrdinalIgnoreCase))
        {
          // Reuses the progress handler to show the current state of the newly selected
          // calibration at once.
          Calibration_OnProgress(_calibration);
        }
        else
        {
          // No calibration for the selected device: hides and zeroes the bar and enables
          // Calibrate.
          var action = new GuiDelegate(delegate
          {
            if (tpuProgressBar.Visible)
            {
              tpuProgressBar.Visible = false;
              tpuProgressBar.Value = 0;
            }
            SetShortcutEnabled(true, "Calibrate");
          });

          BeginInvoke(action);
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    private void SetShortcutEnabled(bool value, string tpuShortcutName)
    {
      // The shortcut is looked up by name; a missing shortcut is silently skipped.
      var shortcut = Menu.GetItem(tpuShortcutName);
      if (shortcut != null)
        shortcut.Enabled = value;
    }

    private void AddDevice(ici.ips.Device ipsdevice)
    {
      try
      {
        if (InvokeRequired)
        {
          BeginInvoke(new AddDeviceEventHandler(AddDevice), ipsdevice);
          return;
        }
        // The item shows the device name and carries the device in Tag, which GetDevice and the
        // popup matching read back.
        this.lbDevices.Items.Add(new TpuListBox.TpuListBoxItem(ipsdevice.Name, ipsdevice));
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    private void lbDevices_OnCursorChanged(int cursor)
    {
      try
      {
        if (InvokeRequired)
        {
          BeginInvoke(new TpuListBox.TpuListBox_OnCursorChanged(lbDevices_OnCursorChanged), cursor);
          return;
        }

        if (lbDevices == null)
          return;
        // Guards against a cursor at or past the item count; a negative cursor is not checked
        // here.
        if (lbDevices.Items.Count <= cursor)
          return;

        var device = this.lbDevices.Items[cursor].Tag as ici.ips.Device;

        {
          var action = new GuiDelegate(() =>
          {
            // Moves the grid cursor to the first data cell: with the designer values
            // (ColumnsHeader 0, RowsHeader 1) this is column 0, row 1.
            gridData_OnCursorChanged(new Point(gridData.ColumnsHeader, gridData.RowsHeader));
          });
          BeginInvoke(action);
        }

        if (device == null)
          return;

        _ipsDevice = device;
        if (_ipsDevice != null)
        {
          {
            var action = new Handler(
              () =>
              {
                // Keeps only the header row; because it is queued before the AddCalibration calls
                // below, BeginInvoke order removes the old rows before the new ones are added.
                this.gridData.Items.TruncRows(1);
              });
            BeginInvoke(action);
          }
          // The calibrations are read on the current thread, and each row is added through a
          // queued call.
          var calibrations = ici.ips.Calibration.GetCalibrations(device);
          foreach (var calibration in calibrations)
          {
            BeginInvoke(new AddCalibrationEventHandler(AddCalibration), calibration);
          }
        }

        gridData.TpuInvalidate();
        lbDevices.TpuInvalidate();

        {
          // Runs the progress handler off the UI thread, and that handler queues its own UI work;
          // the try/catch matters because an unhandled exception on a thread-pool thread ends the
          // process.
          var dispatchAction = new WaitCallback(x =>
            {
              try
              {
                Calibration_OnProgress(_calibration);
              }
              catch (Exception ex)
              {
                Log.Exception(ex);
              }
            });
          ThreadPool.QueueUserWorkItem(dispatchAction);
        }

        // Selects the first data row when the grid holds more rows than the header.
        if (gridData.Items.Rows > gridData.RowsHeader)
        {
          gridData.Row = gridData.RowsHeader;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    private delegate void AddCalibrationEventHandler(ici.ips.Calibration calibration);
    private void AddCalibration(ici.ips.Calibration calibration)
    {
      try
      {
        if (InvokeRequired)
        {
          BeginInvoke(new AddCalibrationEventHandler(AddCalibration), calibration);
          return;
        }
        // The return value of AddRow is treated as the new row count, so with only the header
        // present it returns 2 and the row index is 1.
        int row = gridData.Items.AddRow() - 1;
        // Tag carries the calibration that the cursor, Enter and command handlers read back, while
        // the cell shows the calibrator's name.
        this.gridData.Items[0, row].Tag = calibration;
        this.gridData.Items[0, row].Text = calibration.Calibrator.Name;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    private void gridData_OnEnter()
    {
      try
      {
        if (InvokeRequired)
        {
          BeginInvoke(new TpuGrid.TpuGrid_OnEnter(gridData_OnEnter));
          return;
        }

        // The header row has no calibration tag, so Enter on it does nothing.
        var gridItem = gridData.Items[0, gridData.Row];
        if (gridItem == null)
          return;
        var calibration = gridItem.Tag as ici.ips.Calibration;
        if (calibration == null)
          return;
        // Opens the data window only while Calibrate is enabled, that is, while no Busy progress
        // is shown for the selection.
        if (Menu.GetItem("Calibrate").Enabled)
          TpuShowWindowAsInternal(new TpuWndSetCalibrationData(_ipsDevice, calibration));
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    private delegate void AddDeviceEventHandler(ici.ips.Device device);

    private ici.ips.Calibration GetSelectedCalibration()
    {
      try
      {
        // Returns null for a row past the end or a cell without a tag.
        if (gridData.Row > gridData.Items.Rows - 1)
          return null;

        if (gridData.Items[0, gridData.Row].Tag == null)
          return null;

        return gridData.Items[0, gridData.Row].Tag as ici.ips.Calibration;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        return null;
      }
    }


    public override void OnTpuCommand(TpuShortcutBar.TpuShortcut sender)
    {
      try
      {
        base.OnTpuCommand(sender);
        // Every command acts on the calibration in the current grid row; the header row or an
        // untagged row ends the handler after the base call.
        var item = this.gridData.Items[0, this.gridData.Row];
        if (item == null)
          return;
        var calibration = item.Tag as ici.ips.Calibration;
        if (calibration == null)
          return;
        switch (sender.ID)
        {
          case "Calibrate":
            try
            {
              // Goes through the Enter handler, so Calibrate obeys the same enabled check.
              gridData_OnEnter();
            }
            catch (Exception ex)
            {
              Log.Exception(ex);
            }
            break;

          case "Abort":
            try
            {
              calibration.Cancel();
            }
            catch (Exception ex)
            {
              Log.Exception(ex);
            }
            break;

          case "Report":
            try
            {
              Report(calibration);
            }
            catch (Exception ex)
            {
              Log.Exception(ex);
            }
            break;

          case "Chart":
            try
            {
              // Opens the chart window for the selected device and the selected calibration.
              var chart = new TpuWndIpsCalibrateChart(_ipsDevice, calibration);
              base.TpuShowWindowAsInternal(chart);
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

    private void Report(ici.ips.Calibration calibration)
    {
      // Builds a report window for the calibration with an OK button and an icon loaded from
      // ResourceFolder, and sets SetDismissable(false) before showing it.
      var report = new TpuWndCalibrationReport("", "",
                                               Buttons.Ok, new Bitmap(ResourceFolder + "IpsCalibrate32.gif"),
                                               calibration);

      report.BackColor = Color.WhiteSmoke;
      report.SetDismissable(false);
      base.TpuShowWindowAsInternal(report);
    }

    private void lbDevices_OnEnter(TpuListBox sender, int value)
    {
      try
      {
        // The popup lists every collected device and preselects the device now chosen in the list
        // box.
        TpuPopupSelect tpuPopup = new TpuPopupSelect(GetString("Device") + ":", _ipsDevices);
        var device = GetDevice();
        tpuPopup.Selection = device;
        base.TpuShowPopup(tpuPopup);
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    private ici.ips.Device GetDevice()
    {
      if (lbDevices == null)
        return null;

      // Returns null when nothing is selected or the selected item does not carry a device.
      TpuListBox.TpuListBoxItem item = lbDevices.SelectedItem;
      if (item == null)
        return null;

      ici.ips.Device device = item.Tag as ici.ips.Device;
      
      if (device == null)
      {
        return null;
      }
      return device;
    }

    protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
    {
      try
      {
        base.TpuPopupFinished(tpuPopup);
        if (tpuPopup is TpuPopupSelect)
        {
          switch (tpuPopup.DialogResult)
          {
            case DialogResult.OK:
              // On OK, the list cursor moves to the item whose Tag equals the chosen device; when
              // nothing matches, the cursor stays where it is.
              for (int i = 0; i < lbDevices.Items.Count; i++)
              {
                if (lbDevices.Items[i].Tag.Equals(((TpuPopupSelect)tpuPopup).Selection))
                {
                  lbDevices.Cursor = i;
                  break;
                }
              }
              break;

            case DialogResult.Cancel:
              break;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    /// <summary> 
    /// Rensa alla använda resurser.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // The designer container is disposed only on an explicit dispose, not during finalisation.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }


    #region Component Designer generated code
    /// <summary> 
    /// Behövlig metod för designerstöd. 
    /// Ändra inte innehållet i denna metod med kodredigeraren.
    /// </summary>
    private void InitializeComponent()
    {
      this.tpuRectangle = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuRectangle();
      this.tpuProgressBar = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuProgressBar();
      this.gridData = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid();
      this.lbDevices = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListBox();
      this.lblDevice = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
      this.SuspendLayout();
      // 
      // tpuRectangle
      // 
      this.tpuRectangle.Color = System.Drawing.Color.Black;
      this.tpuRectangle.DoubleBuffered = true;
      this.tpuRectangle.Location = new System.Drawing.Point(4, 4);
      this.tpuRectangle.Name = "tpuRectangle";
      this.tpuRectangle.Size = new System.Drawing.Size(312, 37);
      this.tpuRectangle.Style = DRAVEVIO.Robotics.Paint.TPU.Controls.RectangleStyle.Border;
      this.tpuRectangle.TabIndex = 0;
      this.tpuRectangle.Transparent = true;
      // 
      // gridData
      // 
      this.gridData.BackColor = System.Drawing.Color.White;
      this.gridData.Background = System.Drawing.Color.White;
      this.gridData.Column = 0;
      this.gridData.ColumnsHeader = 0;
      this.gridData.DoubleBuffered = true;
      this.gridData.Location = new System.Drawing.Point(4, 46);
      this.gridData.Name = "gridData";
      this.gridData.Row = 0;
      this.gridData.RowsHeader = 1;
      this.gridData.Size = new System.Drawing.Size(312, 122);
      this.gridData.TabIndex = 3;
      this.gridData.Transparent = true;
      this.gridData.WholeLineSelection = true;
      this.gridData.OnCursorChanged += new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid.TpuGrid_OnCursorChanged(this.gridData_OnCursorChanged);
      this.gridData.OnEnter += new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid.TpuGrid_OnEnter(this.gridData_OnEnter);
      // 
      // lbDevices
      // 
      this.lbDevices.BackColor = System.Drawing.Color.White;
      this.lbDevices.DoubleBuffered = true;
      this.lbDevices.Location = new System.Drawing.Point(66, 12);
      this.lbDevices.Name = "lbDevices";
      this.lbDevices.Size = new System.Drawing.Size(242, 20);
      this.lbDevices.TabIndex = 2;
      this.lbDevices.OnCursorChanged += new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListBox.TpuListBox_OnCursorChanged(this.lbDevices_OnCursorChanged);
      this.lbDevices.OnEnter += new DRAVEVIO.Robotics.Paint.TPU.EventHandler<DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListBox, int>(this.lbDevices_OnEnter);
      // 
      // lblDevice
      // 
      this.lblDevice.BackColor = System.Drawing.Color.White;
      this.lblDevice.Location = new System.Drawing.Point(8, 12);
      this.lblDevice.Name = "lblDevice";
      this.lblDevice.Size = new System.Drawing.Size(54, 20);
      this.lblDevice.TabIndex = 4;
      this.lblDevice.Text = "Device";
      this.lblDevice.Transparent = false;
      // 
      // tpuProgressBar
      // 
      this.tpuProgressBar.DoubleBuffered = true;
      this.tpuProgressBar.Location = new System.Drawing.Point(0, 168);
      this.tpuProgressBar.Name = "tpuProgressBar";
      this.tpuProgressBar.Size = new System.Drawing.Size(320, 24);
      this.tpuProgressBar.TabIndex = 5;
      this.tpuProgressBar.Visible = false;
      this.tpuProgressBar.Value = 0;
      // 
      // TpuWndIpsCalibrate
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.lblDevice);
      this.Controls.Add(this.lbDevices);
      this.Controls.Add(this.gridData);
      this.Controls.Add(this.tpuRectangle);
      this.Controls.Add(this.tpuProgressBar);
      this.Name = "TpuWndIpsCalibrate";
      this.Size = new System.Drawing.Size(320, 192);
      this.ResumeLayout(false);

    }
    #endregion
  }
}
