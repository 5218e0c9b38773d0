/*
 * Puts a native TextData_accessor pointer under a disposable managed handle. The pointer moves
 * from the caller's slot into a MovableImpl. The native property reads it, and Dispose forwards
 * release to the MovableImpl once before dropping it.
 */
namespace Syverio
{
	public partial class TextDataHandle : global::System.IDisposable
	{
		internal MovableImpl movable;
		internal unsafe TextDataHandle(std.bw* native)
		{
			movable = new MovableImpl(native);
			global::System.GC.KeepAlive(this);
		}
		private void DisposeImpl()
		{
			// The null test on a local copy means only the first Dispose reaches MovableImpl,
			// since movable is then cleared.
			var __movable_value = movable;
			if (__movable_value != null)
			{
				__movable_value.Dispose();
			}
			movable = null;
		}
		protected unsafe dramenix.TextData_accessor* native
		{
			get
			{
				// After disposal, movable is null, so this access fails with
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
			private unsafe dramenix.TextData_accessor* native;
			internal unsafe MovableImpl(std.bw* native)
			{
				// Moving the pointer out and nulling the slot transfers ownership, so only this
				// object releases it.
				var owner = (dramenix.TextData_accessor**) native;
				this.native = *owner;
				*owner = null;
				global::System.GC.KeepAlive(this);
			}
			internal unsafe dramenix.TextData_accessor* get_native()
			{
				return native;
			}
			[global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
			protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
			{
				tz();
			}

			public void Dispose()
			{
				Dispose(true);
				global::System.GC.SuppressFinalize(this);
			}
		}
	}

	// Text data storage.
	public class TextData : TextDataHandle
	{
		public TextData() { }
	}
}
