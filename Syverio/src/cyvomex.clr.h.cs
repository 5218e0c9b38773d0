using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Syverio
{   // ref class wrapper for struct
public class ControllerStatus : l
{
    internal unsafe ControllerStatus(std.bq* native)
        : base(native)
    {   // construct from native class
        // The flag is set only after the body runs. If anything throws first, the finally block
        // disposes the base, so the native object is not left held by a half-built wrapper.
        bool initialized = false;
        try
        {   // try
            GC.KeepAlive(this);
            initialized = true;
        }   // try

        finally
        {   // finally
            if (!initialized)
                base.Dispose(true);
        }   // finally
    }
}

}   // namespace Syverio

namespace Syverio
{   // public ref class - bridge
	public partial class NativeWrapper
		: IDisposable
	{	// public ref class - bridge
		internal partial class MovableImpl
			: IDisposable
		{	// class implementing Move
			internal unsafe MovableImpl(std.br* native)
			{	// take ownership of native pointer
				// The pointer stored at native is read and its slot is then zeroed. After this
				// only this object holds it, and the source can no longer release it.
				dramenix.OutputStatus_accessor* _Ptr = (dramenix.OutputStatus_accessor*)*(long*)native;
				*(long*)native = 0L;
				this.native = _Ptr;
				GC.KeepAlive(this);
			}

			internal unsafe dramenix.OutputStatus_accessor* get_native()
			{	// get native
				return (native);
			}

			[HandleProcessCorruptedStateExceptions]
			protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
				{	// do operations common to dispose and finalize
					ui();
				}

			public void Dispose()
			{	// destroy
				Dispose(true);
				GC.SuppressFinalize(this);
			}

		    private unsafe dramenix.OutputStatus_accessor* native;
		}	// class implementing Move

		internal MovableImpl movable;

		internal unsafe NativeWrapper(std.br* native)
			{	// construct from native pointer
			// The native pointer is owned by movable; this wrapper only reaches it through that
			// object.
			movable = new MovableImpl(native);
			GC.KeepAlive(this);
			}

		private void ReleaseMovable()
		{	// destroy
			MovableImpl _Ptr = movable;
			if (_Ptr != null)
				_Ptr.Dispose();
			// Clearing the field makes a second release a no-op.
			movable = null;
			}

		protected unsafe dramenix.OutputStatus_accessor* native
			{	// get native pointer
			get
				{	// get native pointer
				// After disposal movable is null, so reading native then throws.
				return (movable.get_native());
				}
			}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
			{	// do operations common to dispose and finalize
			// Release happens only on an explicit dispose.
			if (disposing)
				{
					ReleaseMovable();
				}
			}

		public void Dispose()
			{	// destroy
			Dispose(true);
			GC.SuppressFinalize(this);
			}
	}	// public ref class - bridge
}   // namespace Syverio
