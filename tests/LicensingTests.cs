// The licensing library's calls. The server refuses everything; only refusals are tested.
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Syverio;
using Syverio.LicenseServerStandIn;
using TorveRa;
using Xunit;

namespace Tests
{
    public class LicensingTests
    {
        [Fact]
        public void CheckIsRefusedWithTheServerMessageWithoutAskingForLoginOrRequest()
        {
            bool asked = false;
            var messages = new List<string>();
            // The first callback answers a login prompt, the second a request prompt, and
            // messages.Add collects what would be shown to the user.
            var (result, features) = Licensing.CheckLicense(
                () => { asked = true; return null; },
                requests => { asked = true; return null; },
                messages.Add);
            // Neither callback runs: the refusal arrives before any login or request is needed.
            Assert.False(asked);
            Assert.Equal(new[] { LicenseServer.Unreachable + ": licence check refused." }, messages);
            Assert.False(LicenseUtils.Success(result));
            // A refused check still returns features, with no seat model and an empty list of
            // disallowed devices.
            Assert.Equal(SeatModel.None, features.seatModel);
            Assert.Empty(features.disallowed_devices);
        }

        [Fact]
        public void DetachLogoutVersionAndEmail()
        {
            var messages = new List<string>();
            Licensing.Detach(messages.Add);
            Assert.Equal(new[] { LicenseServer.Unreachable + ": detach refused." }, messages);

            messages.Clear();
            bool asked = false;
            // Logout returns false without calling its callback, because nobody is logged in.
            Assert.False(Licensing.Logout(() => { asked = true; return new LogoutInfo(); }, messages.Add));
            Assert.False(asked);
            Assert.Equal(new[] { "Nobody is logged in." }, messages);

            Assert.Equal("7dda0939 2021.2.6", Licensing.VersionInfo());
            Assert.Equal("", Licensing.GetUserEmail());
        }

        [Fact]
        public void LanSettingsAreKeptInTheSettingsFileAndReadAfresh()
        {
            string path = Licensing.LanSettingsPath;
            // The path is under Ui.Home, so this test never writes into the real profile.
            Assert.StartsWith(Ui.Home, path);
            try
            {
                // meta_quest is stored here and comes back below as Headset.OpenXR; the file keeps
                // the headset as the number 2.
                var settings = new LANSettings { use_local_viewer = false, local_name = "Ann", headset = Headset.meta_quest, address_hololens2 = "h2" };
                settings.viewers[2] = new LANViewer { is_active = true, name = "Cy", address = "10.0.0.3:8088" };
                Licensing.SetLanSettings(settings);

                var read = Licensing.GetLanSettings();
                // NotSame shows the read builds a new object and does not hand back the one that
                // was saved.
                Assert.NotSame(settings, read);
                Assert.False(read.use_local_viewer);
                Assert.Equal(("Ann", Headset.OpenXR, "h2"), (read.local_name, read.headset, read.address_hololens2));
                // Only viewers[2] was set, yet three viewers come back and the first stays
                // inactive.
                Assert.Equal(3, read.viewers.Length);
                Assert.Equal((true, "Cy", "10.0.0.3:8088"), (read.viewers[2].is_active, read.viewers[2].name, read.viewers[2].address));
                Assert.False(read.viewers[0].is_active);

                // Each read is a fresh copy from the file: changing one doesn't change the next, a change on disk does.
                read.local_name = "changed";
                // Changing the copy returned earlier leaves the next read unchanged.
                Assert.Equal("Ann", Licensing.GetLanSettings().local_name);
                var file = XDocument.Load(path);
                Assert.Equal("2", file.Root.Element("headset").Value);
                file.Root.Element("local_name").Value = "Edited";
                // An edit saved straight into the XML file is seen by the next GetLanSettings.
                file.Save(path);
                Assert.Equal("Edited", Licensing.GetLanSettings().local_name);

                File.Delete(path);
                // With no file, the defaults are a local viewer, an empty name and Headset.Any.
                var defaults = Licensing.GetLanSettings();
                Assert.True(defaults.use_local_viewer);
                Assert.Equal(("", Headset.Any), (defaults.local_name, defaults.headset));
            }
            finally
            {
                // The finally block deletes the file even when an assert fails, since the
                // default-settings checks above depend on it being gone.
                File.Delete(path);
            }
        }
    }
}
