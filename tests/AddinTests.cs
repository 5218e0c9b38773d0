// The add-in as the host loads it, and the start command behind the licence check.
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RUISDK_5_4_1;
using SolidWorks.Interop.sldworks;
using Syverio.LicenseServerStandIn;
using SyverioCore;
using TorveRa;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test builds a Host, which on the shared UI thread opens an assembly with three
    /// components and loads the add-in, and its Dispose closes every open form and unloads the
    /// add-in again.
    /// </summary>
    public class AddinTests
    {
        /// <summary>Handlers on the document's AddItemNotify event: 0 when none is attached.</summary>
        static int AddItemHandlers(AssemblyDoc doc) =>
            (typeof(AssemblyDoc).GetField("AddItemNotify", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(doc) as System.Delegate)?.GetInvocationList().Length ?? 0;

        [Fact]
        public void LoadRegistersCommandsAttachesHandlersAndRunsTheUsageSdkUnloadUndoesIt()
        {
            using (var host = new Host())
            {
                // The SDK is read right after the Host constructor ran LoadAddIn, so the
                // assertions see the state the add-in left while loading.
                var sdk = RUISDK.LastCreated;
                Assert.Equal(RUIState.Started, sdk.State);
                // Single fails on zero or several open sessions, and the next line checks that
                // this session is also the only one ever started.
                var session = Assert.Single(sdk.OpenSessions);
                Assert.Equal(new[] { session }, sdk.SessionsStarted);
                Assert.Equal("sw-Production", sdk.ProductEdition);
                Assert.Equal("", sdk.CustomProperties[2]);

                // The command list is read and copied inside Ui.Run because the host objects live
                // on the UI thread.
                var commands = Ui.Run(() => host.App.Commands.ToList());
                // The order is fixed, so commands[3] is the ShowTools command whose menu entry is
                // checked below.
                Assert.Equal(new[] { "Startsingleuser", "Startmultiuser", "Startunreal", "ShowTools" }, commands.Select(c => c.CallbackFunction));
                Assert.All(commands, c => Assert.Equal(host.App.AddInCookie, c.Cookie));
                Assert.Equal("Tools@Syverio", commands[3].MenuItem);

                // Handlers attached: the open assembly is tracked and its events reach the add-in; a new document is picked up.
                Assert.True(host.Addin.OpenDocs.Contains(host.Doc));
                // AddItemHandlers counts the delegates in the private event field by reflection,
                // so a second attach would show up as 2 here.
                Assert.Equal(1, AddItemHandlers(host.Doc));
                // A part opened after loading must join OpenDocs, which shows the add-in also
                // hears about new documents and not only the one open at load.
                var part = Ui.Run(() => host.App.NewPart("Loaded"));
                Assert.True(host.Addin.OpenDocs.Contains(part));

                // A command run while loaded is tracked in the usage session.
                Assert.True(Ui.Run(() => host.App.RunCommand("ShowTools")));
                // Events.Last is the most recent record, so it belongs to the ShowTools run just
                // above.
                var tracked = sdk.Events.Last();
                Assert.Equal(("sw-command", "Tools", "", session), (tracked.category, tracked.name, tracked.content, tracked.sessionId));

                // The Tools window opened by ShowTools is closed in the same UI call, before the
                // unload.
                Ui.Run(() =>
                {
                    foreach (var f in Application.OpenForms.OfType<frmTools>().ToList()) f.Close();
                    Assert.True(host.App.UnloadAddIn());
                });
                Assert.Empty(host.App.Commands);
                Assert.Equal(0, host.Addin.OpenDocs.Count);
                Assert.Equal(0, AddItemHandlers(host.Doc));
                // A part made after unloading must not be tracked, so no document handler is left
                // behind.
                var later = Ui.Run(() => host.App.NewPart("Unloaded"));
                Assert.False(host.Addin.OpenDocs.Contains(later));
                Assert.Equal(RUIState.Stopped, sdk.State);
                Assert.Empty(sdk.OpenSessions);
                // RunCommand returns false once the commands are gone.
                Assert.False(Ui.Run(() => host.App.RunCommand("ShowTools")));
            }
        }

        [Fact]
        public void StartCommandIsRefusedByTheLicenceAndNoSessionStarts()
        {
            using (var host = new Host())
            {
                // Scene.Reset clears the log, so the check for "link" lines below sees only this
                // test's output.
                Scene.Reset();
                // Post rather than Run: the command shows a modal message box, and a blocking
                // Invoke would not return until someone closed it.
                Ui.Post(() => host.App.RunCommand("Startsingleuser"));
                // WaitFor already runs its condition on the UI thread, hence the Here variant.
                Assert.True(Ui.WaitFor(() => Ui.MessageBoxTextHere() != null));
                Assert.Contains(LicenseServer.Unreachable + ": licence check refused.", Ui.MessageBoxText());
                // Running is false when no undisposed SyverioApp form is open.
                Assert.False(host.Running);
                Assert.DoesNotContain(Scene.Log, l => l.StartsWith("link"));
                var tracked = RUISDK.LastCreated.Events.Last();
                // The command is still tracked in the usage session even though the licence
                // refused it.
                Assert.Equal(("sw-command", "Start", "singleuser"), (tracked.category, tracked.name, tracked.content));

                // The message box is found by its type name, the same way Ui reads its text.
                var box = Ui.Forms().Single(f => f.GetType().Name == "MessageBoxForm");
                Ui.Run(() => box.Close());
                // Once the box is closed the command's code has run to its end, and still no
                // session may be open.
                Assert.True(Ui.WaitFor(() => Ui.MessageBoxTextHere() == null));
                Assert.False(host.Running);
            }
        }
    }
}
