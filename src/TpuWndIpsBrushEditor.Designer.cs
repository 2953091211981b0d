namespace DRAVEVIO.Robotics.Paint.TPU.Screens.IPS
{
    partial class TpuWndIpsBrushEditor
    {
        private System.ComponentModel.IContainer components = null;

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
            this.gridData = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid();
            this.lblInfoLeft = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.lblInfoRight = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.tpuRectangle = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuRectangle();
            this.SuspendLayout();
            // 
            // gridData
            // 
            this.gridData.BackColor = System.Drawing.Color.White;
            this.gridData.Background = System.Drawing.Color.White;
            this.gridData.Column = 0;
            this.gridData.ColumnsHeader = 0;
            this.gridData.DoubleBuffered = true;
            this.gridData.Location = new System.Drawing.Point(0, 0);
            this.gridData.Name = "gridData";
            this.gridData.Row = 0;
            this.gridData.RowsHeader = 1;
            this.gridData.ScrollBars = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuScrollableControlBase.enumScrollBars.None;
            this.gridData.Size = new System.Drawing.Size(320, 169);
            this.gridData.TabIndex = 0;
            this.gridData.Transparent = false;
            this.gridData.WholeLineSelection = false;
            this.gridData.OnCursorChanged += new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid.TpuGrid_OnCursorChanged(this.gridData_OnCursorChanged);
            this.gridData.OnEnter += new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid.TpuGrid_OnEnter(this.gridData_OnEnter);
            // 
            // lblInfoLeft
            // 
            this.lblInfoLeft.Alignment = System.Drawing.StringAlignment.Near;
            this.lblInfoLeft.BackColor = System.Drawing.Color.White;
            this.lblInfoLeft.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.lblInfoLeft.DoubleBuffered = false;
            this.lblInfoLeft.LineAlignment = System.Drawing.StringAlignment.Center;
            this.lblInfoLeft.Location = new System.Drawing.Point(4, 171);
            this.lblInfoLeft.Name = "lblInfoLeft";
            this.lblInfoLeft.Size = new System.Drawing.Size(150, 18);
            this.lblInfoLeft.TabIndex = 2;
            this.lblInfoLeft.Transparent = true;
            // 
            // lblInfoRight
            // 
            this.lblInfoRight.Alignment = System.Drawing.StringAlignment.Far;
            this.lblInfoRight.BackColor = System.Drawing.Color.White;
            this.lblInfoRight.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.lblInfoRight.DoubleBuffered = false;
            this.lblInfoRight.LineAlignment = System.Drawing.StringAlignment.Center;
            this.lblInfoRight.Location = new System.Drawing.Point(167, 171);
            this.lblInfoRight.Name = "lblInfoRight";
            this.lblInfoRight.Size = new System.Drawing.Size(150, 18);
            this.lblInfoRight.TabIndex = 3;
            this.lblInfoRight.Transparent = true;
            // 
            // tpuRectangle
            // 
            this.tpuRectangle.BackColor = System.Drawing.Color.White;
            this.tpuRectangle.Color = System.Drawing.Color.Black;
            this.tpuRectangle.DoubleBuffered = false;
            this.tpuRectangle.Location = new System.Drawing.Point(0, 169);
            this.tpuRectangle.Name = "tpuRectangle";
            this.tpuRectangle.Size = new System.Drawing.Size(320, 24);
            this.tpuRectangle.Style = DRAVEVIO.Robotics.Paint.TPU.Controls.RectangleStyle.Solid;
            this.tpuRectangle.TabIndex = 1;
            this.tpuRectangle.Transparent = false;
            // 
            // TpuWndIpsBrushEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblInfoRight);
            this.Controls.Add(this.lblInfoLeft);
            this.Controls.Add(this.gridData);
            this.Controls.Add(this.tpuRectangle);
            this.Name = "TpuWndIpsBrushEditor";
            this.Size = new System.Drawing.Size(320, 192);
            this.ResumeLayout(false);
        }

        #endregion

        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid gridData;
        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel lblInfoLeft;
        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel lblInfoRight;
        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuRectangle tpuRectangle;
    }
}
