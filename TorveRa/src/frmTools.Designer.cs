using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TorveRa
{
    partial class frmTools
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
            this.lblEmailDescription = new System.Windows.Forms.Label();
            this.lblEmail = new System.Windows.Forms.Label();
            this.lblSubscription = new System.Windows.Forms.Label();
            this.lblSubscriptionDescription = new System.Windows.Forms.Label();
            this.lblRelease = new System.Windows.Forms.Label();
            this.lblReleaseDescription = new System.Windows.Forms.Label();
            this.lblBuild = new System.Windows.Forms.Label();
            this.lblBuildDescription = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.btnLogout = new System.Windows.Forms.Button();
            this.btnEULA = new System.Windows.Forms.Button();
            this.LANbutton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblEmailDescription
            // 
            this.lblEmailDescription.AutoSize = true;
            this.lblEmailDescription.Location = new System.Drawing.Point(9, 9);
            this.lblEmailDescription.Name = "lblEmailDescription";
            this.lblEmailDescription.Size = new System.Drawing.Size(91, 13);
            this.lblEmailDescription.TabIndex = 0;
            this.lblEmailDescription.Text = "Subscriber E-mail:";
            this.lblEmailDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblEmail
            // 
            this.lblEmail.AutoSize = true;
            this.lblEmail.Location = new System.Drawing.Point(126, 9);
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.Size = new System.Drawing.Size(104, 13);
            this.lblEmail.TabIndex = 1;
            this.lblEmail.Text = "example@email.com";
            this.lblEmail.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblSubscription
            // 
            this.lblSubscription.AutoSize = true;
            this.lblSubscription.Location = new System.Drawing.Point(126, 31);
            this.lblSubscription.Name = "lblSubscription";
            this.lblSubscription.Size = new System.Drawing.Size(37, 13);
            this.lblSubscription.TabIndex = 3;
            this.lblSubscription.Text = "Active";
            this.lblSubscription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblSubscriptionDescription
            // 
            this.lblSubscriptionDescription.AutoSize = true;
            this.lblSubscriptionDescription.Location = new System.Drawing.Point(9, 31);
            this.lblSubscriptionDescription.Name = "lblSubscriptionDescription";
            this.lblSubscriptionDescription.Size = new System.Drawing.Size(96, 13);
            this.lblSubscriptionDescription.TabIndex = 2;
            this.lblSubscriptionDescription.Text = "Subscription State:";
            this.lblSubscriptionDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblRelease
            // 
            this.lblRelease.AutoSize = true;
            this.lblRelease.Location = new System.Drawing.Point(126, 76);
            this.lblRelease.Name = "lblRelease";
            this.lblRelease.Size = new System.Drawing.Size(25, 13);
            this.lblRelease.TabIndex = 7;
            this.lblRelease.Text = "???";
            this.lblRelease.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblReleaseDescription
            // 
            this.lblReleaseDescription.AutoSize = true;
            this.lblReleaseDescription.Location = new System.Drawing.Point(9, 76);
            this.lblReleaseDescription.Name = "lblReleaseDescription";
            this.lblReleaseDescription.Size = new System.Drawing.Size(76, 13);
            this.lblReleaseDescription.TabIndex = 6;
            this.lblReleaseDescription.Text = "Release Type:";
            this.lblReleaseDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblBuild
            // 
            this.lblBuild.AutoSize = true;
            this.lblBuild.Location = new System.Drawing.Point(126, 54);
            this.lblBuild.Name = "lblBuild";
            this.lblBuild.Size = new System.Drawing.Size(37, 13);
            this.lblBuild.TabIndex = 5;
            this.lblBuild.Text = "0.10.1";
            this.lblBuild.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblBuildDescription
            // 
            this.lblBuildDescription.AutoSize = true;
            this.lblBuildDescription.Location = new System.Drawing.Point(9, 54);
            this.lblBuildDescription.Name = "lblBuildDescription";
            this.lblBuildDescription.Size = new System.Drawing.Size(71, 13);
            this.lblBuildDescription.TabIndex = 4;
            this.lblBuildDescription.Text = "Build Version:";
            this.lblBuildDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new System.Drawing.Point(9, 114);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(221, 39);
            this.lblVersion.TabIndex = 9;
            this.lblVersion.Text = "Syverio Suite 20AA.B.C\r\n\r\n© 2015-20XY Syverio Inc. all rights reserved";
            this.lblVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnLogout
            // 
            this.btnLogout.Location = new System.Drawing.Point(12, 175);
            this.btnLogout.Name = "btnLogout";
            this.btnLogout.Size = new System.Drawing.Size(75, 23);
            this.btnLogout.TabIndex = 10;
            this.btnLogout.Text = "Logout";
            this.btnLogout.UseVisualStyleBackColor = true;
            this.btnLogout.Click += new System.EventHandler(this.btnLogout_Click);
            // 
            // btnEULA
            // 
            this.btnEULA.Location = new System.Drawing.Point(323, 175);
            this.btnEULA.Name = "btnEULA";
            this.btnEULA.Size = new System.Drawing.Size(75, 23);
            this.btnEULA.TabIndex = 11;
            this.btnEULA.Text = "EULA";
            this.btnEULA.UseVisualStyleBackColor = true;
            this.btnEULA.Click += new System.EventHandler(this.btnEULA_Click);
            // 
            // LANbutton
            // 
            this.LANbutton.Location = new System.Drawing.Point(162, 175);
            this.LANbutton.Name = "LANbutton";
            this.LANbutton.Size = new System.Drawing.Size(91, 23);
            this.LANbutton.TabIndex = 12;
            this.LANbutton.Text = "Settings";
            this.LANbutton.UseVisualStyleBackColor = true;
            this.LANbutton.Click += new System.EventHandler(this.LANbutton_Click);
            // 
            // frmTools
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(410, 210);
            this.Controls.Add(this.LANbutton);
            this.Controls.Add(this.btnEULA);
            this.Controls.Add(this.btnLogout);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblRelease);
            this.Controls.Add(this.lblReleaseDescription);
            this.Controls.Add(this.lblBuild);
            this.Controls.Add(this.lblBuildDescription);
            this.Controls.Add(this.lblSubscription);
            this.Controls.Add(this.lblSubscriptionDescription);
            this.Controls.Add(this.lblEmail);
            this.Controls.Add(this.lblEmailDescription);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmTools";
            this.Text = "Syverio";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblEmailDescription;
        private System.Windows.Forms.Label lblEmail;
        private System.Windows.Forms.Label lblSubscription;
        private System.Windows.Forms.Label lblSubscriptionDescription;
        private System.Windows.Forms.Label lblRelease;
        private System.Windows.Forms.Label lblReleaseDescription;
        private System.Windows.Forms.Label lblBuild;
        private System.Windows.Forms.Label lblBuildDescription;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Button btnLogout;
        private System.Windows.Forms.Button btnEULA;
        private System.Windows.Forms.Button LANbutton;
    }
}
