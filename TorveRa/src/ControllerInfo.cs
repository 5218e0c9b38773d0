/*
 * Tracks one controller's button and pose state from frame to frame, and shows a small sphere
 * cursor for it that turns blue on trigger press and white on release. Update decodes the button
 * bitmask and stores the transforms the caller passes in. It also sets the click and release flags
 * by comparing each button with its state at the previous valid update. UpdateCursor reads those
 * flags, so it belongs after Update in the same frame. CreateCursor must run first so that
 * ctrlCursor holds the sphere's id.
 */
using Rhino.Geometry;



namespace TorveRa
{
	public class ControllerInfo
	{
		/// <summary>
		/// UserID of the controller
		/// </summary>
		public int UserID { get; private set; }

		public Syverio.TransformRefSysType ctrlRefSys { get; private set; } = Syverio.TransformRefSysType.TRANSFORM_REFSYS_WORLD;

		public bool trigger_pressed { get; private set; } = false;
		public bool side_pressed { get; private set; } = false;
		public bool pad_pressed { get; private set; } = false;
		public bool menu_pressed { get; private set; } = false;

		/// <summary>
		/// The click and released flags are true only for the one valid Update in which the button
		/// changed state; the next valid Update recomputes them.
		/// </summary>
		public bool trigger_click { get; private set; } = false;
		public bool side_click { get; private set; } = false;
		public bool pad_click { get; private set; } = false;
		public bool menu_click { get; private set; } = false;
		public bool trigger_released { get; private set; } = false;
		public bool side_released { get; private set; } = false;
		public bool pad_released { get; private set; } = false;
		public bool menu_released { get; private set; } = false;

		public Point3d Position { get; private set; }
		public Point3d WorldPosition { get; private set; }
		public Vector3d Rotation { get; private set; }
		public Transform RotationXform { get; private set; }
		public Transform Xform { get; private set; }
		public Transform CadXform { get; private set; }

		public Syverio.ID ctrlCursor { get; private set; }

		public ControllerInfo(int userid)
		{
			UserID = userid;
		}

		public void CreateCursor(Syverio.TransformRefSysType refsys ) {

			// Passing false gives a static-group object; the constructor has already generated the
			// ref_id that is read back as ctrlCursor below.
			TorveRa.ObjAttributes cursorAttributes = new TorveRa.ObjAttributes(false );
			cursorAttributes.family = SyverioApp.FAMILY_SYVERIO;
			// Tying the cursor to this user's index under the given reference system lets the
			// viewer place the sphere relative to that user rather than in plain world
			// coordinates.
			cursorAttributes.refsys = new Syverio.TransformRefSys
			{
				type =  refsys,
				user_idx = (uint)this.UserID
			};

			// A tiny sphere at the origin; its placement comes from the reference system in the
			// attributes, not from this centre.
			ExtendedViewer.CreateSphere( new Sphere( new Point3d( 0,0,0 ), 0.001 ), cursorAttributes );

			// Remember ids of controllers
			ctrlCursor = cursorAttributes.ref_id;

		}

		public void Update( Syverio.TransformRefSysType refsys, Syverio.ControllerStatus controllerStatus, Transform rotXform, Transform xform, Transform cadxform ) {	

			// On an invalid status every property, including the click and release flags, keeps
			// the value from the last valid update.
			if (!controllerStatus.valid)
			{
				return;
			}
			// The previous pressed states must be captured before they are overwritten, because
			// edge detection compares old with new.
			bool old_menu = menu_pressed;
			bool old_side = side_pressed;
			bool old_pad = pad_pressed;
			bool old_trigger = trigger_pressed;
			// calculate button states
			menu_pressed    = ((0x02 & controllerStatus.buttons) != 0);
			side_pressed    = ((0x04 & controllerStatus.buttons) != 0);
			// Pad and trigger live in bits 32 and 33, above the low word that holds menu and side.
			pad_pressed     = ((0x100000000 & controllerStatus.buttons) != 0);
			trigger_pressed = ((0x200000000 & controllerStatus.buttons) != 0);

		
			Position = new Point3d(controllerStatus.transform.translation.x, controllerStatus.transform.translation.y, controllerStatus.transform.translation.z);
			Rotation = new Vector3d(controllerStatus.transform.rotation.x, controllerStatus.transform.rotation.y, controllerStatus.transform.rotation.z);
			RotationXform = rotXform;
			Xform = xform;
			CadXform = cadxform;
			// WorldPosition is taken from the translation column of the CAD transform, not from
			// the raw Position of the status.
			WorldPosition = new Point3d(cadxform.M03, cadxform.M13, cadxform.M23);

			// Example: old_menu true and menu_pressed false gives menu_released true and
			// menu_click false; if both are true, both flags are false.
			menu_released = (old_menu && !menu_pressed);
			menu_click = (menu_pressed && !old_menu);

			pad_released = (old_pad && !pad_pressed);
			pad_click = (pad_pressed && !old_pad);

			trigger_released = (old_trigger && !trigger_pressed);
			trigger_click = (trigger_pressed && !old_trigger);

			side_released = (old_side && !side_pressed);
			side_click = (side_pressed && !old_side);
	
		}
		internal void UpdateCursor()
		{
			// Only the two edges change the color, so the cursor stays blue for as long as the
			// trigger is held.
			if (trigger_click)
			{
				ExtendedViewer.UpdateObject(new Syverio.ObjectState
				{
					ref_id = ctrlCursor,
					color = new Syverio.Color
					{
					r = 0,
						g = 0,
						b = 1,
						a = 1
					}
				});
			}
			if (trigger_released)
			{
				ExtendedViewer.UpdateObject(new Syverio.ObjectState
				{
					ref_id = ctrlCursor,
					color = new Syverio.Color
					{
                       r = 1,
					   g = 1,
					   b = 1,
					   a = 1
					}
				});

			}
		}
	}
}
