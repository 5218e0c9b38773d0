/*
 * A 600 by 400 window holds one read-only scrolling text box, filled from disk.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace TorveRa
{
    /// <summary>
    /// Shows the EULA text from EULA.txt, which ships beside the add-in assembly.
    /// </summary>
    public partial class frmEULA : Form
    {
        public frmEULA()
        {
            InitializeComponent();
            // A missing or unreadable file makes ReadAllText throw, so construction fails.
            txtEULA.Text = File.ReadAllText(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "EULA.txt"));
        }

        private void InitializeComponent()
        {
            this.txtEULA = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtEULA
            // 
            this.txtEULA.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtEULA.Multiline = true;
            this.txtEULA.ReadOnly = true;
            this.txtEULA.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtEULA.Name = "txtEULA";
            // 
            // frmEULA
            // 
            this.ClientSize = new System.Drawing.Size(600, 400);
            this.Controls.Add(this.txtEULA);
            this.Name = "frmEULA";
            this.Text = "End User License Agreement";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox txtEULA;
    }
}
