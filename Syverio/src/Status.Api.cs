/*
 * Turns a user's status, read natively from the link, into handles: OutputStatus reads world and
 * hmd poses from its Status object and builds one ControllerStatus per controller record, each
 * with its own native object. The class l reads role, valid, buttons and pose from a Ctrl object.
 * Conv converts between the Xf array form and Transform.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SyverioCore;

namespace Syverio
{
	/// <summary>
	/// Handle base of ControllerStatus: one controller of a status read.
	/// </summary>
	public class l : IDisposable
	{
		public enum Role
		{
			Left = 0,
			Right = 1,
		}

		private unsafe dramenix.ControllerStatus_accessor* native;

		internal unsafe l(std.bq* native)
		{
			// Takes over the slot's pointer and nulls the slot, the same handoff MovableImpl does
			// for object state.
			var owner = (dramenix.ControllerStatus_accessor**) native;
			this.native = *owner;
			*owner = null;
			GC.KeepAlive(this);
		}

		private unsafe Ctrl data
		{
			get
			{
				return (Ctrl)Native.Get(native);
			}
		}

		/// <summary>
		/// A role value other than 0 or 1 casts to an unnamed Role value rather than failing.
		/// </summary>
		public Role role { get { return (Role)data.role; } }
		public bool valid { get { return data.valid; } }
		public ulong buttons { get { return data.buttons; } }
		public Transform transform { get { return Conv.ToTransform(data.pose); } }

		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				Native.Free(native);
				native = null;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	public partial class NativeWrapper
	{
		internal partial class MovableImpl
		{
			private unsafe void ui()
			{
				Native.Free(native);
				native = null;
			}
		}
	}

	/// <summary>
	/// A user's status: world and hmd poses and the two controllers.
	/// </summary>
	public class OutputStatus : NativeWrapper
	{
		private readonly List<ControllerStatus> controllers = new List<ControllerStatus>();

		internal unsafe OutputStatus(std.br* native) : base(native)
		{
			// Each Ctrl gets a fresh native object through its own slot, in the order of
			// data.ctrls, so list index i is controller record i.
			foreach (Ctrl c in data.ctrls)
			{
				std.bq slot;
				slot.p = Native.New(c);
				controllers.Add(new ControllerStatus(&slot));
			}
		}

		private unsafe Status data
		{
			get
			{
				return (Status)Native.Get(native);
			}
		}

		public Transform world { get { return Conv.ToTransform(data.world); } }
		public Transform hmd { get { return Conv.ToTransform(data.hmd); } }
		public IList<ControllerStatus> controllerstatus { get { return controllers; } }

		/// <summary>
		/// Controllers are disposed before the base releases the status object.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (var c in controllers)
				{
					c.Dispose();
				}
			}
			base.Dispose(disposing);
		}
	}

	internal static class Conv
	{
		/// <summary>
		/// Reads indices 0 to 2 of t, r and s; shorter arrays throw IndexOutOfRangeException.
		/// </summary>
		internal static Transform ToTransform(Xf x)
		{
			return new Transform
			{
				translation = new Vector3 { x = x.t[0], y = x.t[1], z = x.t[2] },
				rotation = new Vector3 { x = x.r[0], y = x.r[1], z = x.r[2] },
				scale = new Vector3 { x = x.s[0], y = x.s[1], z = x.s[2] }
			};
		}

		internal static Xf ToXf(Transform t)
		{
			if (t == null)
			{
				return null;
			}
			// Missing parts default to zero translation and rotation and unit scale: a Transform
			// with only translation (1,2,3) becomes t=[1,2,3], r=[0,0,0], s=[1,1,1].
			Vector3 tr = t.translation ?? new Vector3(), r = t.rotation ?? new Vector3(), s = t.scale ?? new Vector3 { x = 1, y = 1, z = 1 };
			return new Xf { t = new[] { tr.x, tr.y, tr.z }, r = new[] { r.x, r.y, r.z }, s = new[] { s.x, s.y, s.z } };
		}
	}
}
