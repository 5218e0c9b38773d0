/*
 * Builds and runs a grid menu of flat textured quads with text labels in a 3D viewer, driven by
 * two tracked controllers. The constructor creates a background panel. AddElement,
 * AddStatusElement and AddSlider create hidden meshes and labels and record every viewer id in
 * menu_objects, so Show and Hide can switch all of them at once. Execute is meant to be called
 * repeatedly: it turns the right controller's position into a grid cell, updates hover, selection
 * and slider dragging, then recolours the icons. Task icons share one active-task slot per menu in
 * the application's current_tims, while status icons each switch their own task on and off.
 */
using Syverio;
using Rhino.Input;
using SolidWorks.Interop.sldworks;
using System;
using System.Collections.Generic;
using System.IO;
using Rhino.Geometry;

namespace TorveRa.Menu
{
    class Menu {
        int MenuID;
        public bool enabled;
        /// <summary>
        /// The slider currently being dragged; it is set by GrabSlider and cleared in Execute when
        /// the trigger is no longer held.
        /// </summary>
        private slider activeSlider;
		
        /// <summary>
        /// Holds the task for each cell added through AddElement, indexed [n, m]. All grid arrays
        /// are fixed at 100 entries per axis, so n and m passed to the Add methods must be 0..99 or
        /// the indexing throws.
        /// </summary>
        private TorveRa.Tasks.IMDSK_TASK[,] tims = new TorveRa.Tasks.IMDSK_TASK[100, 100];
        /// <summary>
        /// Task and status icons live in separate grids, so one cell can hold both kinds; hover and
        /// selection run on each grid on its own.
        /// </summary>
        private icon[,] taskicons = new icon[100, 100];
        private icon[,] statusicons = new icon[100, 100];
        /// <summary>
        /// Sliders are indexed only by row n; each one starts in column 0 of that row.
        /// </summary>
        private slider[] sliders = new slider[100];
        /// <summary>
        /// The row count (n) and column count (m) given to the constructor; only CreatePanel uses
        /// them, to size the background.
        /// </summary>
        private int n_count;
        private int m_count;
        /// <summary>
        /// Layout in viewer units: the grid origin is at (x_offset, z_offset), each cell is
        /// icon_size wide and high, and each icon fills the first 0.6 of its cell.
        /// </summary>
        private double x_offset = 0.1;
        /// <summary>
        /// The panel sits at this small negative y, behind the icons at y = 0, so it draws behind
        /// them.
        /// </summary>
        private double y_offset = -0.0025;
        private double z_offset = 0.015;
        private double border = 0.02;
        private double icon_size = 0.03;
        /// <summary>
        /// Every viewer id this menu creates (panel, icons, labels, slider parts), in creation
        /// order; setVisibleState walks this list.
        /// </summary>
        private List<Syverio.ID> menu_objects;
        /// <summary>
        /// Records the (n, m) cells taken by added elements; a slider adds one entry for each cell
        /// of its length.
        /// </summary>
        private List<Tuple<int, int>> nm_couples;

        /// <summary>
        /// Builds a translucent grey quad that covers the whole grid plus a border, then registers
        /// it with the viewer hidden. Called once from the constructor, so the panel is the first
        /// entry in menu_objects.
        /// </summary>
        private void CreatePanel() {
            ObjAttributes attribs = new ObjAttributes(false);
            attribs.family = SyverioApp.FAMILY_SYVERIO;
            attribs.visible = false;
            attribs.color = new Syverio.Color() { r = 0.2f, g = 0.2f, b = 0.2f, a = 0.2f };
            // Each object created here uses a client-relative reference system keyed by MenuID;
            // this index is the same one used to pick the controllers in Execute.
            attribs.refsys = new TransformRefSys() { type = TransformRefSysType.ref_client, user_idx = (uint)MenuID };


            var mesh = new Rhino.Geometry.Mesh();
            mesh.Vertices.Add(x_offset - border, y_offset, z_offset - border);
            // Right and top edges reach the last cell plus its 0.6 icon plus the border: with
            // m_count = 3, x = 0.1 + 0.02 + 0.03 * 3.6 = 0.228, while the left edge is 0.1 - 0.02
            // = 0.08.
            mesh.Vertices.Add(x_offset + (border) + icon_size * (m_count + 0.6), y_offset, z_offset - border);
            mesh.Vertices.Add(x_offset + (border) + icon_size * (m_count + 0.6), y_offset, z_offset + (border) + icon_size * (n_count + 0.6));
            mesh.Vertices.Add(x_offset - (border), y_offset, z_offset + (border) + icon_size * (n_count + 0.6));
            mesh.Faces.AddFace(0, 1, 2);
            mesh.Faces.AddFace(2, 3, 0);
            mesh.Normals.ComputeNormals();
            mesh.Compact();

            // Flattens the mesh into the viewer's format: x, y, z of each position and normal are
            // appended in vertex order, then the three corner indices of each triangle.
            Syverio.MeshData data = new Syverio.MeshData();
            for (int i = 0; i < mesh.Vertices.Count; i++) {
                data.pos += mesh.Vertices[i].X;
                data.pos += mesh.Vertices[i].Y;
                data.pos += mesh.Vertices[i].Z;

                data.nor += mesh.Normals[i].X;
                data.nor += mesh.Normals[i].Y;
                data.nor += mesh.Normals[i].Z;
            }
            for (int i = 0; i < mesh.Faces.Count; i++) {
                data.idx += (uint)mesh.Faces[i].A;
                data.idx += (uint)mesh.Faces[i].B;
                data.idx += (uint)mesh.Faces[i].C;
            }
            // One (u, v) pair per vertex, in the order the four corners were added: (0,0), (1,0),
            // (1,-1), (0,-1), so a texture spans the whole quad.
            data.uvs += 0.0f;
            data.uvs += 0.0f;
            data.uvs += 1.0f;
            data.uvs += 0.0f;
            data.uvs += 1.0f;
            data.uvs += -1.0f;
            data.uvs += 0.0f;
            data.uvs += -1.0f;

            // The object is created with visible = false, so nothing appears until Show is called.
            DRAMENIX_Application.AppInstance.ClientContext.Create(data, attribs.getObjectState());
            menu_objects.Add(attribs.ref_id);
        }

