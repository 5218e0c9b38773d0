/*
 * Converts placement data between SolidWorks MathTransform arrays, Rhino.Geometry.Transform
 * matrices and Syverio.Transform rotation, scale and translation triples. It also compares colors
 * and transforms within fixed tolerances. The SolidWorks path goes through GetRhinoXform, which
 * builds a 4x4 matrix, and is then split into a translation and a rotation vector computed by
 * MathTools. The CreateObjectState overloads wrap a color, or a component's placement, in a new
 * ObjectState with fixed display settings. GetRhinoMeshFromBox turns a bounding box into a
 * triangle mesh.
 */
using System;

using Syverio;
using Rhino;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Runtime;

using SolidWorks.Interop.sldworks;

namespace TorveRa.Math {
    internal static class Helper {
        /// <summary>
        /// The difference must be strictly below the tolerance, so a difference exactly equal to it
        /// counts as unequal, and any NaN operand yields false.
        /// </summary>
        public static bool FloatsEqual(float n, float m, float tolerance) {
            //if it's within the tolerance, consider it equal.
            return (System.Math.Abs(n - m) < tolerance);
        }

        /// <summary>
        /// Two nulls match and a single null does not. Otherwise each of the four channels, alpha
        /// included, must differ by less than 0.01, which is about 2.5 steps on a 0 to 255 scale.
        /// </summary>
        public static bool ColorsEqual(Syverio.Color color1, Syverio.Color color2) {
            if (color1 == null && color2 == null) {
                return true;
            }

            if (color1 == null || color2 == null) {
                return false;
            }

            return FloatsEqual(color1.r, color2.r, 0.01f) &&
             FloatsEqual(color1.g, color2.g, 0.01f) &&
             FloatsEqual(color1.b, color2.b, 0.01f) &&
             FloatsEqual(color1.a, color2.a, 0.01f);
        }

