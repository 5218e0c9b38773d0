/*
 * Shows subscriber, subscription and build details, and offers logout, the EULA and the LAN
 * settings dialog. EmailAddress and SubscriptionStatus keep a value and its label in step, so
 * callers set them rather than the labels. Logout is handed to Licensing.Logout with a callback
 * for logout details and a sink for messages. The EULA and settings windows are created anew for
 * each click, shown modally and then disposed.
 */
using System;
using System.Windows.Forms;
using Syverio;

namespace TorveRa
{
    public partial class frmTools : Form
    {
        public enum ESubscriptionStatus
        {
            Inactive,
            Active
        }

        /// <summary>
        /// The setter writes the label too, so assigning it after InitializeComponent keeps the
        /// display current.
        /// </summary>
        private string _emailAddress {get; set;} = "";
        public string EmailAddress {
            get {
                return _emailAddress;
            }
            set {
                _emailAddress = value;
                lblEmail.Text = value;
            }
        }

        private ESubscriptionStatus _subscriptionStatus {get; set;}
        public ESubscriptionStatus SubscriptionStatus {
            get {
                return _subscriptionStatus;
            }
            set {
                _subscriptionStatus = value;
                // Shows the enum name, such as "Active" or "Inactive", directly as label text.
                lblSubscription.Text = value.ToString();
            }
        }

        private frmEULA EULAWindow {get; set;}
        private LANform LANWindow {get; set;}

        public frmTools () {
            InitializeComponent();
            // Overwrites the designer's placeholder label texts with values from BuildInfo.
            var buildInfo = new BuildInfo ();
            lblVersion.Text = buildInfo.Version;
            lblBuild.Text = buildInfo.Build;
            lblRelease.Text = buildInfo.Production;
        }

        private void btnLogout_Click(object sender, EventArgs e)
        {
            string allMessages = "";
            // Logout may report several messages; they are joined with no separator and shown
            // together only on failure.
            void getMessage (string msg) {
                allMessages += msg;
            }

            // GetLogoutInfo is passed as a callback, so Licensing decides when to ask for logout
            // details.
            if (Licensing.Logout(GetLogoutInfo, getMessage)) {
                EmailAddress = "";
                SubscriptionStatus = ESubscriptionStatus.Inactive;
            }else{
                // Whitespace-only output is treated as no message, so failure with nothing to say
                // stays silent.
                if (allMessages.Trim () != "") {
                    MessageBox.Show(allMessages, "Syverio", MessageBoxButtons.OK);
                }
            }
        }
        private LogoutInfo GetLogoutInfo () {
            return LicensingUI.GetLogoutInfo(this);
        }

        private void btnEULA_Click(object sender, System.EventArgs e)
        {
            EULAWindow = new frmEULA();
            if(!EULAWindow.Visible){
                EULAWindow.ShowDialog (this);
            }
            EULAWindow.Dispose();
        }
        
        private void LANbutton_Click(object sender, System.EventArgs e)
        {
            // A fresh LANform reloads the saved settings each time, so edits cancelled earlier do
            // not carry over.
            LANWindow = new LANform();
            if(!LANWindow.Visible){
                LANWindow.ShowDialog(this);
            }
            LANWindow.Dispose();
        }
    }
}
