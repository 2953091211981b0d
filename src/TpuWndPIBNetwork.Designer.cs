using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Paint.TPU.Controls;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.IPS
{
    partial class TpuWndPIBNetwork
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblIpAddress = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.lblSubnetMask = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.lblGateway = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.tpuSelectorIpAddress = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuSelector();
            this.tpuSelectorSubnet = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuSelector();
            this.tpuSelectorGateway = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuSelector();
            this.lblAdapter = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.SuspendLayout();
            // 
            // lblIpAddress
            // 
            this.lblIpAddress.Alignment = System.Drawing.StringAlignment.Near;
            this.lblIpAddress.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.lblIpAddress.DoubleBuffered = true;
            this.lblIpAddress.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblIpAddress.LineAlignment = System.Drawing.StringAlignment.Center;
            this.lblIpAddress.Location = new System.Drawing.Point(17, 61);
            this.lblIpAddress.Name = "lblIpAddress";
            this.lblIpAddress.Size = new System.Drawing.Size(95, 24);
            this.lblIpAddress.TabIndex = 1;
            this.lblIpAddress.Text = "IP Address:";
            this.lblIpAddress.Transparent = true;
            // 
            // lblSubnetMask
            // 
            this.lblSubnetMask.Alignment = System.Drawing.StringAlignment.Near;
            this.lblSubnetMask.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.lblSubnetMask.DoubleBuffered = true;
            this.lblSubnetMask.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblSubnetMask.LineAlignment = System.Drawing.StringAlignment.Center;
            this.lblSubnetMask.Location = new System.Drawing.Point(17, 100);
            this.lblSubnetMask.Name = "lblSubnetMask";
            this.lblSubnetMask.Size = new System.Drawing.Size(95, 24);
            this.lblSubnetMask.TabIndex = 3;
            this.lblSubnetMask.Text = "Subnet mask:";
            this.lblSubnetMask.Transparent = true;
            // 
            // lblGateway
            // 
            this.lblGateway.Alignment = System.Drawing.StringAlignment.Near;
            this.lblGateway.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.lblGateway.DoubleBuffered = true;
            this.lblGateway.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblGateway.LineAlignment = System.Drawing.StringAlignment.Center;
            this.lblGateway.Location = new System.Drawing.Point(17, 138);
            this.lblGateway.Name = "lblGateway";
            this.lblGateway.Size = new System.Drawing.Size(95, 24);
            this.lblGateway.TabIndex = 5;
            this.lblGateway.Text = "Gateway:";
            this.lblGateway.Transparent = true;
            // 
            // tpuSelectorIpAddress
            // 
            this.tpuSelectorIpAddress.BackColor = System.Drawing.Color.White;
            this.tpuSelectorIpAddress.Characters = new char[] {
        '0',
        '1',
        '2',
        '3',
        '4',
        '5',
        '6',
        '7',
        '8',
        '9'};
            this.tpuSelectorIpAddress.DoubleBuffered = false;
            this.tpuSelectorIpAddress.Font = new System.Drawing.Font("Tahoma", 10F);
            this.tpuSelectorIpAddress.Location = new System.Drawing.Point(118, 53);
            this.tpuSelectorIpAddress.Name = "tpuSelectorIpAddress";
            this.tpuSelectorIpAddress.Size = new System.Drawing.Size(185, 40);
            this.tpuSelectorIpAddress.TabIndex = 2;
            this.tpuSelectorIpAddress.Transparent = true;
            this.tpuSelectorIpAddress.Value = "000.000.000.000";
            this.tpuSelectorIpAddress.ValueChanged += new DRAVEVIO.Robotics.Paint.TPU.EventHandler<DRAVEVIO.Robotics.Paint.TPU.Controls.TpuSelector, string>(this.tpuSelectorIpAddress_ValueChanged);
            // 
            // tpuSelectorSubnet
            // 
            this.tpuSelectorSubnet.BackColor = System.Drawing.Color.White;
            this.tpuSelectorSubnet.Characters = new char[] {
        '0',
        '1',
        '2',
        '3',
        '4',
        '5',
        '6',
        '7',
        '8',
        '9'};
            this.tpuSelectorSubnet.DoubleBuffered = false;
            this.tpuSelectorSubnet.Font = new System.Drawing.Font("Tahoma", 10F);
            this.tpuSelectorSubnet.Location = new System.Drawing.Point(118, 92);
            this.tpuSelectorSubnet.Name = "tpuSelectorSubnet";
            this.tpuSelectorSubnet.Size = new System.Drawing.Size(185, 40);
            this.tpuSelectorSubnet.TabIndex = 4;
            this.tpuSelectorSubnet.Transparent = true;
            this.tpuSelectorSubnet.Value = "000.000.000.000";
            this.tpuSelectorSubnet.ValueChanged += new DRAVEVIO.Robotics.Paint.TPU.EventHandler<DRAVEVIO.Robotics.Paint.TPU.Controls.TpuSelector, string>(this.tpuSelectorSubnet_ValueChanged);
            // 
            // tpuSelectorGateway
            // 
            this.tpuSelectorGateway.BackColor = System.Drawing.Color.White;
            this.tpuSelectorGateway.Characters = new char[] {
        '0',
        '1',
        '2',
        '3',
        '4',
        '5',
        '6',
        '7',
        '8',
        '9'};
            this.tpuSelectorGateway.DoubleBuffered = false;
            this.tpuSelectorGateway.Font = new System.Drawing.Font("Tahoma", 10F);
            this.tpuSelectorGateway.Location = new System.Drawing.Point(118, 131);
            this.tpuSelectorGateway.Name = "tpuSelectorGateway";
            this.tpuSelectorGateway.Size = new System.Drawing.Size(185, 40);
            this.tpuSelectorGateway.TabIndex = 6;
            this.tpuSelectorGateway.Transparent = true;
            this.tpuSelectorGateway.Value = "000.000.000.000";
            this.tpuSelectorGateway.ValueChanged += new DRAVEVIO.Robotics.Paint.TPU.EventHandler<DRAVEVIO.Robotics.Paint.TPU.Controls.TpuSelector, string>(this.tpuSelectorGateway_ValueChanged);
            // 
            // lblAdapter
            // 
            this.lblAdapter.Alignment = System.Drawing.StringAlignment.Near;
            this.lblAdapter.BackColor = System.Drawing.Color.White;
            this.lblAdapter.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.lblAdapter.DoubleBuffered = false;
            this.lblAdapter.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblAdapter.LineAlignment = System.Drawing.StringAlignment.Center;
            this.lblAdapter.Location = new System.Drawing.Point(17, 22);
            this.lblAdapter.Name = "lblAdapter";
            this.lblAdapter.Size = new System.Drawing.Size(286, 20);
            this.lblAdapter.TabIndex = 0;
            this.lblAdapter.Text = "";
            this.lblAdapter.Transparent = true;
            // 
            // TpuWndPIBNetwork
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.lblAdapter);
            this.Controls.Add(this.tpuSelectorGateway);
            this.Controls.Add(this.tpuSelectorSubnet);
            this.Controls.Add(this.tpuSelectorIpAddress);
            this.Controls.Add(this.lblGateway);
            this.Controls.Add(this.lblSubnetMask);
            this.Controls.Add(this.lblIpAddress);
            this.Name = "TpuWndPIBNetwork";
            this.Size = new System.Drawing.Size(320, 192);
            this.ResumeLayout(false);

        }

        #endregion

        private TpuLabel lblIpAddress;
        private TpuLabel lblSubnetMask;
        private TpuLabel lblGateway;
        private TpuSelector tpuSelectorIpAddress;
        private TpuSelector tpuSelectorSubnet;
        private TpuSelector tpuSelectorGateway;
        private TpuLabel lblAdapter;
    }
}
