/*
 * Decides whether the IPS part of the PIB is ready and explains why when it is not. Check attaches
 * BootWatch_OnProgress, waits up to three seconds for the PIB main node to report its
 * configuration loaded, then fails on a null PIB or IPS, on a main-node "ici" library older than
 * _requiredProtocolVersion, or on any node other than the client node instance whose configuration
 * load failed. ErrorDetails runs the same tests in the same order and builds the message for the
 * first one that fails. _manualResetEvent is the only state shared between the wait and the
 * handler.
 */
using System;
using System.Threading;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Resources;


namespace DRAVEVIO.Robotics.Paint.TPU.Screens.IPS
{
    public class DiagnosisIPS : ITpuTpuWndDiagnosisEntry
    {
        #region Constructors

        #endregion

        #region Fields

        private Version _requiredProtocolVersion = new Version(1, 0, 0, 0);
        /// <summary>
        /// Signaled by BootWatch_OnProgress and waited on by Check. It is manual-reset and nothing
        /// here resets it, so once the main node has reported, later calls of Check pass the wait
        /// at once.
        /// </summary>
        private ManualResetEvent _manualResetEvent = new ManualResetEvent(false);

        #endregion

        #region Properties

        private PIB.PIB PIB
        {
            get { return global::DRAVEVIO.Robotics.Paint.PIB.PIB.Instance; }
        }
        #endregion

        #region Methods

        private string GetString(string id)
        {
            return ResourceManager.Instance.LoadResources(this).GetString(id);
        }

        #endregion

        #region ITpuTpuWndDiagnosisEntry Members

