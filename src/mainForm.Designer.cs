namespace CardReader
{
    partial class mainForm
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

        private void InitializeComponent()
        {
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.tsLabelCompany = new System.Windows.Forms.ToolStripLabel();
            this.tsButtonProxy = new System.Windows.Forms.ToolStripButton();
            this.readingControl = new CardReader.Controls.ReadingControl();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsLabelCompany,
            this.tsButtonProxy});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(684, 25);
            this.toolStrip.TabIndex = 0;
            // 
            // tsLabelCompany
            // 
            this.tsLabelCompany.Name = "tsLabelCompany";
            this.tsLabelCompany.Size = new System.Drawing.Size(120, 22);
            this.tsLabelCompany.Text = "cardservice.example";
            // 
            // tsButtonProxy
            // 
            this.tsButtonProxy.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsButtonProxy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsButtonProxy.Name = "tsButtonProxy";
            this.tsButtonProxy.Size = new System.Drawing.Size(140, 22);
            this.tsButtonProxy.Text = "Параметры соединения";
            this.tsButtonProxy.Click += new System.EventHandler(this.tsButtonProxy_Click);
            // 
            // readingControl
            // 
            this.readingControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.readingControl.Location = new System.Drawing.Point(0, 25);
            this.readingControl.Name = "readingControl";
            this.readingControl.Size = new System.Drawing.Size(684, 416);
            this.readingControl.TabIndex = 1;
            // 
            // mainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(684, 441);
            this.Controls.Add(this.readingControl);
            this.Controls.Add(this.toolStrip);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "mainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Считывание карты";
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ToolStrip toolStrip;
        public System.Windows.Forms.ToolStripLabel tsLabelCompany;
        private System.Windows.Forms.ToolStripButton tsButtonProxy;
        internal CardReader.Controls.ReadingControl readingControl;
    }
}
