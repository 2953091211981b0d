/*
 * Shows, in the system information tree, the modules of the ici client node instance under a root
 * named "TPU ici". Init builds that root into m_gridItem, and every ITpuPropertyItem member
 * forwards to it. Before Init succeeds, the guarded members log and return null, false or an empty
 * string, while ReadOnly, Tag and BackgroundBrush forward with no guard. Unlike IpsInfoNode, no
 * attached nodes are walked and no resources are loaded.
 */
using System;
using System.Text;
using System.Collections.Generic;

using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Screens.SystemInfo;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.IPS
{
    public class TpuIpsInfoNode : ITpuPropertyItem, SystemInfo.ISystemInfoNode
    {
        /// <summary>
        /// Root item built by Init; null until Init succeeds.
        /// </summary>
        private TpuPropertyItem m_gridItem = null;

        #region ITpuPropertyItem Members

        #region Properties

        IList<ITpuPropertyItem> ITpuPropertyItem.Children
        {
            get
            {
                try
                {
                    return m_gridItem.Children;
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    return null;
                }
            }
        }

        bool ITpuPropertyItem.Expanded
        {
            get
            {
                try
                {
                    return m_gridItem.Expanded;
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    return false;
                }
            }
            set
            {
                try
                {
                    m_gridItem.Expanded = value;
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }
        }

        bool ITpuPropertyItem.ReadOnly
        {
            get { return m_gridItem.ReadOnly; }
            set { m_gridItem.ReadOnly = value; }
        }

        object ITpuPropertyItem.Tag
        {
            get { return m_gridItem.Tag; }
            set { m_gridItem.Tag = value; }
        }

        string ITpuPropertyItem.Name
        {
            get
            {
                try
                {
                    return m_gridItem.Name;
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    return string.Empty;
                }
            }
        }

        string ITpuPropertyItem.Type
        {
            get
            {
                try
                {
                    return m_gridItem.Type;
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    return string.Empty;
                }
            }
        }

        object ITpuPropertyItem.Value
        {
            get
            {
                try
                {
                    return m_gridItem.Value;
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    return null;
                }
            }
        }

        System.Drawing.SolidBrush ITpuPropertyItem.BackgroundBrush
        {
            get { return m_gridItem.BackgroundBrush; }
            set { m_gridItem.BackgroundBrush = value; }
        }

        #endregion

        #endregion

        #region ISystemInfoNode Members

        /// <summary>
        /// Returns false when the PIB is missing, building the tree fails or an unexpected error
        /// occurs; the error is logged.
        /// </summary>
        bool SystemInfo.ISystemInfoNode.Init(ITpuApplication iTpuApplication)
        {
            try
            {
                PIB.PIB pib = PIB.PIB.Instance;

                // Only the presence of the PIB is checked; the tree is read from the client node
                // instance, not from the PIB.
                if (pib == null)
                {
                    Log.Msg(Log.Severity.Critical, this.GetType().ToString() + "::ISystemInfoNode.Init:pib == null");
                    return false;
                }
                try
                {
                    // A null parent makes get_versions create a new root, so each call of Init
                    // rebuilds the root and its module entries.
                    m_gridItem = get_versions(null, ici.IciClientNode.Instance);
                    // The root starts collapsed.
                    m_gridItem.Expanded = false;
                }
                catch (Exception ex2)
                {
                    Log.Exception(ex2);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return false;
            }

            return true;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A null parent creates a new "TPU ici" root. Only when node is the client node instance
        /// does it add one leaf per entry of that instance's ModuleInfoList, named by its ToString
        /// text. Any other node returns parent unchanged, and ports are not followed. A client node
        /// with three modules yields a root with three children.
        /// </summary>
        private static TpuPropertyItem get_versions(TpuPropertyItem parent, ici.IciNode node)
        {
            if (parent is null)
                parent = new TpuPropertyItem("TPU ici", string.Empty);

            if (node == ici.IciClientNode.Instance)
            {
                foreach (ici.ModuleInfo m in ici.IciClientNode.Instance.ModuleInfoList)
                {
                    parent.Children.Add(new TpuPropertyItem(m.ToString(), string.Empty));
                }
            }

            return parent;
        }

        private static string format(long ip)
        {
            StringBuilder txt = new StringBuilder();

            try
            {
                txt.Append((ip >> 24) & 0xFF);
                txt.Append(".");
                txt.Append((ip >> 16) & 0xFF);
                txt.Append(".");
                txt.Append((ip >> 8) & 0xFF);
                txt.Append(".");
                txt.Append(ip & 0xFF);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return txt.ToString();
        }

        #endregion
    }
}