        /// <summary>
        /// Creates the textured quad for cell (n, m) and returns its viewer id. The quad runs from
        /// the cell's corner across 0.6 of a cell in x and z; e.g. n = 1, m = 2 gives x 0.16..0.178
        /// and z 0.045..0.063.
        /// </summary>
        private Syverio.ID CreateIcon(String imagePath, int n, int m) {
            ObjAttributes attribs = new ObjAttributes(false);
            attribs.family = SyverioApp.FAMILY_SYVERIO;
            attribs.visible = false;
            attribs.shaded = false;
            attribs.texture = imagePath;
            attribs.refsys = new TransformRefSys() { type = TransformRefSysType.ref_client, user_idx = (uint)MenuID };


            var mesh = new Rhino.Geometry.Mesh();
            // Icons lie in the plane y = 0, which is the plane Execute tests the controller
            // position against.
            mesh.Vertices.Add(x_offset + (m) * icon_size, 0.000, z_offset + (n) * icon_size);
            mesh.Vertices.Add(x_offset + (m + 0.6) * icon_size, 0.000, z_offset + (n) * icon_size);
            mesh.Vertices.Add(x_offset + (m + 0.6) * icon_size, 0.000, z_offset + (n + 0.6) * icon_size);
            mesh.Vertices.Add(x_offset + (m) * icon_size, 0.000, z_offset + (n + 0.6) * icon_size);
            mesh.Faces.AddFace(0, 1, 2);
            mesh.Faces.AddFace(2, 3, 0);
            mesh.Normals.ComputeNormals();
            mesh.Compact();

            Syverio.MeshData data = new Syverio.MeshData();
            for (int i = 0; i < mesh.Vertices.Count; i++) {
                data.pos += mesh.Vertices[i].X;
                data.pos += mesh.Vertices[i].Y;
                data.pos += mesh.Vertices[i].Z;

                data.nor += mesh.Normals[i].X;
                data.nor += mesh.Normals[i].Y;
                data.nor += mesh.Normals[i].Z;
            }
            for (int i = 0; i < mesh.Faces.Count; i++) {
                data.idx += (uint)mesh.Faces[i].A;
                data.idx += (uint)mesh.Faces[i].B;
                data.idx += (uint)mesh.Faces[i].C;
            }
            data.uvs += 0.0f;
            data.uvs += 0.0f;
            data.uvs += 1.0f;
            data.uvs += 0.0f;
            data.uvs += 1.0f;
            data.uvs += -1.0f;
            data.uvs += 0.0f;
            data.uvs += -1.0f;

            DRAMENIX_Application.AppInstance.ClientContext.Create(data, attribs.getObjectState());

            return attribs.ref_id;

        }
        /// <summary>
        /// Creates a text label for cell (n, m) through ExtendedViewer and returns its id. The
        /// transform tips the text by -PI/2 about x so it lies in the menu plane, scales it down by
        /// 0.0007, and places it at the cell's left edge with z = 0.0195 + n * 0.03.
        /// </summary>
        private Syverio.ID CreateIconText(String iconText, int n, int m) {
            ObjAttributes attribs = new ObjAttributes(false);
            attribs.family = SyverioApp.FAMILY_SYVERIO;
            attribs.visible = false;
            attribs.shaded = false;
            attribs.overlay = false;
            attribs.transform = new Syverio.Transform() {
                rotation = new Syverio.Vector3() {
                    x = (float)-System.Math.PI / 2.0f,
                    y = 0.0f,
                    z = 0.0f
                },
                scale = new Syverio.Vector3() {
                    x = 0.0007f,
                    y = 0.0007f,
                    z = 0.0007f
                },
                translation = new Syverio.Vector3() {
                    x = (float)(x_offset + (m) * icon_size),
                    y = 0,
                    z = (float)(z_offset * 1.30 + (n) * icon_size)
                }
            };
            // Uses the same MenuID reference system as the quads so labels and icons share one
            // frame.
            attribs.refsys = new TransformRefSys() { type = TransformRefSysType.ref_client, user_idx = (uint)MenuID };

            ExtendedViewer.CreateText(iconText, attribs);


            return attribs.ref_id;
        }

