/*
 * Lets the user edit the LAN viewer settings: one local viewer and three remote viewers, each with
 * a name and an address, plus a headset type and a HoloLens 2 address. The constructor fills the
 * controls from Licensing.GetLanSettings. OK copies the controls back into a settings object and
 * passes it to Licensing.SetLanSettings. Cancel only hides the form, so nothing is saved. Headset
 * values go to and from the drop-down as display strings through the paired converters ToString
 * and ToHeadset.
 */
using System;
using System.Windows.Forms;
using Syverio;

namespace TorveRa
{
    public partial class LANform : Form
    {
        /// <summary>
        /// These strings are both the drop-down items and the keys ToHeadset matches against, so
        /// renaming one changes both what is shown and what is stored.
        /// </summary>
        static string AnyHeadset   = "Any headset";
        static string OpenVRHeadsets = "OpenVR headsets";
        static string OpenXRHeadsets = "OpenXR headsets";
        static string OculusHeadsets   = "Oculus headsets";
        static string Hololens2Headset   = "Hololens 2 headset";
        static string VarjoHeadsets = "Varjo headsets";

        /// <summary>
        /// Enum values without a case here, if any exist, fall through to AnyHeadset, so the
        /// drop-down always gets a listed item.
        /// </summary>
        static string ToString (Headset headset) {
            switch (headset)
            {
                case Headset.Any:
                    return AnyHeadset;
                case Headset.OpenVR:
                    return OpenVRHeadsets;
                case Headset.OpenXR:
                    return OpenXRHeadsets;
                case Headset.Oculus:
                    return OculusHeadsets;
                case Headset.Hololens2:
                    return Hololens2Headset;
                case Headset.Varjo:
                    return VarjoHeadsets;
            }
            return AnyHeadset;
        }

        /// <summary>
        /// Matching is by exact, case-sensitive string; any other text, including AnyHeadset itself
        /// or an empty selection, gives Headset.Any.
        /// </summary>
        static Headset ToHeadset (string value) {
            if (value == OpenVRHeadsets)
                return Headset.OpenVR;
            if (value == OpenXRHeadsets)
                return Headset.OpenXR;
            if (value == OculusHeadsets)
                return Headset.Oculus;
            if (value == Hololens2Headset)
                return Headset.Hololens2;
            if (value == VarjoHeadsets)
                return Headset.Varjo;
            return Headset.Any;
        }

        private void UpdateAddressHololens2Visibility () {
            // The address box and its label appear only while the HoloLens 2 entry is selected.
            // The address is still saved on OK when they are hidden.
            addressHololens2.Visible = ToHeadset(headset.Text) == Headset.Hololens2;
            lblAddressHololens2.Visible = ToHeadset(headset.Text) == Headset.Hololens2;
        }

        /// <summary>
        /// Setting a CheckState here fires CheckedChanged only when it changes from the designer's
        /// Unchecked. For example, an active viewer 2 enables username2 and ipuser2, while an
        /// inactive one leaves them disabled as the designer set them.
        /// </summary>
        public LANform()
        {
            InitializeComponent();

            LANSettings lanSettings = Licensing.GetLanSettings();
            checklocal.CheckState = lanSettings.use_local_viewer ? CheckState.Checked : CheckState.Unchecked;
            username0.Text = lanSettings.local_name;
            // Assumes viewers has at least three entries. Index 0 to 2 map to on-screen viewers 1
            // to 3.
            checkuser1.CheckState = lanSettings.viewers[0].is_active ? CheckState.Checked : CheckState.Unchecked;
            username1.Text = lanSettings.viewers[0].name;
            ipuser1.Text = lanSettings.viewers[0].address;
            checkuser2.CheckState = lanSettings.viewers[1].is_active ? CheckState.Checked : CheckState.Unchecked;
            username2.Text = lanSettings.viewers[1].name;
            ipuser2.Text = lanSettings.viewers[1].address;
            checkuser3.CheckState = lanSettings.viewers[2].is_active ? CheckState.Checked : CheckState.Unchecked;
            username3.Text = lanSettings.viewers[2].name;
            ipuser3.Text = lanSettings.viewers[2].address;

            // Items must be added before headset.Text is set. With the DropDownList style, the
            // text selects only an existing item.
            headset.Items.AddRange (new Object[] {AnyHeadset, OpenVRHeadsets, OpenXRHeadsets, OculusHeadsets, Hololens2Headset, VarjoHeadsets});
            headset.Text = ToString (lanSettings.headset);

            addressHololens2.Text = lanSettings.address_hololens2;
            UpdateAddressHololens2Visibility ();
        }
        private void checklocal_CheckedChanged(object sender, System.EventArgs e)
        {
            // Only the name is tied to the local check box, because the local viewer has no
            // address field.
            username0.Enabled = checklocal.CheckState == CheckState.Checked;
        }

        private void checkuser1_CheckedChanged(object sender, System.EventArgs e)
        {
            username1.Enabled = checkuser1.CheckState == CheckState.Checked;
            ipuser1.Enabled = checkuser1.CheckState == CheckState.Checked;
        }

        private void checkuser2_CheckedChanged(object sender, System.EventArgs e)
        {
            username2.Enabled = checkuser2.CheckState == CheckState.Checked;
            ipuser2.Enabled = checkuser2.CheckState == CheckState.Checked;
        }

        private void checkuser3_CheckedChanged(object sender, System.EventArgs e)
        {
            username3.Enabled = checkuser3.CheckState == CheckState.Checked;
            ipuser3.Enabled = checkuser3.CheckState == CheckState.Checked;
        }

        private void Cancelbutton_Click(object sender, System.EventArgs e)
        {
            // Hiding ends the modal ShowDialog in frmTools, which then disposes the form, so
            // unsaved edits are lost.
            this.Hide();
        }

        private void OKbutton_Click(object sender, System.EventArgs e)
        {
            // Starts from the object GetLanSettings returns, so any of its fields this form does
            // not edit keep the values from that call.
            LANSettings newLanSettings = Licensing.GetLanSettings();
            newLanSettings.use_local_viewer = checklocal.CheckState == CheckState.Checked;
            newLanSettings.local_name = username0.Text;
            // Names and addresses are stored even for inactive viewers, so their text comes back
            // when the form is reopened.
            newLanSettings.viewers[0].is_active = checkuser1.CheckState == CheckState.Checked;
            newLanSettings.viewers[0].name = username1.Text;
            newLanSettings.viewers[0].address = ipuser1.Text;
            newLanSettings.viewers[1].is_active = checkuser2.CheckState == CheckState.Checked;
            newLanSettings.viewers[1].name = username2.Text;
            newLanSettings.viewers[1].address = ipuser2.Text;
            newLanSettings.viewers[2].is_active = checkuser3.CheckState == CheckState.Checked;
            newLanSettings.viewers[2].name = username3.Text;
            newLanSettings.viewers[2].address = ipuser3.Text;
            newLanSettings.headset = ToHeadset(headset.Text);
            newLanSettings.address_hololens2 = addressHololens2.Text;
            // Settings are written before hiding; whatever SetLanSettings does with invalid text
            // (it is not checked here) happens on this click.
            Licensing.SetLanSettings(newLanSettings);
            this.Hide();
        }

        private void headset_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            UpdateAddressHololens2Visibility ();
        }
    }
}
