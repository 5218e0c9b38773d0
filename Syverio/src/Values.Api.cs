/*
 * Plain values exchanged with the viewer: ids, colours, points and vectors, transforms and
 * reference systems, enums, shape, configuration and status records, and the NativeList wrapper
 * over lists held in native Bags. ID and Color compare by field value, and Fmt gives the text form
 * of colours and vectors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Syverio
{
	/// <summary>
	/// Has no named members; any uint can be cast to it, and ID.ToString prints it as a number.
	/// </summary>
	public enum ClientID : uint { }

	/// <summary>
	/// Object or group id: client and two parts. Equal by value; the text form is "client:high:low".
	/// </summary>
	public class ID : IEquatable<ID>
	{
		public ClientID client;
		public UInt64 high;
		public UInt64 low;

		public ID() { }
		/// <summary>
		/// low defaults to 0.
		/// </summary>
		public ID(ClientID client, UInt64 high) : this(client, high, 0) { }
		public ID(ClientID client, UInt64 high, UInt64 low)
		{
			this.client = client;
			this.high = high;
			this.low = low;
		}

		public bool Equals(ID other) => !ReferenceEquals(other, null) && client == other.client && high == other.high && low == other.low;
		public override bool Equals(object obj) => Equals(obj as ID);
		/// <summary>
		/// Multiplication binds tighter than ^, so this is client ^ (high*31) ^ (low*17); IDs equal
		/// by Equals give equal hashes.
		/// </summary>
		public override int GetHashCode() => ((uint)client).GetHashCode() ^ high.GetHashCode() * 31 ^ low.GetHashCode() * 17;
		/// <summary>
		/// Two nulls are equal; a null and a non-null ID are not.
		/// </summary>
		public static bool operator ==(ID a, ID b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
		public static bool operator !=(ID a, ID b) => !(a == b);
		/// <summary>
		/// For client 3, high 10 and low 0 the text is 3:10:0.
		/// </summary>
		public override string ToString() => $"{(uint)client}:{high}:{low}";
	}

	public class Color : IEquatable<Color>
	{
		public float r;
		public float g;
		public float b;
		public float a;

		/// <summary>
		/// o != null is a reference check, since Color defines no == operator.
		/// </summary>
		public bool Equals(Color o) => o != null && r == o.r && g == o.g && b == o.b && a == o.a;
		public override bool Equals(object obj) => Equals(obj as Color);
		public override int GetHashCode() => r.GetHashCode() ^ g.GetHashCode() * 3 ^ b.GetHashCode() * 7 ^ a.GetHashCode() * 13;
		/// <summary>
		/// For r=1, g=0.5, b=0 and a=1 the text is (1,0.5,0,1).
		/// </summary>
		public override string ToString() => Fmt.Join(r, g, b, a);
	}

	public class Vector3
	{
		public float x;
		public float y;
		public float z;

		public override string ToString() => Fmt.Join(x, y, z);
	}

	public class Point3
	{
		public float x;
		public float y;
		public float z;

		public override string ToString() => Fmt.Join(x, y, z);
	}

	/// <summary>
	/// Placement: translation, rotation (angles in radians about x, y and z) and scale.
	/// </summary>
	public class Transform
	{
		public Vector3 rotation;
		public Vector3 scale;
		public Vector3 translation;

		public override string ToString() => $"t{translation} r{rotation} s{scale}";
	}

	/// <summary>
	/// Several names share a value, so Enum.ToString, used by TransformRefSys.ToString, may print
	/// any alias of that value.
	/// </summary>
	public enum TransformRefSysType
	{
		TRANSFORM_REFSYS_WORLD = 0,
		Absolute = TRANSFORM_REFSYS_WORLD,
		TransformRefSysType_Global = TRANSFORM_REFSYS_WORLD,
		Left = 1,
		ControllerLeft = Left,
		Right = 2,
		ControllerRight = Right,
		Screen = 3,
		TransformRefSysCamera = Screen,
		TransformRefSysType_Render = Screen,
		TransformRefSysUser = 4,
		ref_client = 5,
		ObjectCentered = 6,
	}

	public class TransformRefSys
	{
		public TransformRefSysType type;
		public uint user_idx;

		public override string ToString() => $"{type}/{user_idx}";
	}

	public enum VisibilityType
	{
		VISIBILITY_NOT_INITIALIZED = 0,
		AllUsers = 1,
		VisibilityType_AllUsers = AllUsers,
		VisibilityByUsers = 2,
	}

	public enum NavigationButton
	{
		None = 0,
		LeftController = 1,
		RightController = 2,
	}

	public static class ObjectFamily
	{
		public const byte ObjectImpulseMenu = 2;
	}

	/// <summary>
	/// Renderable data kinds: Create picks its overload by these.
	/// </summary>
	public interface IRenderable<T> { }

	public interface Text : IRenderable<TextData> { }

	public class Shape { }

	public class Plane : Shape
	{
		public Point3 center;
		public Vector3 normal;
	}

	public class Sphere : Shape
	{
		public Point3 center;
		public float radius;
	}

	public class Bezier : Shape
	{
		public List<Point3> points = new List<Point3>();
	}

	public class Gradient
	{
		public Color start;
		public Color stop;
	}

	public class Background
	{
		public Gradient ground;
		public Gradient sky;
	}

	public class Configuration
	{
		public string name;
		public ID id;
		public uint user_index;
		public float unit_measure;
		public Background background;
		public float beziers_quality;
		public bool controllers_visible;
		public bool grasshopper_enabled;
		public bool navigation_enabled;
		public NavigationButton navi_button;
		public bool single_navigation;
		public string source;
		public uint debugLevel;
	}

	public class InputStatus
	{
		public Transform worldXform;
		public Transform hmdXform;
		public Transform ctrl1Xform;
		public Transform ctrl2Xform;
		public float field_of_view;
		public float nearlimit;
		public float farlimit;
		public bool force_change_user_status;
	}

	public class SysInfo
	{
		public string model;
	}

	/// <summary>
	/// A viewer address that could not be linked.
	/// </summary>
	public class ChannelError
	{
		public string address;
		public string message;

		public override string ToString() => $"{address}: {message}";
	}

	/// <summary>
	/// A list held by a native object: appended with +=, filled with Add, replaced by assigning a
	/// List.
	/// </summary>
	public class NativeList<T> : IEnumerable<T>
	{
		/// <summary>
		/// The very list held in the native Bag, not a copy, so changes through this wrapper reach
		/// the Bag.
		/// </summary>
		internal readonly List<T> items;

		internal NativeList(List<T> items)
		{
			this.items = items;
		}

		public int Count => items.Count;
		public T this[int i] => items[i];
		public void Add(T value) => items.Add(value);
		public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();

		/// <summary>
		/// Appends in place and returns the same wrapper; on a property, mesh.pos += 1f reads the
		/// list, appends, then stores the same list back through the setter.
		/// </summary>
		public static NativeList<T> operator +(NativeList<T> list, T value)
		{
			list.Add(value);
			return list;
		}

		/// <summary>
		/// A null list becomes a new empty list that no Bag holds, so additions to it are not
		/// stored anywhere else.
		/// </summary>
		public static implicit operator NativeList<T>(List<T> items) => new NativeList<T>(items ?? new List<T>());
	}

	internal static class Fmt
	{
		/// <summary>
		/// Up to four decimals in invariant culture: 1.23456 prints as 1.2346 and 0.00001 as 0.
		/// </summary>
		internal static string Join(params float[] v) => "(" + string.Join(",", Array.ConvertAll(v, f => f.ToString("0.####", CultureInfo.InvariantCulture))) + ")";
	}
}
