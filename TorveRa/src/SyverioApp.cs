/*
 * Runs a session that mirrors the active SolidWorks document into a Syverio client for one or more
 * users, with a hidden form whose timer drives the session. The constructor stores the SolidWorks
 * app, mode and feature set, and for the Dynamic seat model starts a background thread that renews
 * the license every 60 seconds and detaches it on exit. On Load, StartSyverio optionally starts
 * the local viewer, connects the client, rejects disallowed devices, configures each user, builds
 * per-user menus and controller cursors, and exports the document. Each timer tick checks the
 * license and session state, runs menus and tasks, and syncs objects at a throttled rate between
 * batching calls. SolidWorks event handlers forward document changes to syveriolink, and the
 * static StopSyverio tears everything down; it can run more than once.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

using TorveRa.Menu;
using TorveRa.Tasks;

namespace TorveRa
{
    public partial class SyverioApp : Form
    {
        /// <summary>
        /// InitializeComponent creates the enabled main-loop timer. The SolidWorks app is
        /// registered on the shared AppInstance before anything else reads it.
        /// </summary>
        public SyverioApp(ISldWorks iSwApp, Syverio.Features features, SyverioMode mdskmode)
        {
            InitializeComponent();
            TorveRa.DRAMENIX_Application.AppInstance.SetSwApp(iSwApp);
            this.DramenixMode = mdskmode;
            this.features = features;

            // StartLicensingThread reads features, so it must come after the assignment above.
            StartLicensingThread();
        }

        /// <summary>
        /// Called on the licensing thread. It calls CheckLicense with callbacks that return null or
        /// do nothing. On failure it cancels the shared stop token, which ends the loop in
        /// LicensingThread and makes KeepAliveLicenseCheckFailed true, so the next timer tick stops
        /// the session.
        /// </summary>
        private static void KeepAliveLicense()
        {
            (var result, _) = Syverio.Licensing.CheckLicense(
                () => null,
                _ => null,
                _ => { }
            );
            if (!LicenseUtils.Success(result))
            {
                licensingThreadStopToken.Cancel();
            }
        }

        /// <summary>
        /// Waits for the duration but returns early once the token is cancelled. Wait reports the
        /// cancellation as an AggregateException, and swallowing it turns an interrupted sleep into
        /// a normal return.
        /// </summary>
        private static void InterruptibleSleepFor(TimeSpan duration, System.Threading.CancellationTokenSource stopTokenSource)
        {
            try
            {
                System.Threading.Tasks.Task.Delay(duration, stopTokenSource.Token).Wait();
            }
            catch (AggregateException)
            {
            }
        }

        private static void DetachLicense()
        {
            Syverio.Licensing.Detach(_ => { });
        }

        /// <summary>
        /// Thread body; the token source arrives as the Thread start argument. Each pass checks the
        /// license, then sleeps 60 seconds. A cancel during the sleep wakes it at once, and the
        /// loop exits. DetachLicense runs exactly once on exit, whether the stop came from
        /// StopLicensingThread or from a failed check.
        /// </summary>
        private static void LicensingThread(object obj)
        {
            var cts = obj as System.Threading.CancellationTokenSource;
            while (!cts.IsCancellationRequested)
            {
                KeepAliveLicense();
                InterruptibleSleepFor(TimeSpan.FromSeconds(60), cts);
            }
            DetachLicense();
        }

        /// <summary>
        /// For any other seat model both static fields stay null. StopLicensingThread then returns
        /// at once, and KeepAliveLicenseCheckFailed stays false.
        /// </summary>
        private void StartLicensingThread()
        {
            if (features.seatModel != Syverio.SeatModel.Dynamic) return;
            // The token source is created before the thread starts because it is passed to the
            // thread as its start argument.
            licensingThreadStopToken = new System.Threading.CancellationTokenSource();
            licensingThread = new System.Threading.Thread(LicensingThread);
            licensingThread.Start(licensingThreadStopToken);
        }

        /// <summary>
        /// Static because StopSyverio is static. Join blocks the caller until the detach finishes.
        /// Nulling the fields makes repeated calls return early.
        /// </summary>
        private static void StopLicensingThread()
        {
            if (licensingThread == null || licensingThreadStopToken == null) return;
            licensingThreadStopToken.Cancel();
            // Because the sleep is interruptible, Join does not wait out the 60-second interval.
            // It only waits for a CheckLicense call already in progress and for the detach.
            licensingThread.Join();
            licensingThreadStopToken = null;
            licensingThread = null;
        }

        /// <summary>
        /// StopLicensingThread nulls the token after cancelling it, so a normal stop never reads as
        /// a failed check afterwards.
        /// </summary>
        private bool KeepAliveLicenseCheckFailed => licensingThreadStopToken != null && licensingThreadStopToken.IsCancellationRequested;

        /// <summary>
        /// Builds one menu and two controller cursors per user name, in name order. The code adds
        /// to menu_list, leftControllers and rightControllers and then indexes them by user_idx.
        /// That only works if all three lists are empty when this runs, so that each list's count
        /// equals the user index.
        /// </summary>
        private void CreateUI()
        {
            foreach (var (name, index) in DRAMENIX_Application.AppInstance.user_names.Select((name, idx) => (name: name, idx: idx)))
            {
                var user_idx = index;
                this.menu_list.Add(new TorveRa.Menu.Menu(user_idx, 3, 3));

                // Each entry binds an icon and label to a task object owned by this user. The two
                // trailing numbers place entries on the menu, and no two entries share a pair.
                this.menu_list[user_idx].AddElement(@"data\icons\hand.png", "Drag", new DragTask(user_idx), 0, 0);
                this.menu_list[user_idx].AddElement(@"data\icons\collision.png", "Collision", new CollisionTask(user_idx), 1, 0);
                this.menu_list[user_idx].AddElement(@"data\icons\flushpen.png", "Flush", new FlushTask(user_idx), 1, 1);
                this.menu_list[user_idx].AddElement(@"data\icons\move.png", "Move", new MoveTask(user_idx), 0, 2);
                this.menu_list[user_idx].AddElement(@"data\icons\3dPen.png", "3D Pen", new PenTask(user_idx), 0, 1);
                this.menu_list[user_idx].AddSlider(@"data\icons\explode.png", "Explosion", new Explosion(user_idx), 2, 2);
                this.menu_list[user_idx].AddSlider(@"data\icons\transparency.png", "Transparency", new MakeTransparent(user_idx), 3, 2);
                this.menu_list[user_idx].AddStatusElement(@"data\icons\lockscale.png", "1:1", new LockScaleTask(user_idx), 1, 2);
                this.menu_list[user_idx].AddElement(@"data\icons\play.png", "Play", new PlayAnimationTask(user_idx), 0, 3);
                this.menu_list[user_idx].AddElement(@"data\icons\stop.png", "Stop", new StopAnimationTask(user_idx), 1, 3);
                this.menu_list[user_idx].AddElement(@"data\icons\section-plane.png", "Section", new SectionPlaneTask(user_idx), 2, 3);
                this.menu_list[user_idx].AddElement(@"data\icons\snapshot.png", "Snapshot", new SnapshotTask(user_idx), 3, 3);

                DRAMENIX_Application.AppInstance.leftControllers.Add(new ControllerInfo(user_idx));
                DRAMENIX_Application.AppInstance.leftControllers[user_idx].CreateCursor(Syverio.TransformRefSysType.ControllerLeft);
                DRAMENIX_Application.AppInstance.rightControllers.Add(new ControllerInfo(user_idx));
                DRAMENIX_Application.AppInstance.rightControllers[user_idx].CreateCursor(Syverio.TransformRefSysType.ControllerRight);

                // In multiuser mode each user also gets a floating name label, drawn as an
                // unshaded overlay in that user's color.
                if (DramenixMode == SyverioMode.multiuser)
                {
                    ObjAttributes obj_attrs = new ObjAttributes(false);
                    obj_attrs.family = FAMILY_SYVERIO;
                    obj_attrs.shaded = false;
                    obj_attrs.overlay = true;
                    // The y rotation is π, the label is scaled to 0.01, and it is lifted 0.1 on y.
                    // The ObjectCentered frame below ties these values to this user.
                    obj_attrs.transform = new Syverio.Transform
                    {
                        rotation = new Syverio.Vector3
                        {
                            x = 0,
                            y = 3.1415927f,
                            z = 0
                        },
                        scale = new Syverio.Vector3
                        {
                            x = 0.01f,
                            y = 0.01f,
                            z = 0.01f
                        },
                        translation = new Syverio.Vector3
                        {
                            x = 0,
                            y = 0.1f,
                            z = 0
                        }
                    };
                    obj_attrs.refsys = new Syverio.TransformRefSys
                    {
                        type = Syverio.TransformRefSysType.ObjectCentered,
                        user_idx = (uint)user_idx
                    };
                    // UserColor must hold an entry for every user index, or this throws.
                    obj_attrs.color = Globals.UserColor[user_idx];

                    Syverio.Point3 anchor = new Syverio.Point3
                    {
                        x = 0.5f,
                        y = 0,
                        z = 0
                    };
                    Syverio.TextData data = new Syverio.TextData
                    {
                        anchor=anchor,
                        font=1,
                        text=name
                    };
                    // The cast to Syverio.Text selects the text overload of Create.
                    DRAMENIX_Application.AppInstance.ClientContext.Create((
                        Syverio.Text)
                        data,
                        obj_attrs.getObjectStateNoTexture());
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread from Load. The order is: start the viewer, connect, validate,
        /// configure, then build the UI and export. Any failure calls StopSyverio and returns
        /// before the UI exists.
        /// </summary>
        private void StartSyverio()
        {
            // Must be set before StartClient, and before any StopSyverio call, because StopSyverio
            // reads it to decide whether to stop the viewer process.
            DRAMENIX_Application.AppInstance.isUnreal = DramenixMode == SyverioMode.unreal;

            // Only singleuser, and multiuser with the LAN setting use_local_viewer, start a local
            // viewer. startedLocalViewer records this so that the main loop ends the session when
            // that viewer closes.
            switch (DramenixMode)
            {
                case SyverioMode.singleuser:
                    DRAMENIX_Application.AppInstance.StartViewerProcess();
                    startedLocalViewer = true;
                    break;
                case SyverioMode.multiuser:
                    if (Syverio.Licensing.GetLanSettings().use_local_viewer)
                    {
                        DRAMENIX_Application.AppInstance.StartViewerProcess();
                        startedLocalViewer = true;
                    }
                    break;
                case SyverioMode.unreal:
                    break;
            }

            // A fixed five-second pause before connecting. It blocks the UI thread for the whole
            // time.
            System.Threading.Thread.Sleep(5000);

            // init runs even when StartClient returned errors. The loop below then stops the
            // session on the first error, so only that one is shown.
            IList<Syverio.ChannelError> errors = DRAMENIX_Application.AppInstance.StartClient(DramenixMode);
            DRAMENIX_Application.AppInstance.init();

            foreach (Syverio.ChannelError err in errors)
            {
                MessageBox.Show("Syverio - failed to link to client: " + err.ToString());
                StopSyverio();
                return;
            }

            // Checked only after a successful connection, because it queries each connected user's
            // system info.
            if (HasDisallowedDevice())
            {
                StopSyverio();
                return;
            }

            // Configuration happens before the status queries and CreateUI.
            ConfigureClient();

            // Unreal mode skips status queries, menus, cursors and name labels. The main loop
            // likewise skips UI and tasks in that mode.
            if (!DRAMENIX_Application.AppInstance.isUnreal)
            {
                for (int user_idx = 0; user_idx < DRAMENIX_Application.AppInstance.number_of_users; ++user_idx)
                {
                    DRAMENIX_Application.AppInstance.ClientContext.GetStatus((uint)(user_idx));
                }

                CreateUI();
            }
            // The document is exported in every mode, after the UI exists.
            DRAMENIX_Application.AppInstance.syveriolink.ExportDoc();

            // Gives each user a 60-second keep-alive timeout.
            SetRuntimeSettings(TimeSpan.FromSeconds(60));
        }

        /// <summary>
        /// True when any user has no system info or a device model that contains a disallowed name,
        /// compared in upper case. For example, model "Headset X2 Pro" and disallowed "x2" give
        /// "HEADSET X2 PRO", which contains "X2", so the result is true. If the disallowed list is
        /// empty, only the null check can fail.
        /// </summary>
        private bool HasDisallowedDevice()
        {
            for (uint u = 0; u < DRAMENIX_Application.AppInstance.number_of_users; ++u)
            {
                Syverio.SysInfo sysInfo = DRAMENIX_Application.AppInstance.ClientContext.GetSysInfo(u);
                if (sysInfo == null)
                {
                    return true;
                }
                foreach (string disallowedDevice in features.disallowed_devices)
                {
                    if (sysInfo.model.ToUpper().Contains(disallowedDevice.ToUpper()))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Static, so the licensing fields and AppInstance are the only state it touches. Each step
        /// tolerates a repeat call: the client is shut down only if its context exists, and the
        /// licensing stop returns early once its fields are null. The viewer process is stopped
        /// whenever the mode is not unreal, whether or not this session started it.
        /// </summary>
        public static void StopSyverio()
        {
            if (DRAMENIX_Application.AppInstance.ClientContext != null)
            {
                DRAMENIX_Application.AppInstance.ClientContext.Shutdown();
            }
            if (!DRAMENIX_Application.AppInstance.isUnreal)
            {
                DRAMENIX_Application.AppInstance.StopViewerProcess();
            }
            // Blocks until the license detach finishes, then uninit runs last.
            StopLicensingThread();
            DRAMENIX_Application.AppInstance.uninit();
        }

        /// <summary>
        /// Returns the length of one unit in meters. For example, "inches" gives 0.0254 and "feet"
        /// gives 0.3048. Any unrecognised name, "meters" included, gives 1.0.
        /// </summary>
        float GetUnitMeasureValue(string fullUnitName)
        {
            switch (fullUnitName)
            {
                case "angstroms":
                    return 1e-10f;
                case "nanometers":
                    return 1e-9f;
                case "microns":
                    return 1e-6f;
                case "millimeters":
                    return 1e-3f;
                case "centimeters":
                    return 1e-2f;
                case "meters":
                    return 1.0f;
                case "microinches":
                    return 2.54e-8f;
                case "mils":
                    return 2.54e-5f;
                case "inches":
                    return 2.54e-2f;
                case "feet":
                    return 3.048e-1f;
                default:
                    return 1.0f;
            }
        }

        /// <summary>
        /// The name of the document's length unit, spelled as GetUnitMeasureValue reads it.
        /// </summary>
        static string GetFullUnitName(IModelDoc2 swModel)
        {
            // Feet-and-inches documents count as feet, and any unlisted unit falls back to meters.
            switch ((swLengthUnit_e)swModel.LengthUnit)
            {
                case swLengthUnit_e.swANGSTROM:
                    return "angstroms";
                case swLengthUnit_e.swNANOMETER:
                    return "nanometers";
                case swLengthUnit_e.swMICRON:
                    return "microns";
                case swLengthUnit_e.swMM:
                    return "millimeters";
                case swLengthUnit_e.swCM:
                    return "centimeters";
                case swLengthUnit_e.swUIN:
                    return "microinches";
                case swLengthUnit_e.swMIL:
                    return "mils";
                case swLengthUnit_e.swINCHES:
                    return "inches";
                case swLengthUnit_e.swFEET:
                case swLengthUnit_e.swFEETINCHES:
                    return "feet";
                default:
                    return "meters";
            }
        }

        /// <summary>
        /// For a millimeter document, GetFullUnitName gives "millimeters", which maps to 0.001.
        /// </summary>
        float GetCurrentUnitMeasure(IModelDoc2 swModel)
        {
            string fullUnitName = GetFullUnitName(swModel);

            return GetUnitMeasureValue(fullUnitName);
        }

        /// <summary>
        /// Sends every user the same configuration except user_index. Requires an active document,
        /// because its title and unit are read without a null check.
        /// </summary>
        public void ConfigureClient()
        {
            for (uint user_idx = 0; user_idx < DRAMENIX_Application.AppInstance.number_of_users; ++user_idx)
            {
                Syverio.Configuration config = new Syverio.Configuration();

                // Sky and ground are one flat mid-grey, with start and stop colors equal.
                Syverio.Color color = new Syverio.Color { r = 0.5f, g = 0.5f, b = 0.5f, a = 1.0f };
                config.background = new Syverio.Background
                {
                    ground = new Syverio.Gradient { start = color, stop = color },
                    sky = new Syverio.Gradient { start = color, stop = color }
                };
                config.beziers_quality = 1.0f;
                config.controllers_visible = true;
                config.grasshopper_enabled = false;

                var swApp = DRAMENIX_Application.AppInstance.GetSwApp();
                // Makes SolidWorks visible and under user control before the document is read.
                swApp.UserControl = true;
                swApp.Visible = true;

                IModelDoc2 swModel = swApp.IActiveDoc2;
                config.name = swModel.GetTitle();

                // The client ID comes from the MD5 of the document title. Bytes 0–7 and 8–15 are
                // read as two UInt64 values in machine byte order. The same title always yields
                // the same ID, across users and sessions.
                MD5 md5 = System.Security.Cryptography.MD5.Create();
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(swModel.GetTitle()));
                UInt64 high_bytes = BitConverter.ToUInt64(hash, 0);
                UInt64 low_bytes = BitConverter.ToUInt64(hash, 8);
                config.id = new Syverio.ID(Globals.MDSDK_DEFAULT_CLIENT_ID, high_bytes, low_bytes);

                config.navigation_enabled = true;
                config.navi_button = Syverio.NavigationButton.LeftController;
                config.single_navigation = true;
                config.source = "qwerty";
                // The unit scale is recomputed from the active document for each user.
                config.unit_measure = GetCurrentUnitMeasure(swModel);
                config.user_index = user_idx;
                config.debugLevel = 0;
                
                ExtendedViewer.Configure(user_idx, config);

            }
        }
        /// <summary>
        /// Applies the same runtime settings to every user index.
        /// </summary>
        public void SetRuntimeSettings(TimeSpan timeout)
        {
            for (uint user_idx = 0; user_idx < DRAMENIX_Application.AppInstance.number_of_users; ++user_idx)
            {
                Syverio.RuntimeSettings runtime_settings = new Syverio.RuntimeSettings
                {
                    timeout_keepalive = timeout
                };

                ExtendedViewer.SetRuntimeSettings(user_idx, runtime_settings);
            }
        }

        /// <summary>
        /// Asset paths are relative, so they resolve against whatever the process's working
        /// directory is.
        /// </summary>
        static string GetAssetFilename(string filename)
        {
            return "../Viewer/" + filename;
        }

        /// <summary>
        /// True only when the LAN settings name the IGlassesVrGlasses headset.
        /// </summary>
        private static bool ShouldUseOpaqueIcons() => Syverio.Licensing.GetLanSettings().headset == Syverio.Headset.IGlassesVrGlasses;


        /// <summary>
        /// For example, "sky" gives "../Viewer/data/textures/sky".
        /// </summary>
        static string GetTextureFilename(string name)
        {
            return GetAssetFilename("data/textures/" + name);
        }

        static string GetMeshFilename(string name)
        {
            return GetAssetFilename("data/meshes/" + name);
        }

        /// <summary>
        /// Creates a static, always-visible mesh in screen space for user 0, shown to all users.
        /// The name is used for both files: "sky" loads data/meshes/sky.obj with
        /// data/textures/sky.png.
        /// </summary>
        static void CreateSkyTexture(string name)
        {
            Syverio.MeshData data = new Syverio.MeshData
            {
                path = GetMeshFilename(name + ".obj")
            };

            Syverio.ObjectState state = new Syverio.ObjectState
            {
                refsys = new Syverio.TransformRefSys
                {
                    user_idx = 0,
                    type = Syverio.TransformRefSysType.Screen
                },
                texture = GetTextureFilename(name + ".png"),
                family = FAMILY_SYVERIO,
                ref_id = DRAMENIX_Application.generate_id(false, ""),
                visibility_by_users = Syverio.VisibilityType.AllUsers,
                visible = true,
                dynamic = false
            };
            DRAMENIX_Application.AppInstance.ClientContext.Create((Syverio.IRenderable<Syverio.MeshData>)data, state);
        }

        /// <summary>
        /// The whole session starts inside Load, so the form finishes loading only after
        /// StartSyverio returns.
        /// </summary>
        private void SyverioApp_Load(object sender, EventArgs e)
        {
            StartSyverio();
        }

        /// <summary>
        /// Every close, including those raised by the main loop, stops the session.
        /// </summary>
        private void SyverioApp_FormClosed(object sender, FormClosedEventArgs e)
        {
            StopSyverio();
        }

        /// <summary>
        /// Feeds input to each user's current task. The flag passed is true while that user's menu
        /// is disabled. Users without a task are skipped.
        /// </summary>
        void RunTask()
        {
            for (int user_idx = 0; user_idx < DRAMENIX_Application.AppInstance.number_of_users; ++user_idx)
            {
                if (DRAMENIX_Application.AppInstance.current_tims[user_idx] != null)
                {
                    DRAMENIX_Application.AppInstance.current_tims[user_idx].ElaborateInput(!this.menu_list[user_idx].enabled);
                }
            }
        }

        /// <summary>
        /// A user's menu is shown and executed only while that user's left pad is held. Otherwise
        /// it is hidden, on every tick.
        /// </summary>
        void UpdateMenu()
        {
            for (int user_idx = 0; user_idx < DRAMENIX_Application.AppInstance.number_of_users; ++user_idx)
            {
                if (DRAMENIX_Application.AppInstance.leftControllers[user_idx].pad_pressed)
                {
                    this.menu_list[user_idx].Show();
                    this.menu_list[user_idx].Execute();
                }
                else
                {
                    this.menu_list[user_idx].Hide();
                }
            }
        }

        void UpdateCursors()
        {
            for (int user_idx = 0; user_idx < DRAMENIX_Application.AppInstance.number_of_users; ++user_idx)
            {
                DRAMENIX_Application.AppInstance.leftControllers[user_idx].UpdateCursor();
                DRAMENIX_Application.AppInstance.rightControllers[user_idx].UpdateCursor();
            }
        }

        /// <summary>
        /// Menus are updated before cursors on every tick.
        /// </summary>
        void UpdateUI()
        {
            UpdateMenu();
            UpdateCursors();
        }

        /// <summary>
        /// Fires every 11 ms, the timer interval set in InitializeComponent.
        /// </summary>
        private void MainLoop_Tick(object sender, EventArgs e)
        {
            try
            {// scope try to catch exceptions thrown by solidworks when closing
                // A failed keep-alive ends the session here on the UI thread, because the
                // licensing thread only cancels its token.
                if (KeepAliveLicenseCheckFailed)
                {
                    StopSyverio();
                    return;
                }

                // The session ends when there is no active document, no client context, or
                // the local viewer this session started has closed. Close raises FormClosed, which
                // also calls StopSyverio, so StopSyverio runs twice on this path.
                if (DRAMENIX_Application.AppInstance.GetSwApp().IActiveDoc2 == null
                    || DRAMENIX_Application.AppInstance.ClientContext == null
                    || (startedLocalViewer && DRAMENIX_Application.AppInstance.GetViewerClosed())
                    )
                {
                    this.Close();
                    StopSyverio();
                    return;
                }

                /*** cleanup ***/

                if (!DRAMENIX_Application.AppInstance.isUnreal)
                {
                    //expired temporary objects are destroyed
                    DRAMENIX_Application.AppInstance.DestroyTemporary();
                }
                // Each tick leaves a batch open. This pair closes it and opens a fresh one around
                // the cleanup, UI and task work below.
                DRAMENIX_Application.AppInstance.ClientContext.StopBatching();
                DRAMENIX_Application.AppInstance.ClientContext.StartBatching(TimeSpan.FromMilliseconds(2000), false, 0);

                if (!DRAMENIX_Application.AppInstance.isUnreal)
                {
                    // Status is refreshed before the UI and tasks run on it.
                    DRAMENIX_Application.AppInstance.UpdateStatus();
                    this.UpdateUI();
                    this.RunTask();
                }

                /* check objects state */
                DateTime now = DateTime.Now;
                // The sync waits UpdateWeight × 0.0002 seconds after the last one. For example, a
                // weight of 5000 gives 1 second between syncs, and a weight of 0, as at startup,
                // lets it run on the next tick.
                if (now > lastUpdate.AddSeconds(UpdateWeight * 0.0002))
                {
                    if (!DRAMENIX_Application.AppInstance.isUnreal)
                    {
                        UpdateWeight = DRAMENIX_Application.AppInstance.syveriolink.UpdateAll();
                    }
                    else
                    {
                        UpdateWeight = DRAMENIX_Application.AppInstance.syveriolink.UpdateUnreal();
                    }
                    // The time is taken before the sync, so the next wait is counted from when
                    // this sync started.
                    lastUpdate = now;
                }
                // Closes the batch holding this tick's sync and opens the one that stays open
                // until the next tick.
                DRAMENIX_Application.AppInstance.ClientContext.StopBatching();
                DRAMENIX_Application.AppInstance.ClientContext.StartBatching(TimeSpan.FromMilliseconds(3000), false, 0);
            }
            catch (Exception)
            {
                // Any exception in a tick ends the session.
                this.Close();
                StopSyverio();
            }
        }

        /// <summary>
        /// A model change ends the session rather than rebuilding it.
        /// </summary>
        public void OnModelChange()
        {
            this.Close();
            StopSyverio();
        }

        public void AssemblyOnActiveConfigChange()
        {

        }

        /// <summary>
        /// Reloads everything once the new configuration is active.
        /// </summary>
        public void AssemblyOnActiveConfigChangePost()
        {
            DRAMENIX_Application.AppInstance.syveriolink.Reload();
        }

        /// <summary>
        /// Acts only for components added to an active assembly, looked up by the notified name.
        /// </summary>
        public void AssemblyOnAddItem(swNotifyEntityType_e itemType, string itemName)
        {
            if (DRAMENIX_Application.AppInstance.GetSwApp().IActiveDoc2 is AssemblyDoc assyDoc && itemType == swNotifyEntityType_e.swNotifyComponent)
            {
                IComponent2 swComponent = assyDoc.GetComponentByName(itemName) as IComponent2;

                // an element added
                DRAMENIX_Application.AppInstance.syveriolink.CreateObject(swComponent);
            }
        }

        /// <summary>
        /// The object is removed by the notified name.
        /// </summary>
        public void AssemblyOnDeleteItem(swNotifyEntityType_e itemType, string itemName)
        {
            if (DRAMENIX_Application.AppInstance.GetSwApp().IActiveDoc2 is AssemblyDoc assyDoc && itemType == swNotifyEntityType_e.swNotifyComponent)
            {
                IComponent2 swComponent = assyDoc.GetComponentByName(itemName) as IComponent2;

                // an element is being deleted/removed
                DRAMENIX_Application.AppInstance.syveriolink.DeleteObject(itemName);
            }
        }

        public void AssemblyOnRenameItem(string oldName, string newName)
        {

        }

        public void AssemblyOnComponentMoveNotify2(object components)
        {

        }

        public void AssemblyOnComponentVisualPropertiesChange(Component2 component, IModelDoc2 modelDoc)
        {

        }

		/// <summary>
		/// Records interfering component names only while at least one user's current task is a
		/// CollisionTask. Names are added once each; repeats are ignored. pComponent must be an
		/// array of components, because its Length is read without a null check.
		/// </summary>
		public void AssemblyOnInterferenceNotify(object pComponent)
        {
            IModelDoc2 swModel = DRAMENIX_Application.AppInstance.GetSwApp().IActiveDoc2 as IModelDoc2;
            object[] arrayOfComponents = pComponent as object[];
            bool isDoingCollisionTask = false;
            
            for(int i=0; i < DRAMENIX_Application.AppInstance.number_of_users; ++i)
            {
                if(DRAMENIX_Application.AppInstance.current_tims[i] is Tasks.CollisionTask)
                {
                    isDoingCollisionTask = true;
                    break;
                }
            }
            if (isDoingCollisionTask)
            {
                for (int i = 0; i < arrayOfComponents.Length; ++i)
                {
                    IComponent2 swComponent = arrayOfComponents[i] as IComponent2;
                    if (!DRAMENIX_Application.AppInstance.interferringComponentsPost.Contains(swComponent.Name2))
                    {
                        DRAMENIX_Application.AppInstance.interferringComponentsPost.Add(swComponent.Name2);
                    }
                }
            }
        }

        public void ClearPartErrors()
        {

        }

        /// <summary>
        /// A full resync. Its returned weight is discarded here, so it does not change the main
        /// loop's throttle.
        /// </summary>
        public void OnBodyVisibleChange()
        {
            DRAMENIX_Application.AppInstance.syveriolink.UpdateAll();
        }

        /// <summary>
        /// A display-state change is handled by deleting the object by name and creating it again
        /// from the component.
        /// </summary>
        public void OnComponentDisplayStateChange(string componentName)
        {
            if (DRAMENIX_Application.AppInstance.GetSwApp().IActiveDoc2 is AssemblyDoc assyDoc)
            {
                IComponent2 swComponent = assyDoc.GetComponentByName(componentName) as IComponent2;

                // an element displaystate is being changed
                // simply, delete the object and recreate it
                DRAMENIX_Application.AppInstance.syveriolink.DeleteObject(componentName);
                DRAMENIX_Application.AppInstance.syveriolink.CreateObject(swComponent);
            }
        }

        public void OnNewSelection()
        {

        }

        /// <summary>
        /// Both part destruction and part rebuild reload the whole linked scene.
        /// </summary>
        public void PartOnDestroy(int destroyType)
        {
            DRAMENIX_Application.AppInstance.syveriolink.Reload();
        }

        public void PartOnRegenPost(IPartDoc partDoc, object stopFeature)
        {
            DRAMENIX_Application.AppInstance.syveriolink.Reload();
        }

        public void PartOnSketchSolve(string featureName)
        {

        }

       

        /// <summary>
        /// Disposes the timer through the components container, then the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates a tiny form, 198×15, whose enabled 11 ms timer drives MainLoop_Tick. Load and
        /// FormClosed are wired to start and stop the session.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.MainLoop = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // MainLoop
            // 
            this.MainLoop.Enabled = true;
            this.MainLoop.Interval = 11;
            this.MainLoop.Tick += new System.EventHandler(this.MainLoop_Tick);
            // 
            // SyverioApp
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(198, 15);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "SyverioApp";
            this.Text = "SyverioApp";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SyverioApp_FormClosed);
            this.Load += new System.EventHandler(this.SyverioApp_Load);
            this.ResumeLayout(false);

        }

		

        /// <summary>
        /// Indexed by user, in step with the controller lists on AppInstance.
        /// </summary>
        private List<TorveRa.Menu.Menu> menu_list = new List<TorveRa.Menu.Menu>();

        /// <summary>
        /// Family IDs for objects: 0 for objects this form creates, such as labels and the sky; 1
        /// for CAD.
        /// </summary>
        internal const byte FAMILY_SYVERIO = 0;
        internal const byte FAMILY_CAD = 1;

        private SyverioMode DramenixMode;
        // Set when this session starts the local viewer; only then does the viewer closing end it.
        private bool startedLocalViewer;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer MainLoop;

        private Syverio.Features features;
        /// <summary>
        /// Weight returned by the last sync. It sets the delay before the next one.
        /// </summary>
        private int UpdateWeight;
        /// <summary>
        /// Starts at construction time, and with a weight of 0 the first tick triggers a sync.
        /// </summary>
        private DateTime lastUpdate = DateTime.Now;

        /// <summary>
        /// Static so that the static StopSyverio can reach them.
        /// </summary>
        static System.Threading.Thread licensingThread;
        /// <summary>
        /// Shared by all instances, so at most one licensing thread is tracked at a time.
        /// </summary>
        static System.Threading.CancellationTokenSource licensingThreadStopToken;
    }
}