        bool ITpuTpuWndDiagnosisEntry.Check()
        {
            try
            {
                // The handler is attached only around the wait, so progress raised outside Check
                // is not seen.
                ici.ips.BootWatch.OnProgress += BootWatch_OnProgress;
                // The result of the wait is not used: a timeout alone does not fail the check, and
                // the state tests below decide.
                _manualResetEvent.WaitOne(3000, false);
                ici.ips.BootWatch.OnProgress -= BootWatch_OnProgress;

                if (PIB is null)
                {
                    return false;
                }
                if (PIB.IPS is null)
                {
                    return false;
                }

                if (PIB.IPS.MainNode.Libraries != null)
                {
                    for (int n = 0; n < PIB.IPS.MainNode.Libraries.Length; n++)
                    {
                        if (PIB.IPS.MainNode.Libraries[n].Name.Equals("ici"))
                        {
                            if (PIB.IPS.MainNode.Libraries[n].Version < _requiredProtocolVersion)
                            {
                                return false;
                            }
                        }
                    }
                }

                // The first node other than the client node instance that shows a failed load ends
                // the check with false.
                foreach (ici.IciNode node in ici.IciClientNode.Instance.Nodes)
                {
                    if (node != ici.IciClientNode.Instance)
                    {
                        if (HaveFailedConfigLoad(ici.ips.BootWatch.GetState(node)))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return false;
            }
        }

        /// <summary>
        /// Sets the event only when the report comes from the PIB main node and that node has its
        /// configuration loaded. Reports from other nodes, or from before loading ends, leave the
        /// event as it is.
        /// </summary>
        private void BootWatch_OnProgress(ici.IciNode progress_node, ici.ips.config_info old_state)
        {
            // Address match ignores case; without the PIB or its IPS part there is no main node yet.
            if (progress_node != null && PIB != null && PIB.IPS != null && progress_node.Address.Equals(PIB.IPS.MainNode.Address, StringComparison.OrdinalIgnoreCase))
            {
                if (progress_node.IsConfigLoaded)
                {
                    _manualResetEvent.Set();
                }
            }
        }

        /// <summary>
        /// True for a null state, for any failed file, or for a node that expects files but loaded
        /// none. Total 4, loaded 0, failed 0 gives true; total 0, loaded 0 gives false; total 4,
        /// loaded 3, failed 1 gives true.
        /// </summary>
        private static bool HaveFailedConfigLoad(ici.ips.config_info state)
        {
            return state == null || state.files_failed > 0 || (state.files_total > 0 && state.files_loaded == 0);
        }

        string ITpuTpuWndDiagnosisEntry.CheckText
        {
            get
            {
                try
                {
                    return GetString("CheckingIPS");
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                return string.Empty;
            }
        }

        string ITpuTpuWndDiagnosisEntry.ErrorDetails
        {
            get
            {
                try
                {
                    if (PIB is null)
                        return GetString("CheckingIPS_ErrorDetailsNoPIB");

                    if (PIB.IPS is null)
                        return GetString("CheckingIPS_ErrorDetailsNoIPS");

                    Version iciProtocol = _requiredProtocolVersion;
                    Version pibIciProtocol = new Version(0, 0, 0, 0);
                    Version pibIpsProtocol = new Version(0, 0, 0, 0);

                    if (PIB.IPS.MainNode.Libraries != null)
                    {
                        for (int n = 0; n < PIB.IPS.MainNode.Libraries.Length; n++)
                        {
                            if (PIB.IPS.MainNode.Libraries[n].Name.Equals("ici"))
                            {
                                pibIciProtocol = PIB.IPS.MainNode.Libraries[n].Version;
                            }
                            else if (PIB.IPS.MainNode.Libraries[n].Name.Equals("ips"))
                            {
                                pibIpsProtocol = PIB.IPS.MainNode.Libraries[n].Version;
                            }
                        }
                    }

                    if (pibIciProtocol < iciProtocol)
                    {
                        // The format arguments are, in order, the ips version, the ici version,
                        // the main node RootId and the required version.
                        return string.Format(GetString("CheckingIPS_ErrorDetailsProtocol"), pibIpsProtocol, pibIciProtocol, PIB.IPS.MainNode.RootId, iciProtocol);
                    }
                    else
                    {
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();

                        foreach (ici.IciNode node in ici.IciClientNode.Instance.Nodes)
                        {
                            if (node != ici.IciClientNode.Instance)
                            {
                                // Gives each node up to about one second to create its init device
                                // list before its state is read; the result of that wait is not
                                // used.
                                WaitForInitDevListCreated(node, 1000);
                                ici.ips.config_info configInfo = ici.ips.BootWatch.GetState(node);
                                // A null state gets its own line with the node's address and
                                // State. Otherwise a positive failed-file count is reported with
                                // the node's address, and a node that expected files but loaded
                                // none gets the generic line.
                                if (HaveFailedConfigLoad(configInfo) || configInfo == null)
                                {
                                    if (configInfo == null)
                                    {
                                        sb.AppendFormat(GetString("CheckingIPS_ErrorDetailsConfigFailedStateNull"), node.Address == null ? string.Empty : node.Address, node.State);
                                        sb.AppendLine();
                                    }
                                    else
                                    {
                                        uint iFailed = configInfo.files_failed;
                                        if (iFailed != 0)
                                        {
                                            sb.AppendFormat(GetString("CheckingIPS_ErrorDetailsConfigFailedNode"), iFailed, node.Address == null ? string.Empty : TranslateAdapterIpToPIB(PIB, node.Address));
                                            sb.AppendLine();
                                        }
                                        else
                                        {
                                            sb.AppendLine(GetString("CheckingIPS_ErrorDetailsConfigFailed"));
                                        }
                                    }
                                }
                            }
                        }
                        return sb.ToString();
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Polls InitDevListCreated every 10 ms and takes 10 off timeout per poll. It returns true
        /// only if the flag was seen while timeout was still zero or above. With 1000 the loop
        /// sleeps at most 101 times, from 1000 down to 0, ends at -10 and returns false; a flag
        /// that is already set returns true at once. Exceptions are logged and give false.
        /// </summary>
        private static bool WaitForInitDevListCreated(ici.IciNode node, int timeout)
        {
            bool isCreated = false;
            int pollDt = 10;
            try
            {
                while (!node.InitDevListCreated && timeout >= 0)
                {
                    System.Threading.Thread.Sleep(pollDt);
                    timeout -= pollDt;
                }
                isCreated = (timeout >= 0);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return isCreated;
        }

        /// <summary>
        /// Replaces every occurrence of the main node's address inside nodeAddress with the
        /// localized "PIB" text. Null or empty input comes back as it was.
        /// </summary>
        private string TranslateAdapterIpToPIB(PIB.PIB pib, string nodeAddress)
        {
            if (!string.IsNullOrEmpty(nodeAddress))
            {
                return nodeAddress.Replace(pib.IPS.MainNode.Address, GetString("PIB"));
            }

            return nodeAddress;
        }
        #endregion
    }
}
