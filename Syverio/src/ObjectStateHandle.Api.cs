/*
 * Wraps an object's state as a native Bag of named fields. A handle is made either from an
 * existing slot, taking over its pointer, or with a fresh empty Bag registered through Native.New.
 * MovableImpl owns the pointer: its constructor moves it out of the slot and its Dispose frees it,
 * while the handle's Dispose drops the MovableImpl. Each property reads or writes one Bag entry,
 * fetched through Native.Get on every access.
 */
using SyverioCore;

namespace Syverio
{
	/// <summary>
	/// State of a viewer object. It carries only the fields set on it: a create takes them as the
	/// object's state, an update changes only those fields.
	/// </summary>
	public partial class ObjectStateHandle : global::System.IDisposable
	{
		internal MovableImpl movable;
		internal unsafe ObjectStateHandle(std.ObjectStateSlot* native)
		{
			movable = new MovableImpl(native);
			// Keeps the handle reachable until the MovableImpl has taken the pointer.
			global::System.GC.KeepAlive(this);
		}
		protected unsafe ObjectStateHandle()
		{
			std.ObjectStateSlot slot;
			// No field is preset, so only the properties later assigned end up in the Bag.
			slot.p = Native.New(new Bag());
			movable = new MovableImpl(&slot);
		}
		/// <summary>
		/// Disposes at most once: movable is nulled afterwards, so a second call finds null and
		/// does nothing.
		/// </summary>
		private void DisposeImpl()
		{
			var __movable_value = movable;
			if (__movable_value != null)
			{
				__movable_value.Dispose();
			}
			movable = null;
		}
		/// <summary>
		/// Valid only before Dispose; afterwards movable is null and reading this throws
		/// NullReferenceException.
		/// </summary>
		protected unsafe dramenix.ObjectState_accessor* native
		{
			get
			{
				return movable.get_native();
			}
		}
		internal unsafe Bag bag
		{
			get
			{
				return (Bag)Native.Get(native);
			}
		}
		/// <summary>
		/// With disposing false nothing is released.
		/// </summary>
		protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				DisposeImpl();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			global::System.GC.SuppressFinalize(this);
		}

		public ObjectStateMovable Move()
		{
			return new ObjectStateMovable((ObjectState)this);
		}

		/// <summary>
		/// Each read and write goes through bag, so it reaches the native object every time.
		/// </summary>
		public ID ref_id { get { return bag.Get<ID>("ref_id"); } set { bag["ref_id"] = value; } }
		public ID group_id { get { return bag.Get<ID>("group_id"); } set { bag["group_id"] = value; } }
		public TransformRefSys refsys { get { return bag.Get<TransformRefSys>("refsys"); } set { bag["refsys"] = value; } }
		public Transform transform { get { return bag.Get<Transform>("transform"); } set { bag["transform"] = value; } }
		public bool visible { get { return bag.Get<bool>("visible"); } set { bag["visible"] = value; } }
		public bool wire_visible { get { return bag.Get<bool>("wire_visible"); } set { bag["wire_visible"] = value; } }
		public bool shaded { get { return bag.Get<bool>("shaded"); } set { bag["shaded"] = value; } }
		public bool overlay { get { return bag.Get<bool>("overlay"); } set { bag["overlay"] = value; } }
		public bool dynamic { get { return bag.Get<bool>("dynamic"); } set { bag["dynamic"] = value; } }
		public bool forceDestroy { get { return bag.Get<bool>("forceDestroy"); } set { bag["forceDestroy"] = value; } }
		public string name { get { return bag.Get<string>("name"); } set { bag["name"] = value; } }
		public string texture { get { return bag.Get<string>("texture"); } set { bag["texture"] = value; } }
		public string material_name { get { return bag.Get<string>("material_name"); } set { bag["material_name"] = value; } }
		public string debugInfo { get { return bag.Get<string>("debugInfo"); } set { bag["debugInfo"] = value; } }
		public float size { get { return bag.Get<float>("size"); } set { bag["size"] = value; } }
		public byte family { get { return bag.Get<byte>("family"); } set { bag["family"] = value; } }
		public VisibilityType visibility_by_users { get { return bag.Get<VisibilityType>("visibility_by_users"); } set { bag["visibility_by_users"] = value; } }
		public Color color { get { return bag.Get<Color>("color"); } set { bag["color"] = value; } }
		public Color wire_color { get { return bag.Get<Color>("wire_color"); } set { bag["wire_color"] = value; } }

		internal partial class MovableImpl : global::System.IDisposable
		{
			private unsafe dramenix.ObjectState_accessor* native;
			internal unsafe MovableImpl(std.ObjectStateSlot* native)
			{
				// The slot is read as a pointer to the accessor pointer; copying it out and then
				// nulling the slot leaves this object as the only owner.
				var owner = (dramenix.ObjectState_accessor**) native;
				this.native = *owner;
				*owner = null;
				global::System.GC.KeepAlive(this);
			}
			internal unsafe dramenix.ObjectState_accessor* get_native()
			{
				return native;
			}
			/// <summary>
			/// Frees the pointer whatever the value of disposing, then nulls it.
			/// </summary>
			protected virtual unsafe void Dispose([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
			{
				Native.Free(native);
				native = null;
			}

			public void Dispose()
			{
				Dispose(true);
				global::System.GC.SuppressFinalize(this);
			}
		}
	}
}
