// Stand-in for the Syverio SDK's native core: the native slots and objects that the decompiled
// wrappers in Syverio/ point at. Each native object is a small unmanaged struct holding an id
// into a managed table; the real state stays managed.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace std
{
	// Slots: each holds a pointer to a native object, moved out by the wrappers.
	public struct bq { public IntPtr p; }
	public struct br { public IntPtr p; }
	public struct bu { public IntPtr p; }
	public struct bv { public IntPtr p; }
	public struct bw { public IntPtr p; }
	public struct bx { public IntPtr p; }
	public struct bz { public IntPtr p; }
	public struct ca { public IntPtr p; }
	// The stand-in's own slot for ObjectState (no decompiled file names one).
	public struct ObjectStateSlot { public IntPtr p; }
}

namespace dramenix
{
	public struct MeshData_accessor { public int id; }
	public struct TextData_accessor { public int id; }
	public struct MultiData_accessor { public int id; }
	public struct Material_accessor { public int id; }
	public struct MaterialTable_accessor { public int id; }
	public struct ViewerInterface { public int id; }
	public struct OutputStatus_accessor { public int id; }
	public struct ControllerStatus_accessor { public int id; }
	public struct ObjectState_accessor { public int id; }
}

namespace SyverioCore
{
	/// <summary>Field bag: the managed state of one native object (field name to value).</summary>
	public class Bag : Dictionary<string, object>
	{
		public T Get<T>(string key) => TryGetValue(key, out var v) && v is T t ? t : default(T);
	}

	/// <summary>Table of native objects: a pointer is 8 bytes of unmanaged memory holding an id.</summary>
	public static unsafe class Native
	{
		static readonly Dictionary<int, object> table = new Dictionary<int, object>();
		static int next;

		public static IntPtr New(object o)
		{
			lock (table)
			{
				int id = ++next;
				table[id] = o;
				IntPtr p = Marshal.AllocHGlobal(8);
				*(long*)p = id;
				return p;
			}
		}

		public static object Get(void* p)
		{
			if (p == null) return null;
			lock (table) return table.TryGetValue(*(int*)p, out var o) ? o : null;
		}

		public static void Free(void* p)
		{
			if (p == null) return;
			lock (table)
			{
				if (!table.Remove(*(int*)p)) return;
			}
			Marshal.FreeHGlobal((IntPtr)p);
		}
	}
}

/// <summary>Process-wide calls of the native core.</summary>
public static class Module1
{
	public static void so() => SyverioCore.Link.StopAll();
	public static void sp(byte level) => SyverioCore.Scene.LogLevel = level;
}