        //n and m are count based indices starting at 0 for 2d menu arrays
        public Menu(int menuid, int n, int m) {
            // n and m only size the background panel; elements may later be added at any index
            // from 0 to 99.
            this.MenuID = menuid;
            this.n_count = n;
            this.m_count = m;
            menu_objects = new List<Syverio.ID>();
            nm_couples = new List<Tuple<int, int>>();
            // The panel is created before any element, so it is registered ahead of them in
            // menu_objects.
            CreatePanel();

            // Fills every cell of the three grids with a fresh instance, so AddElement and the 100
            // by 100 scans in VerifyConditions, the Highlight, Select and Update methods can reach
            // a cell's fields before anything is added there.
            for (int i = 0; i < 100; i++) {
                for (int j = 0; j < 100; j++) {
                    taskicons[i, j] = new icon();
                    statusicons[i, j] = new icon();
                }
                sliders[i] = new slider();
            }
        }


        /// <summary>
        /// Adds a selectable task icon with a label at cell (n, m). Calling it again for the same
        /// cell replaces the stored ids and task, but the earlier objects stay in menu_objects and
        /// keep being shown and hidden.
        /// </summary>
        public void AddElement(String imagePath, String icontext, TorveRa.Tasks.IMDSK_TASK tim, int n, int m) {
            Syverio.ID id = CreateIcon(imagePath, n, m);
            Syverio.ID textid = CreateIconText(icontext, n, m);
            taskicons[n, m].id = id;
            taskicons[n, m].textid = textid;
            taskicons[n, m].status = iconstatus.Default;
            taskicons[n, m].tim = tim;
            menu_objects.Add(id);
            menu_objects.Add(textid);
            nm_couples.Add(Tuple.Create(n, m));
            // Only task icons are also stored in tims; AddStatusElement leaves that grid alone.
            tims[n, m] = tim;
        }

        /// <summary>
        /// Same as AddElement but writes to the status grid. A status icon toggles its own task in
        /// SelectStatus instead of using the shared current_tims slot.
        /// </summary>
        public void AddStatusElement(String imagePath, String icontext, TorveRa.Tasks.IMDSK_TASK tim, int n, int m) {
            Syverio.ID id = CreateIcon(imagePath, n, m);
            Syverio.ID textid = CreateIconText(icontext, n, m);
            statusicons[n, m].id = id;
            statusicons[n, m].textid = textid;
            statusicons[n, m].status = iconstatus.Default;
            statusicons[n, m].tim = tim;
            menu_objects.Add(id);
            menu_objects.Add(textid);
            nm_couples.Add(Tuple.Create(n, m));
        }


