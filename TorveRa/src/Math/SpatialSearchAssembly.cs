using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace TorveRa.Math {
    /// <summary>
    /// Spatial search class used to find the components whose bounding
    /// boxes lie near a point. This class uses a Rhino.Geometry.RTree
    /// as its underlying spatial search data structure.
    /// </summary>
    public class SpatialSearchAssembly {
        private int next_id;

        /// <summary>
        /// World-space search radius, ten times tighter than the triangle search.
        /// </summary>
        private static double SelectionThreshold = 0.01;

        public RTree Tree = new RTree();

        /// <summary>
        /// Callback routine that is called during spatial searches. If the
        /// RTreeEventArgs.Tag property contains a SearchData instance,
        /// this routine will add the id of the returned entry to the
        /// SearchData.Indices property.
        /// </summary>
        /// <param name="sender">not used.</param>
        /// <param name="e">
        /// e.Tag must contain an instance of type SearchData, otherwise
        /// the routine exits without doing anything.
        /// </param>
        private static void search_component_callback(object sender, RTreeEventArgs e) {
            var data = e.Tag as SearchData;
            if (data == null) {
                return;
            }
            e.SearchSphere = new Sphere(data.Point, SelectionThreshold);

            data.Indices.Add(e.Id);
        }

        public List<int> GetClosestComponent(double x, double y, double z) {
            Point3d point = new Point3d(x, y, z);
            var data = new SearchData(point); //Global searchdata for call-back routine
            var sphere = new Sphere(point, SelectionThreshold);

            // Returns null when the search fails, and can return an empty list when nothing lies
            // within range.
            if (Tree.Search(sphere, search_component_callback, data)) {
                return data.Indices;
            }

            return null;
        }

        /// <summary>
        /// Insert the object's transformed bounding box in the tree.
        /// Returns the id the entry was stored under.
        /// </summary>
        /// <param name="feats">object whose bounding box is added</param>
        public int InsertEntry(ObjFeatures feats) {
            // Ids start at 1 and only grow; the caller must store the returned id for RemoveEntry.
            Tree.Insert(feats.m_transformed_bbox, ++next_id); // Add the bounding box to the RTree

            return next_id;
        }

        /// <summary>
        /// Removal needs the same box that was inserted; if m_transformed_bbox changed since then,
        /// the entry is not found.
        /// </summary>
        public bool RemoveEntry(ObjFeatures feats) {
            return Tree.Remove(feats.m_transformed_bbox, feats.Id_in_tree);
        }

        #region Internal Classes

        private class SearchData {
            public SearchData(Point3d point) {
                Point = point;
                Indices = new List<int>();
                Distance = 0.0;
            }

            public Point3d Point { get; private set; }

            public List<int> Indices { get; set; }

            public double Distance { get; set; }
        }

        #endregion Internal Classes
    }
}
