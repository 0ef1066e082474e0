namespace SC1000_Example
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtAddress = new System.Windows.Forms.TextBox();
            this.lblAddress = new System.Windows.Forms.Label();
            this.btnInitialize = new System.Windows.Forms.Button();
            this.numSw1 = new System.Windows.Forms.NumericUpDown();
            this.lblSw1 = new System.Windows.Forms.Label();
            this.lblSw2 = new System.Windows.Forms.Label();
            this.numSw2 = new System.Windows.Forms.NumericUpDown();
            this.lblSw3 = new System.Windows.Forms.Label();
            this.numSw3 = new System.Windows.Forms.NumericUpDown();
            this.lblSw4 = new System.Windows.Forms.Label();
            this.numSw4 = new System.Windows.Forms.NumericUpDown();
            this.grpOD = new System.Windows.Forms.GroupBox();
            this.chkOC4 = new System.Windows.Forms.CheckBox();
            this.chkOC3 = new System.Windows.Forms.CheckBox();
            this.chkOC2 = new System.Windows.Forms.CheckBox();
            this.chkOC1 = new System.Windows.Forms.CheckBox();
            this.btnSetAll = new System.Windows.Forms.Button();
            this.chk12V = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.numSw1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSw2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSw3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSw4)).BeginInit();
            this.grpOD.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtAddress
            // 
            this.txtAddress.Location = new System.Drawing.Point(15, 25);
            this.txtAddress.Name = "txtAddress";
            this.txtAddress.Size = new System.Drawing.Size(223, 20);
            this.txtAddress.TabIndex = 0;
            this.txtAddress.Text = "GPIB0::1::INSTR";
            // 
            // lblAddress
            // 
            this.lblAddress.AutoSize = true;
            this.lblAddress.Location = new System.Drawing.Point(12, 9);
            this.lblAddress.Name = "lblAddress";
            this.lblAddress.Size = new System.Drawing.Size(72, 13);
            this.lblAddress.TabIndex = 1;
            this.lblAddress.Text = "VISA Address";
            // 
            // btnInitialize
            // 
            this.btnInitialize.Location = new System.Drawing.Point(254, 23);
            this.btnInitialize.Name = "btnInitialize";
            this.btnInitialize.Size = new System.Drawing.Size(75, 23);
            this.btnInitialize.TabIndex = 2;
            this.btnInitialize.Text = "Initialize";
            this.btnInitialize.UseVisualStyleBackColor = true;
            this.btnInitialize.Click += new System.EventHandler(this.btnInitialize_Click);
            // 
            // numSw1
            // 
            this.numSw1.Location = new System.Drawing.Point(15, 99);
            this.numSw1.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numSw1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numSw1.Name = "numSw1";
            this.numSw1.Size = new System.Drawing.Size(45, 20);
            this.numSw1.TabIndex = 3;
            this.numSw1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numSw1.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // lblSw1
            // 
            this.lblSw1.AutoSize = true;
            this.lblSw1.Location = new System.Drawing.Point(12, 83);
            this.lblSw1.Name = "lblSw1";
            this.lblSw1.Size = new System.Drawing.Size(48, 13);
            this.lblSw1.TabIndex = 1;
            this.lblSw1.Text = "Switch 1";
            // 
            // lblSw2
            // 
            this.lblSw2.AutoSize = true;
            this.lblSw2.Location = new System.Drawing.Point(101, 83);
            this.lblSw2.Name = "lblSw2";
            this.lblSw2.Size = new System.Drawing.Size(48, 13);
            this.lblSw2.TabIndex = 1;
            this.lblSw2.Text = "Switch 2";
            // 
            // numSw2
            // 
            this.numSw2.Location = new System.Drawing.Point(104, 99);
            this.numSw2.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numSw2.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numSw2.Name = "numSw2";
            this.numSw2.Size = new System.Drawing.Size(45, 20);
            this.numSw2.TabIndex = 3;
            this.numSw2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numSw2.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // lblSw3
            // 
            this.lblSw3.AutoSize = true;
            this.lblSw3.Location = new System.Drawing.Point(190, 83);
            this.lblSw3.Name = "lblSw3";
            this.lblSw3.Size = new System.Drawing.Size(48, 13);
            this.lblSw3.TabIndex = 1;
            this.lblSw3.Text = "Switch 3";
            // 
            // numSw3
            // 
            this.numSw3.Location = new System.Drawing.Point(193, 99);
            this.numSw3.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numSw3.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numSw3.Name = "numSw3";
            this.numSw3.Size = new System.Drawing.Size(45, 20);
            this.numSw3.TabIndex = 3;
            this.numSw3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numSw3.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // lblSw4
            // 
            this.lblSw4.AutoSize = true;
            this.lblSw4.Location = new System.Drawing.Point(281, 83);
            this.lblSw4.Name = "lblSw4";
            this.lblSw4.Size = new System.Drawing.Size(48, 13);
            this.lblSw4.TabIndex = 1;
            this.lblSw4.Text = "Switch 4";
            // 
            // numSw4
            // 
            this.numSw4.Location = new System.Drawing.Point(282, 99);
            this.numSw4.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numSw4.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numSw4.Name = "numSw4";
            this.numSw4.Size = new System.Drawing.Size(45, 20);
            this.numSw4.TabIndex = 3;
            this.numSw4.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numSw4.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // grpOD
            // 
            this.grpOD.Controls.Add(this.chkOC4);
            this.grpOD.Controls.Add(this.chkOC3);
            this.grpOD.Controls.Add(this.chkOC2);
            this.grpOD.Controls.Add(this.chkOC1);
            this.grpOD.Location = new System.Drawing.Point(15, 135);
            this.grpOD.Name = "grpOD";
            this.grpOD.Size = new System.Drawing.Size(154, 48);
            this.grpOD.TabIndex = 4;
            this.grpOD.TabStop = false;
            this.grpOD.Text = "Open Collectors";
            // 
            // chkOC4
            // 
            this.chkOC4.AutoSize = true;
            this.chkOC4.Location = new System.Drawing.Point(120, 19);
            this.chkOC4.Name = "chkOD4";
            this.chkOC4.Size = new System.Drawing.Size(32, 17);
            this.chkOC4.TabIndex = 0;
            this.chkOC4.Text = "4";
            this.chkOC4.UseVisualStyleBackColor = true;
            // 
            // chkOC3
            // 
            this.chkOC3.AutoSize = true;
            this.chkOC3.Location = new System.Drawing.Point(82, 19);
            this.chkOC3.Name = "chkOD3";
            this.chkOC3.Size = new System.Drawing.Size(32, 17);
            this.chkOC3.TabIndex = 0;
            this.chkOC3.Text = "3";
            this.chkOC3.UseVisualStyleBackColor = true;
            // 
            // chkOC2
            // 
            this.chkOC2.AutoSize = true;
            this.chkOC2.Location = new System.Drawing.Point(44, 19);
            this.chkOC2.Name = "chkOD2";
            this.chkOC2.Size = new System.Drawing.Size(32, 17);
            this.chkOC2.TabIndex = 0;
            this.chkOC2.Text = "2";
            this.chkOC2.UseVisualStyleBackColor = true;
            // 
            // chkOC1
            // 
            this.chkOC1.AutoSize = true;
            this.chkOC1.Location = new System.Drawing.Point(6, 19);
            this.chkOC1.Name = "chkOD1";
            this.chkOC1.Size = new System.Drawing.Size(32, 17);
            this.chkOC1.TabIndex = 0;
            this.chkOC1.Text = "1";
            this.chkOC1.UseVisualStyleBackColor = true;
            // 
            // btnSetAll
            // 
            this.btnSetAll.Enabled = false;
            this.btnSetAll.Location = new System.Drawing.Point(97, 199);
            this.btnSetAll.Name = "btnSetAll";
            this.btnSetAll.Size = new System.Drawing.Size(141, 23);
            this.btnSetAll.TabIndex = 5;
            this.btnSetAll.Text = "Set All";
            this.btnSetAll.UseVisualStyleBackColor = true;
            this.btnSetAll.Click += new System.EventHandler(this.btnSetAll_Click);
            // 
            // chk12V
            // 
            this.chk12V.AutoSize = true;
            this.chk12V.Location = new System.Drawing.Point(214, 154);
            this.chk12V.Name = "chk12V";
            this.chk12V.Size = new System.Drawing.Size(87, 17);
            this.chk12V.TabIndex = 6;
            this.chk12V.Text = "+12V Trigger";
            this.chk12V.UseVisualStyleBackColor = true;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(344, 237);
            this.Controls.Add(this.chk12V);
            this.Controls.Add(this.btnSetAll);
            this.Controls.Add(this.grpOD);
            this.Controls.Add(this.numSw4);
            this.Controls.Add(this.numSw3);
            this.Controls.Add(this.lblSw4);
            this.Controls.Add(this.numSw2);
            this.Controls.Add(this.lblSw3);
            this.Controls.Add(this.numSw1);
            this.Controls.Add(this.lblSw2);
            this.Controls.Add(this.btnInitialize);
            this.Controls.Add(this.lblSw1);
            this.Controls.Add(this.lblAddress);
            this.Controls.Add(this.txtAddress);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SC1000 Example";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.numSw1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSw2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSw3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSw4)).EndInit();
            this.grpOD.ResumeLayout(false);
            this.grpOD.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox txtAddress;
        private System.Windows.Forms.Label lblAddress;
        private System.Windows.Forms.Button btnInitialize;
        private System.Windows.Forms.NumericUpDown numSw1;
        private System.Windows.Forms.Label lblSw1;
        private System.Windows.Forms.Label lblSw2;
        private System.Windows.Forms.NumericUpDown numSw2;
        private System.Windows.Forms.Label lblSw3;
        private System.Windows.Forms.NumericUpDown numSw3;
        private System.Windows.Forms.Label lblSw4;
        private System.Windows.Forms.NumericUpDown numSw4;
        private System.Windows.Forms.GroupBox grpOD;
        private System.Windows.Forms.CheckBox chkOC4;
        private System.Windows.Forms.CheckBox chkOC3;
        private System.Windows.Forms.CheckBox chkOC2;
        private System.Windows.Forms.CheckBox chkOC1;
        private System.Windows.Forms.Button btnSetAll;
        private System.Windows.Forms.CheckBox chk12V;
    }
}
