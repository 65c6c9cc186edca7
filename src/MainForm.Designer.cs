using System.ComponentModel;

namespace Regulär_Updater
{
    partial class MainForm
    {
        private IContainer components = null;

        private System.Windows.Forms.Label LblHeader;
        private System.Windows.Forms.Label LblStep1;
        private System.Windows.Forms.Label LblStep2;
        private System.Windows.Forms.Label LblStep3;
        private System.Windows.Forms.ComboBox CmbPort;
        private System.Windows.Forms.Button BtnFind;
        private System.Windows.Forms.Button BtnFlash;
        private System.Windows.Forms.ProgressBar Progress;
        private System.Windows.Forms.Label LblStatus;
        private System.Windows.Forms.LinkLabel LnkAdvanced;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
            this.LblHeader = new System.Windows.Forms.Label();
            this.LblStep1 = new System.Windows.Forms.Label();
            this.LblStep2 = new System.Windows.Forms.Label();
            this.LblStep3 = new System.Windows.Forms.Label();
            this.CmbPort = new System.Windows.Forms.ComboBox();
            this.BtnFind = new System.Windows.Forms.Button();
            this.BtnFlash = new System.Windows.Forms.Button();
            this.Progress = new System.Windows.Forms.ProgressBar();
            this.LblStatus = new System.Windows.Forms.Label();
            this.LnkAdvanced = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // LblHeader
            // 
            this.LblHeader.AutoSize = true;
            this.LblHeader.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.LblHeader.Location = new System.Drawing.Point(16, 12);
            this.LblHeader.Name = "LblHeader";
            this.LblHeader.Size = new System.Drawing.Size(282, 21);
            this.LblHeader.TabIndex = 9;
            this.LblHeader.Text = "Uppdatera din enhet (Arduino Uno)";
            // 
            // LblStep1
            // 
            this.LblStep1.AutoSize = true;
            this.LblStep1.Location = new System.Drawing.Point(18, 45);
            this.LblStep1.Name = "LblStep1";
            this.LblStep1.Size = new System.Drawing.Size(191, 15);
            this.LblStep1.TabIndex = 8;
            this.LblStep1.Text = "1) Koppla in USB-kabeln till datorn.";
            // 
            // LblStep2
            // 
            this.LblStep2.AutoSize = true;
            this.LblStep2.Location = new System.Drawing.Point(18, 65);
            this.LblStep2.Name = "LblStep2";
            this.LblStep2.Size = new System.Drawing.Size(183, 15);
            this.LblStep2.TabIndex = 7;
            this.LblStep2.Text = "2) Välj (eller hitta) enheten nedan.";
            // 
            // LblStep3
            // 
            this.LblStep3.AutoSize = true;
            this.LblStep3.Location = new System.Drawing.Point(18, 85);
            this.LblStep3.Name = "LblStep3";
            this.LblStep3.Size = new System.Drawing.Size(165, 15);
            this.LblStep3.TabIndex = 6;
            this.LblStep3.Text = Step3Text;
            // 
            // CmbPort
            // 
            this.CmbPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CmbPort.FormattingEnabled = true;
            this.CmbPort.Location = new System.Drawing.Point(21, 110);
            this.CmbPort.Name = "CmbPort";
            this.CmbPort.Size = new System.Drawing.Size(160, 23);
            this.CmbPort.TabIndex = 5;
            // 
            // BtnFind
            // 
            this.BtnFind.Location = new System.Drawing.Point(187, 110);
            this.BtnFind.Name = "BtnFind";
            this.BtnFind.Size = new System.Drawing.Size(120, 23);
            this.BtnFind.TabIndex = 4;
            this.BtnFind.Text = "Hitta min enhet";
            this.BtnFind.UseVisualStyleBackColor = true;
            // 
            // BtnFlash
            // 
            this.BtnFlash.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.BtnFlash.Location = new System.Drawing.Point(21, 145);
            this.BtnFlash.Name = "BtnFlash";
            this.BtnFlash.Size = new System.Drawing.Size(286, 36);
            this.BtnFlash.TabIndex = 3;
            this.BtnFlash.Text = "Starta uppdatering";
            this.BtnFlash.UseVisualStyleBackColor = true;
            // 
            // Progress
            // 
            this.Progress.Location = new System.Drawing.Point(21, 193);
            this.Progress.Name = "Progress";
            this.Progress.Size = new System.Drawing.Size(286, 14);
            this.Progress.TabIndex = 2;
            // 
            // LblStatus
            // 
            this.LblStatus.AutoSize = true;
            this.LblStatus.Location = new System.Drawing.Point(21, 212);
            this.LblStatus.Name = "LblStatus";
            this.LblStatus.Size = new System.Drawing.Size(84, 15);
            this.LblStatus.TabIndex = 1;
            this.LblStatus.Text = StatusReady;
            // 
            // LnkAdvanced
            // 
            this.LnkAdvanced.AutoSize = true;
            this.LnkAdvanced.Location = new System.Drawing.Point(240, 212);
            this.LnkAdvanced.Name = "LnkAdvanced";
            this.LnkAdvanced.Size = new System.Drawing.Size(64, 15);
            this.LnkAdvanced.TabIndex = 0;
            this.LnkAdvanced.TabStop = true;
            this.LnkAdvanced.Text = "Felsökning";
            this.LnkAdvanced.Visible = false;
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(334, 245);
            this.Controls.Add(this.LnkAdvanced);
            this.Controls.Add(this.LblStatus);
            this.Controls.Add(this.Progress);
            this.Controls.Add(this.BtnFlash);
            this.Controls.Add(this.BtnFind);
            this.Controls.Add(this.CmbPort);
            this.Controls.Add(this.LblStep3);
            this.Controls.Add(this.LblStep2);
            this.Controls.Add(this.LblStep1);
            this.Controls.Add(this.LblHeader);
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Uppdatera enhet";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
