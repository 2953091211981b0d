/*
 * Lets the operator review and edit the numeric arguments of a calibration for a device, then
 * start it. TpuActivate shows the device and calibrator names and builds a three-column header
 * (parameter, value, unit). TpuInitializeData then posts AddArguments to the UI thread, which
 * caches the arguments in _calibArgs and adds one row for each. Entering a row opens a numeric
 * pad, and its result comes back through TpuPopupFinished into Validate. Validate writes the new
 * value into the cached argument and colours the cell by range. The Start command asks for
 * confirmation, and a Yes hands the cached values, in row order, to Calibration.Start on a
 * thread-pool thread and closes the window.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Collections;
using DRAVEVIO.Robotics.Paint.Convert;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Properties;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using static DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Base;
using ici.ips;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.IPS
{
    public class TpuWndSetCalibrationData : TpuWindowBasePaint
    {
		/// <summary>
		/// ColorChanged marks a cell edited in Validate, and ColorError marks one whose value lies
		/// outside its argument's range.
		/// </summary>
		Color ColorNormal = Color.Black;
		Color ColorChanged = Color.Blue;
		Color ColorReadOnly = Color.DarkGray;
		Color ColorError = Color.Red;

		public TpuWndSetCalibrationData(Device device, Calibration calibration)
		{
			InitializeComponent();
			_device = device;
			_calibration = calibration;
		}

        #region "TpuWindowBase Member Overrides"

        protected override void TpuActivate()
        {
            try
            {
                base.TpuActivate();

                lblDevice.Text = _device.Name;
                lblDevice.TpuInvalidate();

                lblType.Text = _calibration.Calibrator.Name;
                lblType.TpuInvalidate();

                // The three widths set below, 140 + 120 + 60 = 320, exactly fill the 320-pixel
                // grid; row 0 is the header.
                gridData.Items.SetSize(3, 1);

                gridData.RowsHeader = 1;
                gridData.Items[0, 0].Text = GetString("Parameter");
                gridData.Items[1, 0].Text = GetString("Value");
                gridData.Items[2, 0].Text = GetString("Unit");

                gridData.Items.GetColumnInfo(0).Width = 140;
                gridData.Items.GetColumnInfo(1).Width = 120;
                gridData.Items.GetColumnInfo(2).Width = 60;

                gridData.Items.GetColumnInfo(0).Alignment = TpuGridColumnInfo.TextAlignment.Left;
                gridData.Items.GetColumnInfo(1).Alignment = TpuGridColumnInfo.TextAlignment.Right;
                gridData.Items.GetColumnInfo(2).Alignment = TpuGridColumnInfo.TextAlignment.Left;
                gridData.Items.TruncRows(1);

                gridData.TpuInvalidate();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        private delegate void AddParametersEventHandler(Calibration calibration);

        protected override object TpuInitializeData()
        {
            try
            {
                base.TpuInitializeData();

                // Posted with BeginInvoke so the rows are built on the UI thread after this method
                // has returned null.
                BeginInvoke(new AddParametersEventHandler(AddArguments), _calibration);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return null;
        }

        private void AddArguments(Calibration calibration)
        {
            try
            {
                gridData.Items.TruncRows(1);
                
                // The array is kept because gridData_OnEnter, Validate and the Start path all
                // index it by data row, in the order added here.
                _calibArgs = calibration.GetArguments();
				var row = 0;
                foreach (CalibrationArgument calibArg in _calibArgs)
                {
                    row = gridData.Items.AddRow() - 1;

					gridData.Items[0, row].Text = calibArg.Name;
                    // If ToString meets a type it does not handle, it throws; the catch logs it,
                    // and the remaining arguments get no row.
                    gridData.Items[1, row].Text = ToString(calibArg.Default);
                    if (!IsLegalValue(calibArg))
					{
						gridData.Items[1, row].Color = ColorError;
					}
					
					gridData.Items[1, row].Tag = calibArg;

					var unit = (IpsUnit)calibArg.Unit;
					gridData.Items[2, row].Text = unit.Text;
                }

                gridData.TpuInvalidate();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

		/// <summary>
		/// The range check is inclusive at both ends: with MinVal 0 and MaxVal 10, a Default of 10
		/// passes and 10.5 fails; a NaN fails because every comparison with it is false.
		/// </summary>
		public bool IsLegalValue(CalibrationArgument calibArg)
		{
			if(calibArg.Default >= calibArg.MinVal && calibArg.Default <= calibArg.MaxVal)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Formats an argument value for the value column: a bool as its own text, and an int,
		/// float or double widened to double and passed to Convert.Convert.ToString with 6; any
		/// other type throws.
		/// </summary>
		string ToString(object value)
		{
			if(value is bool)
			{
				return ((bool)value).ToString();
			}
			else if(value is int)
			{
				return Convert.Convert.ToString((double)(int)value, 6);
			}
			else if(value is double)
			{
				return Convert.Convert.ToString((double)value, 6);
			}
			else if (value is float)
			{
				return Convert.Convert.ToString((double)(float)value, 6);
			}
			else
			{
				throw new Exception("Unexpected type: " + value.GetType().Name);
			}
		}

		#endregion "TpuWindowBase Member Overrides"

        #region "Event Handlers GUI Controls"

        private void gridData_OnEnter()
        {
            try
            {
                // The value-column cell of the current row, which the numeric pad edits.
                var tpuGridItem = gridData.Items[1, gridData.Row];

                if (tpuGridItem == null)
                {
					return;
                }

				// Grid rows map to _calibArgs after subtracting the header: with RowsHeader 1,
				// grid row 3 reads _calibArgs[2], and the header row gives -1 and is skipped.
				var row = gridData.Row - gridData.RowsHeader;
				if (row == -1)
				{
					return;
				}
				var calibArg = _calibArgs[row];

				tpuGridItem.Tag = calibArg;

                // The pad starts at the current default and is labelled with the parameter name;
                // the grid item passed here is what TpuPopupFinished later expects to find in the
                // pad's Tag.
                TpuShowPopup(TpuPopupNumPad.Instance.Set(calibArg.Default, gridData.Items[0, gridData.Row].Text + ":", tpuGridItem));
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Applies a value from the numeric pad to the argument tagged on the cell and to the
        /// matching _calibArgs entry, which is what Start later receives.
        /// </summary>
        void Validate(TpuGridItem tpuGridItem, double value)
        {
            try
			{
				var calibArg = (CalibrationArgument)tpuGridItem.Tag;

				var row = gridData.Row - gridData.RowsHeader;
				if (row == -1)
				{
					return;
				}

				// An unchanged value returns early and leaves the cell's colour as it was.
				if (value == calibArg.Default)
				{
					return;
				}

				calibArg.Default = (float)value;

				// The cell text here comes from float's own ToString, not from the ToString helper
				// used in AddArguments.
				tpuGridItem.Text = calibArg.Default.ToString();
				if (!IsLegalValue(calibArg))
                {
					tpuGridItem.Color = ColorError;
				}
				else
				{
					tpuGridItem.Color = ColorChanged;
				}
				_calibArgs[row] = calibArg;
				tpuGridItem.Tag = calibArg;

				gridData.Invalidate();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        #endregion "Event Handlers GUI Controls"

        #region "Event Handlers TpuPopups"

        protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
        {
            try
            {
                base.TpuPopupFinished(tpuPopup);

                // A numeric pad result goes to Validate, and a message result is the Start
                // confirmation; each branch returns, so a popup is handled once.
                TpuPopupNumPad tpuPopupNumPad = tpuPopup as TpuPopupNumPad;
                if (tpuPopupNumPad != null)
                {
                    TpuGridItem tpuGridItem = tpuPopupNumPad.Tag as TpuGridItem;
                    if (tpuGridItem == null)
                    {
                        return;
                    }

					Validate(tpuGridItem, tpuPopupNumPad.Value);
					return;
                }

                TpuPopupMessage tpuPopupMessage = tpuPopup as TpuPopupMessage;
                if (tpuPopupMessage != null)
                {
                    switch (tpuPopupMessage.Result)
                    {
                        case Buttons.Yes:
                            // invoke the calibrator Start function on a thread.
                            ThreadPool.QueueUserWorkItem((x) =>
                            {
                                try
                                {
									// The parameters are the cached defaults in _calibArgs order,
									// which is the order GetArguments returned them in.
									float[] parameters = _calibArgs.Select(calibArg => calibArg.Default).ToArray();
									_calibration.Start(parameters);
                                }
                                catch (Exception ex)
                                {
                                    Log.Exception(ex);
                                }
                            });

                            TpuFinishWindow();
                            break;
                        // Abort, like No, leaves the window open with the edited values.
                        case Buttons.Abort:
                            break;
                        default:
                            break;
                    }
					
					return;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        #endregion "Event Handlers TpuPopups"

		public override void OnTpuCommand(TpuShortcutBar.TpuShortcut sender)
		{
			try
			{
				base.OnTpuCommand(sender);

				switch (sender.ID)
				{
					case "Start":
						try
						{
							// The localized text gets the device name and the calibrator name as
							// format arguments; Yes is the default button.
							TpuShowPopup(new TpuPopupMessage(String.Format(GetString("ThisWillCalibrateAreYouSure"), _device.Name, _calibration.Calibrator.Name), Buttons.Yes | Buttons.No | Buttons.Abort, Buttons.Yes));
						}
						catch (Exception ex)
						{
							Log.Exception(ex);
						}
						break;
					case "Cancel":
						try
						{
							// Cancel closes the window without calling Start.
							TpuFinishWindow();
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

		bool DoubleToBool(double value)
		{
			if(value == 1)
				return true;
			else
				return false;
		}
		double InvertDoubleBool(double value)
		{
			if(value == 1)
				return 0;
			else
				return 1;
		}

		private Device _device;
        private Calibration _calibration;

        private CalibrationArgument[] _calibArgs;

        private IContainer components;
        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid gridData;
        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuRectangle tpuRectangle;
        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel lblTxtDevice;
        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel lblType;
        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel lblDevice;
        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel lblTxtType;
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
			this.tpuRectangle = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuRectangle();
			this.lblTxtDevice = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
			this.lblType = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
			this.lblDevice = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
			this.lblTxtType = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
			this.SuspendLayout();
			// 
			// gridData
			//
			this.gridData.BackColor = System.Drawing.Color.White;
			this.gridData.Background = System.Drawing.Color.White;
			this.gridData.Column = 0;
			this.gridData.ColumnsHeader = 0;
			this.gridData.DoubleBuffered = true;
			this.gridData.Location = new System.Drawing.Point(0, 67);
			this.gridData.Name = "gridData";
			this.gridData.OnEnter += new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid.TpuGrid_OnEnter(this.gridData_OnEnter);
			this.gridData.Row = 0;
			this.gridData.RowsHeader = 1;
			this.gridData.ScrollBars = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuScrollableControlBase.enumScrollBars.None;
			this.gridData.Size = new System.Drawing.Size(320, 125);
			this.gridData.TabIndex = 5;
			this.gridData.Transparent = true;
			this.gridData.WholeLineSelection = true;
			// 
			// tpuRectangle
			// 
			this.tpuRectangle.BackColor = System.Drawing.Color.White;
			this.tpuRectangle.Color = System.Drawing.Color.Black;
			this.tpuRectangle.DoubleBuffered = true;
			this.tpuRectangle.Location = new System.Drawing.Point(4, 4);
			this.tpuRectangle.Name = "tpuRectangle";
			this.tpuRectangle.Size = new System.Drawing.Size(312, 57);
			this.tpuRectangle.Style = DRAVEVIO.Robotics.Paint.TPU.Controls.RectangleStyle.Simple;
			this.tpuRectangle.TabIndex = 0;
			this.tpuRectangle.Transparent = true;
			// 
			// lblTxtDevice
			// 
			this.lblTxtDevice.Alignment = System.Drawing.StringAlignment.Near;
			this.lblTxtDevice.BackColor = System.Drawing.Color.White;
			this.lblTxtDevice.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
			this.lblTxtDevice.DoubleBuffered = true;
			this.lblTxtDevice.LineAlignment = System.Drawing.StringAlignment.Near;
			this.lblTxtDevice.Location = new System.Drawing.Point(8, 12);
			this.lblTxtDevice.Name = "lblTxtDevice";
			this.lblTxtDevice.Size = new System.Drawing.Size(52, 18);
			this.lblTxtDevice.TabIndex = 1;
			this.lblTxtDevice.Text = "Device:";
			this.lblTxtDevice.Transparent = false;
			// 
			// lblType
			// 
			this.lblType.Alignment = System.Drawing.StringAlignment.Near;
			this.lblType.BackColor = System.Drawing.Color.White;
			this.lblType.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
			this.lblType.DoubleBuffered = true;
			this.lblType.LineAlignment = System.Drawing.StringAlignment.Near;
			this.lblType.Location = new System.Drawing.Point(66, 36);
			this.lblType.Name = "lblType";
			this.lblType.Size = new System.Drawing.Size(246, 18);
			this.lblType.TabIndex = 4;
			this.lblType.Transparent = false;
			// 
			// lblDevice
			// 
			this.lblDevice.Alignment = System.Drawing.StringAlignment.Near;
			this.lblDevice.BackColor = System.Drawing.Color.White;
			this.lblDevice.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
			this.lblDevice.DoubleBuffered = true;
			this.lblDevice.LineAlignment = System.Drawing.StringAlignment.Near;
			this.lblDevice.Location = new System.Drawing.Point(66, 12);
			this.lblDevice.Name = "lblDevice";
			this.lblDevice.Size = new System.Drawing.Size(245, 18);
			this.lblDevice.TabIndex = 2;
			this.lblDevice.Transparent = false;
			// 
			// lblTxtType
			// 
			this.lblTxtType.Alignment = System.Drawing.StringAlignment.Near;
			this.lblTxtType.BackColor = System.Drawing.Color.White;
			this.lblTxtType.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
			this.lblTxtType.DoubleBuffered = true;
			this.lblTxtType.LineAlignment = System.Drawing.StringAlignment.Near;
			this.lblTxtType.Location = new System.Drawing.Point(8, 36);
			this.lblTxtType.Name = "lblTxtType";
			this.lblTxtType.Size = new System.Drawing.Size(52, 18);
			this.lblTxtType.TabIndex = 3;
			this.lblTxtType.Text = "Type:";
			this.lblTxtType.Transparent = false;
			// 
			// TpuWndSetCalibrationData
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.lblDevice);
			this.Controls.Add(this.lblType);
			this.Controls.Add(this.lblTxtType);
			this.Controls.Add(this.lblTxtDevice);
			this.Controls.Add(this.tpuRectangle);
			this.Controls.Add(this.gridData);
			this.Name = "TpuWndSetCalibrationData";
			this.Size = new System.Drawing.Size(320, 192);
			this.ResumeLayout(false);
		}
		#endregion
		#endregion
	}
}
