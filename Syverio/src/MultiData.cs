/*
 * Gives a native MultiData_accessor pointer a disposable managed owner. The internal constructor
 * takes the pointer out of a slot into a MovableImpl, and the native property returns it.
 * Dispose(true) disposes that MovableImpl once and sets the field to null.
 */
namespace Syverio
{
	public partial class MultiDataHandle : global::System.IDisposable
	{
		internal MovableImpl movable;
		internal unsafe MultiDataHandle(std.bv* native)
		{
			movable = new MovableImpl(native);
			global::System.GC.KeepAlive(this);
		}
		private void DisposeImpl()
		{
			// Because movable is nulled after the first call, later Dispose calls see null and
			// skip disposal.
			var __movable_value = movable;
			if (__movable_value != null)
			{
				__movable_value.Dispose();
			}
			movable = null;
		}
		protected unsafe dramenix.MultiData_accessor* native
		{
			get
			{
				// Throws NullReferenceException once the handle has been disposed.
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
			private unsafe dramenix.MultiData_accessor* native;
			internal unsafe MovableImpl(std.bv* native)
			{
				// After this, the slot holds null and this MovableImpl holds the only copy of the
				// pointer.
				var owner = (dramenix.MultiData_accessor**) native;
				this.native = *owner;
				*owner = null;
				global::System.GC.KeepAlive(this);
			}
			internal unsafe dramenix.MultiData_accessor* get_native()
			{
				return native;
			}
			[global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
			protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
			{
				tr();
			}

			public void Dispose()
			{
				Dispose(true);
				global::System.GC.SuppressFinalize(this);
			}
		}
	}

	public class MultiData : MultiDataHandle
	{
		public MultiData() { }
	}
}
