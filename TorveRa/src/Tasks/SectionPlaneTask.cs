/*
 * Interactive clipping-plane task driven by one user's right controller. ElaborateInput steps a
 * small state machine: once active it waits for a trigger click, then on each true call while the
 * trigger stays pressed Update snaps the controller's plane to a world axis when close, moves and
 * recolors a circular preview, and clips the scene at the controller position. Releasing the
 * trigger leads to EndTask, which destroys the preview group. The clip is cleared only when Status
 * is set to Inactive. SnapPlane returns pose, normal and color together for the preview and the
 * clip.
 */
using Syverio;
using Rhino.Geometry;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorksTools.File;
using TorveRa.Math;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Runtime.CompilerServices;
using Action = SolidWorks.Interop.sldworks.Action;
using Color = Syverio.Color;
using Plane = Syverio.Plane;
using Point3d = Rhino.Geometry.Point3d;
using Transform = Syverio.Transform;
using Vector3d = Rhino.Geometry.Vector3d;

namespace TorveRa.Tasks
{
    internal class SectionPlaneTask : IMDSK_TASK
    {
        private int _id;
        /// <summary>
        /// ID of the preview polyline, set by createPreview and targeted by UpdatePreview.
        /// </summary>
        private ID section_preview;
        private SyverioTIMStatus _stat = SyverioTIMStatus.Inactive;

        int task_step = -1; //-1 is done and inactive, 0 is ready for controller input, and >0 is currently running task

        public SectionPlaneTask(int usrid) //constructor: set user id
        {
            UserID = usrid;
        }

        public int UserID { get => _id; set => _id = value; }
        /// <summary>
        /// Going Inactive removes any clipping plane with Clip(null), so a section made by a drag
        /// stays until the task is deactivated.
        /// </summary>
        public SyverioTIMStatus Status { get => _stat; set { _stat = value; if (value == SyverioTIMStatus.Inactive) { ExtendedViewer.Clip(null); } } }
        public SelectionType selectiontype { get; set; }

        private int getStep() { return task_step; }
        private void setStep(int st) { task_step = st; }

