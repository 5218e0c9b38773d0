/*
 * Snapshot task for one user. After activation a right-trigger click flashes a white full-view
 * panel that fades out, requests a 1920x1080 snapshot from the client context, shows the returned
 * string as text in front of the camera fading over three seconds, then destroys the preview
 * group. Both visuals are camera-relative overlays in one group, so a single DestroyGroup removes
 * them. Fade blocks the calling thread with sleeps, so StartTask returns only after both fades,
 * about 3.5 seconds.
 */
using Syverio;
using Rhino;
using Rhino.Geometry;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using TorveRa.Math;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Action = SolidWorks.Interop.sldworks.Action;
using Color = Syverio.Color;
using Plane = Syverio.Plane;
using Point3d = Rhino.Geometry.Point3d;
using Transform = Syverio.Transform;
using Vector3d = Rhino.Geometry.Vector3d;

namespace TorveRa.Tasks
{
    internal class SnapshotTask : IMDSK_TASK
    {
        private int _id;

        private int task_step = -1; //-1 is done and inactive, 0 is ready for controller input, and >0 is currently running task

        public SnapshotTask(int usrid) //constructor: set user id
        {
            UserID = usrid;
        }

        public int UserID { get => _id; set => _id = value; }
        public SyverioTIMStatus Status { get; set; }

        public SelectionType selectiontype { get; set; }
        private int getStep() { return task_step; }
        private void setStep(int st) { task_step = st; }

        /// <summary>
        /// True calls move -1 to 0 when Active, 0 to 1 on a trigger click after running the whole
        /// capture, and 1 back to -1 on the next true call; false calls change nothing.
        /// </summary>
        public void ElaborateInput(bool condition)
        {
            if (!condition) return;
            switch (getStep())
            {
                case -1: //Task inactive
                    if (Status == SyverioTIMStatus.Active)
                        setStep(0);
                    break;

                case 0: //Wait for input (ready to start task)
                    ControllerInfo state = DRAMENIX_Application.AppInstance.rightControllers[UserID];

                    if (state.trigger_click)
                    {
                        StartTask();
                        setStep(1); //move to initialization step (s1)
                    }
                    break;
                case 1:
                    EndTask();
                    setStep(-1);
                    break;
                default:
                    break;
            }
        }

        private void StartTask()
        {
            WhiteBackGroundPreview();
            // The flash has already faded when the snapshot is requested, because
            // WhiteBackGroundPreview blocks for its 500 ms fade.
            SnapshotRequest snapshot_request = new SnapshotRequest() { resolution_width = 1920, resolution_height = 1080 };
            SnapshotPathTextPreview(DRAMENIX_Application.AppInstance.ClientContext.Snapshot((uint)UserID, snapshot_request));
            // Destroys the panel and the text together, since both were created in the snapshot
            // preview group.
            ExtendedViewer.DestroyGroup(Globals.MDSDK_SNAPSHOT_PREVIEW_GROUP);
        }


