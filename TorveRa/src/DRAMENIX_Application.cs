/*
 * Holds one process-wide state object that links a SolidWorks session to one or more VR viewers.
 * It builds the viewer list and network addresses from the LAN settings, starts and stops the
 * local viewer executable, and opens the client connection. StartClient records the mode, and
 * every user count read afterwards depends on that mode, so init and UpdateStatus size their work
 * from the last mode started. UpdateStatus reads each user's world and controller poses, rebuilds
 * Rhino transforms from them, feeds the per-user controller objects, and in multiuser mode sends
 * the statuses back. generate_id issues object IDs either from a shared counter or from a hash of
 * a name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Rhino.Geometry;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Reflection;
using System.Text;
using TorveRa.Tasks;
using Syverio;

using Transform = Rhino.Geometry.Transform;

namespace TorveRa
{

    /// <summary>
    /// Singleton: the constructor is private, so AppInstance is the only way to reach the object,
    /// and every member below describes that one shared instance.
    /// </summary>
    public sealed class DRAMENIX_Application
    {
        /// <summary>
        /// Created eagerly when the type is first used, so AppInstance never returns null.
        /// </summary>
        private static readonly DRAMENIX_Application instance = new DRAMENIX_Application();
        public ViewerInterface ClientContext;
        public SolidWorks.Interop.sldworks.ISldWorks SwApp { get; set; }

        public void SetSwApp(SolidWorks.Interop.sldworks.ISldWorks iSwApp) => this.SwApp = iSwApp;

        public List<IMDSK_TASK> current_tims = new List<IMDSK_TASK>();
        /// <summary>
        /// Shared by every counter-based ID; the prefix increment in generate_id means the first ID
        /// issued uses 2, not 1.
        /// </summary>
        static uint next_id = 1;

        public List<string> selectedComponents = new List<string>();
        public List<string> interferringComponentsPre = new List<string>();  
        public List<string> interferringComponentsPost = new List<string>();
        public List<Tuple<int, int, int>> ColorDatabase = new List<Tuple<int, int, int>>();

        IList<ChannelError> ch_errors = null;
        /// <summary>
        /// Default ports that SanitizeAddress appends to any address without a colon, chosen by
        /// whether the mode is unreal.
        /// </summary>
        const short viewer_port = 8088;
        const short unreal_port = 8089;

        /// <summary>
        /// Fixed origin and unit axes used as the centre and axes of every rotation and scale built
        /// in UpdateStatus.
        /// </summary>
        public Point3d Origin { get; } = new Point3d(0, 0, 0);

        public Vector3d XAxis { get; } = new Vector3d(1, 0, 0);

        public Vector3d YAxis { get; } = new Vector3d(0, 1, 0);

        public Vector3d ZAxis { get; } = new Vector3d(0, 0, 1);

        /// <summary>
        /// Indexed by user number in UpdateStatus, so each list needs at least number_of_users
        /// entries before that method runs.
        /// </summary>
        public List<ControllerInfo> leftControllers = new List<ControllerInfo>();
        public List<ControllerInfo> rightControllers = new List<ControllerInfo>();
        public SyverioLink syveriolink { get; set; }

        DRAMENIX_Application() { }
        public static DRAMENIX_Application AppInstance => instance;

        /// <summary>
        /// Puts one null task slot per user into current_tims; the count comes from
        /// number_of_users, which depends on the mode set by StartClient.
        /// </summary>
        public void init()
        {
            var _ = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            syveriolink = new SyverioLink();
            for (int i = 0; i < number_of_users; ++i)
            {
                current_tims.Add(null);
            }
        }
        /// <summary>
        /// Drops the client context and link and resets the object database; current_tims becomes
        /// empty with no slots, so init must run again before tasks are indexed by user.
        /// </summary>
        public void uninit()
        {
            AppInstance.ClientContext = null;
            syveriolink = null;
            ObjectDatabase.Instance.Reset();
            current_tims = new List<IMDSK_TASK>();
            // CreateUI appends one controller per user, so a later session must start from empty lists.
            leftControllers.Clear();
            rightControllers.Clear();
        }

        public ViewerInterface GetClientContext()
        {
            return this.ClientContext;
        }

        /// <summary>
        /// Stores the mode first because the addresses enumerated just below are filtered by it;
        /// connects with the default client ID and a 20-second timeout, and returns the channel
        /// errors, which are also kept in ch_errors.
        /// </summary>
        public IList<ChannelError> StartClient(SyverioMode mdskmode)
        {
            DramenixMode = mdskmode;

            (ClientContext, ch_errors) = ViewerInterfaceManager.Start(
            (uint)Globals.MDSDK_DEFAULT_CLIENT_ID,
            addresses,
            new TimeSpan(0, 0, 20)
            );

            return ch_errors;
        }

        /// <summary>
        /// Maps the configured headset to command-line flags for the viewer; headsets not listed
        /// get no flags.
        /// </summary>
        private string DetermineLaunchArgs()
        {
            var settings = Licensing.GetLanSettings();
            switch (settings.headset)
            {
                case Headset.vive:
                    return "--force-openvr=1";
                case Headset.meta_quest:
                    return "--force-openxr=1";
                case Headset.oculus_rift:
                    return "--force-oculus=1";
                case Headset.hololens_2:
                    var remote = new string((settings.address_hololens2 ?? "").Where(c => !char.IsWhiteSpace(c) && c != '"').ToArray());
                    return $"--hololens2=1 --invisible-controllers=1 --remote={remote}";
                case Headset.varjo:
                    return "--force-varjo=1 --invisible-controllers=1";
                default:
                    return "";
            }
        }

        /// <summary>
        /// The viewer is looked up in a Viewer folder beside the assembly's parent directory, and
        /// the working directory is set to that folder so the viewer starts from its own location.
        /// </summary>
        public void StartViewerProcess()
        {
            var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "../Viewer");
            var startInfo = new ProcessStartInfo(Path.Combine(path, "SyverioViewer.exe"), DetermineLaunchArgs());
            startInfo.WorkingDirectory = path;
            ViewerProcess = Process.Start(startInfo);
        }

        /// <summary>
        /// Reports closed both when no process was ever started and when the started process has
        /// exited.
        /// </summary>
        public bool GetViewerClosed()
        {
            if (ViewerProcess == null)
                return true;
            if (ViewerProcess.HasExited)
                return true;
            else
                return false;
        }

        public void StopViewerProcess()
        {
            // CloseMainWindow only asks the viewer to exit and Close only releases the handle; the
            // process is not killed, and the handle is released and the field cleared either way.
            if (!GetViewerClosed())
            {
                ViewerProcess.CloseMainWindow();
            }
            ViewerProcess?.Close();
            ViewerProcess = null;
        }

        class Viewer
        {
            public string name;
            public string address;
        }
        private SyverioMode DramenixMode;

        Process ViewerProcess { get; set; }

        /// <summary>
        /// Rebuilt from the LAN settings on every enumeration, so the user list, addresses and
        /// count always reflect the current settings and mode.
        /// </summary>
        IEnumerable<Viewer> viewers
        {
            get
            {
                var settings = Licensing.GetLanSettings();
                // Remote viewers count only in multiuser mode and only when active, at most three;
                // a blank name becomes user_ plus its position among the kept viewers, starting at
                // 0.
                IEnumerable<Viewer> result = settings.viewers.Where(viewer => viewer.is_active && DramenixMode == SyverioMode.multiuser).Take(3).Select(
                    (viewer, idx) => new Viewer()
                    {
                        name = viewer.name == "" ? $"user_{idx}" : viewer.name,
                        address = SanitizeAddress(viewer.address, DramenixMode)
                    }
                    );
                // The local viewer is put first whenever enabled and always outside multiuser
                // mode. Example: multiuser, local enabled, two active viewers with the first
                // unnamed gives admin, user_0 and the second viewer's own name, so three users.
                if (settings.use_local_viewer || DramenixMode != SyverioMode.multiuser)
                {
                    result = result.Prepend(new Viewer()
                    {
                        name = settings.local_name == "" ? $"admin" : settings.local_name,
                        address = SanitizeAddress("127.0.0.1", DramenixMode)
                    });
                }
                return result;
            }
        }

        public IEnumerable<string> user_names => viewers.Select(viewer => viewer.name);
        IEnumerable<string> addresses => viewers.Select(viewer => viewer.address);

        /// <summary>
        /// Enumerates the viewer list anew on each call, which reads the LAN settings again each
        /// time.
        /// </summary>
        public int number_of_users => viewers.Count();

        private static string SanitizeAddress(string address, SyverioMode dramenixMode)
        {
            if (!address.Contains(":"))
            {
                address += $":{(dramenixMode == SyverioMode.unreal ? unreal_port : viewer_port)}";
            }
            return address;
        }

        /// <summary>
        /// These transforms are overwritten for each user inside UpdateStatus, so after it returns
        /// they hold the last processed user's values.
        /// </summary>
        public Transform WorldRotationX { get; private set; }
        public Transform WorldRotationY { get; private set; }
        public Transform WorldRotationZ { get; private set; }
        public Transform WorldRotation { get; private set; }
        public Transform WorldTranslation { get; private set; }
        public Transform WorldScale { get; private set; }
        public Transform WorldXform { get; private set; }
        public Transform WorldXformInverse { get; private set; }
        public Transform Controller0Translation { get; private set; }
        public Transform Controller0RotationX { get; private set; }
        public Transform Controller0RotationY { get; private set; }
        public Transform Controller0RotationZ { get; private set; }
        public Transform Controller0Rotation { get; private set; }
        public Transform Controller0Scale { get; private set; }
        public Transform Controller0Transform { get; private set; }
        public Transform Controller0TransformInverse { get; private set; }
        public Transform Controller0CAD { get; private set; }

        /// <summary>
        /// Needs a started client context; asks it to remove the group identified by the
        /// dynamic-group constant and returns its result.
        /// </summary>
        public bool DestroyTemporary()
        {
            return ClientContext.DestroyGroup(Globals.MDSDK_DYNAMIC_GROUP);
        }

        public Transform Controller1Translation { get; private set; }
        public Transform Controller1RotationX { get; private set; }
        public Transform Controller1RotationY { get; private set; }
        public Transform Controller1RotationZ { get; private set; }
        public Transform Controller1Rotation { get; private set; }
        public Transform Controller1Scale { get; private set; }
        public Transform Controller1Transform { get; private set; }
        public Transform Controller1TransformInverse { get; private set; }
        public Transform Controller1CAD { get; private set; }


        /// <summary>
        /// MD5 here only turns a name into 16 repeatable bytes for generate_id.
        /// </summary>
        public static byte[] GetHash(string inputString)
        {
            using (HashAlgorithm algorithm = MD5.Create())
                return algorithm.ComputeHash(Encoding.UTF8.GetBytes(inputString));
        }

        /// <summary>
        /// A dynamic ID, or a static one with an empty name, takes the next counter value; a named
        /// static ID comes from the name's hash, so the same name gives the same ID each run.
        /// </summary>
        public static ID generate_id(bool dyn = true, string name="")
        {
            if (dyn)
                return new ID(Globals.MDSDK_DEFAULT_CLIENT_ID, ++next_id, Globals.MDSDK_DYNAMIC_ID2);
            if (name.Equals(""))
                return new ID(Globals.MDSDK_DEFAULT_CLIENT_ID, ++next_id, Globals.MDSDK_STATIC_ID2);
            
            var hash = GetHash(name);
            if (hash.Length != 16)
                return new ID(Globals.MDSDK_DEFAULT_CLIENT_ID, ++next_id, Globals.MDSDK_STATIC_ID2);
            
            // The two 8-byte halves of the hash become the two 64-bit parts of the ID, read with
            // the machine's byte order.
            ulong a = BitConverter.ToUInt64(hash, 0);
            ulong b = BitConverter.ToUInt64(hash, 8);
            return new ID(Globals.MDSDK_DEFAULT_CLIENT_ID, a, b);
        }

        public bool Configure(Configuration config)
        {
            return ClientContext.Configure(0, config);
        }

        /// <summary>
        /// Reads controllerstatus entries 0 and 1 unguarded, so a status with fewer than two
        /// controllers throws here; the force flag is always cleared.
        /// </summary>
        private InputStatus CopyStatus(OutputStatus outstat)
        {
            var newStatus = new InputStatus();
            newStatus.worldXform = outstat.world;
            newStatus.hmdXform = outstat.hmd; 
            newStatus.ctrl1Xform = outstat.controllerstatus[0].transform;
            newStatus.ctrl2Xform = outstat.controllerstatus[1].transform;
            newStatus.force_change_user_status = false;
            return newStatus;
        }


        /// <summary>
        /// For each user, fetches the viewer status and derives world and controller transforms. A
        /// missing status, world or translation returns at once, skipping the remaining users and
        /// the multiuser SetStatus.
        /// </summary>
        public void UpdateStatus()
        {
            var inputStats = new InputStatus[AppInstance.number_of_users];
            for (int index = 0; index < AppInstance.number_of_users; ++index)
            {
                OutputStatus outputStatus = ClientContext.GetStatus((uint)index);
                if (outputStatus == null) return;
                if (outputStatus.world == null) return;
                if (outputStatus.world.translation == null) return;

                inputStats[index] = CopyStatus(outputStatus);

                Vector3d t = new Vector3d(outputStatus.world.translation.x, outputStatus.world.translation.y, outputStatus.world.translation.z);
                Vector3d s = new Vector3d(outputStatus.world.scale.x, outputStatus.world.scale.y, outputStatus.world.scale.z);
                // Rhino rotations take radians, so the incoming rotation values are used as
                // radians about the fixed axes through the origin.
                this.WorldRotationX = Rhino.Geometry.Transform.Rotation(outputStatus.world.rotation.x, XAxis, Origin);
                this.WorldRotationY = Rhino.Geometry.Transform.Rotation(outputStatus.world.rotation.y, YAxis, Origin);
                this.WorldRotationZ = Rhino.Geometry.Transform.Rotation(outputStatus.world.rotation.z, ZAxis, Origin);
                this.WorldTranslation = Rhino.Geometry.Transform.Translation(t);
                // Only the x component of the scale is used, giving a uniform scale.
                this.WorldScale = Rhino.Geometry.Transform.Scale(Origin, s.X);
                // Rhino applies the rightmost factor first: a point is rotated about Z, then Y,
                // then X, then scaled, then translated.
                this.WorldXform = this.WorldTranslation * this.WorldScale * this.WorldRotationX * this.WorldRotationY * this.WorldRotationZ;
                this.WorldRotation = this.WorldRotationX * this.WorldRotationY * this.WorldRotationZ;
                Transform worldXformInverse = new Transform();
                // The inverse maps viewer world coordinates back to model coordinates and is used
                // below to express controller poses in that frame.
                this.WorldXform.TryGetInverse(out worldXformInverse);
                this.WorldXformInverse = worldXformInverse;

                IList<ControllerStatus> controllers = outputStatus.controllerstatus;

                Syverio.Transform transform = controllers[0].transform;
                this.Controller0Translation = Rhino.Geometry.Transform.Translation(transform.translation.x, transform.translation.y, transform.translation.z);
                this.Controller0RotationX = Rhino.Geometry.Transform.Rotation(transform.rotation.x, XAxis, Origin);
                this.Controller0RotationY = Rhino.Geometry.Transform.Rotation(transform.rotation.y, YAxis, Origin);
                this.Controller0RotationZ = Rhino.Geometry.Transform.Rotation(transform.rotation.z, ZAxis, Origin);
                this.Controller0Rotation = this.Controller0RotationX * this.Controller0RotationY * this.Controller0RotationZ;
                this.Controller0Scale = Rhino.Geometry.Transform.Scale(Origin, transform.scale.x);
                this.Controller0Transform = this.Controller0Translation * this.Controller0Scale * this.Controller0RotationX * this.Controller0RotationY * this.Controller0RotationZ;
                Transform controller0TransformInverse = new Transform();
                this.Controller0Transform.TryGetInverse(out controller0TransformInverse);
                this.Controller0TransformInverse = controller0TransformInverse;
                // Undoes the world transform on the controller pose, giving the controller's
                // placement in the frame before the world transform was applied.
                this.Controller0CAD = this.WorldXformInverse * this.Controller0Transform;

                Syverio.Transform transform1 = controllers[1].transform;
                this.Controller1Translation = Rhino.Geometry.Transform.Translation(transform1.translation.x, transform1.translation.y, transform1.translation.z);
                this.Controller1RotationX = Rhino.Geometry.Transform.Rotation(transform1.rotation.x, XAxis, Origin);
                this.Controller1RotationY = Rhino.Geometry.Transform.Rotation(transform1.rotation.y, YAxis, Origin);
                this.Controller1RotationZ = Rhino.Geometry.Transform.Rotation(transform1.rotation.z, ZAxis, Origin);
                this.Controller1Rotation = this.Controller1RotationX * this.Controller1RotationY * this.Controller1RotationZ;
                this.Controller1Scale = Rhino.Geometry.Transform.Scale(Origin, transform1.scale.x);
                this.Controller1Transform = this.Controller1Translation * this.Controller1Scale * this.Controller1RotationX * this.Controller1RotationY * this.Controller1RotationZ;
                Transform controller1TransformInverse = new Transform();
                this.Controller1Transform.TryGetInverse(out controller1TransformInverse);
                this.Controller1TransformInverse = controller1TransformInverse;
                this.Controller1CAD = this.WorldXformInverse * this.Controller1Transform;

                // The role of controller 0 decides which slot feeds which list: if it is Left, the
                // left list gets controller 0, otherwise the left list gets controller 1 tagged
                // Right and the right list gets controller 0 tagged Left.
                if (controllers[0].role == ControllerStatus.Role.Left)
                {
                    AppInstance.leftControllers[index].Update(TransformRefSysType.Left, controllers[0], this.Controller0Rotation, this.Controller0Transform, this.Controller0CAD);
                    AppInstance.rightControllers[index].Update(TransformRefSysType.Right, controllers[1], this.Controller1Rotation, this.Controller1Transform, this.Controller1CAD);
                }
                else
                {
                    AppInstance.leftControllers[index].Update(TransformRefSysType.Right, controllers[1], this.Controller1Rotation, this.Controller1Transform, this.Controller1CAD);
                    AppInstance.rightControllers[index].Update(TransformRefSysType.Left, controllers[0], this.Controller0Rotation, this.Controller0Transform, this.Controller0CAD);
                }
            }

            // Statuses are gathered in every mode but sent back only in multiuser mode.
            if (DramenixMode == SyverioMode.multiuser)
            {
                AppInstance.ClientContext.SetStatus(inputStats);
            }
        }
        public bool Shutdown()
        {
            return ClientContext.Shutdown();
        }
        public SolidWorks.Interop.sldworks.ISldWorks GetSwApp()
        {
            return this.SwApp;
        }

        /// <summary>
        /// Returns the public isUnreal field, which is set from outside and is separate from the
        /// mode stored by StartClient.
        /// </summary>
        public bool IsUnreal()
        {
            return isUnreal;
        }
        public void Log(String line, String function, String notes)
        {
            String time = DateTime.Now.ToString("{ 0:MM / dd / yyy HH: mm: ss.fff}");
            String.Concat(time, ": ", line, " - ", function, " - ", notes);
        }
        public void ErrLog(String error)
        {
            String.Concat(DateTime.Now.ToString("{ 0:MM / dd / yyy HH: mm: ss.fff}"), ": ", error);
        }
        public bool isUnreal;
    }

}
