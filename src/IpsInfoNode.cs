/*
 * Shows, in the system information tree, the IPS nodes reachable from the client node, each with
 * its module entries. Init builds a TpuPropertyItem tree rooted at "IPS" into m_gridItem, and
 * every ITpuPropertyItem member then forwards to that root. Init has to succeed first. Until then
 * m_gridItem is null, and the guarded members log and return null, false or an empty string.
 * ReadOnly, Tag and BackgroundBrush forward with no guard.
 */
using System;
using System.Text;
using System.Collections.Generic;

using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Screens.SystemInfo;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Resources;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.IPS
{
    public class IpsInfoNode : ITpuPropertyItem, SystemInfo.ISystemInfoNode
    {
        /// <summary>
        /// Root of the tree; null until Init succeeds, and left as it was when building fails.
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
        /// Fails for a missing PIB or missing resources, or when building the tree fails; the error
        /// is logged.
        /// </summary>
        bool SystemInfo.ISystemInfoNode.Init(ITpuApplication iTpuApplication)
        {
            try
            {
                PIB.PIB pib = PIB.PIB.Instance;

                // Checked before any tree is built, so a null PIB leaves m_gridItem as it was.
                if (pib is null)
                {
                    Log.Msg(Log.Severity.Critical, this.GetType().ToString() + "::ISystemInfoNode.Init:pib == null");
                    return false;
                }

                Resources.Resources resources = ResourceManager.Instance.LoadResources(this);

                if (resources is null)
                {
                    Log.Msg(Log.Severity.Critical, this.GetType().ToString() + "::ISystemInfoNode.Init:resources == null");
                    return false;
                }

                try
                {
                    // Starts from the client node instance, whose own modules are not listed in
                    // this tree.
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
        /// Walks ports and attached nodes recursively. A null parent creates a new "IPS" root. Any
        /// node other than the client node gets an item named by its FullAddress, with one leaf per
        /// module first and then one entry per node on its ports; that item is added under parent.
        /// The client node gets no item of its own, and its attached nodes go straight under
        /// parent. The method returns parent. Example: client, then X, then Y gives IPS &gt; X &gt;
        /// (X's modules, Y &gt; Y's modules).
        /// </summary>
        private static TpuPropertyItem get_versions(TpuPropertyItem parent, ici.IciNode node)
        {
            if (parent is null)
                parent = new TpuPropertyItem("IPS", string.Empty);

            if (node != ici.IciClientNode.Instance)
            {
                TpuPropertyItem nodeItem = new TpuPropertyItem(node.FullAddress, string.Empty);

                // Each module becomes a leaf named by its ToString text.
                foreach (ici.ModuleInfo m in node.ModuleInfoList)
                {
                    nodeItem.Children.Add(new TpuPropertyItem(m.ToString(), string.Empty));
                }

                foreach (ici.IciPort port in node.AttachedPorts)
                {
                    foreach (ici.IciNode n in port.AttachedNodes)
                    {
                        // Returns nodeItem itself, so the reassignment keeps the same entry.
                        nodeItem = get_versions(nodeItem, n);
                    }
                }
                // Entries appear in port order and, within a port, in attached-node order.
                parent.Children.Add(nodeItem);
            }
            else
            {
                foreach (ici.IciPort port in node.AttachedPorts)
                {
                    foreach (ici.IciNode n in port.AttachedNodes)
                    {
                        get_versions(parent, n);
                    }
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
