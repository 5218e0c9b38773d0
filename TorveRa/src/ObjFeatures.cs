/*
 * Links one viewer object id, and optionally a selection object id, to a SolidWorks component, its
 * bounding box, an offset transform and a triangle search tree. The world box is m_bbox
 * transformed by m_offset * component transform. The bbox constructors compute it once, and Update
 * recomputes it from the component's current Transform2. TransformHasChanged compares the stored
 * component transform with the current one, so a caller can run Update only when it returns true.
 * The to_* flags carry no logic here.
 */
using System;


namespace TorveRa
{
	public class ObjFeatures
	{
		public int Id_in_tree;
		public Syverio.ID m_rmvObj = new Syverio.ID();
		public Syverio.ID m_selectionObj = new Syverio.ID();
		public SolidWorks.Interop.sldworks.IComponent2 m_component = null;
		public SolidWorks.Interop.sldworks.MathTransform m_cmp_xform = null;
		public Rhino.Geometry.Transform m_offset = Rhino.Geometry.Transform.Identity;
		
		/// <summary>
		/// Set only by the two constructors that take a bbox; the other constructors leave it at
		/// the default BoundingBox.
		/// </summary>
		public readonly Rhino.Geometry.BoundingBox m_bbox; // it is not transformed
		public Rhino.Geometry.BoundingBox m_transformed_bbox;

		public bool to_offset = false;
		public bool to_select = false;
		public bool to_deselect = false;
		public bool to_collide = false;
		public bool to_decollide = false;
		public bool to_reset_offset = false;

		public float transparency;
		/// <summary>
		/// Replaced by the passed tree in the bbox constructors.
		/// </summary>
		public TorveRa.Math.SpatialSearchTri TriangleTree = new TorveRa.Math.SpatialSearchTri();
		public ObjFeatures() { }
		public ObjFeatures(Syverio.ID rmvObj)
		{
			m_rmvObj = rmvObj;
		}
		public ObjFeatures(Syverio.ID rmvObj, SolidWorks.Interop.sldworks.IComponent2 cmp)
		{
			m_rmvObj = rmvObj;
			m_component = cmp;
			if (cmp != null)
			{
				m_cmp_xform = cmp.Transform2;
			}

			// In this constructor m_bbox is still the default box, and no transform is applied to
			// the copy.
			m_transformed_bbox = m_bbox;
		}

		public ObjFeatures(Syverio.ID rmvObj,
							Syverio.ID selectionObj,
									   SolidWorks.Interop.sldworks.IComponent2 cmp,
									   Rhino.Geometry.BoundingBox bbox,
									   TorveRa.Math.SpatialSearchTri tree
		) {
			m_rmvObj = rmvObj;
			m_selectionObj = selectionObj;
			m_component = cmp;

			m_bbox = bbox;
			m_transformed_bbox = m_bbox;
			if (cmp != null)
			{
				m_cmp_xform = cmp.Transform2;
			}

			Rhino.Geometry.Transform cmpXform = Rhino.Geometry.Transform.Identity;
			
			if (m_cmp_xform != null)
				cmpXform = TorveRa.MathTools.GetRhinoXform(m_cmp_xform);

			// With Rhino transforms the right factor applies first, so the component transform is
			// applied before the offset.
			Rhino.Geometry.Transform total = m_offset * cmpXform;
			// BoundingBox is a struct, so this changes only m_transformed_bbox and leaves m_bbox
			// untouched.
			m_transformed_bbox.Transform( total );
			TriangleTree = tree;
		}

		public ObjFeatures( Syverio.ID rmvObj,
									   SolidWorks.Interop.sldworks.IComponent2 cmp,
									   Rhino.Geometry.BoundingBox bbox,
									   Rhino.Geometry.Transform offset,
									   TorveRa.Math.SpatialSearchTri tree
									   )
		{
			m_rmvObj = rmvObj;
			m_component = cmp;

			m_bbox = bbox;
			m_offset = offset;
			m_transformed_bbox = m_bbox;
			if (cmp != null)
			{
				m_cmp_xform = cmp.Transform2;
			}

			Rhino.Geometry.Transform cmpXform = Rhino.Geometry.Transform.Identity;

			if (m_cmp_xform != null)
				cmpXform = TorveRa.MathTools.GetRhinoXform(m_cmp_xform);

			Rhino.Geometry.Transform total = m_offset * cmpXform;
			m_transformed_bbox.Transform(total);
			TriangleTree = tree;
		}

		public bool TransformHasChanged()
		{
			// we check that the local transform isn't changed 
			// .. if it is, the bounding box will need to be updated 

			Rhino.Geometry.Transform oldXform = MathTools.GetRhinoXform( m_cmp_xform );
			// Needs both m_component and m_cmp_xform to be non-null. The derived Rhino transforms
			// are compared by value, not the component objects.
			Rhino.Geometry.Transform newXform = MathTools.GetRhinoXform(m_component.Transform2 );
			return (oldXform != newXform);
		}

		public void Update() {
			if (m_component != null)
			{
				m_cmp_xform = m_component.Transform2;
			}

			Rhino.Geometry.Transform cmpXform = Rhino.Geometry.Transform.Identity;

			if (m_cmp_xform != null)
				cmpXform = TorveRa.MathTools.GetRhinoXform(m_cmp_xform);

			Rhino.Geometry.Transform total = m_offset * cmpXform;
			// Resetting to the untransformed box first keeps repeated Update calls from
			// compounding the transform.
			m_transformed_bbox = m_bbox;
			m_transformed_bbox.Transform(total);

		}
	}
}
