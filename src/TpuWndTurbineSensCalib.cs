/*
 * Runs a rotation sensor calibration from a shortcut command and plots the logged actual and
 * set-point curves in a chart. OnTpuCommand starts a CurveLogger, which samples two signals on a
 * pool thread about every 30 ms. It then queues the calibration on another pool thread and shows a
 * message for its result code. DrawCurve posts a chart redraw to the UI thread every 20 samples
 * and once more after the calibration ends. The window's _running flag blocks new commands and
 * closing while a calibration is queued or running, and Valid also requires the A1AtomRSCal signal
 * on the controller.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using System.Windows.Forms;


using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Charts;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Base;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using ChartPoint = DRAVEVIO.Robotics.Paint.TPU.Controls.Charts.Point;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.IPS
{
	public class TpuWndTurbineSensCalib : TpuWindowBasePaint
	{
		/// <summary>
		/// Set on the UI thread and cleared by the calibration work item, or by OnTpuCommand itself
		/// for other commands and failures.
		/// </summary>
		bool _running;
		private DRAVEVIO.Robotics.Paint.TPU.Controls.Charts.ChartXY ChartXY;
		private IContainer components;

		public TpuWndTurbineSensCalib()
		{
			InitializeComponent();
			ChartXY.Header = "Calibration";
		}

		public override void OnTpuCommand(DRAVEVIO.Robotics.Paint.TPU.Controls.TpuShortcutBar.TpuShortcut sender)
		{
			// A running calibration takes no other command, so no second one starts and _running
			// stays set until it ends.
			if (_running)
			{
				TpuShowMessage(GetString("OperationInProgress"), DRAVEVIO.Robotics.Paint.TPU.enumIndicatorType.Information);
				return;
			}
			try
			{
				_running = true;
				// Only "Calibrate" does any work; any other ID falls through, and the finally
				// clears _running again.
				switch (sender.ID)
				{
					case "Calibrate":
					{

						TpuShowMessage(GetString("CalibrationStarted"), DRAVEVIO.Robotics.Paint.TPU.enumIndicatorType.Information);
						// Logging starts before the calibration is queued, so the curves cover the
						// whole run.
						var logger = new CurveLogger(PIB);
						logger.StartLogging(this);

						ThreadPool.QueueUserWorkItem(x =>
							{
								try
								{
									// A blocking call on the pool thread; its return code picks
									// the message, and a code not listed shows no message.
									switch (PaintController.ActiveMechanicalUnit.ActiveApplicator.CalibrateRotationSensor())
									{
										case 0:
											this.TpuShowMessage(GetString("CalibrationSucceeded"), DRAVEVIO.Robotics.Paint.TPU.enumIndicatorType.Information);
											break;

										case -2:              //unknown message
											this.TpuShowMessage(GetString("UnknownCommand"), DRAVEVIO.Robotics.Paint.TPU.enumIndicatorType.Exclamation);
											break;

										case -1:              //Calibration failed
											this.TpuShowMessage(GetString("CalibFailed"), DRAVEVIO.Robotics.Paint.TPU.enumIndicatorType.Exclamation);
											break;

										case -6:
											this.TpuShowMessage(GetString("ApplNotEnable"), DRAVEVIO.Robotics.Paint.TPU.enumIndicatorType.Exclamation);
											break;

										case -7:
											this.TpuShowMessage(GetString("ApplNotFound"), DRAVEVIO.Robotics.Paint.TPU.enumIndicatorType.Exclamation);
											break;
									}
								}
								catch (System.Exception e)
								{
									Log.Exception(e);
								}
								finally
								{
									// Whatever the calibration returned or threw, sampling stops,
									// the final curves are drawn and the window accepts commands
									// again.
									logger.StopLogging();
									DrawCurve(logger);
									_running = false;
								}

							});
					}
					break;
				}
			}
			catch (System.Exception e)
			{
				Log.Exception(e);
				// If starting failed, no work item will clear the flag, so it is cleared here.
				_running = false;
			}
			finally
			{
				// A queued calibration keeps _running true until its work item ends.
				if (sender.ID != "Calibrate")
					_running = false;
			}
		}

		internal void DrawCurve(CurveLogger logger)
		{
			try
			{
				// Called from pool threads, so the chart is only touched inside the delegate that
				// is posted to the UI thread.
				BeginInvoke(new Handler(delegate ()
								{
									try
									{
										ChartXY.Curves.Clear();
										ChartXY.XMin = 0;
										// X runs over sample indexes, so its range is the count of
										// set-point samples; the Y range is the device's MinVal
										// and MaxVal read by the logger.
										ChartXY.XMax = logger.MaxX;
										ChartXY.YMin = logger.MinY;
										ChartXY.YMax = logger.MaxY;
										// Each curve is a fresh copy, built under the lock of its
										// own list.
										ChartXY.Curves.Add(logger.GetActualCurve());
										ChartXY.Curves.Add(logger.GetSetPointCurve());
										ChartXY.Invalidate();
									}
									catch (System.Exception e)
									{
										Log.Exception(e);
									}
								}));
			}
			catch (System.Exception e)
			{
				Log.Exception(e);
			}
		}


		public override bool TpuCanCloseWindow()
		{
			try
			{
				if (_running)
				{
					TpuShowMessage(GetString("OperationInProgress"), DRAVEVIO.Robotics.Paint.TPU.enumIndicatorType.Information);
				}
				// Closing is refused while a calibration runs; base.TpuCanCloseWindow is only used
				// if this check throws.
				return (!_running);
			}
			catch (System.Exception e)
			{
				Log.Exception(e);
			}
			return base.TpuCanCloseWindow();
		}


		public override bool Valid
		{
			get
			{
				// Besides the base checks, the screen needs the A1AtomRSCal signal on the
				// controller.
				if (!base.Valid)
					return false;
				else
					return CurveLogger.IOSignalAtomRSCalFound(Controller);
			}
		}



		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			ChartXY = new Controls.Charts.ChartXY();
			SuspendLayout();
			// 
			// chartXY
			// 
			ChartXY.AutoScale = false;
			ChartXY.BackColor = Color.White;
			ChartXY.DoubleBuffered = true;
			ChartXY.Header = string.Empty;
			ChartXY.Location = new System.Drawing.Point(0, 0);
			ChartXY.Name = "ChartXY";
			ChartXY.ShowHeader = true;
			ChartXY.ShowXAxisLabel = true;
			ChartXY.ShowYAxisLabel = true;
			ChartXY.Size = new System.Drawing.Size(320, 192);
			ChartXY.Spacing = 30F;
			ChartXY.TabIndex = 0;
			ChartXY.Transparent = false;
			ChartXY.XAxisLabel = string.Empty;
			ChartXY.XMax = 100F;
			ChartXY.XMin = 0F;
			ChartXY.YAxisLabel = string.Empty;
			ChartXY.YMax = 100F;
			ChartXY.YMin = 0F;
			AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			AutoScaleMode = AutoScaleMode.Dpi;
			BackColor = Color.White;
			Controls.Add(ChartXY);
			this.Name = "TpuWndTurbineSensCalib";
			this.Size = new System.Drawing.Size(320, 192);
			ResumeLayout(false);
		}
		#endregion
	}

	/// <summary>
	/// Polls the first applicator's Atom Actual and SetPoint signals into two lists and turns them
	/// into chart curves; its _running flag is separate from the window's flag.
	/// </summary>
	internal class CurveLogger
	{

		TpuWndTurbineSensCalib _form;
		DRAVEVIO.Robotics.Paint.PIB.PIB _pib;
		ici.ips.Signal _a1AtomSetPoint;
		ici.ips.Signal _a1AtomActual;
		List<double> _setPointValues = new List<double>();
		List<double> _actualValues = new List<double>();
		double _maxY;
		double _minY;
		/// <summary>
		/// Controls the polling loop; StopLogging clears it, and the loop ends after its current
		/// pass.
		/// </summary>
		bool _running;
		public CurveLogger(DRAVEVIO.Robotics.Paint.PIB.PIB pib)
		{

			_pib = pib;

		}


		public double MaxY
		{
			get { return _maxY; }
		}
		public double MinY
		{
			get { return _minY; }
		}
		public double MaxX
		{
			get { return _setPointValues.Count; }
		}

		public void StartLogging(TpuWndTurbineSensCalib form)
		{
			_form = form;
			_running = true;
			// Signals and limits are resolved before the loop is queued, because every pass reads
			// them.
			SetupSignals();


			ThreadPool.QueueUserWorkItem(_ =>
		   {

			   int i = 0;
			   while (_running)
			   {
				   i++;
				   try
				   {
					   // Each list is locked while it is written; GetActualCurve and
					   // GetSetPointCurve take the same locks while copying.
					   lock (_actualValues)
					   {
						   if (_a1AtomActual != null)
						   {
							   double value = (double)_a1AtomActual.Value;
							   // A value on or outside the MinVal to MaxVal bounds is stored as 0,
							   // which keeps one entry per pass: with limits 0 and 100, a reading
							   // of 120 becomes 0. If neither limit parameter is found, both stay
							   // 0 and every reading is stored as 0.
							   if ((value < _maxY) && (value > _minY))
							   {
								   _actualValues.Add(value);
							   }
							   else
								   _actualValues.Add(0);
						   }
					   }
					   lock (_setPointValues)
					   {
						   if (_a1AtomSetPoint != null)
						   {
							   double value = (double)_a1AtomSetPoint.Value;
							   if ((value < _maxY) && (value > _minY))
							   {
								   _setPointValues.Add(value);
							   }
							   else
								   _setPointValues.Add(0);
						   }
					   }
					   Thread.Sleep(30);
					   // With the 30 ms sleep, every 20th pass redraws the chart roughly every 600
					   // ms.
					   if ((_form != null) && (i % 20 == 0))
					   {
						   _form.DrawCurve(this);

					   }

				   }
				   catch (System.Exception e)
				   {
					   DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
				   }
			   }

		   });




		}
		public void StopLogging()
		{
			_running = false;
			if (_a1AtomActual != null)
			{
				// Removes the handlers added in SetupSignals; ValueChanged does nothing, since
				// values are polled instead.
				_a1AtomActual.ValueChanged -= ValueChanged;
			}

			if (_a1AtomSetPoint != null)
			{
				_a1AtomSetPoint.ValueChanged -= ValueChanged;
			}
		}

		private void ValueChanged(ici.ips.SignalBase sender)
		{
		}

		void SetupSignals()
		{
			// Only the first applicator is searched, for a child named "Atom"; the owner of its
			// signal supplies the signals and the limit parameters.
			var device = _pib.Applicators[0].IPSDevice.Children.Where(x => x.Name == "Atom").FirstOrDefault();
			if (device != null)
			{
				var ipsDevice = device.Signal.Owner;
				if (ipsDevice != null)
				{
					_a1AtomActual = ipsDevice.Signals.Where(x => x.Name == "Actual").FirstOrDefault();
					_a1AtomSetPoint = ipsDevice.Signals.Where(x => x.Name == "SetPoint").FirstOrDefault();
					if (_a1AtomActual != null)
						_a1AtomActual.ValueChanged += new ici.ips.ChangedEventHandler<ici.ips.SignalBase>(this.ValueChanged);
					if (_a1AtomSetPoint != null)
						_a1AtomSetPoint.ValueChanged += new ici.ips.ChangedEventHandler<ici.ips.SignalBase>(this.ValueChanged);
					var parMin = ipsDevice.Parameters.Where(x => x.Name == "MinVal").FirstOrDefault();
					if (parMin != null)
						_minY = (double)parMin.Value;
					var parMax = ipsDevice.Parameters.Where(x => x.Name == "MaxVal").FirstOrDefault();
					if (parMax != null)
						_maxY = (double)parMax.Value;
				}
			}
		}

		public Curve GetActualCurve()
		{
			Curve curve = new Curve();
			curve.Name = "Actual";
			curve.Points.Clear();
			lock (_actualValues)
			{
				for (int i = 0; i < _actualValues.Count; i++)
				{
					// Each point's x is the sample index and its y is the stored value.
					curve.Points.Add(new ChartPoint(i, _actualValues[i]));
				}
			}
			return curve;
		}

		public Curve GetSetPointCurve()
		{
			Curve curve = new Curve();
			curve.Name = "SetPoint";
			curve.Color = System.Drawing.Color.Blue;
			curve.DashStyle = DashStyle.Dash;
			curve.Points.Clear();
			lock (_setPointValues)
			{
				for (int i = 0; i < _setPointValues.Count; i++)
				{
					curve.Points.Add(new ChartPoint(i, _setPointValues[i]));
				}
			}
			return curve;
		}

		public static bool IOSignalAtomRSCalFound(DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller controller)
		{
			// The controller and its IOSystem are checked for null before the lookup, so a missing
			// controller yields false.
			if ((controller != null) && (controller.IOSystem != null) && (controller.IOSystem.GetSignal("A1AtomRSCal") != null))
				return true;

			return false;
		}



	}
}
