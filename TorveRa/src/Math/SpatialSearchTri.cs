using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace TorveRa.Math {
    /// <summary>
    /// Spatial search class used to cull the list of candidate triangles in on-
    /// the-fly triangle picking mode. This class uses a Rhino.Geometry.RTree
    /// as its underlying spatial search data structure.
    /// </summary>
    public class SpatialSearchTri {
        /// <summary>
        /// Six faces of two triangles each cover the box.
        /// </summary>
        public int itTris;

        /// <summary>
        /// Search radius in the object's local coordinates, since query points are moved into
        /// object space first.
        /// </summary>
        private static double SelectionThreshold = 0.1;

        public RTree Tree = new RTree();
        public List<ObjInfo> objList = new List<ObjInfo>();

        /// <summary>
        /// Callback routine that is called during spatial searches. If the
        /// RTreeEventArgs.Tag property contains a SearchData instance,
        /// this routine will add the index of the returned triangle to the
        /// SearchData.Indices property.
        /// </summary>
        /// <param name="sender">not used.</param>
        /// <param name="e">
        /// e.Tag must contain an instance of type SearchData, otherwise
        /// the routine exits without doing anything.
        /// </param>
        private static void SearchCallback(object sender, RTreeEventArgs e) {
            var data = e.Tag as SearchData;
            if (data == null) {
                return;
            }
            // Reassigning the sphere on every hit keeps the search radius fixed at the threshold
            // around the query point.
            e.SearchSphere = new Sphere(data.Point, SelectionThreshold);

            data.Indices.Add(e.Id);
        }

        /// <summary>
        /// Returns the distance from the world point to the nearest centre among the triangle boxes
        /// within the threshold, or 100000 when none is found.
        /// </summary>
        public double RTreeClosestPoint(double x, double y, double z, ObjFeatures feats) {
            Transform inverseXform;
            inverseXform = new Transform();

            var componentXform = MathTools.GetRhinoXform(feats.m_cmp_xform);
            // Local-to-world matrix: the component transform followed by the offset.
            var localToWorld = feats.m_offset * componentXform;

            // If the matrix is singular, the inverse stays the zero-initialised matrix; the return
            // value is not checked.
            localToWorld.TryGetInverse(out inverseXform);
            //transform from world space coords in local object space coords

            Point3d testPoint = inverseXform * new Point3d(x, y, z);

            var data = new SearchData(testPoint); //Global searchdata for call-back routine
            var sphere = new Sphere(testPoint, SelectionThreshold);

            double minDistance = 100000; //inf
            if (Tree.Search(sphere, SearchCallback, data)) {
                if (data.Indices.Count != 0) {
                    for (int i = 0; i < data.Indices.Count; ++i) {
                        // Distance uses the box centre brought back to world space, not the true
                        // closest point on the triangle.
                        Point3d boxCentre = objList[data.Indices[i]].bbox.Center;
                        boxCentre.Transform(localToWorld);

                        Point3d queryPoint = new Point3d(x, y, z);
                        double distance = (boxCentre - queryPoint).Length;

                        if (distance < minDistance) {
                            minDistance = distance;
                        }
                    }
                }
            }
            return minDistance;
        }

        /// <summary>
        /// Insert a triangle in the tree.
        /// Returns the triangle's index in objList / success if != -1
        /// </summary>
        /// <param name="vertex1">Vertex1 xyz in objcoords</param>
        /// <param name="vertex2">Vertex2 xyz in objcoords</param>
        /// <param name="vertex3">Vertex3 xyz in objcoords</param>
        public int RTreeInsertTris(Point3d vertex1, Point3d vertex2, Point3d vertex3) {
            var item = new ObjInfo(vertex1, vertex2, vertex3);
            // Add the bounding box to the RTree
            if (Tree.Insert(item.bbox, objList.Count)) {
                // Add the user data to the object list.
                objList.Add(item);
                return objList.Count - 1;
            }
            return -1;
        }

        #region Internal Classes

        /*
        * Individual ObjInfo class. Every triangle added to the RTree will have
        * a corresponding ObjInfo instance in the objList so we can easily look
        * them up during tests.
        */

        public class ObjInfo {
            /// <summary>
            /// Axis-aligned box around the three vertices; this is what the tree stores.
            /// </summary>
            public readonly BoundingBox bbox;
            public readonly Point3d xyz1;
            public readonly Point3d xyz2;
            public readonly Point3d xyz3;

            public ObjInfo(Point3d vertex1, Point3d vertex2, Point3d vertex3) {
                bbox = new BoundingBox(new Point3d[] {
                    vertex1,vertex2,vertex3
                });

                xyz1 = vertex1;
                xyz2 = vertex2;
                xyz3 = vertex3;
            }
        }

        private class SearchData {
            public SearchData(Point3d point) {
                Point = point;
                Indices = new List<int>();
            }

            public Point3d Point { get; private set; }

            public List<int> Indices { get; set; }
        }

        #endregion Internal Classes
    }
}
