/*
 * Wraps a native Material_accessor pointer in a disposable managed handle. The internal
 * constructor moves the pointer into a MovableImpl, the native property reads it back, and Dispose
 * hands release to that MovableImpl once.
 */
namespace Syverio
{
	public partial class MaterialHandle : global::System.IDisposable
	{
		internal MovableImpl movable;
		internal unsafe MaterialHandle(std.bx* native)
		{
			movable = new MovableImpl(native);
			global::System.GC.KeepAlive(this);
		}
		private void DisposeImpl()
		{
			// The local copy and null check turn a second Dispose into a no-op, because movable is
			// cleared after the first one.
			var __movable_value = movable;
			if (__movable_value != null)
			{
				__movable_value.Dispose();
			}
			movable = null;
		}
		protected unsafe dramenix.Material_accessor* native
		{
			get
			{
				// After Dispose, movable is null, so reading native then throws
				// NullReferenceException.
				return movable.get_native();
			}
		}
		protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				DisposeImpl();
			}
		}

		public void Dispose()
		{
			// Dispose of the unmanaged resources.
			Dispose(true);
			// This object will be cleaned up by the Dispose method.
			global::System.GC.SuppressFinalize(this);
		}

		internal partial class MovableImpl : global::System.IDisposable
		{
			private unsafe dramenix.Material_accessor* native;
			internal unsafe MovableImpl(std.bx* native)
			{
				// The argument is treated as a slot that holds the pointer. Taking the pointer and
				// nulling the slot moves ownership here, so the slot's owner cannot release it as
				// well.
				var owner = (dramenix.Material_accessor**) native;
				this.native = *owner;
				*owner = null;
				global::System.GC.KeepAlive(this);
			}
			internal unsafe dramenix.Material_accessor* get_native()
			{
				return native;
			}
			[global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
			protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
			{
				tw();
			}

			public void Dispose()
			{
				Dispose(true);
				global::System.GC.SuppressFinalize(this);
			}
		}
	}

	// Material storage.
	public class Material : MaterialHandle
	{
		public Material() { }
	}
}
