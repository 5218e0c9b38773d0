/*
 * Keeps one shared registry of SolidWorks components, each wrapped in an ObjFeatures record keyed
 * by its Name2, and mirrors every entry in a spatial search tree so that a 3D point can be mapped
 * to a nearby component. Changes to an entry's geometry or offset follow one order: take it out of
 * the tree, change it, insert it again and store the new tree id in Id_in_tree, which GetCmpById
 * later matches. SelectByPos narrows the candidates with the assembly tree, then ranks them by
 * distance through each entry's own triangle tree.
 */
using SolidWorks.Interop.sldworks;
using System.Collections.Generic;
using System.Linq;
using Syverio;
using TorveRa.Math;
using Rhino.Geometry;
using Transform = Rhino.Geometry.Transform;
using Rhino;

namespace TorveRa
{
    public class ObjectDatabase
    {
        private static ObjectDatabase instance;
        /// <summary>
        /// Creates the instance eagerly, so the Instance getter only builds another after Reset has
        /// cleared it.
        /// </summary>
        static ObjectDatabase()
        {
            instance = new ObjectDatabase();
        }
        /// <summary>
        /// Holds one entry per Name2; the dictionary indexers used below throw KeyNotFoundException
        /// for an unknown name.
        /// </summary>
        public Dictionary<string, ObjFeatures> Database = new Dictionary<string, ObjFeatures>();

        // Spatial search tree for finding closest objects
        public SpatialSearchAssembly Searchtree = new SpatialSearchAssembly();

        // Bounding box for db
        public BoundingBox dbBbox = BoundingBox.Empty;

        private ObjectDatabase() { }

        public static ObjectDatabase Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ObjectDatabase();
                }
                return instance;
            }
        }

        /// <summary>
        /// Clears only the static reference, so the next Instance call builds an empty database
        /// while code still holding the old object keeps using that one.
        /// </summary>
        public void Reset()
        {
            instance = null;
        }

        #region Database methods

        public void Add(IComponent2 cmp, ID rmvObj, ID selectionObj, BoundingBox bbox, SpatialSearchTri tree)
        {
            ObjFeatures feats = new ObjFeatures(rmvObj, selectionObj, cmp, bbox, tree);

            // An earlier entry with the same Name2 leaves the tree as well as the dictionary.
            if (Database.ContainsKey(cmp.Name2))
                Remove(cmp.Name2);

            // add to spatial search
            feats.Id_in_tree = Searchtree.InsertEntry(feats);

            Database[cmp.Name2] = feats;
        }

        public void Remove(string cmpName)
        {
            //remove from spatial search
            Searchtree.RemoveEntry(Database[cmpName]);

            Database.Remove(cmpName);
        }

        /// <summary>
        /// The entry is reinserted after its own Update and gets a fresh tree id in place of the
        /// old one.
        /// </summary>
        public void Update(string cmpName)
        {
            ObjFeatures feats = Database[cmpName];
            feats.Update();
            Searchtree.RemoveEntry(feats);
            feats.Id_in_tree = Searchtree.InsertEntry(feats);
            Database[cmpName] = feats;
        }

        /// <summary>
        /// Clears the five pending-action flags without touching the offset or the tree.
        /// </summary>
        public void ResetStatus(string cmpName)
        {
            ObjFeatures feats = Database[cmpName];
            feats.to_select = false;
            feats.to_deselect = false;
            feats.to_collide = false;
            feats.to_offset = false;
            feats.to_decollide = false;
            Database[cmpName] = feats;
        }

        public ObjFeatures GetObjFeats(string cmpName)
        {
            return Database[cmpName];
        }

        /// <summary>
        /// Scans every entry comparing Id_in_tree, so the cost grows with the database; returns
        /// null when no entry carries that id.
        /// </summary>
        public ObjFeatures GetCmpById(int id)
        {
            foreach (KeyValuePair<string, ObjFeatures> entry in Instance.Database)
            {
                if (entry.Value.Id_in_tree == id)
                {
                    return entry.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Clears the contents in place, unlike Reset, so every reference to this instance sees the
        /// empty state.
        /// </summary>
        public void Empty()
        {
            Database.Clear();
            Searchtree = new SpatialSearchAssembly();
            dbBbox = BoundingBox.Empty;
        }

        public IComponent2 SelectByPos(Point3d position)
        {
            // An empty tree's search fails and gives null: no candidate.
            List<int> rtreeIDs = Searchtree.GetClosestComponent(position.X, position.Y, position.Z) ?? new List<int>();

            IComponent2 closestComp = null;
            // A candidate wins only if its distance is below this bound, so when every candidate
            // is at 10000 or more the method returns null.
            double distBest = 10000;

            // A lone candidate is returned without any distance check.
            if (rtreeIDs.Count == 1)
            {
                closestComp = Instance.GetCmpById(rtreeIDs[0]).m_component;
                return closestComp;
            }

            for (int i = 0; i < rtreeIDs.Count; i++)
            {
                ObjFeatures feats = Instance.GetCmpById(rtreeIDs[i]);
                if (feats != null)
                {
                    double distance = feats.TriangleTree.RTreeClosestPoint(position.X, position.Y, position.Z, feats);

                    // Example: distances 12.5 then 3.0 set distBest to 12.5, then to 3.0, and the
                    // second component is returned; a tie keeps the earlier one because the test
                    // is strict.
                    if (distance < distBest)
                    {
                        distBest = distance;
                        closestComp = Instance.GetCmpById(rtreeIDs[i]).m_component;
                    }
                }
            }
            return closestComp;
        }

        #endregion

        #region Offset methods

        public void OffsetComponent(string cmpName, Transform transform, bool replace = false)
        {
            ObjFeatures feats = Database[cmpName];
            //remove from spatial search
            Searchtree.RemoveEntry(feats);

            feats.to_offset = true;
            // Otherwise the new transform is multiplied on the left of the stored one, which in
            // Rhino's product applies it after the existing offset: a stored X shift of 5 and a
            // new X shift of 2 give 7.
            if (replace)
            {
                feats.m_offset = transform;
            }
            else
            {
                feats.m_offset = transform * feats.m_offset;
            }
            feats.Update();

            feats.Id_in_tree = Searchtree.InsertEntry(feats);
            Database[cmpName] = feats;
        }

        public void ResetAllOffset()
        {
            // ToList takes a snapshot, so writing entries back into Database inside the loop does
            // not change the collection being enumerated.
            foreach (KeyValuePair<string, ObjFeatures> entry in Instance.Database.ToList())
            {
                ObjFeatures feats = Database[entry.Key];
                // Entries already at identity are left alone and keep their tree ids.
                if (feats.m_offset != Transform.Identity)
                {
                    //remove from spatial search
                    Searchtree.RemoveEntry(feats);

                    feats.to_offset = true;
                    feats.m_offset = Transform.Identity;
                    feats.Update();
                    Database[entry.Key] = feats;

                    feats.Id_in_tree = Searchtree.InsertEntry(feats);
                }

            }

        }


        #endregion
    }
}