        /// <summary>
        /// Creates the slider thumb: a textured 0.6-cell quad in column 0 of row n. The length
        /// argument is not used for the thumb's geometry.
        /// </summary>
        private Syverio.ID CreateSlider(String imagePath, int n, int length) {
            ObjAttributes attribs = new ObjAttributes(false);
            attribs.family = SyverioApp.FAMILY_SYVERIO;
            attribs.visible = false;
            attribs.shaded = false;
            attribs.texture = imagePath;
            attribs.refsys = new TransformRefSys() { type = TransformRefSysType.ref_client, user_idx = (uint)MenuID };


            var mesh = new Rhino.Geometry.Mesh();
            mesh.Vertices.Add(x_offset + (0) * icon_size, 0.000, z_offset + (n) * icon_size);
            mesh.Vertices.Add(x_offset + (0 + 0.6) * icon_size, 0.000, z_offset + (n) * icon_size);
            mesh.Vertices.Add(x_offset + (0 + 0.6) * icon_size, 0.000, z_offset + (n + 0.6) * icon_size);
            mesh.Vertices.Add(x_offset + (0) * icon_size, 0.000, z_offset + (n + 0.6) * icon_size);
            mesh.Faces.AddFace(0, 1, 2);
            mesh.Faces.AddFace(2, 3, 0);
            mesh.Normals.ComputeNormals();
            mesh.Compact();

            Syverio.MeshData data = new Syverio.MeshData();
            for (int i = 0; i < mesh.Vertices.Count; i++) {
                data.pos += mesh.Vertices[i].X;
                data.pos += mesh.Vertices[i].Y;
                data.pos += mesh.Vertices[i].Z;

                data.nor += mesh.Normals[i].X;
                data.nor += mesh.Normals[i].Y;
                data.nor += mesh.Normals[i].Z;
            }
            for (int i = 0; i < mesh.Faces.Count; i++) {
                data.idx += (uint)mesh.Faces[i].A;
                data.idx += (uint)mesh.Faces[i].B;
                data.idx += (uint)mesh.Faces[i].C;
            }
            data.uvs += 0.0f;
            data.uvs += 0.0f;
            data.uvs += 1.0f;
            data.uvs += 0.0f;
            data.uvs += 1.0f;
            data.uvs += -1.0f;
            data.uvs += 0.0f;
            data.uvs += -1.0f;

            DRAMENIX_Application.AppInstance.ClientContext.Create(data, attribs.getObjectState());

            return attribs.ref_id;
        }

        /// <summary>
        /// Creates the translucent black track behind a slider. It spans length + 0.6 cells from
        /// column 0, e.g. length 4 gives x from 0.1 to 0.1 + 4.6 * 0.03 = 0.238.
        /// </summary>
        private Syverio.ID CreateSliderBackground(int n, int length) {
            ObjAttributes attribs = new ObjAttributes(false);
            attribs.family = SyverioApp.FAMILY_SYVERIO;
            attribs.visible = false;
            attribs.shaded = false;
            attribs.color = new Syverio.Color() { r = 0.0f, g = 0.0f, b = 0.0f, a = 0.2f };
            attribs.refsys = new TransformRefSys() { type = TransformRefSysType.ref_client, user_idx = (uint)MenuID };


            var mesh = new Rhino.Geometry.Mesh();
            mesh.Vertices.Add(x_offset + (0) * icon_size, 0.000, z_offset + (n) * icon_size);
            // The far edge of the track sits at y = -0.0001, slightly behind the thumb at y = 0.
            mesh.Vertices.Add(x_offset + (0 + length + 0.6) * icon_size, -0.0001, z_offset + (n) * icon_size);
            mesh.Vertices.Add(x_offset + (0 + length + 0.6) * icon_size, -0.0001, z_offset + (n + 0.6) * icon_size);
            mesh.Vertices.Add(x_offset + (0) * icon_size, 0.000, z_offset + (n + 0.6) * icon_size);
            mesh.Faces.AddFace(0, 1, 2);
            mesh.Faces.AddFace(2, 3, 0);
            mesh.Normals.ComputeNormals();
            mesh.Compact();

            Syverio.MeshData data = new Syverio.MeshData();
            for (int i = 0; i < mesh.Vertices.Count; i++) {
                data.pos += mesh.Vertices[i].X;
                data.pos += mesh.Vertices[i].Y;
                data.pos += mesh.Vertices[i].Z;

                data.nor += mesh.Normals[i].X;
                data.nor += mesh.Normals[i].Y;
                data.nor += mesh.Normals[i].Z;
            }
            for (int i = 0; i < mesh.Faces.Count; i++) {
                data.idx += (uint)mesh.Faces[i].A;
                data.idx += (uint)mesh.Faces[i].B;
                data.idx += (uint)mesh.Faces[i].C;
            }
            data.uvs += 0.0f;
            data.uvs += 0.0f;
            data.uvs += 1.0f;
            data.uvs += 0.0f;
            data.uvs += 1.0f;
            data.uvs += -1.0f;
            data.uvs += 0.0f;
            data.uvs += -1.0f;

            DRAMENIX_Application.AppInstance.ClientContext.Create(data, attribs.getObjectState());

            return attribs.ref_id;
        }



