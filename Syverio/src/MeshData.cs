/*
 * Holds a native MeshData_accessor pointer in a managed handle that can be disposed. The pointer
 * passes from a caller's slot into a MovableImpl at construction. The native property reads it
 * until Dispose forwards release to the MovableImpl and clears the field.
 */
namespace Syverio
{
	public partial class MeshDataHandle : global::System.IDisposable
	{
		internal MovableImpl movable;
		internal unsafe MeshDataHandle(std.bu* native)
		{
			movable = new MovableImpl(native);
			global::System.GC.KeepAlive(this);
		}
		private void DisposeImpl()
		{
			// Dispose works through a local copy and a null test. The first call disposes and
			// nulls movable, and later calls do nothing.
			var __movable_value = movable;
			if (__movable_value != null)
			{
				__movable_value.Dispose();
			}
			movable = null;
		}
		protected unsafe dramenix.MeshData_accessor* native
		{
			get
			{
				// Valid only before Dispose; afterwards movable is null and this getter throws.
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
			private unsafe dramenix.MeshData_accessor* native;
			internal unsafe MovableImpl(std.bu* native)
			{
				// Ownership moves by taking the pointer from the slot and nulling it there, so it
				// is not released twice.
				var owner = (dramenix.MeshData_accessor**) native;
				this.native = *owner;
				*owner = null;
				global::System.GC.KeepAlive(this);
			}
			internal unsafe dramenix.MeshData_accessor* get_native()
			{
				return native;
			}
			[global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
			protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
			{
				tn();
			}

			public void Dispose()
			{
				Dispose(true);
				global::System.GC.SuppressFinalize(this);
			}
		}
	}

	// Mesh data storage.
	public class MeshData : MeshDataHandle
	{
		public MeshData() { }
	}
}