        /// <summary>
        /// Only the first 13 array entries are compared. Each is narrowed to float before the test
        /// against a tolerance of 0.00001.
        /// </summary>
        public static bool MathTransformEqual(MathTransform mform1, MathTransform mform2) {
            double[] arr1 = (double[])mform1.ArrayData;
            double[] arr2 = (double[])mform2.ArrayData;

            for (int i = 0; i < 13; i++) {
                if (FloatsEqual((float)arr1[i], (float)arr2[i], 0.00001f) == false) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Scales red, green and blue from 0..1 to 0..255 with Math.Round, which rounds halves to
        /// even, so 0.5 gives 127.5, which becomes 128; alpha is dropped.
        /// </summary>
        public static Tuple<int, int, int> ColorToTuple(Syverio.Color color) {
            return Tuple.Create((int)System.Math.Round(color.r * 255), (int)System.Math.Round(color.g * 255), (int)System.Math.Round(color.b * 255));
        }

        /// <summary>
        /// Joins the channels with hyphens, so (255, 128, 0) becomes "255-128-0". CreateObjectState
        /// uses this as the material name, so colors that round to the same triple share a name.
        /// </summary>
        public static string ColorTupleToString(Tuple<int, int, int> tup) {
            return tup.Item1.ToString() + "-" + tup.Item2.ToString() + "-" + tup.Item3.ToString();
        }

        /// <summary>
        /// Forces alpha to 1 and then builds a visible, shaded, non-dynamic state with an identity
        /// transform, a fresh group ID and a ref_id from generate_id(true, ""). The material name
        /// comes from the rounded RGB string, so alpha never affects it.
        /// </summary>
        public static Syverio.ObjectState CreateObjectState(Syverio.Color col) {
            col.a = 1.0f;

            return new ObjectState {
                color = col,
                debugInfo = "test",
                dynamic = false,
                family = SyverioApp.FAMILY_CAD,
                forceDestroy = true,
                group_id = new ID(),
                material_name = Helper.ColorTupleToString(Helper.ColorToTuple(col)),
                name = "name",
                overlay = false,
                refsys = new TransformRefSys {
                    type = TransformRefSysType.Absolute,
                    user_idx = 0
                },
                ref_id = DRAMENIX_Application.generate_id(true, ""),
                shaded = true,
                size = 10.0f,
                transform = new Syverio.Transform {
                    rotation = new Vector3 { x = 0.0f, y = 0.0f, z = 0.0f },
                    scale = new Vector3 { x = 1.0f, y = 1.0f, z = 1.0f },
                    translation = new Vector3 { x = 0.0f, y = 0.0f, z = 0.0f }
                },
                visibility_by_users = VisibilityType.AllUsers,
                visible = true,
                wire_color = new Syverio.Color {
                    r = 1.0f,
                    g = 0.5f,
                    b = 0.9f,
                    a = 1.0f
                },
                wire_visible = false
            };
        }

        /// <summary>
        /// A null matrix yields the identity. Otherwise array entries 0 to 8 fill the 3x3 block
        /// column by column, so entries 0, 1 and 2 become the first column. Entries 9 to 11 become
        /// the translation column, entry 12 becomes M33, and the rest of the bottom row is zero.
        /// </summary>
        public static Rhino.Geometry.Transform GetRhinoXform(MathTransform mat) {
            if (mat == null) {
                return Rhino.Geometry.Transform.Identity;
            }

            Rhino.Geometry.Transform mtrx = new Rhino.Geometry.Transform();

            var arr = (double[])mat.ArrayData;

            mtrx.M00 = arr[0];
            mtrx.M01 = arr[3];
            mtrx.M02 = arr[6];
            mtrx.M03 = arr[9];
            mtrx.M10 = arr[1];
            mtrx.M11 = arr[4];
            mtrx.M12 = arr[7];
            mtrx.M13 = arr[10];
            mtrx.M20 = arr[2];
            mtrx.M21 = arr[5];
            mtrx.M22 = arr[8];
            mtrx.M23 = arr[11];
            mtrx.M30 = 0.0f;
            mtrx.M31 = 0.0f;
            mtrx.M32 = 0.0f;
            mtrx.M33 = arr[12];

            return mtrx;
        }

        /// <summary>
        /// Builds the 4x4 identity cell by cell, so applying it leaves points and transforms
        /// unchanged.
        /// </summary>
        public static Rhino.Geometry.Transform GetUnrealChangeBase() {
            Rhino.Geometry.Transform mtrx = new Rhino.Geometry.Transform();

            mtrx.M00 = 1.0000;
            mtrx.M01 = 0.0000;
            mtrx.M02 = 0.0000;
            mtrx.M03 = 0.0000;
            mtrx.M10 = 0.0000;
            mtrx.M11 = 1.0000;
            mtrx.M12 = 0.0000;
            mtrx.M13 = 0.0000;
            mtrx.M20 = 0.0000;
            mtrx.M21 = 0.0000;
            mtrx.M22 = 1.0000;
            mtrx.M23 = 0.0000;
            mtrx.M30 = 0.0000;
            mtrx.M31 = 0.0000;
            mtrx.M32 = 0.0000;
            mtrx.M33 = 1.0000;

            return mtrx;
        }

        /// <summary>
        /// Each row of the upper 3x3 block gives one scale factor as its length. For a first row of
        /// (2, 0, 0), sx is 2 and the row is divided down to (1, 0, 0), leaving a pure rotation for
        /// MathTools. A zero-length row produces NaN or infinity. Transform is a struct, so these
        /// divisions change only the local copy. Translation is the last column divided by M33.
        /// </summary>
        public static Syverio.Transform GetDramenixXform(Rhino.Geometry.Transform xform) {
            double sx, sy, sz;

            sx = new Rhino.Geometry.Vector3d(xform.M00, xform.M01, xform.M02).Length;
            sy = new Rhino.Geometry.Vector3d(xform.M10, xform.M11, xform.M12).Length;
            sz = new Rhino.Geometry.Vector3d(xform.M20, xform.M21, xform.M22).Length;

            //Have to get rid of the scale factors we took out of the Rhino.Geometry.Transform so we can make sense of angles
            xform.M00 = xform.M00 / sx;
            xform.M01 = xform.M01 / sx;
            xform.M02 = xform.M02 / sx;

            xform.M10 = xform.M10 / sy;
            xform.M11 = xform.M11 / sy;
            xform.M12 = xform.M12 / sy;

            xform.M20 = xform.M20 / sz;
            xform.M21 = xform.M21 / sz;
            xform.M22 = xform.M22 / sz;

            return new Syverio.Transform {
                rotation = MathTools.GetRotationVectorFromTransform(xform),
                scale = new Syverio.Vector3() {
                    x = (float)sx,
                    y = (float)sy,
                    z = (float)sz
                },
                translation = new Syverio.Vector3() {
                    x = (float)(xform.M03 / xform.M33),
                    y = (float)(xform.M13 / xform.M33),
                    z = (float)(xform.M23 / xform.M33)
                }
            };
        }

        /// <summary>
        /// Reads rotation from the matrix as given, without removing scale, and reports scale as 1
        /// on every axis. Translation is the last column over M33, so an M33 of zero gives infinite
        /// or NaN values before the vector reaches the NaN check.
        /// </summary>
        public static Syverio.Transform GetUnscaledDramenixXform(Rhino.Geometry.Transform xform) {
            var result = new Syverio.Transform {
                rotation = MathTools.GetRotationVectorFromTransform(xform)
            };

            result.scale = new Syverio.Vector3 {
                x = 1.0f,
                y = 1.0f,
                z = 1.0f
            };

            result.translation = new Syverio.Vector3() {
                x = (float)(xform.M03 / xform.M33),
                y = (float)(xform.M13 / xform.M33),
                z = (float)(xform.M23 / xform.M33)
            };

            MathTools.CheckAndUpdateVector3ForNaN(result.translation);

            return result;
        }

        /// <summary>
        /// A null SolidWorks transform maps to zero rotation, unit scale and zero translation.
        /// Otherwise the matrix from GetRhinoXform is split as in GetUnscaledDramenixXform: scale
        /// is reported as 1, and array entry 12, held in M33, divides the translation.
        /// </summary>
        public static Syverio.Transform GetDramenixXform(MathTransform swTransform) {
            if (swTransform != null) {
                Rhino.Geometry.Transform xform = GetRhinoXform(swTransform);

                var result = new Syverio.Transform {
                    rotation = MathTools.GetRotationVectorFromTransform(xform)
                };

                result.scale = new Syverio.Vector3 {
                    x = 1.0f,
                    y = 1.0f,
                    z = 1.0f
                };

                result.translation = new Syverio.Vector3 {
                    x = (float)(xform.M03 / xform.M33),
                    y = (float)(xform.M13 / xform.M33),
                    z = (float)(xform.M23 / xform.M33)
                };

                MathTools.CheckAndUpdateVector3ForNaN(result.translation);

                return result;
            } else {
                return new Syverio.Transform {
                    rotation = new Syverio.Vector3 {
                        x = 0.0f,
                        y = 0.0f,
                        z = 0.0f
                    },
                    scale = new Syverio.Vector3 {
                        x = 1.0f,
                        y = 1.0f,
                        z = 1.0f
                    },
                    translation = new Syverio.Vector3 {
                        x = 0.0f,
                        y = 0.0f,
                        z = 0.0f
                    }
                };
            }
        }

        /// <summary>
        /// Reads the component's Transform2 and converts it. It returns a fresh ID paired with a
        /// state whose ref_id is that same ID, whose group depends on dyn and whose name doubles as
        /// debugInfo. The color is a default Syverio.Color and the material name is empty.
        /// </summary>
        public static Tuple<ID, ObjectState> CreateObjectState(IComponent2 swComponent, string name, bool dyn = false) {
            MathTransform swTransform = swComponent.Transform2;

            Syverio.Transform xform = Helper.GetDramenixXform(swTransform);
            // GetDramenixXform returns a new transform on every path shown, so this fallback is only a
            // guard.
            if (xform == null) {
                xform = new Syverio.Transform {
                    rotation = new Syverio.Vector3 {
                        x = 0.0f,
                        y = 0.0f,
                        z = 0.0f
                    },
                    scale = new Syverio.Vector3 {
                        x = 1.0f,
                        y = 1.0f,
                        z = 1.0f
                    },
                    translation = new Syverio.Vector3 {
                        x = 0.0f,
                        y = 0.0f,
                        z = 0.0f
                    }
                };
            }
            ID id = DRAMENIX_Application.generate_id(dyn, name);

            // The state goes to the static group unless dyn is true, in which case it goes to the
            // dynamic group; generate_id also receives dyn.
            ID group = TorveRa.Globals.MDSDK_STATIC_GROUP;
            if (dyn) {
                group = TorveRa.Globals.MDSDK_DYNAMIC_GROUP;
            }

            return System.Tuple.Create<ID, ObjectState>(id, new ObjectState {
                color = new Syverio.Color(),
                debugInfo = name,
                dynamic = dyn,
                family = SyverioApp.FAMILY_CAD,
                forceDestroy = true,
                group_id = group,
                material_name = "",
                name = name,
                overlay = false,
                refsys = new TransformRefSys {
                    type = Syverio.TransformRefSysType.Absolute,
                    user_idx = 0
                },
                ref_id = id,
                shaded = true,
                size = 10.0f,
                transform = xform,
                visibility_by_users = Syverio.VisibilityType.AllUsers,
                visible = true,
                wire_color = new Syverio.Color {
                    r = 1.0f,
                    g = 0.5f,
                    b = 0.9f,
                    a = 1.0f
                },
                wire_visible = false
            });
        }

        /// <summary>
        /// Vertices 0 to 3 are the corners at minimum Z, going around through max X and max Y, and
        /// vertices 4 to 7 repeat them at maximum Z, so vertex i + 4 sits above vertex i. Each of
        /// the six faces is two triangles, twelve in all, after which normals are computed and
        /// Compact is called.
        /// </summary>
        public static Mesh GetRhinoMeshFromBox(BoundingBox box) {
            var mesh = new Mesh();

            mesh.Vertices.Add(box.Min.X, box.Min.Y, box.Min.Z);
            mesh.Vertices.Add(box.Max.X, box.Min.Y, box.Min.Z);
            mesh.Vertices.Add(box.Max.X, box.Max.Y, box.Min.Z);
            mesh.Vertices.Add(box.Min.X, box.Max.Y, box.Min.Z);
            mesh.Vertices.Add(box.Min.X, box.Min.Y, box.Max.Z);
            mesh.Vertices.Add(box.Max.X, box.Min.Y, box.Max.Z);
            mesh.Vertices.Add(box.Max.X, box.Max.Y, box.Max.Z);
            mesh.Vertices.Add(box.Min.X, box.Max.Y, box.Max.Z);

            mesh.Faces.AddFace(0, 1, 2);
            mesh.Faces.AddFace(2, 3, 0);

            mesh.Faces.AddFace(1, 2, 6);
            mesh.Faces.AddFace(6, 5, 1);

            mesh.Faces.AddFace(2, 3, 7);
            mesh.Faces.AddFace(7, 6, 2);

            mesh.Faces.AddFace(3, 0, 4);
            mesh.Faces.AddFace(4, 7, 3);

            mesh.Faces.AddFace(0, 1, 5);
            mesh.Faces.AddFace(5, 4, 0);

            mesh.Faces.AddFace(4, 5, 6);
            mesh.Faces.AddFace(6, 7, 4);

            mesh.Normals.ComputeNormals();
            mesh.Compact();

            return mesh;
        }
    }
}
