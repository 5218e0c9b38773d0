// The Tools window and the LAN settings dialog.
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Syverio;
using TorveRa;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests for the Tools window and the LAN dialog, with every control looked up by name and
    /// touched only on the UI thread.
    /// </summary>
    public class FormsTests
    {
        /// <summary>
        /// Find searches child controls too, and Single throws when the name is missing or appears
        /// twice.
        /// </summary>
        static Control C(Form form, string name) => form.Controls.Find(name, true).Single();

        /// <summary>Clicks a button whose handler may show a modal dialog, then waits for the form it opens.</summary>
        static T ClickAndWait<T>(Form form, string button, System.Func<Form, bool> opened) where T : Form
        {
            // Posted, not invoked: a handler that calls ShowDialog would block Invoke until the
            // dialog closed.
            Ui.Post(() => ((Button)C(form, button)).PerformClick());
            Form shown = null;
            // shown is set inside the condition, which runs on the UI thread; WaitFor gives up
            // after 15 seconds and the assert then fails.
            Assert.True(Ui.WaitFor(() => (shown = Application.OpenForms.Cast<Form>().FirstOrDefault(opened)) != null));
            return (T)shown;
        }

        [Fact]
        public void ToolsWindowShowsTheBuildAndOpensEulaLanSettingsAndLogout()
        {
            using (var host = new Host())
            {
                // ShowTools opens the frmTools window that the following label checks read.
                Assert.True(Ui.Run(() => host.App.RunCommand("ShowTools")));
                var tools = Ui.Forms().OfType<frmTools>().Single();
                // lblVersion shows exactly Licensing.VersionInfo(), and lblBuild shows a longer
                // text ending in that same version string.
                Assert.Equal(Licensing.VersionInfo(), Ui.Run(() => C(tools, "lblVersion").Text));
                Assert.Equal("Sep 24 2021  13:37:49  7dda0939 2021.2.6", Ui.Run(() => C(tools, "lblBuild").Text));
                Assert.Equal("Production", Ui.Run(() => C(tools, "lblRelease").Text));
                // Nobody is logged in, so the email is empty and the subscription reads Inactive.
                Assert.Equal(("", "Inactive"), Ui.Run(() => (C(tools, "lblEmail").Text, C(tools, "lblSubscription").Text)));

                var eula = ClickAndWait<frmEULA>(tools, "btnEULA", f => f is frmEULA && f.Visible);
                // The EULA text is read from EULA.txt next to the add-in assembly.
                string eulaFile = Path.Combine(Path.GetDirectoryName(typeof(SwAddin).Assembly.Location), "EULA.txt");
                Assert.Equal(File.ReadAllText(eulaFile), Ui.Run(() => C(eula, "txtEULA").Text));
                // Without this, the equality check above would also pass if the file and the text
                // box were both empty.
                Assert.NotEmpty(File.ReadAllText(eulaFile).Trim());
                Ui.Run(() => eula.Close());

                var lan = ClickAndWait<LANform>(tools, "LANbutton", f => f is LANform && f.Visible);
                Ui.Run(() => lan.Close());
                // Closing the LAN form is checked through Visible, because the form only has to
                // hide.
                Assert.True(Ui.WaitFor(() => !lan.Visible));

                // With nobody logged in, Logout answers with a message box and not with a dialog
                // of its own.
                var box = ClickAndWait<Form>(tools, "btnLogout", f => f.GetType().Name == "MessageBoxForm");
                Assert.Equal("Nobody is logged in.", Ui.MessageBoxText());
                Ui.Run(() => box.Close());
                Assert.True(Ui.WaitFor(() => Ui.MessageBoxTextHere() == null));
            }
        }

        [Fact]
        public void LanDialogLoadsAndSavesTheSettingsAndShowsTheHololens2AddressOnlyForThatHeadset()
        {
            // These settings are written to the settings file first, so the dialog must load them
            // when it opens.
            var stored = new LANSettings { use_local_viewer = false, local_name = "Ann", headset = Headset.Varjo, address_hololens2 = "10.0.0.9" };
            // viewers[1] is the second viewer and shows up in the dialog as user2; user1 is
            // viewers[0] and user3 is viewers[2].
            stored.viewers[1] = new LANViewer { is_active = true, name = "Bob", address = "10.0.0.2" };
            // The file goes under Ui.Home, because the module initializer pointed XDG_CONFIG_HOME
            // there before any test ran.
            Ui.Run(() => Licensing.SetLanSettings(stored));
            try
            {
                // The whole dialog session runs in one UI call: the form is created on the UI
                // thread, and PerformClick on OK runs its handler there synchronously.
                Ui.Run(() =>
                {
                    var form = new LANform();
                    form.Show();
                    // use_local_viewer false shows as an unchecked checklocal box.
                    Assert.Equal(CheckState.Unchecked, ((CheckBox)C(form, "checklocal")).CheckState);
                    Assert.Equal("Ann", C(form, "username0").Text);
                    Assert.False(((CheckBox)C(form, "checkuser1")).Checked);
                    Assert.True(((CheckBox)C(form, "checkuser2")).Checked);
                    Assert.Equal(("Bob", "10.0.0.2"), (C(form, "username2").Text, C(form, "ipuser2").Text));
                    // Headset.Varjo is shown as the item text "Varjo headsets".
                    Assert.Equal("Varjo headsets", C(form, "headset").Text);
                    Assert.False(C(form, "addressHololens2").Visible);
                    Assert.False(C(form, "lblAddressHololens2").Visible);

                    var headset = (ComboBox)C(form, "headset");
                    // Setting SelectedItem fires the change handler at once, so visibility can be
                    // checked on the next line.
                    headset.SelectedItem = "Hololens 2 headset";
                    Assert.True(C(form, "addressHololens2").Visible);
                    Assert.True(C(form, "lblAddressHololens2").Visible);
                    // The stored Hololens 2 address fills the box even while it was hidden.
                    Assert.Equal("10.0.0.9", C(form, "addressHololens2").Text);
                    // Switching away hides the field again, and it is selected once more so that
                    // Hololens2 is the headset that gets saved.
                    headset.SelectedItem = "Any headset";
                    Assert.False(C(form, "addressHololens2").Visible);
                    headset.SelectedItem = "Hololens 2 headset";

                    // The edits here are a new address, a third viewer turned on with a name and
                    // address, and the local viewer switched on.
                    C(form, "addressHololens2").Text = "10.0.0.7";
                    ((CheckBox)C(form, "checkuser3")).Checked = true;
                    C(form, "username3").Text = "Cy";
                    C(form, "ipuser3").Text = "10.0.0.3";
                    ((CheckBox)C(form, "checklocal")).Checked = true;
                    ((Button)C(form, "OKbutton")).PerformClick();
                    // OK only hides the form, so it is closed explicitly afterwards.
                    Assert.False(form.Visible);
                    form.Close();
                });

                // This read comes from the file, so it shows what OK actually wrote.
                var saved = Licensing.GetLanSettings();
                Assert.True(saved.use_local_viewer);
                Assert.Equal("Ann", saved.local_name);
                Assert.Equal(Headset.Hololens2, saved.headset);
                Assert.Equal("10.0.0.7", saved.address_hololens2);
                // user1 was never filled in, so viewers[0] stays inactive with empty name and
                // address.
                Assert.Equal(new[] { false, true, true }, saved.viewers.Select(v => v.is_active));
                Assert.Equal(new[] { "", "Bob", "Cy" }, saved.viewers.Select(v => v.name));
                Assert.Equal(new[] { "", "10.0.0.2", "10.0.0.3" }, saved.viewers.Select(v => v.address));
            }
            finally
            {
                // Removing the file lets later tests start from the default settings, which
                // GetLanSettings returns when the file is missing.
                File.Delete(Licensing.LanSettingsPath);
            }
        }
    }
}
