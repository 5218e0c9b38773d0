/*
 * Keeps a native MaterialTable_accessor pointer behind a disposable handle. Construction moves the
 * pointer out of the given slot into a MovableImpl. The protected native property exposes that
 * pointer. Disposal forwards once to MovableImpl and then drops the reference.
 */
namespace Syverio
{
	public partial class MaterialTableHandle : global::System.IDisposable
	{
		internal MovableImpl movable;
		internal unsafe MaterialTableHandle(std.bz* native)
		{
			movable = new MovableImpl(native);
			global::System.GC.KeepAlive(this);
		}
		private void DisposeImpl()
		{
			// Clearing movable after disposing it means a repeated Dispose finds null and skips
			// the call.
			var __movable_value = movable;
			if (__movable_value != null)
			{
				__movable_value.Dispose();
			}
			movable = null;
		}
		protected unsafe dramenix.MaterialTable_accessor* native
		{
			get
			{
				return movable.get_native();
			}
		}
		protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			// A call with disposing false releases nothing; only the true path reaches
			// DisposeImpl.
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
			private unsafe dramenix.MaterialTable_accessor* native;
			internal unsafe MovableImpl(std.bz* native)
			{
				// Reading the pointer out of the slot and writing null back leaves this object as
				// the sole holder.
				var owner = (dramenix.MaterialTable_accessor**) native;
				this.native = *owner;
				*owner = null;
				global::System.GC.KeepAlive(this);
			}
			internal unsafe dramenix.MaterialTable_accessor* get_native()
			{
				return native;
			}
			[global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
			protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
			{
				ub();
			}

			public void Dispose()
			{
				Dispose(true);
				global::System.GC.SuppressFinalize(this);
			}
		}
	}

	public class MaterialTable : MaterialTableHandle
	{
		public MaterialTable() { }
	}
}
