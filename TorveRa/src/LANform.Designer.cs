using System;
using System.Windows.Forms;

namespace TorveRa
{
    partial class LANform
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
            this.Cancelbutton = new System.Windows.Forms.Button();
            this.OKbutton = new System.Windows.Forms.Button();
            this.checklocal = new System.Windows.Forms.CheckBox();
            this.checkuser1 = new System.Windows.Forms.CheckBox();
            this.checkuser2 = new System.Windows.Forms.CheckBox();
            this.checkuser3 = new System.Windows.Forms.CheckBox();
            this.ipuser1 = new System.Windows.Forms.TextBox();
            this.ipuser2 = new System.Windows.Forms.TextBox();
            this.ipuser3 = new System.Windows.Forms.TextBox();
            this.username1 = new System.Windows.Forms.TextBox();
            this.username2 = new System.Windows.Forms.TextBox();
            this.username3 = new System.Windows.Forms.TextBox();
            this.username0 = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.headset = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.addressHololens2 = new System.Windows.Forms.TextBox();
            this.lblAddressHololens2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Cancelbutton
            // 
            this.Cancelbutton.Location = new System.Drawing.Point(533, 181);
            this.Cancelbutton.Name = "Cancelbutton";
            this.Cancelbutton.Size = new System.Drawing.Size(75, 23);
            this.Cancelbutton.TabIndex = 16;
            this.Cancelbutton.Text = "Cancel";
            this.Cancelbutton.UseVisualStyleBackColor = true;
            this.Cancelbutton.Click += new System.EventHandler(this.Cancelbutton_Click);
            // 
            // OKbutton
            // 
            this.OKbutton.Location = new System.Drawing.Point(453, 181);
            this.OKbutton.Name = "OKbutton";
            this.OKbutton.Size = new System.Drawing.Size(75, 23);
            this.OKbutton.TabIndex = 15;
            this.OKbutton.Text = "OK";
            this.OKbutton.UseVisualStyleBackColor = true;
            this.OKbutton.Click += new System.EventHandler(this.OKbutton_Click);
            // 
            // checklocal
            // 
            this.checklocal.AutoSize = true;
            this.checklocal.Location = new System.Drawing.Point(12, 36);
            this.checklocal.Name = "checklocal";
            this.checklocal.Size = new System.Drawing.Size(104, 17);
            this.checklocal.TabIndex = 0;
            this.checklocal.Text = "Use local viewer";
            this.checklocal.UseVisualStyleBackColor = true;
            this.checklocal.CheckedChanged += new System.EventHandler(this.checklocal_CheckedChanged);
            // 
            // checkuser1
            // 
            this.checkuser1.AutoSize = true;
            this.checkuser1.Location = new System.Drawing.Point(12, 62);
            this.checkuser1.Name = "checkuser1";
            this.checkuser1.Size = new System.Drawing.Size(101, 17);
            this.checkuser1.TabIndex = 2;
            this.checkuser1.Text = "Link to viewer 1";
            this.checkuser1.UseVisualStyleBackColor = true;
            this.checkuser1.CheckedChanged += new System.EventHandler(this.checkuser1_CheckedChanged);
            // 
            // checkuser2
            // 
            this.checkuser2.AutoSize = true;
            this.checkuser2.Location = new System.Drawing.Point(12, 87);
            this.checkuser2.Name = "checkuser2";
            this.checkuser2.Size = new System.Drawing.Size(101, 17);
            this.checkuser2.TabIndex = 5;
            this.checkuser2.Text = "Link to viewer 2";
            this.checkuser2.UseVisualStyleBackColor = true;
            this.checkuser2.CheckedChanged += new System.EventHandler(this.checkuser2_CheckedChanged);
            // 
            // checkuser3
            // 
            this.checkuser3.AutoSize = true;
            this.checkuser3.Location = new System.Drawing.Point(12, 113);
            this.checkuser3.Name = "checkuser3";
            this.checkuser3.Size = new System.Drawing.Size(101, 17);
            this.checkuser3.TabIndex = 8;
            this.checkuser3.Text = "Link to viewer 3";
            this.checkuser3.UseVisualStyleBackColor = true;
            this.checkuser3.CheckedChanged += new System.EventHandler(this.checkuser3_CheckedChanged);
            // 
            // ipuser1
            // 
            this.ipuser1.Enabled = false;
            this.ipuser1.Location = new System.Drawing.Point(397, 61);
            this.ipuser1.Name = "ipuser1";
            this.ipuser1.Size = new System.Drawing.Size(203, 20);
            this.ipuser1.TabIndex = 4;
            // 
            // ipuser2
            // 
            this.ipuser2.Enabled = false;
            this.ipuser2.Location = new System.Drawing.Point(397, 88);
            this.ipuser2.Name = "ipuser2";
            this.ipuser2.Size = new System.Drawing.Size(203, 20);
            this.ipuser2.TabIndex = 7;
            // 
            // ipuser3
            // 
            this.ipuser3.Enabled = false;
            this.ipuser3.Location = new System.Drawing.Point(397, 114);
            this.ipuser3.Name = "ipuser3";
            this.ipuser3.Size = new System.Drawing.Size(203, 20);
            this.ipuser3.TabIndex = 10;
            // 
            // username1
            // 
            this.username1.Enabled = false;
            this.username1.Location = new System.Drawing.Point(176, 61);
            this.username1.Name = "username1";
            this.username1.Size = new System.Drawing.Size(203, 20);
            this.username1.TabIndex = 3;
            // 
            // username2
            // 
            this.username2.Enabled = false;
            this.username2.Location = new System.Drawing.Point(176, 88);
            this.username2.Name = "username2";
            this.username2.Size = new System.Drawing.Size(203, 20);
            this.username2.TabIndex = 6;
            // 
            // username3
            // 
            this.username3.Enabled = false;
            this.username3.Location = new System.Drawing.Point(176, 114);
            this.username3.Name = "username3";
            this.username3.Size = new System.Drawing.Size(203, 20);
            this.username3.TabIndex = 9;
            // 
            // username0
            // 
            this.username0.Enabled = false;
            this.username0.Location = new System.Drawing.Point(176, 34);
            this.username0.Name = "username0";
            this.username0.Size = new System.Drawing.Size(203, 20);
            this.username0.TabIndex = 1;
            // 
            // groupBox1
            // 
            this.groupBox1.Location = new System.Drawing.Point(170, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(215, 130);
            this.groupBox1.TabIndex = 17;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Displayed name";
            // 
            // groupBox2
            // 
            this.groupBox2.Location = new System.Drawing.Point(391, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(215, 130);
            this.groupBox2.TabIndex = 18;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "IP";
            // 
            // headset
            // 
            this.headset.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.headset.FormattingEnabled = true;
            this.headset.Location = new System.Drawing.Point(176, 157);
            this.headset.Name = "headset";
            this.headset.Size = new System.Drawing.Size(203, 21);
            this.headset.TabIndex = 12;
            this.headset.SelectedIndexChanged += new System.EventHandler(this.headset_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 161);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(121, 13);
            this.label1.TabIndex = 11;
            this.label1.Text = "Headset for local viewer";
            // 
            // addressHololens2
            // 
            this.addressHololens2.Location = new System.Drawing.Point(176, 184);
            this.addressHololens2.Name = "addressHololens2";
            this.addressHololens2.Size = new System.Drawing.Size(203, 20);
            this.addressHololens2.TabIndex = 14;
            // 
            // lblAddressHololens2
            // 
            this.lblAddressHololens2.AutoSize = true;
            this.lblAddressHololens2.Location = new System.Drawing.Point(9, 187);
            this.lblAddressHololens2.Name = "lblAddressHololens2";
            this.lblAddressHololens2.Size = new System.Drawing.Size(101, 13);
            this.lblAddressHololens2.TabIndex = 13;
            this.lblAddressHololens2.Text = "Address of Hololens 2";
            // 
            // LANform
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(620, 210);
            this.Controls.Add(this.lblAddressHololens2);
            this.Controls.Add(this.addressHololens2);
            this.Controls.Add(this.username0);
            this.Controls.Add(this.username1);
            this.Controls.Add(this.username2);
            this.Controls.Add(this.username3);
            this.Controls.Add(this.ipuser1);
            this.Controls.Add(this.ipuser2);
            this.Controls.Add(this.ipuser3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.headset);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.checkuser3);
            this.Controls.Add(this.checkuser2);
            this.Controls.Add(this.checkuser1);
            this.Controls.Add(this.checklocal);
            this.Controls.Add(this.OKbutton);
            this.Controls.Add(this.Cancelbutton);
            this.Name = "LANform";
            this.Text = "Settings";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button Cancelbutton;
        private System.Windows.Forms.Button OKbutton;
        private System.Windows.Forms.CheckBox checklocal;
        private System.Windows.Forms.CheckBox checkuser1;
        private System.Windows.Forms.CheckBox checkuser2;
        private System.Windows.Forms.CheckBox checkuser3;
        private System.Windows.Forms.TextBox ipuser1;
        private System.Windows.Forms.TextBox ipuser2;
        private System.Windows.Forms.TextBox ipuser3;
        private System.Windows.Forms.TextBox username1;
        private System.Windows.Forms.TextBox username2;
        private System.Windows.Forms.TextBox username3;
        private System.Windows.Forms.TextBox username0;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ComboBox headset;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox addressHololens2;
        private System.Windows.Forms.Label lblAddressHololens2;
    }
}
