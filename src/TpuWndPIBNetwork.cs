/*
 * Shows the IPv4 address, subnet mask and gateway of the first adapter in PIB.Network, lets the
 * user edit them, and saves them as manual settings. After data initialization the adapter is
 * rebuilt and its values are written into three digit selectors in zero-padded form, such as
 * 192.168.001.010. When a selector's value differs from the adapter, it is converted back to short
 * form and copied into the Adapter object, and the Save menu item is enabled. Saving forces manual
 * addressing, persists the adapter, rebuilds it and reloads the view. The view is enabled only
 * while the IPS main node is Active, and closing with unsaved changes asks Yes/No/Cancel through a
 * popup handled in TpuPopupFinished.
 */
using DRAVEVIO.Robotics.Paint.IPS.Util;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using static DRAVEVIO.Robotics.Paint.TPU.Controls.TpuShortcutBar;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Base;
using ici;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.IPS
{
    public partial class TpuWndPIBNetwork : TpuWindowBasePaint
    {
        /// <summary>
        /// Cached adapter, filled on the first read of Adapter and not reset in this class, so
        /// every later read returns the same object.
        /// </summary>
        private DRAVEVIO.Robotics.Paint.IPS.Util.Adapter _adapter;

        /// <summary>
        /// Each selector gets the same regular-expression validation entry for four dot-separated
        /// octets. The alternatives 25[0-5], 2[0-4][0-9] and [01]?[0-9][0-9]? accept 0 to 255
        /// including zero-padded forms like 001, which matches the padded text the selectors show.
        /// A failure during construction is logged and not rethrown.
        /// </summary>
        public TpuWndPIBNetwork()
        {
            try
            {
                InitializeComponent();

                // Validation of IPAddress
                tpuSelectorIpAddress.ValidationEntries.Add(new ValidationRegularExpression(@"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b"));
               
                // Validation of SubnetMask
                tpuSelectorSubnet.ValidationEntries.Add(new ValidationRegularExpression(@"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b"));

                // Validation of GateWay
                tpuSelectorGateway.ValidationEntries.Add(new ValidationRegularExpression(@"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b"));
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        
        /// <summary>
        /// Read adapter
        /// </summary>
        public Adapter Adapter
        {
            get
            {
                try
                {
                    if (_adapter == null)
                    {
                        // Only the first adapter is ever used; if the list is empty, the exception
                        // is logged and rethrown to the caller of Adapter.
                        _adapter = TpuWindowBasePaint.PIB.Network.Adapters[0];
                    }
                    return _adapter;
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Overloaded by the user interface class to execute actions after the window is activated.
        /// </summary>
        protected override void TpuActivate()
        {
            // The view starts disabled; UpdateAdapter or an IPS state change enables it once data
            // is loaded and the main node is Active.
            base.EnableView(false);
        }

        /// <summary>
        /// This method is called when the screen is initialized and should hold any code to initialize the data.
        /// </summary>
        /// <returns>The data initialized in this method</returns>
        protected override object TpuInitializeData()
        {
            try
            {
                base.TpuInitializeData();

                // This subscription must be paired with the removal in TpuDeinitializeData. The
                // method returns null, so TpuInitializeDataFinished receives null as its data.
                TpuWindowBasePaint.PIB.IPS.OnStateChange += new OnStateChangeDelegate(IPS_OnStateChange);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return null;
        }

        /// <summary>
        /// Overloaded by the user interface class to execute code when the data is fully initialized.
        /// </summary>
        /// <param name="data"></param>
        protected override void TpuInitializeDataFinished(object data)
        {
            try
            {
                base.TpuInitializeDataFinished(data);

                // BuildAdapter runs before UpdateAdapter reads the values; here its bool result is
                // not checked. Exceptions are logged and rethrown.
                Adapter.BuildAdapter();

                //update values
                this.UpdateAdapter();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw;
            }
        }

        /// <summary>
        /// Manage events caused by the IPS manager notifying a node state change
        /// by updating the view according to the node state.
        /// If the IPS main node is in state Active, then enable the view, otherwise disable it.
        /// </summary>
        /// <param name="node"> The node that changed the state</param>
        /// <param name="newState">The new state</param>
        /// <param name="oldState">The old state</param>
        private void IPS_OnStateChange(IciNode node, NodeState newState, NodeState oldState)
        {
            Log.Msg(Log.Severity.Debug, string.Format("IPS_OnStateChange {0} -> {1}.", oldState.ToString(), newState.ToString()));
            // Only state changes of the IPS main node affect this screen; changes of other nodes
            // are just logged.
            if ((node.Equals(TpuWindowBasePaint.PIB.IPS.MainNode)))
            {
                // BeginInvoke queues EnableView to run on the thread that owns the window's handle
                // without blocking the caller. The view is enabled only for the Active state.
                BeginInvoke((Handler<bool>)this.EnableView, newState == NodeState.Active);
            }
        }

        /// <summary>
        /// This method is called when the Window is closed and should hold any code that deallocates data.
        /// </summary>
        protected override void TpuDeinitializeData()
        {
            try
            {
                base.TpuDeinitializeData();
                // Removing works with a new delegate instance because delegates compare equal by
                // target and method.
                TpuWindowBasePaint.PIB.IPS.OnStateChange -= new OnStateChangeDelegate(IPS_OnStateChange);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Fills the adapter label and the three selectors. The label is the AdapterName resource
        /// formatted with the adapter name, followed by ", " and the addressing method. Save is
        /// disabled after the selectors are set, so values just loaded from the adapter do not
        /// count as pending edits.
        /// </summary>
        private void UpdateAdapter()
        {
            if (this.Adapter != null)
            {
               
                //update LAN adapter information
                lblAdapter.Text = string.Format(this.GetString("AdapterName"), this.Adapter.Name);
                lblAdapter.Text += ", " + this.Adapter.LANAdapterMethod.ToString();

                //update IP address
                tpuSelectorIpAddress.Value = IpAdressShortToLong(this.Adapter.IPAddress.ToString());
                // SubNetMask is held as a long, so format first turns it into dotted text;
                // IPAddress and Gateway use their ToString form.
                tpuSelectorSubnet.Value =  IpAdressShortToLong(format(this.Adapter.SubNetMask)  );
                tpuSelectorGateway.Value = IpAdressShortToLong(this.Adapter.Gateway.ToString());
                base.EnableView(TpuWindowBasePaint.PIB.IPS.MainNode.State == NodeState.Active);
                base.TpuFocusFirst();
                this.Menu.GetItem("Save").Enabled = false;
                this.Menu.Invalidate();
            }
        }
       

        /// <summary>
        /// Converts a 32-bit value into dotted text, most significant byte first. For example
        /// 4294967040 (0xFFFFFF00) gives 255.255.255.0. The 0xFF masks ignore any bits above the
        /// low 32.
        /// </summary>
        private static string format(long ip)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append((ip >> 24) & 0xFF);
            builder.Append('.');
            builder.Append((ip >> 16) & 0xFF);
            builder.Append('.');
            builder.Append((ip >> 8) & 0xFF);
            builder.Append('.');
            builder.Append(ip & 0xFF);
            return builder.ToString();
        }
        public static long Parse(string sIPAddress)
        {
            Match match = Regex.Match(sIPAddress, @"^(\d{1,3})\.(\d{1,3})\.(\d{1,3})\.(\d{1,3})$");
            long ip1 = 0;
            long ip2 = 0;
            long ip3 = 0;
            long ip4 = 0;

            if (match.Success)
            {
                try
                {
                    ip1 = System.Convert.ToInt64(match.Groups[1].ToString());
                    ip2 = System.Convert.ToInt64(match.Groups[2].ToString());
                    ip3 = System.Convert.ToInt64(match.Groups[3].ToString());
                    ip4 = System.Convert.ToInt64(match.Groups[4].ToString());
                }
                catch (FormatException e)
                {
                    throw e;
                }
                catch (OverflowException e)
                {
                    throw e;
                }

                // The pattern allows up to three digits, so values from 256 to 999 are rejected
                // here with OverflowException.
                if (ip1 < 0 || ip1 > 255 ||
                    ip2 < 0 || ip2 > 255 ||
                    ip3 < 0 || ip3 > 255 ||
                    ip4 < 0 || ip4 > 255)
                {
                    throw new OverflowException("Invalid Octet range for " + sIPAddress);
                }
                return (ip1 << 24) + (ip2 << 16) + (ip3 << 8) + ip4;
            }
            else
            {
                throw new FormatException("Invalid IPAddress: " + sIPAddress);
            }
        }
                
        /// <summary>
        /// Only the "Save" shortcut is handled; other IDs are ignored.
        /// </summary>
        public override void OnTpuCommand(TpuShortcut sender)
        {
            try
            {
                switch (sender.ID)
                {
                    case "Save":
                        {
                            this.SaveConfiguration();
                        } break;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Save the configuration to persistent memory
        /// </summary>
        private void SaveConfiguration()
        {
            // Order matters. The method is forced to Manual, then Save persists the adapter, then
            // BuildAdapter reloads it. The success message needs both calls to succeed.
            // UpdateAdapter runs after any successful Save, even if the rebuild fails. A failed
            // Save leaves the menu item enabled so the user can retry.
            try
            {
                if (this.Adapter != null)
                {
                    //always use LANAdapterMethod = manual
                    this.Adapter.LANAdapterMethod = LANAdapterMethod.Manual;

                    //sync adapter
                    if (this.Adapter.Save())
                    {
                        //update adapter
                        if (this.Adapter.BuildAdapter())
                        {
                            base.TpuShowMessage(GetString("NewSettingsSaved"), enumIndicatorType.Good);
                            
                            //disable save menu
                            if (MenuSaveEnabled)
                            {
                                this.MenuSaveEnabled = false;
                            }
                        }
                        else
                        {
                            base.TpuShowMessage(GetString("NewSettingsFailed"), enumIndicatorType.Error);
                        }

                        UpdateAdapter();
                    }
                    else
                    {
                        base.TpuShowMessage(GetString("NewSettingsFailed"), enumIndicatorType.Error);
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        private string IpAdressShortToLong(string ip)
        {
            try
            {
                // Make every IP between dots have three digits between dots
                Regex r = new Regex(@"[^ .]+");
                Match m = r.Match(ip);
                StringBuilder res;
                bool firstTurn = true;
                res = new StringBuilder();
                while (m.Success)
                {
                    if (firstTurn)
                    {
                        firstTurn = false;
                    }
                    else
                    {
                        res.Append('.');
                    }

                    res.Append(int.Parse(m.Value).ToString("000"));
                    m = m.NextMatch();
                }

                return res.ToString();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return string.Empty;
            }
        }

        private string IpAdressLongToShort(string ip)
        {
            
            try
            {
                Regex r = new Regex(@"[^ .]+");
                Match m = r.Match(ip);
                StringBuilder res;
                bool firstTurn = true;
                res = new StringBuilder();
                while (m.Success)
                {
                    if (firstTurn)
                    {
                        firstTurn = false;
                    }
                    else
                    {
                        res.Append('.');
                    }

                    string temp = m.Value.TrimStart('0');
                    // A run of zeros such as "000" trims to nothing, so it is put back as "0".
                    if (temp.Length == 0)
                    {
                        temp = "0";
                    }
                    res.Append(temp);
                    m = m.NextMatch();
                }

                return res.ToString();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return string.Empty;
            }
        }

        private void tpuSelectorIpAddress_ValueChanged(TpuSelector sender, string value)
        {
            try
            {
                // Compares the short form with the adapter's text form, so a padded value equal to
                // the current address changes nothing and leaves Save as it was. If
                // IPAddress.Parse throws on bad text, the exception is logged and the adapter
                // keeps its value.
                if (IpAdressLongToShort(value) != this.Adapter.IPAddress.ToString())
                {
                    this.Adapter.IPAddress = IPAddress.Parse(IpAdressLongToShort(value));

                    if (!MenuSaveEnabled)
                    {
                        this.MenuSaveEnabled = true;

                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        private void tpuSelectorSubnet_ValueChanged(TpuSelector sender, string value)
        {
            try
            {
                // The mask is stored as a long, so it is compared as a number through Parse. An
                // out-of-range or malformed value throws, is logged, and leaves the adapter
                // unchanged.
                if (Parse(IpAdressLongToShort(value)) != this.Adapter.SubNetMask)
                {
                    this.Adapter.SubNetMask = Parse(IpAdressLongToShort(value));

                    if (!MenuSaveEnabled)
                    {
                        this.MenuSaveEnabled = true;

                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        private void tpuSelectorGateway_ValueChanged(TpuSelector sender, string value)
        {
            try
            {
                // Same rule as for the IP address: only a differing, parsable gateway is stored,
                // and only then is Save enabled.
                if (IpAdressLongToShort(value) != this.Adapter.Gateway.ToString())
                {
                    this.Adapter.Gateway = IPAddress.Parse(IpAdressLongToShort(value));
                    
                    if (!MenuSaveEnabled)
                    {
                        this.MenuSaveEnabled = true;
                        
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }
       

        /// <summary>
        /// Prompt user if we should save when exiting the window
        /// </summary>
        /// <returns></returns>
        public override bool TpuCanCloseWindow()
        {
            try
            {
                // If the adapter reports unsaved changes, a Yes/No/Cancel question with Yes as
                // default is shown and closing is refused. TpuPopupFinished then finishes the
                // window itself depending on the answer.
                if (this.Adapter != null && this.Adapter.Modified)
                {
                    base.TpuShowPopup(new TpuPopupMessage(GetString("AdapterSettingsModifiedSaveChanges"), Buttons.Yes | Buttons.No | Buttons.Cancel | Buttons.Question, Buttons.Yes));
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return base.TpuCanCloseWindow();
        }
      
        /// <summary>
        /// bool flag: toogle Save-menu
        /// </summary>
        private bool MenuSaveEnabled
        {
            // The Save item's Enabled state is the only store for this flag, so it cannot drift
            // from what the menu shows. The setter also invalidates the menu so the change is
            // redrawn.
            get
            {
                return this.Menu.GetItem("Save").Enabled;
            }
            set
            {
                this.Menu.GetItem("Save").Enabled = value;
                this.Menu.Invalidate();
            }
        }


        /// <summary>
        /// Overloaded by the user interface class to handle close of popups, the popup field 
        /// has been reset to null when the method is called.
        /// </summary>
        /// <param name="tpuPopup">Reference to the popup dialog that was closed.</param>
        protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
        {
            try
            {
                base.TpuPopupFinished(tpuPopup);

                // Only message popups are handled; any other popup type falls through with nothing
                // more done.
                TpuPopupMessage messagePopup = tpuPopup as TpuPopupMessage;
                if (messagePopup != null)
                {
                    switch (messagePopup.Result)
                    {
                        // Answer Yes
                        case Buttons.Yes:
                            {
                                // Yes saves like SaveConfiguration but without rebuilding or
                                // reloading the view. A failed Save is only logged, and the window
                                // still closes.
                                MenuSaveEnabled = false;
                                if (this.Adapter != null)
                                {
                                    // As on Save: the entered addresses are static ones.
                                    this.Adapter.LANAdapterMethod = LANAdapterMethod.Manual;
                                    if(!this.Adapter.Save())
                                    {
                                        Log.Msg(Log.Severity.Error,this.GetType().ToString() + "::Saving adapter settings failed!()");
                                    }
                                }
                                base.TpuHideMessage();
                                base.TpuFinishWindow();
                            } break;

                        // Answer No
                        case Buttons.No:
                            {
                                // No closes the window without saving; Cancel and OK leave it open
                                // with the edits still in place.
                                base.TpuFinishWindow();
                            } break;

                        // Answer Cancel
                        case Buttons.Cancel: break;

                        // Answer OK
                        case Buttons.OK: break;
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }
    }
}