        /// <summary>
        /// Creates a flat quad overlay in this user's camera space from coords laid out as x0, x1,
        /// y0, y1, z, and returns its ID.
        /// </summary>
        private Syverio.ID CreatePanel(float[] coords, string texture)
        {
            ObjAttributes obj_attributes = new ObjAttributes(false);
            obj_attributes.family = ObjectFamily.ObjectImpulseMenu;
            obj_attributes.overlay = true;
            obj_attributes.color = new Color() { r = 1, g = 1, b = 1, a = 1 };
            obj_attributes.refsys = new TransformRefSys() { type = TransformRefSysType.TransformRefSysCamera, user_idx = (uint)UserID };
            obj_attributes.visibility_by_users = VisibilityType.VisibilityByUsers;
            obj_attributes.group_id = Globals.MDSDK_SNAPSHOT_PREVIEW_GROUP;

            Rhino.Geometry.Mesh mesh = new Rhino.Geometry.Mesh();
            // Corners run (x0,y0), (x1,y0), (x1,y1), (x0,y1) at depth coords[4], split into
            // triangles 0-1-2 and 2-3-0.
            mesh.Vertices.Add(coords[0], coords[2], coords[4]);
            mesh.Vertices.Add(coords[1], coords[2], coords[4]);
            mesh.Vertices.Add(coords[1], coords[3], coords[4]);
            mesh.Vertices.Add(coords[0], coords[3], coords[4]);
            mesh.Faces.AddFace(0, 1, 2);
            mesh.Faces.AddFace(2, 3, 0);
            mesh.Normals.ComputeNormals();
            mesh.Compact();
            var mesh_data = new MeshData
            {
                pos = new List<float>(),
                nor = new List<float>(),
                idx = new List<uint>(),
                uvs = new List<float>()
            };
            // Positions and normals are flattened to one x, y, z triple per vertex, and faces to
            // index triples.
            for (var j = 0; j < mesh.Vertices.Count; j++)
            {
                mesh_data.pos.Add(mesh.Vertices[j].X);
                mesh_data.pos.Add(mesh.Vertices[j].Y);
                mesh_data.pos.Add(mesh.Vertices[j].Z);
                mesh_data.nor.Add(mesh.Normals[j].X);
                mesh_data.nor.Add(mesh.Normals[j].Y);
                mesh_data.nor.Add(mesh.Normals[j].Z);
            }
            for (var j = 0; j < mesh.Faces.Count; j++)
            {
                mesh_data.idx.Add((uint)mesh.Faces[j].A);
                mesh_data.idx.Add((uint)mesh.Faces[j].B);
                mesh_data.idx.Add((uint)mesh.Faces[j].C);
            }
            // One UV pair per corner in vertex order: (0,0), (1,0), (1,-1), (0,-1).
            mesh_data.uvs.Add(0.0f);
            mesh_data.uvs.Add(0.0f);
            mesh_data.uvs.Add(1.0f);
            mesh_data.uvs.Add(0.0f);
            mesh_data.uvs.Add(1.0f);
            mesh_data.uvs.Add(-1.0f);
            mesh_data.uvs.Add(0.0f);
            mesh_data.uvs.Add(-1.0f);
            DRAMENIX_Application.AppInstance.ClientContext.Create(mesh_data, obj_attributes.getObjectState());
            return obj_attributes.ref_id;
        }
        /// <summary>
        /// Creates the text overlay 0.4 in front of and 0.1 below the camera origin, scaled by
        /// 0.0015, with an anchor of x 0.5, y 1.
        /// </summary>
        private Syverio.ID CreateSnapshotPathText(string Text)
        {
            ObjAttributes obj_attributes = new ObjAttributes(false);
            obj_attributes.family = ObjectFamily.ObjectImpulseMenu;
            obj_attributes.shaded = false;
            obj_attributes.overlay = true;
            obj_attributes.transform = new Transform
            {
                rotation = new Vector3 { x = 0, y = 0, z = 0 },
                scale = new Vector3 { x = 0.0015f, y = 0.0015f, z = 0.0015f },
                translation = new Vector3 { x = 0, y = -0.1f, z = -0.4f },
            };
            obj_attributes.visibility_by_users = VisibilityType.VisibilityByUsers;
            obj_attributes.group_id = Globals.MDSDK_SNAPSHOT_PREVIEW_GROUP;
            obj_attributes.refsys = new TransformRefSys() { type = TransformRefSysType.TransformRefSysCamera, user_idx = (uint)UserID };

            Point3 anchor = new Point3 { x = 0.5f, y = 1, z = 0 };
            uint font_id = 1;
            TextData textData = new TextData { anchor = anchor, font = font_id, text = Text };
            DRAMENIX_Application.AppInstance.ClientContext.Create(textData, obj_attributes.getObjectStateNoTexture());

            return obj_attributes.ref_id;
        }


        private void WhiteBackGroundPreview()
        {
            // Pairs are the x range, the y range, then z; CreatePanel reads only coords[0..4], so
            // the panel is a 20 by 20 square at z -1 in camera space.
            float[] panel_corners = new float[]
            {
                -10, 10,
                -10, 10,
                -1, 0
            };
            Syverio.ID panel = CreatePanel(panel_corners, "");

            Fade(panel, new Color() { r = 1.0f, g = 1.0f, b = 1.0f, a = 1.0f }, TimeSpan.FromMilliseconds(500));
        }
        private void SnapshotPathTextPreview(string text)
        {
            Syverio.ID text_id = CreateSnapshotPathText(text);

            Fade(text_id, new Color() { r = 1.0f, g = 1.0f, b = 1.0f, a = 1.0f }, TimeSpan.FromSeconds(3));
        }

        /// <summary>
        /// Fades alpha linearly from 1 toward 0 over duration, keeping the rgb of color and
        /// ignoring its alpha, with an update about every 5 ms on the calling thread; e.g. 250 ms
        /// into a 500 ms fade sends alpha 0.5. The object is not removed at the end.
        /// </summary>
        private void Fade(Syverio.ID id, Color color, TimeSpan duration)
        {
            DateTime start_time = DateTime.Now;
            while ((DateTime.Now - start_time) < duration)
            {
                double progress = (DateTime.Now - start_time).TotalMilliseconds / duration.TotalMilliseconds;
                Syverio.ObjectState text_update = new ObjectState
                {
                    ref_id = id,
                    color = new Color() { r = color.r, g = color.g, b = color.b, a = (float)(1 - progress) }
                };
                DRAMENIX_Application.AppInstance.ClientContext.UpdateObject(text_update);
                Thread.Sleep(5);
            }
        }


        /// <summary>
        /// Nothing to release; the whole capture finishes inside StartTask.
        /// </summary>
        public void EndTask()
        {
        }


        public bool PreconditionsMet()
        { //precondition returns true, because there are no specific requirements
            return true;
        }
    }
}