        /// <summary>
        /// Steps advance only on calls where condition is true; step -1 moves to 0 without looking
        /// at the trigger, so the click must be seen on a later call.
        /// </summary>
        public void ElaborateInput(bool condition)
        {
            if (!condition) return;

            switch (getStep())
            {
                case -1: //Task inactive
                    if (Status == SyverioTIMStatus.Active && condition)
                    {
                        setStep(0);
                    }                    
                    break;

                case 0: //Wait for input (ready to start task)
                    // Reads this user's right-controller state, indexed by UserID.
                    ControllerInfo state = DRAMENIX_Application.AppInstance.rightControllers[UserID];
                    if (state.trigger_click)
                    {
                        StartTask();
                        setStep(1); //move to initialization step (s1)
                    }
                    break;
                case 1:
                    // Step 1 repeats on every true call while the trigger is held, so the plane
                    // follows the controller; a release is noticed after that call's Update and
                    // moves to step 2.
                    Update();
                    if (!DRAMENIX_Application.AppInstance.rightControllers[UserID].trigger_pressed)
                    {
                        setStep(2);
                    }
                    break;
                case 2:
                    // Step 2 needs one more true call to remove the preview; from -1 the next true
                    // call re-arms the task if Status is still Active.
                    EndTask();                    
                    setStep(-1);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Builds the preview as a polyline circle of radius 0.2 in the local XZ plane, attached to
        /// this user's frame through refsys.
        /// </summary>
        private void createPreview()
        {                     
            List<List<Point3d>> plane_points = new List<List<Point3d>>(); //list of polylines
            ObjAttributes plane_att = new ObjAttributes(false);

            plane_att.family = ObjectFamily.ObjectImpulseMenu;
            plane_att.group_id = Globals.MDSDK_CLIP_PREVIEW_GROUP;
            plane_att.refsys = new TransformRefSys() { type = TransformRefSysType.TransformRefSysUser, user_idx = (uint)UserID };

            List<Point3d> pts1 = new List<Point3d>();
            List<Point3d> pts2, pts3;

            // 101 points for n = 0..100, so the last point equals the first and the circle closes;
            // only pts1 is sent as the polyline.
            for (int n = 0; n <= 100; n++)
            {
                pts1.Add(new Point3d(0.2 * System.Math.Cos((n * System.Math.PI * 2.0) / 100.0), 0, 0.2 * System.Math.Sin((n * System.Math.PI * 2.0) / 100.0)));
            }
            pts2 = new List<Point3d>();
            for (int n = 0; n < 20; n++)
            {
                pts2.Add(new Point3d(0.3 * System.Math.Cos((n * System.Math.PI * 2.0) / 100.0), 0, 0.3 * System.Math.Sin((n * System.Math.PI * 2.0) / 100.0)));
            }
            pts3 = new List<Point3d>();
            for (int n = 0; n < 20; n++)
            {
                pts3.Add(new Point3d(0.6 * System.Math.Cos((n * System.Math.PI * 2.0) / 100.0), 0, 0.6 * System.Math.Sin((n * System.Math.PI * 2.0) / 100.0)));
            }
            plane_points.Add(pts1);
            plane_points.Add(pts2);
            plane_points.Add(pts3);
            ExtendedViewer.CreatePolyLine(pts1, plane_att);
            // Stores the attributes' ref_id so UpdatePreview addresses this circle.
            section_preview = plane_att.ref_id;
        }

        /// <summary>
        /// Moves and recolors the preview by sending a partial object state with the given
        /// transform and color.
        /// </summary>
        private void UpdatePreview(Transform xform,Color col) {
            ObjectState update_object = new ObjectState()
            {
                ref_id = section_preview,
                color = col,
                group_id = Globals.MDSDK_CLIP_PREVIEW_GROUP,
                transform = xform
            };
            ExtendedViewer.UpdateObject(update_object);
        }

        /// <summary>
        /// Removes every object in the clip preview group, not only the circle.
        /// </summary>
        private void destroyPreview()
        {
            ExtendedViewer.DestroyGroup(Globals.MDSDK_CLIP_PREVIEW_GROUP);
        }

        /// <summary>
        /// Creates the preview for the drag; the clipping plane is handed to the viewer by Update
        /// on the following calls.
        /// </summary>
        private void StartTask()
        {
            createPreview();
            // The plane normal is the controller's local -Y axis mapped through its CAD transform.
            Vector3d plane_normal = DRAMENIX_Application.AppInstance.rightControllers[UserID].CadXform * (new Vector3d() { X = 0, Y = -1, Z = 0 });
            Syverio.ClippingObject clip = new ClippingObject()
            {
                shape = new Syverio.Plane()
                {
                    center = new Point3()
                    {
                        x = (float)DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.X,
                        y = (float)DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Y,
                        z = (float)DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Z
                    },
                    normal = new Vector3() { x = (float)plane_normal.X, y = (float)plane_normal.Y, z = (float)plane_normal.Z }
                },
                refsys = new TransformRefSys() { type = TransformRefSysType.TransformRefSysUser, user_idx = (uint)UserID }
            };
        }

        /// <summary>
        /// Returns preview pose, plane normal and color: if the normal is within 0.3 rad (about 17
        /// degrees) of one of the six signed axes it snaps to that axis, sets an axis-aligned
        /// rotation and colors it red for X, green for Y or blue for Z; otherwise the pose from
        /// xform and the unit normal are kept with white.
        /// </summary>
        private Tuple<Syverio.Transform, Vector3d, Syverio.Color> SnapPlane(Rhino.Geometry.Transform xform)
        {
            Syverio.Transform syverio_default_pose = Helper.GetDramenixXform(xform);
            Vector3d plane_normal = xform * new Vector3d() { X = 0, Y = -1, Z = 0 };
            // Normalized so that an unsnapped normal handed to Clip has unit length.
            plane_normal.Unitize();
            Syverio.Color colore = new Color() { r = 1.0f, g = 1.0f, b = 1.0f, a = 1.0f };
            double minAngle;
            int minIndex;

            // Sends the raw normal and its angle to +X as a viewer notification on every call.
            ExtendedViewer.Notify("planenorm:" + plane_normal.X + ", " + plane_normal.Y + ", " + plane_normal.Z + " - " + Vector3d.VectorAngle(plane_normal, new Vector3d() { X = 1, Y = 0, Z = 0 }));
            var angles = new List<double>();
            angles.Add(Vector3d.VectorAngle(plane_normal, new Vector3d() { X = 1, Y = 0, Z = 0 }));
            angles.Add(Vector3d.VectorAngle(plane_normal, new Vector3d() { X = -1, Y = 0, Z = 0 }));
            angles.Add(Vector3d.VectorAngle(plane_normal, new Vector3d() { X = 0, Y = 1, Z = 0 }));
            angles.Add(Vector3d.VectorAngle(plane_normal, new Vector3d() { X = 0, Y = -1, Z = 0 }));
            angles.Add(Vector3d.VectorAngle(plane_normal, new Vector3d() { X = 0, Y = 0, Z = 1 }));
            angles.Add(Vector3d.VectorAngle(plane_normal, new Vector3d() { X = 0, Y = 0, Z = -1 }));

            colore = new Color() { r = 1.0f, g = 1.0f, b = 1.0f, a = 1.0f };
            // minAngle is the smallest angle and minIndex its index: 0 and 1 are ±X, 2 and 3 are
            // ±Y, 4 and 5 are ±Z.
            minAngle = angles.Min();
            minIndex = angles.IndexOf(minAngle);

            // Example: normal (0.99, 0.1, 0) is about 0.1 rad from +X, index 0, so it snaps to
            // (1,0,0) with rotation z = pi/2 and red; a normal midway between +X and +Y is 0.785
            // rad from each and stays unsnapped and white.
            if (minAngle < 0.3)
            {
                switch (minIndex)
                {
                    // Opposite axes share one rotation and one color; only the sign of the normal
                    // differs.
                    case 0:
                        syverio_default_pose.rotation.x = 0.0f;
                        syverio_default_pose.rotation.y = 0.0f;
                        syverio_default_pose.rotation.z = 1.5707964f;
                        plane_normal = new Vector3d() { X = 1, Y = 0, Z = 0 };
                        colore.r = 1.0f;
                        colore.g = 0.0f;
                        colore.b = 0.0f;
                        break;
                    case 1:
                        syverio_default_pose.rotation.x = 0.0f;
                        syverio_default_pose.rotation.y = 0.0f;
                        syverio_default_pose.rotation.z = 1.5707964f;
                        plane_normal = new Vector3d() { X = -1, Y = 0, Z = 0 };
                        colore.r = 1.0f;
                        colore.g = 0.0f;
                        colore.b = 0.0f;
                        break;
                    case 2:
                        syverio_default_pose.rotation.x = 0.0f;
                        syverio_default_pose.rotation.y = 0.0f;
                        syverio_default_pose.rotation.z = 0.0f;
                        plane_normal = new Vector3d() { X = 0, Y = 1, Z = 0 };
                        colore.r = 0.0f;
                        colore.g = 1.0f;
                        colore.b = 0.0f;
                        break;
                    case 3:
                        syverio_default_pose.rotation.x = 0.0f;
                        syverio_default_pose.rotation.y = 0.0f;
                        syverio_default_pose.rotation.z = 0.0f;
                        plane_normal = new Vector3d() { X = 0, Y = -1, Z = 0 };
                        colore.r = 0.0f;
                        colore.g = 1.0f;
                        colore.b = 0.0f;
                        break;
                    case 4:
                        syverio_default_pose.rotation.x = 1.5707964f;
                        syverio_default_pose.rotation.y = 0.0f;
                        syverio_default_pose.rotation.z = 0.0f;
                        plane_normal = new Vector3d() { X = 0, Y = 0, Z = 1 };
                        colore.r = 0.0f;
                        colore.g = 0.0f;
                        colore.b = 1.0f;
                        break;
                    case 5:
                        syverio_default_pose.rotation.x = 1.5707964f;
                        syverio_default_pose.rotation.y = 0.0f;
                        syverio_default_pose.rotation.z = 0.0f;
                        plane_normal = new Vector3d() { X = 0, Y = 0, Z = -1 };
                        colore.r = 0.0f;
                        colore.g = 0.0f;
                        colore.b = 1.0f;
                        break;
                    default:
                        break;
                }
            }
            return Tuple.Create(syverio_default_pose,plane_normal,colore);
        }
        /// <summary>
        /// Per-call step of a drag: snaps the current controller transform, updates the preview,
        /// then replaces the clip with a plane through the controller using the snapped normal.
        /// </summary>
        private void Update()
        {

            Rhino.Geometry.Transform xform = DRAMENIX_Application.AppInstance.rightControllers[UserID].CadXform;

            var snap = SnapPlane(xform);

            UpdatePreview(snap.Item1, snap.Item3);

            Vector3d plane_normal = snap.Item2;

            // The plane centre is the controller's unsnapped world position, so snapping changes
            // only the orientation.
            ExtendedViewer.Clip(new Syverio.ClippingObject()
            {
                shape = new Syverio.Plane()
                {
                    center = new Point3()
                    {
                        x = (float)DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.X,
                        y = (float)DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Y,
                        z = (float)DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Z
                    },
                    normal = new Vector3() { x = (float)plane_normal.X, y = (float)plane_normal.Y, z = (float)plane_normal.Z }
                },
                refsys = new TransformRefSys() { type = TransformRefSysType.TransformRefSysUser, user_idx = (uint)UserID }
            });
        }
        /// <summary>
        /// Removes only the preview; the clipping plane stays in place.
        /// </summary>
        private void EndTask()
        {
            destroyPreview();
        }

        public bool PreconditionsMet()
        { //precondition returns true, because there are no specific requirements
            return true;
        }
    }
}