        /// <summary>
        /// Adds a slider on row n with a thumb, a track and a label, and marks `length` cells of
        /// that row as taken. The position starts at 0, which puts the thumb over column 0.
        /// </summary>
        public void AddSlider(String imagePath, String slidertext, TorveRa.Tasks.IMDSK_SLIDERTASK tim, int n, int length) {

            Syverio.ID id = CreateSlider(imagePath, n, length);
            Syverio.ID background = CreateSliderBackground(n, length);
            // The label is placed as if at column 0 of row n, the same cell as the thumb's start.
            Syverio.ID textid = CreateIconText(slidertext, n, 0);

            sliders[n].id = id;
            sliders[n].textid = textid;
            sliders[n].status = iconstatus.Default;
            sliders[n].tim = tim;
            sliders[n].slidepos = 0;
            sliders[n].slidelength = length;

            menu_objects.Add(id);
            menu_objects.Add(background);
            menu_objects.Add(textid);
            // Records cells (n, 0) through (n, length - 1); a length of 0 records none.
            for (int i = 0; i < length; i++) {
                nm_couples.Add(Tuple.Create(n, i));
            }
        }

        /// <summary>
        /// Sends a visibility-only update for every id in menu_objects.
        /// </summary>
        private void setVisibleState(bool visible) {
            foreach (Syverio.ID objId in menu_objects) {
                ExtendedViewer.UpdateObject(
                    new Syverio.ObjectState() {
                        visible = visible,
                        ref_id = objId
                    }
                    );
            }

        }

