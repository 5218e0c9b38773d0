/*
 * Holds the display attributes of one viewer object as mutable public fields and turns them into a
 * Syverio.ObjectState on demand. Both constructors set every field except texture. The dyn flag
 * picks the dynamic or static group and is passed to id generation. The component constructor also
 * takes its name and placement from a SolidWorks component. Callers may change fields after
 * construction; getObjectState and getObjectStateNoTexture read the current values when they are
 * called.
 */
using System;

namespace TorveRa
{
	public class ObjAttributes
	{
		public Syverio.TransformRefSys refsys;
		public Syverio.Transform transform;
		/// <summary>
		/// This is the id that the create methods of ExtendedViewer return on success, and it is
		/// read back as the object's handle.
		/// </summary>
		public Syverio.ID ref_id;
		public Syverio.ID group_id;
		public bool visible;
		public bool wire_visible;
		public bool shaded;
		public bool overlay;

		public string name;
		public string texture;

		public bool dynamic;
		public float size;
		public bool forceDestroy;

		public string material_name;
		/// <summary>
		/// Defaults to FAMILY_CAD; the controller cursor overwrites it with FAMILY_SYVERIO.
		/// </summary>
		public byte family;
		public string debugInfo;
		public Syverio.VisibilityType visibility_by_users;
		public Syverio.Color wire_color;
		public Syverio.Color color;

		/// <summary>
		/// Contructor
		/// </summary>

		public ObjAttributes(Boolean dyn) {
			// White by default; the component constructor uses green instead.
			color = new Syverio.Color { r = 1, g = 1, b = 1, a = 1 };
			debugInfo = "test";
			dynamic = dyn;
			family = SyverioApp.FAMILY_CAD;
			forceDestroy = true;
			if (dyn)
			{
				group_id = Globals.MDSDK_DYNAMIC_GROUP;
			}
			else
			{
				group_id = Globals.MDSDK_STATIC_GROUP;
			}
			material_name = "test";
			name = "name";
			overlay = false;
			refsys = new Syverio.TransformRefSys
			{
				type = Syverio.TransformRefSysType.TRANSFORM_REFSYS_WORLD,
				user_idx = 0
			};
			
			// Each new instance gets a newly generated id, so one instance used for two create
			// calls hands the same id to both objects.
			ref_id = DRAMENIX_Application.generate_id(dyn, "");
			shaded = true;
			size = 10;
			transform = new Syverio.Transform{
				rotation = new Syverio.Vector3 { x = 0, y = 0, z = 0 },
				scale = new Syverio.Vector3 { x = 1, y = 1, z = 1 },
				translation = new Syverio.Vector3 { x = 0, y = 0, z = 0 }
			};
			visibility_by_users = Syverio.VisibilityType.VISIBILITY_NOT_INITIALIZED;
			visible = true;
			wire_color = new Syverio.Color {r = 1, g = 0.5f, b = 0.9f, a = 1};
			wire_visible = false;

		}

		/// <summary>
		/// Placement comes from the component's Transform2, with identity as the fallback when
		/// GetDramenixXform returns null.
		/// </summary>
		public ObjAttributes(SolidWorks.Interop.sldworks.IComponent2 swComponent, Boolean dyn = false) {
			// The placement is read from swComponent.Transform2, so swComponent must not be null.
			Syverio.Transform initialTransform=TorveRa.Math.Helper.GetDramenixXform(swComponent.Transform2);
			if (initialTransform == null)
			{
				// Identity transform: no rotation, unit scale and no translation.
				initialTransform = new Syverio.Transform{
				rotation = new Syverio.Vector3 { x = 0, y = 0, z = 0 },
				scale = new Syverio.Vector3 { x = 1, y = 1, z = 1 },
				translation = new Syverio.Vector3 { x = 0, y = 0, z = 0 }
			};
			}
			color = new Syverio.Color { r = 0.1f, g = 1f, b = 0.1f, a = 1 };
			debugInfo = "test";
			dynamic = dyn;
			family = SyverioApp.FAMILY_CAD;
			forceDestroy = true;
			if (dyn)
			{
				group_id = Globals.MDSDK_DYNAMIC_GROUP;
			}
			else
			{
				group_id = Globals.MDSDK_STATIC_GROUP;
			}
			material_name = "test";
			// The object name is taken from the component rather than the fixed default.
			this.name = swComponent.Name2;
			overlay = false;
			refsys = new Syverio.TransformRefSys
			{
				type = Syverio.TransformRefSysType.TRANSFORM_REFSYS_WORLD,
				user_idx = 0
			};
			
			ref_id = DRAMENIX_Application.generate_id(dyn, "");
			shaded = true;
			size = 10;
			transform = initialTransform;
			visibility_by_users = Syverio.VisibilityType.VISIBILITY_NOT_INITIALIZED;
			visible = true;
			wire_color = new Syverio.Color {r = 1, g = 0.5f, b = 0.9f, a = 1};
			wire_visible = false;

		}

		public Syverio.ObjectState getObjectState() {
			var state = new Syverio.ObjectState
			{
				refsys = refsys,
				transform = transform,
				ref_id = ref_id,
				group_id = group_id,
				visible = visible,
				wire_visible = wire_visible,
				shaded = shaded,
				overlay = overlay,
				name = name,
				dynamic = dynamic,
				size = size,
				forceDestroy = forceDestroy,
				material_name = material_name,
				family = family,
				debugInfo = debugInfo,
				visibility_by_users = visibility_by_users,
				wire_color = wire_color,
				color = color
			};

			// texture is copied only when it is set; otherwise the state keeps its own default
			// value for texture.
			if (texture != null)
			{
				state.texture = texture;
			}

			return state;
		}


		/// <summary>
		/// Copies the same fields as getObjectState but never sets texture; CreateText uses this
		/// form.
		/// </summary>
		public Syverio.ObjectState getObjectStateNoTexture()
		{
			return new Syverio.ObjectState
			{
				refsys = refsys,
				transform = transform,
				ref_id = ref_id,
				group_id = group_id,
				visible = visible,
				wire_visible = wire_visible,
				shaded = shaded,
				overlay = overlay,
				name = name,
				dynamic = dynamic,
				size = size,
				forceDestroy = forceDestroy,
				material_name = material_name,
				family = family,
				debugInfo = debugInfo,
				visibility_by_users = visibility_by_users,
				wire_color = wire_color,
				color = color
			};
		}


	}
}
