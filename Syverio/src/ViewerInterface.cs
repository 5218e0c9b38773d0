/*
 * Owns a native ViewerInterface pointer through a disposable handle. The pointer moves from a slot
 * into a MovableImpl at construction, and the native property exposes it. ViewerInterface builds
 * on the handle with a constructor that disposes the handle again if construction does not finish.
 */
namespace Syverio
{
	public partial class ViewerInterfaceHandle : global::System.IDisposable
	{
		internal MovableImpl movable;
		internal unsafe ViewerInterfaceHandle(std.ca* native)
		{
			movable = new MovableImpl(native);
			global::System.GC.KeepAlive(this);
		}
		private void DisposeImpl()
		{
			// Nulling movable after the first disposal makes any later Dispose call a no-op.
			var __movable_value = movable;
			if (__movable_value != null)
			{
				__movable_value.Dispose();
			}
			movable = null;
		}
		protected unsafe dramenix.ViewerInterface* native
		{
			get
			{
				// Reading this after Dispose throws, because movable is null by then.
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
			private unsafe dramenix.ViewerInterface* native;
			internal unsafe MovableImpl(std.ca* native)
			{
				// Taking the pointer and writing null back to the slot moves sole ownership into
				// this object.
				var owner = (dramenix.ViewerInterface**) native;
				this.native = *owner;
				*owner = null;
				global::System.GC.KeepAlive(this);
			}
			internal unsafe dramenix.ViewerInterface* get_native()
			{
				return native;
			}
			[global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
			protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
			{
				ue();
			}

			public void Dispose()
			{
				Dispose(true);
				global::System.GC.SuppressFinalize(this);
			}
		}
	}

	public class ViewerInterface : ViewerInterfaceHandle
	{
		internal unsafe ViewerInterface(std.ca* viewerInterface) : base(viewerInterface)
		{
			// constructed turns true only after the try body ends normally. If that body throws,
			// the finally block calls base.Dispose(true), which releases the pointer the base
			// constructor already took over, so it is not left behind.
			bool constructed = false;
			try
			{
				global::System.GC.KeepAlive(this);
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					base.Dispose(true);
				}
			}
		}
	}
}
