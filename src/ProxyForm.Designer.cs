namespace CardReader
{
    partial class ProxyForm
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
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txProxyPass = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txProxyUser = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.checkProxyAuth = new System.Windows.Forms.CheckBox();
            this.numProxyPort = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.txProxyAddress = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.radioManualProxy = new System.Windows.Forms.RadioButton();
            this.radioSystemProxy = new System.Windows.Forms.RadioButton();
            this.radioNoProxy = new System.Windows.Forms.RadioButton();
            this.btnTest = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numProxyPort)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txProxyPass);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.txProxyUser);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.checkProxyAuth);
            this.groupBox1.Controls.Add(this.numProxyPort);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.txProxyAddress);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.radioManualProxy);
            this.groupBox1.Controls.Add(this.radioSystemProxy);
            this.groupBox1.Controls.Add(this.radioNoProxy);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(431, 196);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Настройки прокси для доступа в Интернет";
            // 
            // txProxyPass
            // 
            this.txProxyPass.Location = new System.Drawing.Point(109, 163);
            this.txProxyPass.Name = "txProxyPass";
            this.txProxyPass.Size = new System.Drawing.Size(185, 20);
            this.txProxyPass.TabIndex = 11;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(48, 166);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(48, 13);
            this.label4.TabIndex = 10;
            this.label4.Text = "Пароль:";
            // 
            // txProxyUser
            // 
            this.txProxyUser.Location = new System.Drawing.Point(109, 137);
            this.txProxyUser.Name = "txProxyUser";
            this.txProxyUser.Size = new System.Drawing.Size(185, 20);
            this.txProxyUser.TabIndex = 9;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(48, 140);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(41, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "Логин:";
            // 
            // checkProxyAuth
            // 
            this.checkProxyAuth.AutoSize = true;
            this.checkProxyAuth.Location = new System.Drawing.Point(28, 114);
            this.checkProxyAuth.Name = "checkProxyAuth";
            this.checkProxyAuth.Size = new System.Drawing.Size(265, 17);
            this.checkProxyAuth.TabIndex = 7;
            this.checkProxyAuth.Text = "Для прокси-сервера требуется логин и пароль";
            this.checkProxyAuth.UseVisualStyleBackColor = true;
            // 
            // numProxyPort
            // 
            this.numProxyPort.Location = new System.Drawing.Point(341, 88);
            this.numProxyPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numProxyPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numProxyPort.Name = "numProxyPort";
            this.numProxyPort.Size = new System.Drawing.Size(84, 20);
            this.numProxyPort.TabIndex = 6;
            this.numProxyPort.Value = new decimal(new int[] {
            8080,
            0,
            0,
            0});
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(300, 91);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(35, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Порт:";
            // 
            // txProxyAddress
            // 
            this.txProxyAddress.Location = new System.Drawing.Point(109, 88);
            this.txProxyAddress.Name = "txProxyAddress";
            this.txProxyAddress.Size = new System.Drawing.Size(185, 20);
            this.txProxyAddress.TabIndex = 4;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(25, 91);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(78, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "HTTP прокси:";
            // 
            // radioManualProxy
            // 
            this.radioManualProxy.AutoSize = true;
            this.radioManualProxy.Location = new System.Drawing.Point(6, 65);
            this.radioManualProxy.Name = "radioManualProxy";
            this.radioManualProxy.Size = new System.Drawing.Size(203, 17);
            this.radioManualProxy.TabIndex = 2;
            this.radioManualProxy.Text = "Ручная настройка сервиса прокси:";
            this.radioManualProxy.UseVisualStyleBackColor = true;
            // 
            // radioSystemProxy
            // 
            this.radioSystemProxy.AutoSize = true;
            this.radioSystemProxy.Location = new System.Drawing.Point(6, 42);
            this.radioSystemProxy.Name = "radioSystemProxy";
            this.radioSystemProxy.Size = new System.Drawing.Size(253, 17);
            this.radioSystemProxy.TabIndex = 1;
            this.radioSystemProxy.Text = "Использовать системные настройки прокси";
            this.radioSystemProxy.UseVisualStyleBackColor = true;
            // 
            // radioNoProxy
            // 
            this.radioNoProxy.AutoSize = true;
            this.radioNoProxy.Checked = true;
            this.radioNoProxy.Location = new System.Drawing.Point(6, 19);
            this.radioNoProxy.Name = "radioNoProxy";
            this.radioNoProxy.Size = new System.Drawing.Size(83, 17);
            this.radioNoProxy.TabIndex = 0;
            this.radioNoProxy.TabStop = true;
            this.radioNoProxy.Text = "Без прокси";
            this.radioNoProxy.UseVisualStyleBackColor = true;
            // 
            // btnTest
            // 
            this.btnTest.Location = new System.Drawing.Point(12, 214);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(103, 23);
            this.btnTest.TabIndex = 1;
            this.btnTest.Text = "Тест настроек";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(340, 214);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(103, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(231, 214);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(103, 23);
            this.btnSave.TabIndex = 3;
            this.btnSave.Text = "Сохранить";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // ProxyForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(455, 246);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "proxyForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Параметры соединения";
            this.Load += new System.EventHandler(this.ProxyForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numProxyPort)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox checkProxyAuth;
        private System.Windows.Forms.NumericUpDown numProxyPort;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txProxyAddress;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton radioManualProxy;
        private System.Windows.Forms.RadioButton radioSystemProxy;
        private System.Windows.Forms.RadioButton radioNoProxy;
        private System.Windows.Forms.TextBox txProxyUser;
        private System.Windows.Forms.TextBox txProxyPass;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnTest;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnSave;
    }
}
