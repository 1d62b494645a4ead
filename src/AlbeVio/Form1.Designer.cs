namespace AlbeVio
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.SelectImageButton = new System.Windows.Forms.Button();
            this.WriteImageButton = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.ImagePathTextBox = new System.Windows.Forms.TextBox();
            this.UsbDriveLetter = new System.Windows.Forms.ComboBox();
            this.DebugTextBox = new System.Windows.Forms.TextBox();
            this.VerifyDataCheckBox = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.QuickFormatCheckBox = new System.Windows.Forms.CheckBox();
            this.ResetUsbButton = new System.Windows.Forms.Button();
            this.InstallProgressBar = new System.Windows.Forms.ProgressBar();
            this.label2 = new System.Windows.Forms.Label();
            this.statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // SelectImageButton
            // 
            this.SelectImageButton.Location = new System.Drawing.Point(7, 32);
            this.SelectImageButton.Name = "SelectImageButton";
            this.SelectImageButton.Size = new System.Drawing.Size(81, 21);
            this.SelectImageButton.TabIndex = 0;
            this.SelectImageButton.Text = "Select Image";
            this.SelectImageButton.UseVisualStyleBackColor = true;
            this.SelectImageButton.Click += new System.EventHandler(this.SelectImageButton_Click);
            // 
            // WriteImageButton
            // 
            this.WriteImageButton.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.WriteImageButton.Location = new System.Drawing.Point(7, 55);
            this.WriteImageButton.Name = "WriteImageButton";
            this.WriteImageButton.Size = new System.Drawing.Size(81, 29);
            this.WriteImageButton.TabIndex = 1;
            this.WriteImageButton.Text = "Write!";
            this.WriteImageButton.UseVisualStyleBackColor = true;
            this.WriteImageButton.Click += new System.EventHandler(this.WriteImageButton_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 125);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Padding = new System.Windows.Forms.Padding(1, 0, 12, 0);
            this.statusStrip1.Size = new System.Drawing.Size(382, 22);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 17);
            // 
            // ImagePathTextBox
            // 
            this.ImagePathTextBox.Location = new System.Drawing.Point(93, 33);
            this.ImagePathTextBox.Name = "ImagePathTextBox";
            this.ImagePathTextBox.Size = new System.Drawing.Size(267, 20);
            this.ImagePathTextBox.TabIndex = 3;
            this.ImagePathTextBox.TextChanged += new System.EventHandler(this.ImagePathTextBox_TextChanged);
            // 
            // UsbDriveLetter
            // 
            this.UsbDriveLetter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.UsbDriveLetter.FormattingEnabled = true;
            this.UsbDriveLetter.Location = new System.Drawing.Point(93, 6);
            this.UsbDriveLetter.Name = "UsbDriveLetter";
            this.UsbDriveLetter.Size = new System.Drawing.Size(60, 21);
            this.UsbDriveLetter.TabIndex = 4;
            this.UsbDriveLetter.DropDown += new System.EventHandler(this.UsbDriveLetter_DropDown);
            // 
            // DebugTextBox
            // 
            this.DebugTextBox.Location = new System.Drawing.Point(259, 60);
            this.DebugTextBox.Name = "DebugTextBox";
            this.DebugTextBox.Size = new System.Drawing.Size(101, 20);
            this.DebugTextBox.TabIndex = 5;
            this.DebugTextBox.Visible = false;
            // 
            // VerifyDataCheckBox
            // 
            this.VerifyDataCheckBox.AutoSize = true;
            this.VerifyDataCheckBox.Location = new System.Drawing.Point(93, 62);
            this.VerifyDataCheckBox.Name = "VerifyDataCheckBox";
            this.VerifyDataCheckBox.Size = new System.Drawing.Size(170, 17);
            this.VerifyDataCheckBox.TabIndex = 6;
            this.VerifyDataCheckBox.Text = "Verify data (Require more time)";
            this.VerifyDataCheckBox.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(5, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(88, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Select USB drive";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(382, 11);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(104, 59);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 9;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.QuickFormatCheckBox);
            this.panel1.Controls.Add(this.ResetUsbButton);
            this.panel1.Controls.Add(this.ImagePathTextBox);
            this.panel1.Controls.Add(this.SelectImageButton);
            this.panel1.Controls.Add(this.DebugTextBox);
            this.panel1.Controls.Add(this.WriteImageButton);
            this.panel1.Controls.Add(this.VerifyDataCheckBox);
            this.panel1.Controls.Add(this.UsbDriveLetter);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Location = new System.Drawing.Point(8, 11);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(368, 89);
            this.panel1.TabIndex = 11;
            // 
            // QuickFormatCheckBox
            // 
            this.QuickFormatCheckBox.AutoSize = true;
            this.QuickFormatCheckBox.Location = new System.Drawing.Point(234, 9);
            this.QuickFormatCheckBox.Name = "QuickFormatCheckBox";
            this.QuickFormatCheckBox.Size = new System.Drawing.Size(123, 17);
            this.QuickFormatCheckBox.TabIndex = 10;
            this.QuickFormatCheckBox.Text = "Perform quick format";
            this.QuickFormatCheckBox.UseVisualStyleBackColor = true;
            // 
            // ResetUsbButton
            // 
            this.ResetUsbButton.Location = new System.Drawing.Point(159, 4);
            this.ResetUsbButton.Name = "ResetUsbButton";
            this.ResetUsbButton.Size = new System.Drawing.Size(69, 25);
            this.ResetUsbButton.TabIndex = 9;
            this.ResetUsbButton.Text = "Reset";
            this.ResetUsbButton.UseVisualStyleBackColor = true;
            this.ResetUsbButton.Click += new System.EventHandler(this.ResetUsbButton_Click);
            // 
            // InstallProgressBar
            // 
            this.InstallProgressBar.Location = new System.Drawing.Point(15, 99);
            this.InstallProgressBar.Name = "InstallProgressBar";
            this.InstallProgressBar.Size = new System.Drawing.Size(310, 19);
            this.InstallProgressBar.TabIndex = 12;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Tahoma", 12F);
            this.label2.Location = new System.Drawing.Point(331, 99);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0, 19);
            this.label2.TabIndex = 13;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(382, 147);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.InstallProgressBar);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.statusStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button SelectImageButton;
        private System.Windows.Forms.Button WriteImageButton;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.TextBox ImagePathTextBox;
        private System.Windows.Forms.ComboBox UsbDriveLetter;
        private System.Windows.Forms.TextBox DebugTextBox;
        private System.Windows.Forms.CheckBox VerifyDataCheckBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ProgressBar InstallProgressBar;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button ResetUsbButton;
        private System.Windows.Forms.CheckBox QuickFormatCheckBox;
    }
}