        /// <summary>
        /// Reruns the precondition checks each time before showing, so icons whose tasks cannot run
        /// are greyed before they appear; the visibility update is sent only when the menu was
        /// hidden.
        /// </summary>
        public void Show() {
            VerifyConditions();
            if (!enabled)
                setVisibleState(true);
            enabled = true;
        }
        /// <summary>
        /// Visits every cell of both icon grids and every slider. An entry whose task is null or
        /// whose PreconditionsMet returns false becomes NonSelectable and is greyed; an entry that
        /// was NonSelectable but now passes goes back to Default. Cells whose status is NonExistent
        /// are skipped.
        /// </summary>
        private void VerifyConditions() {
            for (int i = 0; i < 100; i++) {
                for (int j = 0; j < 100; j++) {
                    if (statusicons[i, j].status != iconstatus.NonExistent) {
                        if (statusicons[i, j].tim == null || !statusicons[i, j].tim.PreconditionsMet()) {
                            statusicons[i, j].status = iconstatus.NonSelectable;
                            GrayOut(statusicons[i, j]);
                        }
                        else {
                            // Only a NonSelectable entry is reset here, so a cell that is hovered
                            // or at Default keeps its status.
                            if (statusicons[i, j].status == iconstatus.NonSelectable)
                                statusicons[i, j].status = iconstatus.Default;
                        }
                    }
                    if (taskicons[i, j].status != iconstatus.NonExistent) {
                        if (taskicons[i, j].tim == null || !taskicons[i, j].tim.PreconditionsMet()) {
                            taskicons[i, j].status = iconstatus.NonSelectable;
                            GrayOut(taskicons[i, j]);
                        }
                        else {
                            if (taskicons[i, j].status == iconstatus.NonSelectable)
                                taskicons[i, j].status = iconstatus.Default;
                        }
                    }
                    // This slider check sits inside the inner j loop, so slider i is checked 100
                    // times per call.
                    if (sliders[i].status != iconstatus.NonExistent) {
                        if (sliders[i].tim == null || !sliders[i].tim.PreconditionsMet()) {
                            sliders[i].status = iconstatus.NonSelectable;
                            GrayOut(sliders[i]);
                        }
                        else {
                            if (sliders[i].status == iconstatus.NonSelectable)
                                sliders[i].status = iconstatus.Default;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Paints both the icon and its label mid grey; UpdateIcons recolours them later only if
        /// the cell's stateChanged flag is set.
        /// </summary>
        public void GrayOut(icon ic) {
            ExtendedViewer.UpdateObject(new Syverio.ObjectState() { color = new Syverio.Color() { r = 0.4f, g = 0.4f, b = 0.4f, a = 1.0f }, ref_id=ic.id });
            ExtendedViewer.UpdateObject(new Syverio.ObjectState() { color = new Syverio.Color() { r = 0.4f, g = 0.4f, b = 0.4f, a = 1.0f }, ref_id = ic.textid });
        }
        public void GrayOut(slider ic) {
            ExtendedViewer.UpdateObject(new Syverio.ObjectState() { color = new Syverio.Color() { r = 0.4f, g = 0.4f, b = 0.4f, a = 1.0f }, ref_id = ic.id });
            ExtendedViewer.UpdateObject(new Syverio.ObjectState() { color = new Syverio.Color() { r = 0.4f, g = 0.4f, b = 0.4f, a = 1.0f }, ref_id = ic.textid });
        }
        /// <summary>
        /// Hides every menu object only if the menu was showing, then marks it disabled so Execute
        /// does nothing.
        /// </summary>
        public void Hide() {
            if (enabled)
                setVisibleState(false);
            enabled = false;
        }

        /// <summary>
        /// Sets the hovered task cell to Hover and every other live cell to Default. Cells that are
        /// NonExistent or NonSelectable are left alone, so a greyed icon never shows hover; -1
        /// indices match no cell and clear all hover.
        /// </summary>
        private void HighlightTask(int n_hover, int m_hover) {
            for (int i = 0; i < 100; i++) {
                for (int j = 0; j < 100; j++) {
                    if (taskicons[i, j].status != iconstatus.NonExistent && taskicons[i, j].status != iconstatus.NonSelectable) {
                        if (i == n_hover && j == m_hover) {
                            taskicons[i, j].status = iconstatus.Hover;
                        }
                        else {
                            taskicons[i, j].status = iconstatus.Default;
                        }
                    }
                }
            }
        }

        private void HighlightStatus(int n_hover, int m_hover) {
            for (int i = 0; i < 100; i++) {
                for (int j = 0; j < 100; j++) {
                    if (statusicons[i, j].status != iconstatus.NonExistent && statusicons[i, j].status != iconstatus.NonSelectable) {
                        if (i == n_hover && j == m_hover) {
                            statusicons[i, j].status = iconstatus.Hover;
                        }
                        else {
                            statusicons[i, j].status = iconstatus.Default;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Marks slider n_pos as hovered only when x_pos lies within half a cell of its position
        /// measured from x_offset, e.g. with slidepos 0, x from 0.085 to 0.115. Live sliders on
        /// other rows go back to Default.
        /// </summary>
        private void HighlightSlider(int n_pos, double x_pos) {
            
            for (int i = 0; i < 100; i++) {
                if (sliders[i].status != iconstatus.NonExistent && sliders[i].status != iconstatus.NonSelectable) {
                    if (i == n_pos) {
                        if (sliders[i].status != iconstatus.NonExistent && sliders[i].status != iconstatus.NonSelectable && x_pos - x_offset < sliders[i].slidepos + icon_size / 2 && x_pos - x_offset > sliders[i].slidepos - icon_size / 2)
                            sliders[i].status = iconstatus.Hover;
                    }
                    else {
                        sliders[i].status = iconstatus.Default;
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the task icon at (n_select, m_select). Out-of-range indices such as the -1 from
        /// Execute do nothing, and a NonExistent or NonSelectable target returns early.
        /// </summary>
        private void SelectTask(int n_select, int m_select) {
            if (n_select >= 0 && n_select < 100 && m_select >= 0 && m_select < 100)
                if (taskicons[n_select, m_select].status == iconstatus.NonExistent || taskicons[n_select, m_select].status == iconstatus.NonSelectable) {
                    return;
                }
            // Clears any other selected task cell and sets this menu's current task to Inactive,
            // so at most one task per menu stays selected.
            if (n_select >= 0 && n_select < 100 && m_select >= 0 && m_select < 100) {
                for (int i = 0; i < 100; i++) {
                    for (int j = 0; j < 100; j++) {
                        if (taskicons[i, j].status != iconstatus.NonExistent && taskicons[n_select, m_select].status != iconstatus.NonSelectable) {
                            if (i != n_select || j != m_select) {
                                if (taskicons[i, j].selected) {
                                    taskicons[i, j].stateChanged = true;
                                    taskicons[i, j].selected = false;
                                    if (DRAMENIX_Application.AppInstance.current_tims[MenuID] != null) {
                                        DRAMENIX_Application.AppInstance.current_tims[MenuID].Status = Tasks.SyverioTIMStatus.Inactive;
                                    }
                                }
                            }
                        }
                    }
                }

            }
            // A second click on the selected icon deselects it and clears current_tims[MenuID]; a
            // click on an unselected icon makes its task current and sets it Active.
            if (n_select >= 0 && n_select < 100 && m_select >= 0 && m_select < 100) {
                if (taskicons[n_select, m_select].selected) {
                    taskicons[n_select, m_select].selected = false;
                    taskicons[n_select, m_select].stateChanged = true;
                    if (DRAMENIX_Application.AppInstance.current_tims[MenuID] != null) {
                        DRAMENIX_Application.AppInstance.current_tims[MenuID].Status = Tasks.SyverioTIMStatus.Inactive;
                    }
                    DRAMENIX_Application.AppInstance.current_tims[MenuID] = null;
                }
                else {
                    taskicons[n_select, m_select].selected = true;
                    taskicons[n_select, m_select].stateChanged = true;
                    DRAMENIX_Application.AppInstance.current_tims[MenuID] = taskicons[n_select, m_select].tim;
                    DRAMENIX_Application.AppInstance.current_tims[MenuID].Status = Tasks.SyverioTIMStatus.Active;
                }
            }
        }

        /// <summary>
        /// Toggles the status icon at (n_select, m_select) under the same guards as SelectTask.
        /// Each status icon switches its own task's Status and does not touch current_tims.
        /// </summary>
        private void SelectStatus(int n_select, int m_select) {
            if (n_select >= 0 && n_select < 100 && m_select >= 0 && m_select < 100)
                if (statusicons[n_select, m_select].status == iconstatus.NonExistent || statusicons[n_select, m_select].status == iconstatus.NonSelectable) {
                    return;
                }
            if (n_select >= 0 && n_select < 100 && m_select >= 0 && m_select < 100) {
                for (int i = 0; i < 100; i++) {
                    for (int j = 0; j < 100; j++) {
                        if (statusicons[i, j].status != iconstatus.NonExistent && statusicons[i, j].status != iconstatus.NonSelectable) {
                            if (i != n_select || j != m_select) {
                                if (statusicons[i, j].selected) {
                                    statusicons[i, j].stateChanged = true;
                                    statusicons[i, j].selected = false;
                                    // Other selected status icons are cleared and their tasks set
                                    // Inactive, so only one status icon is selected at a time.
                                    if (statusicons[i, j].tim != null)
                                        statusicons[i, j].tim.Status = Tasks.SyverioTIMStatus.Inactive;
                                }
                            }
                        }
                    }
                }

            }
            if (n_select >= 0 && n_select < 100 && m_select >= 0 && m_select < 100) {
                if (statusicons[n_select, m_select].selected) {
                    statusicons[n_select, m_select].selected = false;
                    statusicons[n_select, m_select].stateChanged = true;
                    statusicons[n_select, m_select].tim.Status = Tasks.SyverioTIMStatus.Inactive;
                }
                else {
                    statusicons[n_select, m_select].selected = true;
                    statusicons[n_select, m_select].stateChanged = true;
                    statusicons[n_select, m_select].tim.Status = Tasks.SyverioTIMStatus.Active;
                }
            }
        }

        /// <summary>
        /// Recolours the icon and label of each cell whose stateChanged flag is set, according to
        /// status and selection. Hover with selection gives green-cyan, hover alone gives blue,
        /// Default with selection gives yellow, and Default alone gives white. Other statuses get
        /// no colour set here.
        /// </summary>
        private void UpdateIcons(ref icon[,] iconarray) {
            for (int i = 0; i < 100; i++) {
                for (int j = 0; j < 100; j++) {
                    if (iconarray[i, j].stateChanged) {
                        Syverio.ObjectState iconState = new Syverio.ObjectState();
                        Syverio.ObjectState textState = new Syverio.ObjectState();
                        if (iconarray[i, j].status == iconstatus.Hover) {
                            if (iconarray[i, j].selected) {
                                iconState.color = new Syverio.Color() { r = 0.0f, g = 1.0f, b = 0.5f, a = 1.0f };
                                textState.color = new Syverio.Color() { r = 0.0f, g = 1.0f, b = 0.5f, a = 1.0f };
                                // An impulse-type task is deselected and reset to Default right
                                // after its selected-hover colour is set, so it acts like a
                                // one-shot button rather than a toggle.
                                if (iconarray[i, j].tim != null && iconarray[i, j].tim.selectiontype == TorveRa.Tasks.SelectionType.impulse) {
                                    iconarray[i, j].selected = false;
                                    iconarray[i, j].status = iconstatus.Default;
                                }
                            }
                            else {
                                iconState.color = new Syverio.Color() { r = 0.0f, g = 0.5f, b = 1.0f, a = 1.0f };
                                textState.color = new Syverio.Color() { r = 0.0f, g = 0.5f, b = 1.0f, a = 1.0f };
                            }
                        }
                        if (iconarray[i, j].status == iconstatus.Default) {
                            if (iconarray[i, j].selected) {
                                iconState.color = new Syverio.Color() { r = 1.0f, g = 1.0f, b = 0.0f, a = 1.0f };
                                textState.color = new Syverio.Color() { r = 1.0f, g = 1.0f, b = 0.0f, a = 1.0f };
                            }
                            else {
                                iconState.color = new Syverio.Color() { r = 1.0f, g = 1.0f, b = 1.0f, a = 1.0f };
                                textState.color = new Syverio.Color() { r = 1.0f, g = 1.0f, b = 1.0f, a = 1.0f };
                            }
                        }
                        // Both updates are sent even when neither status branch set a colour.
                        iconState.ref_id = iconarray[i, j].id;
                        textState.ref_id = iconarray[i, j].textid;
                        ExtendedViewer.UpdateObject(iconState);
                        ExtendedViewer.UpdateObject(textState);
                    }
                }
            }
        }

        /// <summary>
        /// Same as UpdateIcons for sliders, with only Hover (blue) and Default (white) colours and
        /// no selected state.
        /// </summary>
        private void UpdateSliders(ref slider[] sliderarray) {
            for (int i = 0; i < 100; i++) {
                if (sliderarray[i].stateChanged) {
                    Syverio.ObjectState sliderState = new Syverio.ObjectState();
                    Syverio.ObjectState textState = new Syverio.ObjectState();
                    if (sliderarray[i].status == iconstatus.Hover) {
                        sliderState.color = new Syverio.Color() { r = 0.0f, g = 0.5f, b = 1.0f, a = 1.0f };
                        textState.color = new Syverio.Color() { r = 0.0f, g = 0.5f, b = 1.0f, a = 1.0f };
                    }
                    if (sliderarray[i].status == iconstatus.Default) {
                        sliderState.color = new Syverio.Color() { r = 1.0f, g = 1.0f, b = 1.0f, a = 1.0f };
                        textState.color = new Syverio.Color() { r = 1.0f, g = 1.0f, b = 1.0f, a = 1.0f };
                    }
                    sliderState.ref_id = sliderarray[i].id;
                    textState.ref_id = sliderarray[i].textid;
                    ExtendedViewer.UpdateObject(sliderState);
                    ExtendedViewer.UpdateObject(textState);
                }
            }
        }

        /// <summary>
        /// Starts a drag on slider n_pos if that slider is live and x_pos lies within half a cell
        /// of its current position, using the same window as HighlightSlider.
        /// </summary>
        public void GrabSlider(int n_pos, double x_pos) {
            if (n_pos >= 0 && n_pos < 100 && sliders[n_pos].status != iconstatus.NonExistent && sliders[n_pos].status != iconstatus.NonSelectable && x_pos - x_offset < sliders[n_pos].slidepos + icon_size / 2 && x_pos - x_offset > sliders[n_pos].slidepos - icon_size / 2) {
                activeSlider = sliders[n_pos];
                activeSlider.selected = true;
            }
        }


        /// <summary>
        /// Runs one interaction step while the menu is enabled. The right controller's position is
        /// mapped into the left controller's local frame by the inverse of the left controller's
        /// transform, and the menu geometry is compared in that frame. Hover, selection and
        /// dragging are processed only while the point lies within 0.015 of the menu plane; the
        /// recolouring at the end runs on every call.
        /// </summary>
        public void Execute() {
            if (enabled) {
                Rhino.Geometry.Transform leftControllerTrans;
                DRAMENIX_Application.AppInstance.leftControllers[MenuID].Xform.TryGetInverse(out leftControllerTrans);
                Rhino.Geometry.Point3d point = DRAMENIX_Application.AppInstance.rightControllers[MenuID].Position;
                point.Transform(leftControllerTrans);
                int n_hover = -1, m_hover = -1;
                if (point.Y < 0.015 && point.Y > -0.015) {
                    // Maps the point to a cell by flooring: x = 0.17 gives (0.17 - 0.1) / 0.03 =
                    // 2.33, so column 2; z = 0.05 gives row 1. The gap after each 0.6 icon still
                    // belongs to that cell, and points left of or below the origin give negative
                    // indices, which the Select methods ignore.
                    m_hover = (int)System.Math.Floor((point.X - x_offset) / icon_size);
                    n_hover = (int)System.Math.Floor((point.Z - z_offset) / icon_size);
                    HighlightTask(n_hover, m_hover);
                    HighlightStatus(n_hover, m_hover);
                    HighlightSlider(n_hover, point.X);
                    // A trigger click both toggles any task or status icon under the point and, if
                    // no slider is held, tries to grab one. Tasks are handled before status icons.
                    if (DRAMENIX_Application.AppInstance.rightControllers[MenuID].trigger_click) {
                        SelectTask(n_hover, m_hover);
                        SelectStatus(n_hover, m_hover);
                        if (activeSlider == null) {
                            GrabSlider(n_hover, point.X);
                        }
                    }
                    // While the trigger is held, the grabbed slider follows the point's x. Once
                    // the trigger is released, the slider is dropped. This branch runs only inside
                    // the plane band above.
                    if (DRAMENIX_Application.AppInstance.rightControllers[MenuID].trigger_pressed && activeSlider != null) {
                        activeSlider.Update(point.X, x_offset, icon_size);
                    }
                    else {
                        if (activeSlider != null) { 
                            activeSlider.selected = false;
                            activeSlider = null;
                        }
                    }
                }
                // Recolours task icons, then status icons, then sliders after all state changes
                // for this step.
                UpdateIcons(ref taskicons);
                UpdateIcons(ref statusicons);
                UpdateSliders(ref sliders);

            }
        }


    }
}
