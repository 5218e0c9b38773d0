/*
 * Mirrors the active SolidWorks assembly into the Syverio scene and keeps the two in step.
 * ExportDoc walks the component tree and calls Draw on each component; Draw tessellates the
 * visible faces, groups the triangles by resolved color and creates a colored aggregate object,
 * plus a hidden selection overlay outside Unreal mode. Each component's local bounding box and
 * triangle search tree are recorded in ObjectDatabase, and the boxes are merged into dbBbox. Later
 * passes (UpdateAll or UpdateUnreal, ExplodeView, FadeAll, ResetView) read the database flags and
 * transforms and send partial ObjectState updates to the remote objects. The percentage fields are
 * shared progress state that ExportDoc resets before each export.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Syverio;
using Syverio.Data;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using SolidWorks.Interop.sldworks;
using TorveRa.Math;

namespace TorveRa
{
    /// <summary>
    /// Holds per-export progress state, so a single instance should not run two exports at once.
    /// </summary>
    public class SyverioLink
    {
        /// <summary>
        /// ID of the percentage text currently shown; UpdatePercentageText replaces it and
        /// ExportDoc destroys the last one.
        /// </summary>
        private ID percentagetext;
        /// <summary>
        /// Total number of components in the export, used as the divisor for the percentage.
        /// </summary>
        private int number_of_components;
        /// <summary>
        /// Count of components drawn so far in the current export.
        /// </summary>
        private int progress;
        /// <summary>
        /// Last whole percentage shown, so the text is only rebuilt when the integer value changes.
        /// </summary>
        private int percentage_now;
        /// <summary>
        /// Flat triangle soup: vertices and normals each hold nine floats per triangle (three
        /// points times xyz), with no shared vertices, and both are lazy sequences.
        /// </summary>
        class Triangles
        {
            public IEnumerable<float> vertices;
            public IEnumerable<float> normals;
            public int triangleCount;
        }
        /// <summary>
        /// Sends a status for every user but changes only usrid's world transform, so the model's
        /// bounding-box centre sits in front of that user's headset at the given scale; every other
        /// user gets their current transforms back.
        /// </summary>
        public void ResetView(int usrid, float scale)
        {
            InputStatus[] input = new InputStatus[DRAMENIX_Application.AppInstance.number_of_users];

            for (int i = 0; i < DRAMENIX_Application.AppInstance.number_of_users; i++)
            {
                // Vertical lift added to the new world z; for example hmd z 1.6, dbBbox.Min.Z 0.1
                // and scale 2 give 1.6 - 0.2 + 1 = 2.4.
                int depth = 1;
                var output_status = DRAMENIX_Application.AppInstance.ClientContext.GetStatus((uint)i);
                var input_status = new InputStatus();
                input_status.hmdXform = output_status.hmd;
                input_status.worldXform = output_status.world;

                if (i == usrid)
                {
                    // The x and y translation cancels the scaled centre offset: hmd x 1.0, centre
                    // X 0.25 and scale 2 give 1.0 - 0.5 = 0.5.
                    Transform resetWorldXform = new Transform
                    {
                        scale = new Vector3 { x = scale, y = scale, z = scale },
                        rotation = new Vector3 { x = 0f, y = 0f, z = 0f },
                        translation = new Vector3
                        {
                            x = output_status.hmd.translation.x - (float)ObjectDatabase.Instance.dbBbox.Center.X * scale,
                            y = output_status.hmd.translation.y - (float)ObjectDatabase.Instance.dbBbox.Center.Y * scale,
                            z = output_status.hmd.translation.z - (float)(ObjectDatabase.Instance.dbBbox.Min.Z * scale) + depth,
                        }
                    };
                    input_status.worldXform = resetWorldXform;
                }

                // Reads the first two controller entries, so the output status must carry at least
                // two.
                input_status.ctrl1Xform = output_status.controllerstatus[0].transform;
                input_status.ctrl2Xform = output_status.controllerstatus[1].transform;
                // Every user gets the same fixed field of view and near/far values, and the force
                // flag makes the client apply the whole status.
                input_status.field_of_view = 50f;
                input_status.nearlimit = 0f;
                input_status.farlimit = 0f;
                input_status.force_change_user_status = true;

                input[i] = input_status;
            }

            DRAMENIX_Application.AppInstance.ClientContext.SetStatus(input);
        }

        /// <summary>
        /// Streams the float array from the SolidWorks tessellation, nine floats per triangle; a
        /// face with no tessellation yields nothing instead of failing.
        /// </summary>
        private static IEnumerable<float> GetVertices(IFace2 face)
        {
            var vertices = face.GetTessTriangles(true) as float[];
            if (vertices == null)
                yield break;
            foreach (var vertex in vertices)
                yield return vertex;
        }

        /// <summary>
        /// Same as GetVertices but for per-vertex normals, so the normals line up one to one with
        /// the vertex floats.
        /// </summary>
        private static IEnumerable<float> GetNormals(IFace2 face)
        {
            var normals = face.GetTessNorms() as float[];
            if (normals == null)
                yield break;
            foreach (var normal in normals)
                yield return normal;
        }

        /// <summary>
        /// Concatenates the vertex and normal streams of all sets and sums their counts; nothing is
        /// read until the result is enumerated.
        /// </summary>
        private static Triangles MergeTriangles(IEnumerable<Triangles> triangleSets)
            => new Triangles
            {
                vertices = triangleSets.SelectMany(triangles => triangles.vertices),
                normals = triangleSets.SelectMany(triangles => triangles.normals),
                triangleCount = triangleSets.Sum(triangles => triangles.triangleCount)
            };

        /// <summary>
        /// Returns null when the faces produce no triangles, which CreateObject uses to drop empty
        /// color groups.
        /// </summary>
        private static Triangles GetTriangles(IEnumerable<IFace2> faces)
        {
            // Sums counts reported by SolidWorks instead of counting floats, so the index count in
            // CreateMeshData depends on this matching the streamed data.
            var triangleCount = faces.Select(face => face.GetTessTriangleCount()).Sum();
            if (triangleCount == 0) return null;
            return new Triangles
            {
                vertices = faces.SelectMany(GetVertices),
                normals = faces.SelectMany(GetNormals),
                triangleCount = triangleCount
            };
        }


        //Create DramenixMeshData from a list of triangles
        private static MeshData CreateMeshData(Triangles triangles)
        {
            // Because triangles share no vertices, indices are simply 0 to 3n-1; for two triangles
            // that is 18 position floats, 18 normal floats and indices 0 to 5.
            var meshdata = new MeshData();

            triangles.vertices.ForEach(meshdata.add_pos);
            triangles.normals.ForEach(meshdata.add_nor);
            Enumerable.Range(0, 3 * triangles.triangleCount)
                .Select(i => (uint)i)
                .ForEach(meshdata.add_idx);

            return meshdata;
        }

        /// <summary>
        /// Computes the box in the component's own coordinates (Draw and ExplodeView transform it
        /// by Transform2 afterwards) and fills the search tree as a side effect.
        /// </summary>
        private static Rhino.Geometry.BoundingBox GetBoundingBox(Triangles triangles, SpatialSearchTri tree)
        {

            // Groups the float stream into xyz triples to form points.
            var vertices = triangles.vertices
                .Chunk(3)
                .Select(vertex => new Rhino.Geometry.Point3d(vertex[0], vertex[1], vertex[2]));

            // Groups the points again into threes, one group per triangle, and inserts each
            // triangle into the tree.
            vertices
            .Chunk(3)
            .ForEach(triangle =>
            {
                tree.RTreeInsertTris(triangle[0], triangle[1], triangle[2]);
            });

            // vertices is a lazy query, so this enumerates the tessellation a second time to build
            // the box.
            return new Rhino.Geometry.BoundingBox(vertices);

        }

        /// <summary>
        /// Turns the current SolidWorks selection into per-component flags: newly selected gets
        /// to_select, no longer selected keeps to_deselect, and still selected ends with neither
        /// flag set.
        /// </summary>
        public void UpdateSelection()
        {
            // First marks everything from the previous pass for deselection, before the list is
            // replaced.
            foreach (var componentName in DRAMENIX_Application.AppInstance.selectedComponents)
            {
                if (ObjectDatabase.Instance.Database.ContainsKey(componentName))
                {
                    ObjFeatures feats = ObjectDatabase.Instance.Database[componentName];
                    if (feats != null)
                    {
                        feats.to_deselect = true;
                        ObjectDatabase.Instance.Database[componentName] = feats;
                    }
                }
            }

            // The list is refilled from SolidWorks below, so it always reflects only the latest
            // selection.
            DRAMENIX_Application.AppInstance.selectedComponents.Clear();

            var doc = DRAMENIX_Application.AppInstance.GetSwApp().IActiveDoc2;

            if (doc is IAssemblyDoc)
            {
                // Selection indices are 1-based and mark -1 counts selections of any mark; entries
                // that are not components return null and are skipped.
                var selMgr = doc.ISelectionManager as ISelectionMgr;
                int selCount = selMgr.GetSelectedObjectCount2(-1);
                for (int i = 1; i <= selCount; i++)
                {
                    IComponent2 swComp = (IComponent2)selMgr.GetSelectedObjectsComponent4(i, -1);
                    if (swComp != null)
                    {
                        DRAMENIX_Application.AppInstance.selectedComponents.Add(swComp.Name2);
                    }
                }
            }


            // Example: A was selected and still is, so its to_deselect is cleared; B is new, so it
            // gets to_select.
            foreach (var componentName in DRAMENIX_Application.AppInstance.selectedComponents)
            {
                if (!ObjectDatabase.Instance.Database.ContainsKey(componentName))
                    continue;
                ObjFeatures feats = ObjectDatabase.Instance.Database[componentName];
                if (feats != null)
                {
                    if (feats.to_deselect)
                    {
                        feats.to_deselect = false;
                    }
                    else
                    {
                        feats.to_select = true;
                    }
                    ObjectDatabase.Instance.Database[componentName] = feats;
                }
            }

        }

        /// <summary>
        /// Works like UpdateSelection for interference: components interfering last pass get
        /// to_decollide, and those interfering now have it cleared and get to_collide.
        /// </summary>
        public void UpdateCollision()
        {


            foreach (var componentName in DRAMENIX_Application.AppInstance.interferringComponentsPre)
            {

                ObjFeatures feats = ObjectDatabase.Instance.Database[componentName];
                if (feats != null)
                {

                    feats.to_decollide = true;
                    ObjectDatabase.Instance.Database[componentName] = feats;
                }
            }
            foreach (var componentName in DRAMENIX_Application.AppInstance.interferringComponentsPost)
            {

                ObjFeatures feats = ObjectDatabase.Instance.Database[componentName];
                if (feats != null)
                {

                    feats.to_decollide = false;
                    feats.to_collide = true;
                    ObjectDatabase.Instance.Database[componentName] = feats;
                }
            }

            // Rolls the current list into the previous one and clears it, ready for the next
            // interference check to fill.
            DRAMENIX_Application.AppInstance.interferringComponentsPre = new List<string>(DRAMENIX_Application.AppInstance.interferringComponentsPost);
            DRAMENIX_Application.AppInstance.interferringComponentsPost.Clear();


        }

        //Retrieve color of a face
        private static Color GetFaceColor(IComponent2 swComponent, IFace2 swFace)
        {
            var swModel = DRAMENIX_Application.AppInstance.GetSwApp().IActiveDoc2;
            Color col = new Color();
            // Defaults to opaque white when no level supplies a color; later steps only overwrite
            // r, g and b, so alpha stays 1.
            col.r = 1; col.b = 1; col.g = 1; col.a = 1;

            // Component level: its own material if set, else the referenced configuration's
            // material, else the component values again without the HasMaterialPropertyValues
            // check; a negative first entry counts as unset.
            if (swComponent != null)
            {

                var configMaterialValues = swComponent.GetModelMaterialPropertyValues
                    (swComponent.ReferencedConfiguration) as double[];

                var componentMaterialValues = swComponent.MaterialPropertyValues as double[];
                // Index 0 to 2 of the SolidWorks material array are red, green and blue in 0 to 1.
                if (swComponent.HasMaterialPropertyValues() && (componentMaterialValues != null && componentMaterialValues[0] >= 0))
                {
                    col.r = (float)componentMaterialValues[0];
                    col.g = (float)componentMaterialValues[1];
                    col.b = (float)componentMaterialValues[2];
                }
                else
                {
                    if (configMaterialValues != null && configMaterialValues[0] >= 0 && configMaterialValues[1] >= 0 && configMaterialValues[2] >= 0)
                    {
                        col.r = (float)configMaterialValues[0];
                        col.g = (float)configMaterialValues[1];
                        col.b = (float)configMaterialValues[2];
                    }
                    else
                    {
                        if (componentMaterialValues != null && componentMaterialValues[0] >= 0)
                        {
                            col.r = (float)componentMaterialValues[0];
                            col.g = (float)componentMaterialValues[1];
                            col.b = (float)componentMaterialValues[2];
                        }
                    }
                }


            }

            // Face level runs after the component level, so any color found here overrides the
            // component color.
            var matField = swFace.MaterialPropertyValues as double[];
            if (swFace != null && (matField != null && matField[0] >= 0))
            {

                col.r = (float)matField[0];
                col.g = (float)matField[1];
                col.b = (float)matField[2];

            }
            else
            {
                if (swFace != null)
                {

                    // A face without a feature takes its body's material; a face with a feature
                    // uses the feature material, and falls back to the body material if that is
                    // unset.
                    var feat = swFace.IGetFeature();
                    if (feat == null)
                    {
                        var body = swFace.IGetBody();

                        var matBody = body.MaterialPropertyValues2 as double[];
                        if (body.HasMaterialPropertyValues() && (matBody != null && matBody[0] >= 0))
                        {
                            col.r = (float)matBody[0];
                            col.g = (float)matBody[1];
                            col.b = (float)matBody[2];

                        }
                    }
                    else
                    {
                        var matFeat = feat.GetMaterialPropertyValues() as double[];
                        if (matFeat != null && matFeat[0] >= 0)
                        {
                            col.r = (float)matFeat[0];
                            col.g = (float)matFeat[1];
                            col.b = (float)matFeat[2];
                        }
                        else
                        {
                            var body = swFace.IGetBody();

                            var matBody = body.MaterialPropertyValues2 as double[];
                            if (body.HasMaterialPropertyValues() && (matBody != null && matBody[0] >= 0))
                            {
                                col.r = (float)matBody[0];
                                col.g = (float)matBody[1];
                                col.b = (float)matBody[2];
                            }
                        }
                    }
                }

            }

            return col;



        }

        //Create and Object State with parameters

        public static ObjectState CreateObjectState()
        {
            // Builds a state with fixed values: identity transform, global reference frame,
            // visible to all users, CAD family and the same color for fill and wire.
            return new ObjectState
            {
                color = new Color
                {
                    r = 1,
                    g = 0.5f,
                    b = 0.9f,
                    a = 1
                },

                debugInfo = "test",
                dynamic = true,
                family = SyverioApp.FAMILY_CAD,
                forceDestroy = false,
                group_id = new Syverio.ID(),
                material_name = "material",
                name = "name",
                overlay = false,
                refsys = new TransformRefSys { type = TransformRefSysType.TransformRefSysType_Global, user_idx = 0 },
                ref_id = new Syverio.ID(),
                shaded = true,
                size = 10,
                transform = new Syverio.Transform
                {
                    rotation = new Vector3 { x = 0, y = 0, z = 0 },
                    scale = new Vector3 { x = 1, y = 1, z = 1 },
                    translation = new Vector3 { x = 0, y = 0, z = 0 },
                },
                visibility_by_users = VisibilityType.VisibilityType_AllUsers,
                visible = true,
                wire_color = new Color
                {
                    r = 1,
                    g = 0.5f,
                    b = 0.9f,
                    a = 1
                },
                wire_visible = false
            };
        }


        //Update status of all components (invisible/selecte/move)
        public int UpdateAll()
        {
            // Selection and collision flags are refreshed first so the loop below sees this pass's
            // changes.
            int number_of_updatedcomponents = 0;
            DRAMENIX_Application.AppInstance.syveriolink.UpdateSelection();
            DRAMENIX_Application.AppInstance.syveriolink.UpdateCollision();

            // Update MDU (there is no reason to update something that is not there)
            foreach (var kvp in ObjectDatabase.Instance.Database.ToList())
            {
                // The loop iterates a ToList snapshot, so database entries can be rewritten inside
                // it; entries without a SolidWorks component are skipped.
                var updated = false;
                var feats = kvp.Value;
                if (feats.m_component != null)
                {
                    // Two partial states per component: one for the main colored object and one
                    // for the selection overlay; only fields set here are sent.
                    var rmv_state = new ObjectState();
                    rmv_state.ref_id = feats.m_rmvObj;

                    var selection_state = new ObjectState();
                    selection_state.ref_id = feats.m_selectionObj;

                    // Checked by the component's short name, which is what UpdateSelection stores.
                    var is_selected = DRAMENIX_Application.AppInstance.selectedComponents.Contains(feats.m_component.Name2);

                    // Moves both objects together so the overlay stays on top of the main mesh.
                    if (kvp.Value.TransformHasChanged())
                    {
                        var transform = TorveRa.Math.Helper.GetDramenixXform(feats.m_component.Transform2);
                        rmv_state.transform = transform;
                        selection_state.transform = transform;

                        // Records the new transform in the database so the next
                        // TransformHasChanged check compares against it.
                        ObjectDatabase.Instance.Update(feats.m_component.Name2);
                        updated = true;
                        rmv_state.visible = Convert.ToBoolean(feats.m_component.Visible);
                        selection_state.visible = false;

                        // When a selected part moves, the main object is hidden and the overlay is
                        // shown in half-transparent blue instead.
                        if (is_selected && !DRAMENIX_Application.AppInstance.IsUnreal())
                        {
                            rmv_state.visible = false;

                            selection_state.visible = Convert.ToBoolean(feats.m_component.Visible);
                            selection_state.color = new Color
                            {
                                r = 0,
                                g = 0,
                                b = is_selected ? 1 : 0,
                                a = 0.5f
                            };

                        }

                    }


                    // The flag handling only applies outside Unreal mode, where selection objects
                    // exist.
                    if (!DRAMENIX_Application.AppInstance.IsUnreal())
                    {
                        // Restores the main object and hides the overlay; this runs before the
                        // select block, so a component flagged both ways ends up showing the
                        // overlay.
                        if (kvp.Value.to_deselect || kvp.Value.to_decollide)
                        {

                            rmv_state.visible = Convert.ToBoolean(feats.m_component.Visible);
                            selection_state.visible = false;

                            updated = true;
                        }

                        if (kvp.Value.to_select || kvp.Value.to_collide)
                        {
                            rmv_state.visible = false;

                            // Red marks interference and blue marks selection: a selected,
                            // colliding part gets (1, 0, 1, 0.5), and a colliding part that is not
                            // selected gets (1, 0, 0, 0.5).
                            selection_state.color = new Color
                            {
                                r = kvp.Value.to_collide ? 1 : 0,
                                g = 0,
                                b = is_selected ? 1 : 0,
                                a = 0.5f
                            };

                            selection_state.visible = Convert.ToBoolean(feats.m_component.Visible);
                            updated = true;
                        }



                        // Offset components, such as exploded ones, place the main object at
                        // m_offset times the component transform.
                        if (kvp.Value.to_offset)
                        {

                            rmv_state.transform =
                            TorveRa.Math.Helper.GetUnscaledDramenixXform(kvp.Value.m_offset * TorveRa.Math.Helper.GetRhinoXform(feats.m_component.Transform2));

                            updated = true;

                            // The main object stays hidden while the overlay shows a selected or
                            // colliding state.
                            rmv_state.visible = Convert.ToBoolean(feats.m_component.Visible)
                            && !kvp.Value.to_select && !kvp.Value.to_collide;

                            selection_state.visible = kvp.Value.to_select || kvp.Value.to_collide;
                        }
                    }

                    // Runs for every component, whether or not anything is sent below.
                    ObjectDatabase.Instance.ResetStatus(feats.m_component.Name2);

                    // States are sent only when something changed, and the return value counts
                    // those components.
                    if (updated)
                    {
                        DRAMENIX_Application.AppInstance.ClientContext.UpdateObject(rmv_state.Move());
                        DRAMENIX_Application.AppInstance.ClientContext.UpdateObject(selection_state.Move());
                        number_of_updatedcomponents++;
                    }

                }
            }
            return number_of_updatedcomponents;
        }

        /// <summary>
        /// Unreal counterpart of UpdateAll: only transform changes are sent, to the main object
        /// only, with no selection or collision handling.
        /// </summary>
        public int UpdateUnreal()
        {
            var total_updates = 0;

            // Update MDU (there is no reason to update something that is not there)
            foreach (var kvp in ObjectDatabase.Instance.Database.ToList())
            {
                var updated = false;
                var feats = kvp.Value;
                if (feats.m_component != null)
                {
                    var rmv_state = new ObjectState();
                    rmv_state.ref_id = feats.m_rmvObj;

                    // Returns the number of components whose transform was sent.
                    if (kvp.Value.TransformHasChanged())
                    {
                        var transform = TorveRa.Math.Helper.GetDramenixXform(feats.m_component.Transform2);
                        rmv_state.transform = transform;

                        ObjectDatabase.Instance.Update(feats.m_component.Name2);
                        updated = true;
                        rmv_state.visible = Convert.ToBoolean(feats.m_component.Visible);
                    }


                    if (updated)
                    {
                        DRAMENIX_Application.AppInstance.ClientContext.UpdateObject(rmv_state.Move());
                        total_updates++;
                    }
                }
            }
            return total_updates;
        }


        /// <summary>
        /// Offsets each component away from the assembly centre by four times explosion times its
        /// centre's distance; for example a centre 0.1 from the middle with explosion 0.5 moves
        /// 0.2, and explosion 0 leaves everything in place.
        /// </summary>
        public void ExplodeView(double explosion)
        {
            var to_move = ObjectDatabase.Instance.Database.ToList();
            foreach (var kvp in to_move)
            {
                // The stored box is local, so it is moved into assembly space with the component
                // transform before measuring from dbBbox's centre.
                var worldBbox = kvp.Value.m_bbox;
                worldBbox.Transform(TorveRa.Math.Helper.GetRhinoXform(kvp.Value.m_component.Transform2));
                var dist = worldBbox.Center - ObjectDatabase.Instance.dbBbox.Center;

                var exploded_xform = Rhino.Geometry.Transform.Translation(dist * explosion * 4);

                // Only stores the offset; UpdateAll later applies it to the main object through
                // the to_offset branch.
                ObjectDatabase.Instance.OffsetComponent(kvp.Key, exploded_xform, true);


            }
        }


        /// <summary>
        /// Maps 0..1 linearly to 0.7..1; for example 0.5 gives 0.85.
        /// </summary>
        double GetAdjustedTransparency(double transparency)
        {
            return transparency * 0.3 + 0.7;
        }

        /// <summary>
        /// Stores the fade on every entry and sends a negative alpha for each main object.
        /// </summary>
        public void FadeAll(double transparency)
        {
            var entries = ObjectDatabase.Instance.Database.ToList();
            foreach (var kvp in entries)
            {
                var feats = kvp.Value;
                // The entry is written back so the stored transparency matches what is sent.
                feats.transparency = (float)transparency;
                ObjectDatabase.Instance.Database[kvp.Key] = feats;

                var rmv_state = new ObjectState();
                rmv_state.ref_id = feats.m_rmvObj;

                // Example: transparency 0.5 gives -(1 - 0.85) = -0.15, and values from 0.05 to
                // 0.95 give -0.285 to -0.015.
                float fadeAlpha = -1 * (1 - (float)GetAdjustedTransparency(transparency));
                // Below 0.05 the alpha jumps to -1, and above 0.95 it is held at the 0.95 value of
                // -0.015.
                if (transparency < 0.05)
                    fadeAlpha = -1;
                if (transparency > 0.95)
                    fadeAlpha = -1 * (1 - (float)GetAdjustedTransparency(0.95));

                rmv_state.color = new Color
                {
                    a = fadeAlpha // unity shaders don't read alpha so we do some hackery for transparency to work
                };

                DRAMENIX_Application.AppInstance.ClientContext.UpdateObject(rmv_state.Move());
            }
        }

        //Get All bodies of one component
        private IEnumerable<IBody2> GetBodies(IComponent2 component)
        {
            object bodies = component.GetBodies2(-1); // swBodyAll
            // A component without bodies yields nothing.
            if (bodies == null)
                yield break;
            foreach (dynamic body in bodies as IEnumerable)
                yield return (IBody2)body;
        }

        //Get All visible faces of one component
        private IEnumerable<IFace2> GetVisibleFaces(IComponent2 component)
        {
            // Yields the faces of visible bodies only; a null body is treated as hidden and
            // skipped.
            foreach (var body in GetBodies(component))
            {
                var isVisible = !(body == null ? true : !body.Visible);
                if (!isVisible)
                    continue;
                object faces = body.GetFaces();
                if (faces == null)
                    continue;
                foreach (dynamic face in faces as IEnumerable)
                    yield return (IFace2)face;
            }

        }

        /// <summary>
        /// In Unreal mode no overlay is made and a default ID is returned.
        /// </summary>
        private static ID CreateSelectionObject(Triangles triangles, IComponent2 swComponent, string cmpname)
        {
            if (DRAMENIX_Application.AppInstance.IsUnreal())
                return new ID();
            var meshdata = CreateMeshData(triangles);
            // The overlay starts hidden and green; UpdateAll later recolors it and shows it.
            var (id, state) = Helper.CreateObjectState(swComponent, "selection_" + cmpname);
            state.visible = false;
            state.color = new Color
            {
                r = 0,
                g = 1,
                b = 0,
                a = 1
            };

            DRAMENIX_Application.AppInstance.ClientContext.Create(
                              meshdata.Move(),
                              state.Move());
            return id;
        }

        /// <summary>
        /// Adds each unseen color to ColorDatabase, only ever appending, so existing material ids,
        /// which are list positions, stay stable.
        /// </summary>
        private static void UpdateUnrealMaterials(IEnumerable<Color> colors)
        {
            foreach (var color in colors)
            {
                if (!DRAMENIX_Application.AppInstance.ColorDatabase.Any(item => item.Equals(TorveRa.Math.Helper.ColorToTuple(color))))
                {

                    DRAMENIX_Application.AppInstance.ColorDatabase.Add(TorveRa.Math.Helper.ColorToTuple(color));
                }
                // The material table is sent again after each color is checked.
                UpdateMaterialTable();
            }
        }

        /// <summary>
        /// Derives the sub-part ID from an MD5 hash of the sub-part name, so the same component
        /// path and index give the same ID on every export.
        /// </summary>
        private static ObjectState CreateSubPartObjectState(Color color, string name, int index)
        {
            var state = Helper.CreateObjectState(color);
            var subname = $"{name}_mdsksubpart_{index}";
            state.name = subname;
            var md5_hash = MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(subname));
            var md5_hash_0 = BitConverter.ToUInt64(md5_hash, 0);
            var md5_hash_1 = BitConverter.ToUInt64(md5_hash, 8);
            // The 16 hash bytes are split into two UInt64 halves, bytes 0 to 7 and 8 to 15.
            state.ref_id = new Syverio.ID(Globals.MDSDK_DEFAULT_CLIENT_ID, md5_hash_0, md5_hash_1);

            return state;
        }

        /// <summary>
        /// Packs one sub-mesh per color group into a single aggregate, so a component with several
        /// colors is still one remote object.
        /// </summary>
        private static ID CreateAggregateObject(IEnumerable<ColorTrianglesGroup> triangleGroups, IComponent2 swComponent, string cmpname)
        {
            var aggregate = new MultiData();
            // The enumeration index names each sub-part, for example cmpname_mdsksubpart_0, then
            // _1.
            foreach (var (triangleGroup, index) in triangleGroups.Enumerate())
            {
                var subpart_state = CreateSubPartObjectState(triangleGroup.color, cmpname, index);
                var meshdata = CreateMeshData(triangleGroup.triangles);
                aggregate.add(meshdata.Move(), subpart_state.Move());
            }

            var (id, state) = Helper.CreateObjectState(swComponent, cmpname);
            // The aggregate starts with the component's SolidWorks visibility.
            state.visible = Convert.ToBoolean(swComponent.Visible);

            DRAMENIX_Application.AppInstance.ClientContext.CreateAggregate(
                          aggregate.Move(),
                          state.Move());
            return id;
        }

        /// <summary>
        /// One color and the merged triangles of all faces that resolved to it.
        /// </summary>
        struct ColorTrianglesGroup
        {
            public Color color;
            public Triangles triangles;
        }

        /// <summary>
        /// Lets GroupBy merge faces whose colors Helper.ColorsEqual judges equal.
        /// </summary>
        class ColorEqualityComparer : EqualityComparer<Color>
        {
            public override bool Equals(Color color1, Color color2)
                => Helper.ColorsEqual(color1, color2);

            public override int GetHashCode(Color color)
                => color.GetHashCode();
        }

        /// <summary>
        /// Builds the remote objects for one component and registers it in ObjectDatabase; returns
        /// BoundingBox.Empty when no visible face has triangles.
        /// </summary>
        public Rhino.Geometry.BoundingBox CreateObject(IComponent2 swComponent)
        {
            // Resolves each face's color and groups faces by it; groups whose faces give no
            // triangles are dropped.
            var triangleGroups = GetVisibleFaces(swComponent)
                .GroupBy((face) => GetFaceColor(swComponent, face),
                         (color, faces) => new ColorTrianglesGroup
                         {
                             color = color,
                             triangles = GetTriangles(faces),
                         },
                         new ColorEqualityComparer())
                .Where((triangleGroup) => triangleGroup.triangles != null)
                .ToList();
            // The early return means empty components get no remote object and no database entry.
            if (!triangleGroups.Any())
                return Rhino.Geometry.BoundingBox.Empty;

            // The selection overlay and bounding box use all triangles merged into one set,
            // regardless of color.
            var triangles = MergeTriangles(triangleGroups
                .Select((triangleGroup) => triangleGroup.triangles));
            // The full ancestry path keeps names distinct when the same part appears under
            // different subassemblies.
            var cmpname = GetFullName(swComponent);

            // Both objects must exist before the database entry is added, because the entry stores
            // their IDs.
            var rmv_ref_id = CreateAggregateObject(triangleGroups, swComponent, cmpname);
            var selection_ref_id = CreateSelectionObject(triangles, swComponent, cmpname);

            if (DRAMENIX_Application.AppInstance.IsUnreal())
            {
                UpdateUnrealMaterials(triangleGroups.Select((group) => group.color));
            }


            // A new search tree per component, filled by GetBoundingBox and stored with the entry.
            SpatialSearchTri tree = new SpatialSearchTri();
            var objbbox = GetBoundingBox(triangles, tree);


            ObjectDatabase.Instance.Add(swComponent, rmv_ref_id, selection_ref_id, objbbox, tree);
            return objbbox;
        }

        /// <summary>
        /// Rebuilds the whole table from ColorDatabase; each material's id is its position in the
        /// list.
        /// </summary>
        static void UpdateMaterialTable()
        {
            var material_table = new MaterialTable { name = "colors" };

            uint col_id = 0;

            foreach (var col in DRAMENIX_Application.AppInstance.ColorDatabase)
            {
                // Tuple values are 0 to 255 and are scaled to 0..1, so (255, 128, 0) becomes (1,
                // 0.502, 0).
                var color1 = new Color { r = col.Item1 / 255f, g = col.Item2 / 255f, b = col.Item3 / 255f, a = 1 };
                var color_name = Helper.ColorTupleToString(col);
                material_table.material += new Material
                {
                    diffuse = color1,
                    emission = new Color { r = 0, g = 0, b = 0, a = 1 },
                    id = col_id,
                    metallic = 0,
                    multiplier = 1,
                    name = color_name,
                    reflection = new Color { r = 1, g = 1, b = 1, a = 1 },
                    reflectivity = 0.7f,
                    specular = new Color { r = 1, g = 1, b = 1, a = 1 },
                    texture_filename = "",
                    transparency = 1
                }.Move();

                col_id++;
            }

            DRAMENIX_Application.AppInstance.ClientContext.UpdateMaterialTable(material_table.Move());
        }

        /// <summary>
        /// Unknown names are ignored; otherwise both remote objects are destroyed and then the
        /// entry is removed.
        /// </summary>
        public void DeleteObject(string cmpName)
        {
            if (!ObjectDatabase.Instance.Database.ContainsKey(cmpName))
            {
                return;
            }



            // Both IDs are read from the entry, so the entry must still exist when they are
            // destroyed.
            DRAMENIX_Application.AppInstance.ClientContext.DestroyObject(ObjectDatabase.Instance.GetObjFeats(cmpName).m_rmvObj);
            DRAMENIX_Application.AppInstance.ClientContext.DestroyObject(ObjectDatabase.Instance.GetObjFeats(cmpName).m_selectionObj);

            ObjectDatabase.Instance.Remove(cmpName);

        }

        /// <summary>
        /// Creates the component and grows the assembly box that ResetView and ExplodeView centre
        /// on.
        /// </summary>
        public void Draw(IComponent2 component)
        {
            var objbbox = CreateObject(component);

            // BoundingBox.Empty is not valid, so components that drew nothing leave dbBbox
            // unchanged.
            if (!objbbox.IsValid)
                return;

            // Moves the local box into assembly space before it is merged.
            objbbox.Transform(TorveRa.Math.Helper.GetRhinoXform((component).Transform2));


            ObjectDatabase.Instance.dbBbox.Union(objbbox);
        }


        /// <summary>
        /// Builds a dark, 0.9-alpha square in the render reference frame as a backdrop for the
        /// loading text, and returns its ID so ExportDoc can destroy it.
        /// </summary>
        ID CreateLoadingPanel()
        {
            var panel_attributes = new ObjAttributes(false)
            {
                family = SyverioApp.FAMILY_SYVERIO,
                overlay = true,
                color = new Color { r = 0, g = 0, b = 0, a = 0.9f },
                refsys = new TransformRefSys { type = TransformRefSysType.TransformRefSysType_Render, user_idx = 0 },
            };

            // Four corners at z = -1 and two triangles, 0-1-2 and 2-3-0, make a 20 by 20 square.
            var mesh = new Rhino.Geometry.Mesh();
            mesh.Vertices.Add(-10, -10, -1);
            mesh.Vertices.Add(10, -10, -1);
            mesh.Vertices.Add(10, 10, -1);
            mesh.Vertices.Add(-10, 10, -1);
            mesh.Faces.AddFace(0, 1, 2);
            mesh.Faces.AddFace(2, 3, 0);
            mesh.Normals.ComputeNormals();
            mesh.Compact();

            // Copies the Rhino mesh into flat arrays, three floats per vertex and three indices
            // per face.
            var meshdata = new MeshData();
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                meshdata.pos += (float)mesh.Vertices[i].X;
                meshdata.pos += (float)mesh.Vertices[i].Y;
                meshdata.pos += (float)mesh.Vertices[i].Z;
                meshdata.nor += (float)mesh.Normals[i].X;
                meshdata.nor += (float)mesh.Normals[i].Y;
                meshdata.nor += (float)mesh.Normals[i].Z;
            }
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                meshdata.idx += (uint)mesh.Faces[i].A;
                meshdata.idx += (uint)mesh.Faces[i].B;
                meshdata.idx += (uint)mesh.Faces[i].C;
            }

            // Four uv pairs, one per vertex in the same order.
            meshdata.uvs += 0;
            meshdata.uvs += 0;
            meshdata.uvs += 1;
            meshdata.uvs += 0;
            meshdata.uvs += 1;
            meshdata.uvs += -1;
            meshdata.uvs += 0;
            meshdata.uvs += -1;


            DRAMENIX_Application.AppInstance.ClientContext.Create(
              meshdata.Move(),
              panel_attributes.getObjectState().Move());
            return panel_attributes.ref_id;
        }

        /// <summary>
        /// Places the given text in the render frame, 0.9 in front on z, and returns its ID.
        /// </summary>
        ID CreateLoadingText(string Text)
        {
            var text_attributes = new ObjAttributes(false)
            {
                family = SyverioApp.FAMILY_SYVERIO,
                shaded = false,
                overlay = true,
                transform = new Transform { rotation = new Vector3 { x = 0, y = 0, z = 0 }, scale = new Vector3 { x = 0.010f, y = 0.010f, z = 0.010f }, translation = new Vector3 { x = 0, y = 0, z = -0.90f } },
                refsys = new TransformRefSys { type = TransformRefSysType.TransformRefSysType_Render, user_idx = 0 },
            };

            var anchor = new Syverio.Point3 { x = 0.5f, y = 1, z = 0 };
            var textdata = new TextData { anchor = anchor, font = 1, text = Text };

            DRAMENIX_Application.AppInstance.ClientContext.Create(
                textdata.Move(),
                text_attributes.getObjectStateNoTexture().Move());

            return text_attributes.ref_id;
        }

        /// <summary>
        /// Like the loading text, but smaller and 0.06 lower so it sits under it; for example 37
        /// becomes "37 %".
        /// </summary>
        ID CreatePercentageText(int percentage)
        {
            var text_attributes = new ObjAttributes(false)
            {
                family = SyverioApp.FAMILY_SYVERIO,
                shaded = false,
                overlay = true,
                transform = new Transform { rotation = new Vector3 { x = 0, y = 0, z = 0 }, scale = new Vector3 { x = 0.007f, y = 0.007f, z = 0.007f }, translation = new Vector3 { x = 0, y = -0.06f, z = -0.90f } },
                refsys = new TransformRefSys { type = TransformRefSysType.TransformRefSysType_Render, user_idx = 0 },
            };

            var anchor = new Syverio.Point3 { x = 0.5f, y = 1, z = 0 };
            var textdata = new TextData { anchor = anchor, font = 1, text = $"{percentage} %" };
            text_attributes.forceDestroy = false;
            DRAMENIX_Application.AppInstance.ClientContext.Create(
                textdata.Move(),
                text_attributes.getObjectStateNoTexture().Move());

            return text_attributes.ref_id;
        }

        /// <summary>
        /// Called once per drawn component; integer division means 3 of 8 components shows 37.
        /// </summary>
        void UpdatePercentageText()
        {
            progress++;
            // Only called from ExportDoc's loop, so number_of_components is at least 1 here.
            var new_percentage = (progress * 100) / number_of_components;
            if (percentage_now == new_percentage)
                return;
            percentage_now = new_percentage;

            // The new text is created before the old one is destroyed.
            var newpercentagetext = CreatePercentageText(percentage_now);

            if (percentagetext != null)
                DRAMENIX_Application.AppInstance.ClientContext.DestroyObject(percentagetext);

            percentagetext = newpercentagetext;
        }

        /// <summary>
        /// Depth-first pre-order walk that includes the start component: a root with children A
        /// (which has B) and C yields root, A, B, C.
        /// </summary>
        public IEnumerable<IComponent2> TraverseComponents(IComponent2 component)
        {
            if (component == null)
                yield break;

            yield return component;

            object children = component.GetChildren();
            if (children == null)
                yield break;
            foreach (dynamic child in children as IEnumerable)
                foreach (var c in TraverseComponents((IComponent2)child))
                    yield return c;
        }

        /// <summary>
        /// Yields the component, then each parent up to the top.
        /// </summary>
        private IEnumerable<IComponent2> GetAncestry(IComponent2 component)
        {
            while (component != null)
            {
                yield return component;
                component = component.GetParent() as IComponent2;
            }
        }

        private string GetFullName(IComponent2 component)
        {
            // Joins names top-down with the fixed separator, for example Top, then Sub, then Part.
            return string.Join("::::::::", GetAncestry(component).Reverse().Select((c) => c.Name2));
        }

        /// <summary>
        /// Shows loading overlays, draws every component of the active configuration inside one
        /// batch while updating the percentage, then removes the overlays.
        /// </summary>
        public void ExportDoc()
        {
            // Overlays are created before the null check, so they are always destroyed below even
            // when no document is open.
            var loading_panel_ref_id = CreateLoadingPanel();
            var loadingtext = CreateLoadingText("Loading");

            var swApp = DRAMENIX_Application.AppInstance.GetSwApp();
            swApp.UserControl = true;
            swApp.Visible = true;
            var swModel = swApp.IActiveDoc2;

            if (swModel != null)
            {
                var swActiveConfiguration = swModel.ConfigurationManager.ActiveConfiguration;
                var swRootComponent = swActiveConfiguration.GetRootComponent3(true);

                // Materialised so the total is known up front for the percentage and the batch
                // size.
                var components = TraverseComponents(swRootComponent).ToList();

                number_of_components = components.Count();
                // Resets the shared progress state and shows 0 % before any component is drawn.
                progress = percentage_now = 0;
                percentagetext = CreatePercentageText(0);
                //starts batching for faster update (equivalent to beginning a transaction in a database)
                DRAMENIX_Application.AppInstance.ClientContext.StartBatching(TimeSpan.FromMilliseconds(2000), false, (uint)number_of_components);
                // The root component is counted and drawn too.
                foreach (var comp in components)
                {
                    Draw(comp);
                    UpdatePercentageText();
                }
                // Ends the batch opened above; the overlay cleanup runs after it.
                DRAMENIX_Application.AppInstance.ClientContext.StopBatching();
            }

            // percentagetext holds whichever text UpdatePercentageText created last.
            DRAMENIX_Application.AppInstance.ClientContext.DestroyObject(loading_panel_ref_id);
            DRAMENIX_Application.AppInstance.ClientContext.DestroyObject(loadingtext);
            DRAMENIX_Application.AppInstance.ClientContext.DestroyObject(percentagetext);
        }


        /// <summary>
        /// Clears the scene group and the database, then exports again; emptying first keeps
        /// entries from the previous export out of the new one.
        /// </summary>
        public void Reload()
        {
            ExtendedViewer.DestroyGroup(Globals.MDSDK_STATIC_GROUP);
            ObjectDatabase.Instance.Empty();
            ExportDoc();
        }
    }
}
