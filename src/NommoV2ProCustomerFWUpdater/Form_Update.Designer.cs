namespace NommoV2ProCustomerFWUpdater
{
    partial class Form_Update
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_Update));
            this.labelHeader = new System.Windows.Forms.Label();
            this.labelUpdatefw = new System.Windows.Forms.Label();
            this.labelUpdateprogress = new System.Windows.Forms.Label();
            this.label_target_ver1 = new System.Windows.Forms.Label();
            this.label_cur_ver1 = new System.Windows.Forms.Label();
            this.labelPromptMessage = new System.Windows.Forms.Label();
            this.progressBarupdate = new CustomProgressBar.CustomProgressBar();
            this.labelStep2 = new System.Windows.Forms.Label();
            this.labelStep3 = new System.Windows.Forms.Label();
            this.backgroundWorker_transfer_timeout = new System.ComponentModel.BackgroundWorker();
            this.labelStep1 = new System.Windows.Forms.Label();
            this.label_cur_ver2 = new System.Windows.Forms.Label();
            this.label_target_ver2 = new System.Windows.Forms.Label();            
            this.buttonExit = new CustomerFirmwareUpdater.MyButton();
            this.buttonCancel = new CustomerFirmwareUpdater.MyButton();
            this.buttonNext = new CustomerFirmwareUpdater.MyButton();
            this.label_cur_ver3 = new System.Windows.Forms.Label();
            this.label_target_ver3 = new System.Windows.Forms.Label();
            this.backgroundWorker_check_connection = new System.ComponentModel.BackgroundWorker();            
            this.SuspendLayout();
            // 
            // labelHeader
            // 
            this.labelHeader.AutoSize = true;
            this.labelHeader.BackColor = System.Drawing.Color.Transparent;
            this.labelHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelHeader.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelHeader.Location = new System.Drawing.Point(35, 30);
            this.labelHeader.Name = "labelHeader";
            this.labelHeader.Size = new System.Drawing.Size(356, 24);
            this.labelHeader.TabIndex = 50;
            this.labelHeader.Text = "IXTELIN TURRET FIRMWARE UPDATER";
            // 
            // labelUpdatefw
            // 
            this.labelUpdatefw.BackColor = System.Drawing.Color.Transparent;
            this.labelUpdatefw.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.labelUpdatefw.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelUpdatefw.Location = new System.Drawing.Point(32, 472);
            this.labelUpdatefw.Name = "labelUpdatefw";
            this.labelUpdatefw.Size = new System.Drawing.Size(170, 18);
            this.labelUpdatefw.TabIndex = 56;
            this.labelUpdatefw.Text = "Updating...";
            this.labelUpdatefw.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelUpdatefw.Visible = false;
            // labelUpdateprogress
            // 
            this.labelUpdateprogress.BackColor = System.Drawing.Color.Transparent;
            this.labelUpdateprogress.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.labelUpdateprogress.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelUpdateprogress.Location = new System.Drawing.Point(614, 472);
            this.labelUpdateprogress.Name = "labelUpdateprogress";
            this.labelUpdateprogress.Size = new System.Drawing.Size(69, 18);
            this.labelUpdateprogress.TabIndex = 55;
            this.labelUpdateprogress.Text = "0%";
            this.labelUpdateprogress.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.labelUpdateprogress.Visible = false;
            // label_target_ver1
            // 
            this.label_target_ver1.BackColor = System.Drawing.Color.Transparent;
            this.label_target_ver1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label_target_ver1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label_target_ver1.Location = new System.Drawing.Point(36, 577);
            this.label_target_ver1.Name = "label_target_ver1";
            this.label_target_ver1.Size = new System.Drawing.Size(198, 30);
            this.label_target_ver1.TabIndex = 54;
            this.label_target_ver1.Text = "Latest Version:";
            this.label_target_ver1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label_target_ver1.Visible = false;
            // label_cur_ver1
            // 
            this.label_cur_ver1.BackColor = System.Drawing.Color.Transparent;
            this.label_cur_ver1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label_cur_ver1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label_cur_ver1.Location = new System.Drawing.Point(36, 542);
            this.label_cur_ver1.Name = "label_cur_ver1";
            this.label_cur_ver1.Size = new System.Drawing.Size(198, 30);
            this.label_cur_ver1.TabIndex = 53;
            this.label_cur_ver1.Text = "Current Version:";
            this.label_cur_ver1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label_cur_ver1.Visible = false;
            // labelPromptMessage
            // 
            this.labelPromptMessage.BackColor = System.Drawing.Color.Transparent;
            this.labelPromptMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPromptMessage.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelPromptMessage.Location = new System.Drawing.Point(32, 433);
            this.labelPromptMessage.Name = "labelPromptMessage";
            this.labelPromptMessage.Size = new System.Drawing.Size(651, 23);
            this.labelPromptMessage.TabIndex = 52;
            this.labelPromptMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelPromptMessage.Visible = false;
            // 
            // progressBarupdate
            // 
            this.progressBarupdate.BackColor = System.Drawing.Color.Transparent;
            this.progressBarupdate.IsIndeterminate = false;
            this.progressBarupdate.Location = new System.Drawing.Point(32, 499);
            this.progressBarupdate.Margin = new System.Windows.Forms.Padding(0);
            this.progressBarupdate.Maximum = 100;
            this.progressBarupdate.Minimum = 0;
            this.progressBarupdate.Name = "progressBarupdate";
            this.progressBarupdate.ProgressBarBorderColor = System.Drawing.Color.Transparent;
            this.progressBarupdate.ProgressBarColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(214)))), ((int)(((byte)(44)))));
            this.progressBarupdate.ProgressFont = new System.Drawing.Font("Arial", 10F);
            this.progressBarupdate.Size = new System.Drawing.Size(651, 15);
            this.progressBarupdate.TabIndex = 57;
            this.progressBarupdate.Value = 0;
            this.progressBarupdate.Visible = false;
            // 
            // labelStep2
            // 
            this.labelStep2.BackColor = System.Drawing.Color.Transparent;
            this.labelStep2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F);
            this.labelStep2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelStep2.Location = new System.Drawing.Point(298, 289);
            this.labelStep2.Name = "labelStep2";
            this.labelStep2.Size = new System.Drawing.Size(348, 57);
            this.labelStep2.TabIndex = 58;
            this.labelStep2.Text = "Power on your device.";
            this.labelStep2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelStep3
            // 
            this.labelStep3.BackColor = System.Drawing.Color.Transparent;
            this.labelStep3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F);
            this.labelStep3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelStep3.Location = new System.Drawing.Point(298, 421);
            this.labelStep3.Name = "labelStep3";
            this.labelStep3.Size = new System.Drawing.Size(348, 103);
            this.labelStep3.TabIndex = 59;
            this.labelStep3.Text = "Power on your device.";
            this.labelStep3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // backgroundWorker_transfer_timeout
            // 
            this.backgroundWorker_transfer_timeout.WorkerSupportsCancellation = true;
            this.backgroundWorker_transfer_timeout.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_transfer_timeout_DoWork);
            // 
            // labelStep1
            // 
            this.labelStep1.BackColor = System.Drawing.Color.Transparent;
            this.labelStep1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F);
            this.labelStep1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelStep1.Location = new System.Drawing.Point(298, 134);
            this.labelStep1.Name = "labelStep1";
            this.labelStep1.Size = new System.Drawing.Size(348, 57);
            this.labelStep1.TabIndex = 60;
            this.labelStep1.Text = "Power on your device.";
            this.labelStep1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label_cur_ver2
            // 
            this.label_cur_ver2.BackColor = System.Drawing.Color.Transparent;
            this.label_cur_ver2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label_cur_ver2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label_cur_ver2.Location = new System.Drawing.Point(261, 542);
            this.label_cur_ver2.Name = "label_cur_ver2";
            this.label_cur_ver2.Size = new System.Drawing.Size(198, 30);
            this.label_cur_ver2.TabIndex = 62;
            this.label_cur_ver2.Text = "Current Version:";
            this.label_cur_ver2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label_cur_ver2.Visible = false;
            // 
            // label_target_ver2
            // 
            this.label_target_ver2.BackColor = System.Drawing.Color.Transparent;
            this.label_target_ver2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label_target_ver2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label_target_ver2.Location = new System.Drawing.Point(261, 577);
            this.label_target_ver2.Name = "label_target_ver2";
            this.label_target_ver2.Size = new System.Drawing.Size(198, 30);
            this.label_target_ver2.TabIndex = 63;
            this.label_target_ver2.Text = "Latest Version:";
            this.label_target_ver2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label_target_ver2.Visible = false;
            // 
            // buttonExit
            // 
            this.buttonExit.AutoSize = true;
            this.buttonExit.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(34)))), ((int)(((byte)(34)))));
            this.buttonExit.BackgroundImage = global::NommoV2ProCustomerFWUpdater.Properties.Resources.button_cancel_normal;
            this.buttonExit.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.buttonExit.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonExit.EnabledSet = true;
            this.buttonExit.FlatAppearance.BorderSize = 0;
            this.buttonExit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonExit.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.2F);
            this.buttonExit.ForeColor = System.Drawing.Color.Black;
            this.buttonExit.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonExit.Location = new System.Drawing.Point(369, 615);
            this.buttonExit.Margin = new System.Windows.Forms.Padding(0);
            this.buttonExit.Name = "buttonExit";
            this.buttonExit.Size = new System.Drawing.Size(90, 28);
            this.buttonExit.TabIndex = 61;
            this.buttonExit.TabStop = false;
            this.buttonExit.Text = "CANCEL";
            this.buttonExit.UseVisualStyleBackColor = false;
            this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
            this.buttonExit.MouseEnter += new System.EventHandler(this.buttonExit_MouseEnter);
            this.buttonExit.MouseLeave += new System.EventHandler(this.buttonExit_MouseLeave);
            // 
            // buttonCancel
            // 
            this.buttonCancel.AutoSize = true;
            this.buttonCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(34)))), ((int)(((byte)(34)))));
            this.buttonCancel.BackgroundImage = global::NommoV2ProCustomerFWUpdater.Properties.Resources.button_cancel_normal;
            this.buttonCancel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.buttonCancel.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonCancel.EnabledSet = true;
            this.buttonCancel.FlatAppearance.BorderSize = 0;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.2F);
            this.buttonCancel.ForeColor = System.Drawing.Color.Black;
            this.buttonCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonCancel.Location = new System.Drawing.Point(485, 619);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(0);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(90, 28);
            this.buttonCancel.TabIndex = 27;
            this.buttonCancel.TabStop = false;
            this.buttonCancel.Text = "BACK";
            this.buttonCancel.UseVisualStyleBackColor = false;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            this.buttonCancel.MouseEnter += new System.EventHandler(this.buttonCancel_MouseEnter);
            this.buttonCancel.MouseLeave += new System.EventHandler(this.buttonCancel_MouseLeave);
            // 
            // buttonNext
            // 
            this.buttonNext.AutoSize = true;
            this.buttonNext.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(34)))), ((int)(((byte)(34)))));
            this.buttonNext.BackgroundImage = global::NommoV2ProCustomerFWUpdater.Properties.Resources.button_update_normal;
            this.buttonNext.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.buttonNext.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonNext.EnabledSet = true;
            this.buttonNext.FlatAppearance.BorderSize = 0;
            this.buttonNext.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonNext.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.2F);
            this.buttonNext.ForeColor = System.Drawing.Color.White;
            this.buttonNext.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonNext.Location = new System.Drawing.Point(598, 619);
            this.buttonNext.Margin = new System.Windows.Forms.Padding(0);
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Size = new System.Drawing.Size(90, 28);
            this.buttonNext.TabIndex = 28;
            this.buttonNext.TabStop = false;
            this.buttonNext.Text = "NEXT";
            this.buttonNext.UseVisualStyleBackColor = false;
            this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
            this.buttonNext.MouseEnter += new System.EventHandler(this.buttonNext_MouseEnter);
            this.buttonNext.MouseLeave += new System.EventHandler(this.buttonNext_MouseLeave);
            // 
            // label_cur_ver3
            // 
            this.label_cur_ver3.BackColor = System.Drawing.Color.Transparent;
            this.label_cur_ver3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label_cur_ver3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label_cur_ver3.Location = new System.Drawing.Point(488, 542);
            this.label_cur_ver3.Name = "label_cur_ver3";
            this.label_cur_ver3.Size = new System.Drawing.Size(230, 30);
            this.label_cur_ver3.TabIndex = 64;
            this.label_cur_ver3.Text = "Current Version:";
            this.label_cur_ver3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label_cur_ver3.Visible = false;
            // 
            // label_target_ver3
            // 
            this.label_target_ver3.BackColor = System.Drawing.Color.Transparent;
            this.label_target_ver3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label_target_ver3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label_target_ver3.Location = new System.Drawing.Point(488, 577);
            this.label_target_ver3.Name = "label_target_ver3";
            this.label_target_ver3.Size = new System.Drawing.Size(198, 30);
            this.label_target_ver3.TabIndex = 65;
            this.label_target_ver3.Text = "Latest Version:";
            this.label_target_ver3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label_target_ver3.Visible = false;

            // 
            // backgroundWorker_check_connection
            // 
            this.backgroundWorker_check_connection.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_check_connection_DoWork);
            // 
            // Form_Update
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackgroundImage = global::NommoV2ProCustomerFWUpdater.Properties.Resources.JolinT1_Screen_1;
            this.ClientSize = new System.Drawing.Size(730, 676);
            this.Controls.Add(this.label_cur_ver3);
            this.Controls.Add(this.label_target_ver3);
            this.Controls.Add(this.label_cur_ver2);
            this.Controls.Add(this.label_target_ver2);
            this.Controls.Add(this.buttonExit);
            this.Controls.Add(this.labelStep1);
            this.Controls.Add(this.labelHeader);
            this.Controls.Add(this.labelStep2);
            this.Controls.Add(this.labelStep3);
            this.Controls.Add(this.labelPromptMessage);
            this.Controls.Add(this.labelUpdatefw);
            this.Controls.Add(this.labelUpdateprogress);
            this.Controls.Add(this.progressBarupdate);
            this.Controls.Add(this.label_cur_ver1);
            this.Controls.Add(this.label_target_ver1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonNext);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;            
            this.Name = "Form_Update";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Form_Update";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_Update_FormClosing);
            this.Load += new System.EventHandler(this.Form_Update_Load);
            this.Shown += new System.EventHandler(this.Form_Update_Shown);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Form_Update_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Form_Update_MouseMove);
            
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private CustomerFirmwareUpdater.MyButton buttonNext;
        private CustomerFirmwareUpdater.MyButton buttonCancel;
        private System.Windows.Forms.Label labelHeader;
        private System.Windows.Forms.Label labelUpdatefw;
        private System.Windows.Forms.Label labelUpdateprogress;
        private System.Windows.Forms.Label label_target_ver1;
        private System.Windows.Forms.Label label_cur_ver1;
        private System.Windows.Forms.Label labelPromptMessage;
        private CustomProgressBar.CustomProgressBar progressBarupdate;
        private System.Windows.Forms.Label labelStep2;
        private System.Windows.Forms.Label labelStep3;
        private System.ComponentModel.BackgroundWorker backgroundWorker_transfer_timeout;
        private System.Windows.Forms.Label labelStep1;
        private CustomerFirmwareUpdater.MyButton buttonExit;
        private System.Windows.Forms.Label label_cur_ver2;
        private System.Windows.Forms.Label label_target_ver2;
        private System.Windows.Forms.Label label_cur_ver3;
        private System.Windows.Forms.Label label_target_ver3;
        private System.ComponentModel.BackgroundWorker backgroundWorker_check_connection;
    }
}
