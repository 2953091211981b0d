/*
 * An editor window where the operator picks a device, then one of its parameter sets (global or
 * per color), and edits that set's values in a four-column grid. Choosing a device fills the set
 * list, and choosing a set fills the grid. Pressing enter on a row toggles a bool in place or
 * opens a numeric pad, whose result returns through TpuPopupFinished and is shown by Validate. The
 * Apply command saves the shown set, resets the changed-cell colors and activates the set. Unsaved
 * edits raise a Yes/No/Cancel prompt, and the PopupData in its Tag tells the handler which set to
 * save or reload and whether to close afterward.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Convert;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.PIB;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using static DRAVEVIO.Robotics.Paint.TPU.Controls.TpuShortcutBar;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Base;
using ici.ips;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.IPS
{
    public class TpuWndIpsParameterEditor : TpuWindowBasePaint
    {
		/// <summary>
		/// Carried in the Tag of the save-changes prompt. FinishWindow is true when the prompt
		/// comes from TpuCanCloseWindow and false when it comes from switching sets, so only the
		/// close path ends the window after Yes or No.
		/// </summary>
		private class PopupData
		{
			private EditParameters m_Parameters		= null;
			private bool			m_bFinishWindow	= true;

			public PopupData(bool bFinishWindow, EditParameters parameters)
			{
				m_Parameters	= parameters;
				m_bFinishWindow	= bFinishWindow;
			}

			public EditParameters Parameters
			{
				get { return m_Parameters; }
			}

			public bool FinishWindow
			{
				get { return m_bFinishWindow; }
			}
		}

		/// <summary>
		/// Sets of the device chosen in lbNames; replaced on every device change and scanned by
		/// TpuCanCloseWindow for pending edits.
		/// </summary>
		IList<EditParameters>	_parameters		= null;
		/// <summary>
		/// Set currently shown in the grid; Apply saves and activates this one.
		/// </summary>
		EditParameters			_currentParameters	= null;
		/// <summary>
		/// Filled in TpuInitializeData and offered as the choices of the device selection popup.
		/// </summary>
		Device[]				_devices		= null;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
		private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListBox	lbNames;
		private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid	gridData;
		private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel	lblName;
		private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuRectangle	tpuRectangle;
		private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListBox	lbSets;
		private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel	lblSet;

		/// <summary>
		/// Value-cell colors: Validate marks edited legal values with ColorChanged until Apply
		/// turns them back to ColorNormal; ColorError marks illegal values and ColorReadOnly marks
		/// non-settable parameters.
		/// </summary>
		Color	ColorNormal		= Color.Black;
		Color	ColorChanged	= Color.Blue;
		Color	ColorReadOnly	= Color.DarkGray;
		Color	ColorError		= Color.Red;
    
        public TpuWndIpsParameterEditor()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			_devices = null;
		}

		/// <summary>
		/// Rebuilds only the header row; data rows are added later by AddLine, so row 0 is always
		/// the header and data starts at row 1.
		/// </summary>
		protected override void TpuActivate()
		{
			try
			{
				base.TpuActivate();
				
				gridData.Items.Clear();
				// Indexing below is [column, row], so this gives four columns and one header row.
				gridData.Items.SetSize(4, 1);

				gridData.Items[0,0].Text	= GetString("Device");
				gridData.Items[1,0].Text	= GetString("Parameter");
				gridData.Items[2,0].Text	= GetString("Value");
				gridData.Items[3,0].Text	= GetString("Unit");

				gridData.Items.GetColumnInfo(0).Width	=  96;
				gridData.Items.GetColumnInfo(1).Width	=  96;
				gridData.Items.GetColumnInfo(2).Width	=  60;
				gridData.Items.GetColumnInfo(3).Width	=  60;
				gridData.Items.GetColumnInfo(0).Alignment	= TpuGrid.TpuGridColumnInfo.TextAlignment.Left;
				gridData.Items.GetColumnInfo(1).Alignment	= TpuGrid.TpuGridColumnInfo.TextAlignment.Left;
				gridData.Items.GetColumnInfo(2).Alignment	= TpuGrid.TpuGridColumnInfo.TextAlignment.Right;
				gridData.Items.GetColumnInfo(3).Alignment	= TpuGrid.TpuGridColumnInfo.TextAlignment.Left;

				gridData.TpuInvalidate();

				TpuFocusFirst();
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
			}
		}

		/// <summary>
		/// Fills the device list and selects the first entry. The cursor handler is called directly
		/// so the first device's sets and grid are populated at load. Returns null in every path;
		/// without a PIB the lists stay empty.
		/// </summary>
		protected override object TpuInitializeData()
		{
			try
			{
				base.TpuInitializeData();
				
				if (PIB == null)
				{
					return null;
				}

				_devices = PIB.Parameters.GetDevices();
				foreach (Device device in _devices)
				{
					lbNames.Items.Add(new TpuListBox.TpuListBoxItem(device.Name, device));
				}

				if (lbNames.Items.Count > 0)
				{
					lbNames.Cursor	= 0;
					lbDevices_OnCursorChanged(lbNames.Cursor);
				}
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
				return null;
			}
			return null;
		}

		protected override void TpuInitializeDataFinished(object data)
		{
			try
			{
                base.TpuInitializeDataFinished(data);
				
				// Apply starts disabled and is enabled again only by Validate after an edit or by
				// a failed save or activation.
				MenuApplyEnabled		= false;
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
			}
		}

		/// <summary>
		/// Clears both lists and the grid because TpuInitializeData adds devices without clearing,
		/// so skipping this would duplicate entries on the next activation.
		/// </summary>
		protected override void TpuDeactivate()
		{
			try
			{
				base.TpuDeactivate();

                lbNames.Items.Clear();
                lbSets.Items.Clear();
                gridData.Items.Clear();

                // Shrinks the grid to header-only height (one row plus the 7-pixel margin).
                SetDynamicHeight(1);
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
			}
		}

		/// <summary>
		/// Returns false at the first modified set and shows the save prompt instead. Closing then
		/// happens in TpuPopupFinished through TpuFinishWindow, so each close attempt asks about
		/// one set at a time. If the scan throws, the base decision is used.
		/// </summary>
		public override bool TpuCanCloseWindow()
		{
			try
			{
				if (_parameters != null)
				{
					foreach(EditParameters parameters in _parameters)
					{
						if ((parameters != null) && (parameters.Modified))
						{
							TpuPopupMessage popup	= new TpuPopupMessage(GetString("ParametersModifiedSaveChanges"), Buttons.CancelYesNo, Buttons.Yes);
							popup.Tag				= new PopupData(true, parameters);

							TpuShowPopup(popup);

							return false;
						}
					}
				}
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
				return base.TpuCanCloseWindow();
			}
			return true;
		}

		/// <summary>
		/// Returns true only when the store reports success; a null set returns false with no
		/// message. Success disables Apply, and failure leaves it enabled so the user can retry.
		/// </summary>
		private bool Save(EditParameters parameters)
		{
			try
			{
				if (parameters != null)
				{
					TpuShowMessage(GetString("SavingParameters"));
					if (parameters.Save())
					{
						TpuHideMessage();
						TpuShowMessage(GetString("ParametersSaved"), enumIndicatorType.Success);
						MenuApplyEnabled	= false;
						return true;
					}
					else
					{
						TpuShowMessage(GetString("SavingParametersFailed"), enumIndicatorType.Error);

						Log.Msg(Log.Severity.ERROR,GetType().ToString()+"::Saving m_LastUsedParameters failed!()");

						MenuApplyEnabled	= true;
						return false;
					}
				}
				return false;
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
				return false;
			}
		}

		/// <summary>
		/// Called for the No answer of the save prompt so the set is loaded again from its source.
		/// </summary>
		private void Reload(EditParameters parameters)
		{
			try
			{
				if (parameters != null)
				{
					parameters.Load();
				}
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
			}
		}

		/// <summary>
		/// Runs when the device cursor moves: it marshals to the UI thread, reads the Device from
		/// the item's Tag and rebuilds the set list from that device's sets. Each set is labeled
		/// "GlobalParameters" when its Color is -1, otherwise by the color number.
		/// </summary>
		private void lbDevices_OnCursorChanged(int cursor)
		{
			try
			{
				if (InvokeRequired)
				{
					BeginInvoke(new TpuListBox.TpuListBox_OnCursorChanged(lbDevices_OnCursorChanged), cursor);
					return;
				}

				if (lbNames == null)
				{
					return;
				}

				// Guards out-of-range cursors; for example, cursor 3 with three items (last index
				// 2) returns without change.
				if(cursor > (lbNames.Items.Count - 1))
				{
					return;
				}

				DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListBox.TpuListBoxItem	item	= lbNames.Items[cursor];
				if (item == null)
				{
					return;
				}

				Device device = item.Tag as Device;
				if (device	== null)
				{
					return;
				}

				_parameters = device.GetParameters();

				lbSets.Items.Clear();
				// Keeps the header row and drops all data rows of the previous device.
				gridData.Items.TruncRows(1);

				foreach(EditParameters parameters in _parameters)
				{
					string	txt	= null;
					if (parameters.Color == -1)
					{
						txt	= GetString("GlobalParameters");
					}
					else
					{
						txt	= parameters.Color.ToString();
					}

					lbSets.Items.Add(new TpuListBox.TpuListBoxItem(txt, parameters));
				}
				
				if (lbSets.Items.Count > 0)
				{
					lbSets.Cursor	= 0;
					// Called directly so the grid shows the first set's parameters.
					lbSets_OnCursorChanged(lbSets.Cursor);
				}

				// A single set leaves nothing to choose, so the list is disabled; with zero or
				// several sets it stays enabled.
				if (lbSets.Items.Count == 1)
				{
					lbSets.Enabled	= false;
				}
				else
				{
					lbSets.Enabled	= true;
				}
				lbNames.TpuInvalidate();
				lbSets.TpuInvalidate();
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
			}
		}

		/// <summary>
		/// Shows the chosen set in the grid. If the previously shown set has edits, a prompt is
		/// shown with FinishWindow false; the switch goes on at once, and the prompt's answer acts
		/// on the set stored in PopupData.
		/// </summary>
		private void lbSets_OnCursorChanged(int cursor)
		{
			try
			{
				if (InvokeRequired)
				{
					BeginInvoke(new TpuListBox.TpuListBox_OnCursorChanged(lbSets_OnCursorChanged), cursor);
					return;
				}

				if (lbSets == null)
				{
					return;
				}

				if(cursor > (lbSets.Items.Count - 1))
				{
					return;
				}

				if ((_currentParameters != null) && (_currentParameters.Modified))
				{
					TpuPopupMessage popup	= new TpuPopupMessage(GetString("ParametersModifiedSaveChanges"), Buttons.CancelYesNo, Buttons.Yes);
					popup.Tag				= new PopupData(false, _currentParameters);

					TpuShowPopup(popup);
				}
				
				_currentParameters	= lbSets.Items[cursor].Tag as EditParameters;
				if (_currentParameters == null)
				{
					return;
				}

				// Drops old data rows, keeping the header, before adding one row per parameter.
				gridData.Items.TruncRows(1);
				foreach(EditParameter parameter in _currentParameters.List)
				{
					AddLine(parameter);
				}
				// Rows includes the header, so three parameters give a height of four rows.
				SetDynamicHeight(gridData.Items.Rows);

				if ((gridData.Items.Rows > 1) && (gridData.Row != 1))
				{
					gridData.Row	= 1;
				}

				// Only one load problem is reported, in the order unknown device, unknown
				// parameter, syntax error; -1 means none, and any other value is the line number
				// put into the message.
				if (_currentParameters.UnknownDevice > -1)
				{
					TpuShowMessage(string.Format(GetString("UnknownDeviceFoundInLine"), _currentParameters.UnknownDeviceTxt, _currentParameters.UnknownDevice.ToString()), enumIndicatorType.Error);
				}
				else if (_currentParameters.UnknownParameter > -1)
				{
					TpuShowMessage(string.Format(GetString("UnknownParameterFoundInLine"), _currentParameters.UnknownParameterTxt, _currentParameters.UnknownParameter.ToString()), enumIndicatorType.Error);
				}
				else if (_currentParameters.SyntaxError > -1)
				{
					TpuShowMessage(string.Format(GetString("SyntaxErrorFoundInLine"), _currentParameters.SyntaxErrorTxt, _currentParameters.SyntaxError.ToString()), enumIndicatorType.Error);
				}
				else
				{
					TpuHideMessage();
				}
				gridData.TpuInvalidate();
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
			}
		}

		private void gridData_TpuFocusChanged(TpuControlBase sender, bool value)
		{
			try
			{
				if (InvokeRequired)
				{
					BeginInvoke(new DRAVEVIO.Robotics.Paint.TPU.EventHandler<TpuControlBase, bool>(gridData_TpuFocusChanged), sender, value);
					return;
				}
				// On gaining focus the cursor is placed on row 1 so selection starts at the first
				// data row instead of the header.
				if (value)
				{
					if (gridData.Row != 1)
					{
						gridData.Row	= 1;
					}
				}
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
			}
		}

		/// <summary>
		/// Acts on the value cell (column 2) of the current row, whose Tag holds the EditParameter
		/// set by AddLine. Read-only parameters only show a message. Bools are toggled and
		/// validated at once. Ints and doubles open the numeric pad, captioned with the name column
		/// text plus ":" and tagged with the grid cell, so TpuPopupFinished can write the result
		/// back. Other value types do nothing.
		/// </summary>
		private void gridData_OnEnter()
		{
			try
			{
				if (InvokeRequired) 
				{ 
					BeginInvoke(new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid.TpuGrid_OnEnter(gridData_OnEnter)); 
					return;
				}

				TpuGrid.TpuGridItem	item	= gridData.Items[2, gridData.Row];
				if (item == null)
				{
					return;
				}

				EditParameter editParameter = item.Tag as EditParameter;
				
				if (editParameter == null)
				{
					return;
				}

				if (editParameter.Parameter != null)
				{
					if (editParameter.Parameter.Settable == false)
					{
						TpuShowMessage(GetString("ParameterIsReadOnly"), enumIndicatorType.Success);
						return;
					}

					if (editParameter.Value is bool)
					{
						editParameter.Value	= !(bool)editParameter.Value;
						Validate(item, editParameter);
						return;
					}
				}

				// Reached also when Parameter is null, since the read-only and bool checks above
				// need it but these do not.
				if (editParameter.Value is int)
				{
					TpuShowPopup(TpuPopupNumPad.Instance.Set((int)editParameter.Value, gridData.Items[1, gridData.Row].Text + ":", item));
					return;
				}

				if (editParameter.Value is double)
				{
					TpuShowPopup(TpuPopupNumPad.Instance.Set((double)editParameter.Value, gridData.Items[1, gridData.Row].Text + ":", item));
					return;
				}
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
			}
		}

		/// <summary>
		/// Expects the EditParameter as the second argument; anything else returns without change.
		/// Any call enables Apply, rewrites the cell text with ToDisplayValue and colors it red
		/// when illegal or blue when legal.
		/// </summary>
		private void Validate(TpuGrid.TpuGridItem tpuGridItem, object value)
		{
			try
			{
				EditParameter editParameter	= value as EditParameter;

				if (editParameter == null)
				{
					return;
				}

				MenuApplyEnabled	= true;

				tpuGridItem.Text = ToDisplayValue(editParameter);
				
				if (!editParameter.IsLegalValue)
				{
					tpuGridItem.Color = ColorError;
				}
				else
				{
					tpuGridItem.Color = ColorChanged;
				}
				gridData.Invalidate();
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
			}
		}

		/// <summary>
		/// Dispatches on the popup type: numeric pad, save prompt or device selection, each
		/// returning after handling.
		/// </summary>
		protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
		{
			try
			{
				base.TpuPopupFinished (tpuPopup);

				TpuPopupNumPad popupNumPad	= tpuPopup as TpuPopupNumPad;
				if (popupNumPad != null)
				{
					TpuGrid.TpuGridItem item = popupNumPad.Tag as TpuGrid.TpuGridItem;
					if (item == null)
					{
						return;
					}

					EditParameter editParameter	= item.Tag as EditParameter;
					if (editParameter == null)
					{
						return;
					}

					// Keeps an int parameter holding an int; otherwise the next enter would take
					// the double branch in gridData_OnEnter.
					if ((editParameter.Signal is Parameter) && ((editParameter.Signal as Parameter).Value is int))
					{
						editParameter.Value	= (int)popupNumPad.Value;
					}
					else
					{
						editParameter.Value	= popupNumPad.Value;
					}
					Validate(item, editParameter);
					return;
				}

				TpuPopupMessage popupMessage	= tpuPopup as TpuPopupMessage;
				if (popupMessage != null)
				{
					PopupData data = popupMessage.Tag as PopupData;
			
					switch(popupMessage.Result)
					{
						case Buttons.Yes:
							// The window closes only if saving succeeded and the prompt came from
							// a close attempt; a failed save leaves it open with the edits.
							if (Save(data.Parameters) && (data.FinishWindow))
							{
								TpuFinishWindow();
							}
							break;

						case Buttons.No:
							Reload(data.Parameters);
							if (data.FinishWindow)
							{
								TpuFinishWindow();
							}
							break;
				
						// Cancel keeps the window open and the edits pending.
						case Buttons.Cancel:
							break;
				
						case Buttons.Ok | Buttons.Cancel:
							break;
					}
					return;
				}

				TpuPopupSelect popupSelect	= tpuPopup as TpuPopupSelect;
				if (popupSelect != null)
				{
					switch(popupSelect.DialogResult)
					{
						case DialogResult.OK:
							// Moves the device cursor to the first entry whose Tag equals the
							// chosen device.
							for(int i = 0; i < lbNames.Items.Count; i++)
							{
								if (lbNames.Items[i].Tag.Equals(popupSelect.Selection))
								{
									lbNames.Cursor	= i;
									break;
								}
							}
							break;

						case DialogResult.Cancel:
							break;
					}
					return;
				}
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
			}
		}

		/// <summary>
		/// Reads and writes the "Apply" menu item; the setter redraws the menu so the change shows
		/// immediately.
		/// </summary>
		private bool MenuApplyEnabled
		{
			get { return Menu.GetItem("Apply").Enabled; }
			set { Menu.GetItem("Apply").Enabled = value; Menu.Invalidate(); }
		}

		/// <summary>
		/// Appends one grid row for a parameter and stores the EditParameter in the value cell's
		/// Tag, which the enter and popup handlers use later.
		/// </summary>
		private void AddLine(EditParameter editParameter)
		{
			try
			{
				if (editParameter == null)
				{
					return;
				}

				// The result of AddRow minus one is used as the new row's index; with only the
				// header present, a returned 2 gives row 1.
				int row = gridData.Items.AddRow() - 1;
				gridData.Items[0, row].Text	= editParameter.Owner;
				gridData.Items[1, row].Text	= editParameter.Name;
				// If ToString throws, the catch below leaves this row with owner and name but no
				// value, Tag or unit.
				gridData.Items[2, row].Text	= ToString(editParameter.Value);
				
				// Read-only gray takes priority over error red; a settable legal value keeps the
				// default color.
				if ((editParameter.Parameter != null) && (editParameter.Parameter.Settable == false))
				{
				    gridData.Items[2,row].Color	= ColorReadOnly;
				}
				else if (!editParameter.IsLegalValue)
				{
				    gridData.Items[2,row].Color	= ColorError;
				}
				
				gridData.Items[2, row].Tag	= editParameter;

				if (editParameter.Signal.Unit != null)
				{
					gridData.Items[3,row].Text	= editParameter.Signal.Unit;
				}
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
			}
		}

		/// <summary>
		/// Formats values for the first display; ints are converted to double and go through the
		/// same six-argument formatting as doubles. Any other type, including null, throws.
		/// </summary>
		private string ToString(object value)
		{
			if (value is bool)
			{
				return ((bool)value).ToString();
			}

			if (value is int)
			{
				return Convert.Convert.ToString((double)(int)value, 6);
			}

			if (value is double)
			{
				return Convert.Convert.ToString((double)value, 6);
			}

			throw new Exception("Unexpected type: " + value.GetType().Name);
		}

		/// <summary>
		/// Formats values after an edit. Ints use plain int formatting and doubles the
		/// single-argument overload, so an edited value can read differently from the load-time
		/// text; unknown types give an empty string instead of throwing.
		/// </summary>
		private string ToDisplayValue(EditParameter editParameter)
		{
			if (editParameter.Value is bool)
			{
				return ((bool)editParameter.Value).ToString();
			}

			if (editParameter.Value is int)
			{
				return ((int)editParameter.Value).ToString();
			}

			if (editParameter.Value is double)
			{
				return Convert.Convert.ToString((double)editParameter.Value);
			}

			return string.Empty;
		}


		/// <summary>
		/// Apply first saves the current set, then resets blue cells to black and activates the
		/// set. Any failure re-enables Apply so the step can be repeated.
		/// </summary>
		public override void OnTpuCommand(TpuShortcut sender)
		{
			base.OnTpuCommand (sender);

			try
			{
				switch(sender.ID)
				{
					case "Apply":
						try
						{
							if (Save(_currentParameters))
							{
								NormalizeChangedBackgroundColors();
								TpuShowMessage(GetString("ApplyingParameters"));

								if (_currentParameters != null)
								{
									if (_currentParameters.Activate())
									{
										TpuHideMessage();
										TpuShowMessage(GetString("ParametersAppliedSucessfully"), enumIndicatorType.Success);
									}
									else
									{
										TpuHideMessage();
										MenuApplyEnabled	= true;
										TpuShowMessage(GetString("ApplyingParametersFailed"), enumIndicatorType.Error);
									}
								}
								else
								{
									TpuHideMessage();
									MenuApplyEnabled	= true;
									TpuShowMessage(GetString("ApplyingParametersFailed"), enumIndicatorType.Error);
								}
							}
							else
							{
								TpuShowMessage(GetString("SavingParametersFailed"), enumIndicatorType.Error);
							}
						}
						catch(Exception e)
						{
							DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
						}
						break;
				}
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
			}
		}

		/// <summary>
		/// Starts at row 1 to skip the header; only blue cells are reset, so red error and gray
		/// read-only cells keep their colors.
		/// </summary>
		private void NormalizeChangedBackgroundColors()
		{
			try
			{
				for(int i = 1; i < gridData.Items.Rows; i++)
				{
					if (gridData.Items[2, i].Color == ColorChanged)
					{
						gridData.Items[2, i].Color = ColorNormal;
					}
				}
				gridData.TpuInvalidate();
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
			}
		}

        /// <summary>
        /// Fits the grid to count rows, capped at six, plus 7 pixels; for example, with a row
        /// height of 20, count 3 gives 67 and count 10 gives 127.
        /// </summary>
        private void SetDynamicHeight(int count)
        {
            try
            {
                if (count <= 6)
                    gridData.Height = (count * gridData.RowHeight) + 7;
                else
                    gridData.Height = (6 * gridData.RowHeight) + 7;
            }
            catch (Exception e)
            {
                DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
            }
        }

		/// <summary>
		/// Returns the Device stored in the selected device item, or null when there is no list, no
		/// selection or no Device tag.
		/// </summary>
		private Device GetDevice()
		{
			if (lbNames == null)
			{
				return null;
			}

			TpuListBox.TpuListBoxItem	item	= lbNames.SelectedItem;
			if (item == null)
			{
				return null;
			}

			Device device	= item.Tag as Device;
			if (device == null)
			{
				return null;
			}

			return device;
		}

        /// <summary>
        /// Opens a selection popup over all loaded devices with the current device preselected; the
        /// choice is handled in TpuPopupFinished.
        /// </summary>
        private void lbNames_OnEnter(TpuListBox sender, int value)
		{
			try
			{
				TpuPopupSelect popup	= new TpuPopupSelect(GetString("Device") + ":", _devices);

				Device device	= GetDevice();
				popup.Selection	= device;

				TpuShowPopup(popup);
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are disposed only on an explicit dispose; the base class is
			// always called.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.lbNames = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListBox();
            this.gridData = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid();
            this.lblName = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.tpuRectangle = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuRectangle();
            this.lbSets = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListBox();
            this.lblSet = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.SuspendLayout();
            // 
            // lbNames
            // 
            this.lbNames.BackColor = System.Drawing.Color.White;
            this.lbNames.DoubleBuffered = true;
            this.lbNames.Location = new System.Drawing.Point(74, 11);
            this.lbNames.Name = "lbNames";
            this.lbNames.SelectedText = "";
            this.lbNames.Size = new System.Drawing.Size(234, 18);
            this.lbNames.TabIndex = 2;
            this.lbNames.Transparent = false;
            this.lbNames.OnCursorChanged += new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListBox.TpuListBox_OnCursorChanged(this.lbDevices_OnCursorChanged);
            this.lbNames.OnEnter += new DRAVEVIO.Robotics.Paint.TPU.EventHandler<DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListBox, int>(this.lbNames_OnEnter);
            // 
            // gridData
            // 
            this.gridData.BackColor = System.Drawing.Color.White;
            this.gridData.Background = System.Drawing.Color.White;
            this.gridData.Column = 0;
            this.gridData.ColumnsHeader = 0;
            this.gridData.DoubleBuffered = true;
            this.gridData.Location = new System.Drawing.Point(4, 65);
            this.gridData.Name = "gridData";
            this.gridData.Row = 0;
            this.gridData.RowsHeader = 1;
            this.gridData.ScrollBars = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuScrollableControlBase.enumScrollBars.None;
            this.gridData.Size = new System.Drawing.Size(312, 27);
            this.gridData.TabIndex = 5;
            this.gridData.Transparent = true;
            this.gridData.WholeLineSelection = true;
            this.gridData.TpuFocusChanged += new DRAVEVIO.Robotics.Paint.TPU.EventHandler<DRAVEVIO.Robotics.Paint.TPU.TpuControlBase, bool>(this.gridData_TpuFocusChanged);
            this.gridData.OnEnter += new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid.TpuGrid_OnEnter(this.gridData_OnEnter);
            // 
            // lblName
            // 
            this.lblName.Alignment = System.Drawing.StringAlignment.Near;
            this.lblName.BackColor = System.Drawing.Color.White;
            this.lblName.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.lblName.DoubleBuffered = true;
            this.lblName.LineAlignment = System.Drawing.StringAlignment.Near;
            this.lblName.Location = new System.Drawing.Point(8, 11);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(60, 20);
            this.lblName.TabIndex = 1;
            this.lblName.Text = "Name:";
            this.lblName.Transparent = false;
            // 
            // tpuRectangle
            // 
            this.tpuRectangle.Color = System.Drawing.Color.Black;
            this.tpuRectangle.DoubleBuffered = true;
            this.tpuRectangle.Location = new System.Drawing.Point(4, 4);
            this.tpuRectangle.Name = "tpuRectangle";
            this.tpuRectangle.Size = new System.Drawing.Size(312, 56);
            this.tpuRectangle.Style = DRAVEVIO.Robotics.Paint.TPU.Controls.RectangleStyle.SoftGroup;
            this.tpuRectangle.TabIndex = 0;
            this.tpuRectangle.Transparent = true;
            // 
            // lbSets
            // 
            this.lbSets.BackColor = System.Drawing.Color.White;
            this.lbSets.DoubleBuffered = true;
            this.lbSets.Location = new System.Drawing.Point(74, 35);
            this.lbSets.Name = "lbSets";
            this.lbSets.SelectedText = "";
            this.lbSets.Size = new System.Drawing.Size(234, 18);
            this.lbSets.TabIndex = 4;
            this.lbSets.Transparent = false;
            this.lbSets.OnCursorChanged += new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListBox.TpuListBox_OnCursorChanged(this.lbSets_OnCursorChanged);
            // 
            // lblSet
            // 
            this.lblSet.Alignment = System.Drawing.StringAlignment.Near;
            this.lblSet.BackColor = System.Drawing.Color.White;
            this.lblSet.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.lblSet.DoubleBuffered = true;
            this.lblSet.LineAlignment = System.Drawing.StringAlignment.Near;
            this.lblSet.Location = new System.Drawing.Point(8, 35);
            this.lblSet.Name = "lblSet";
            this.lblSet.Size = new System.Drawing.Size(60, 20);
            this.lblSet.TabIndex = 3;
            this.lblSet.Text = "Set:";
            this.lblSet.Transparent = false;
            // 
            // TpuWndIpsParameterEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lbSets);
            this.Controls.Add(this.lblSet);
            this.Controls.Add(this.lbNames);
            this.Controls.Add(this.gridData);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.tpuRectangle);
            this.Name = "TpuWndIpsParameterEditor";
            this.Size = new System.Drawing.Size(320, 192);
            this.ResumeLayout(false);

		}
		#endregion
    
    }
}
