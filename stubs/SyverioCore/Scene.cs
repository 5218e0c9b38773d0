// Stand-in for the Syverio viewer's scene: what the viewer would show, kept in process so a run
// can be read. One readable line per change a user would see goes to Console and to Scene.Log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace SyverioCore
{
	/// <summary>One object of the scene. State holds copies of the ObjectState fields set so far.</summary>
	public class SceneObject
	{
		public object RefId;
		public string Kind;          // mesh, text, sphere, bezier, plane, shape, aggregate, instance
		public object Data;          // Bag (mesh/text/aggregate), copied shape, or the instanced object's data
		public Bag State = new Bag();
		public object GroupId => State.TryGetValue("group_id", out var g) ? g : null;
		public T Get<T>(string field) => State.Get<T>(field);
		public override string ToString() => $"{Kind} {Scene.Fmt(RefId)} {Scene.Fmt(State)}";
	}

	/// <summary>Read API for tests; the SDK's viewer interface writes it.</summary>
	public static class Scene
	{
		static readonly List<SceneObject> objects = new List<SceneObject>();
		public static readonly List<string> Log = new List<string>();
		/// <summary>Configuration sent per user (the Syverio.Configuration object).</summary>
		public static readonly Dictionary<uint, object> Configurations = new Dictionary<uint, object>();
		/// <summary>Runtime settings per user: only the settings ever set (field name to value).</summary>
		public static readonly Dictionary<uint, Bag> RuntimeSettings = new Dictionary<uint, Bag>();
		public static List<object> ClippingObjects = new List<object>();
		/// <summary>Last material table: Bag with "name" and "material" (List of material Bags).</summary>
		public static Bag MaterialTable;
		public static byte LogLevel;

		public static IList<SceneObject> Objects { get { lock (objects) return objects.ToList(); } }

		/// <summary>Object by ref_id (a Syverio.ID, or its text "client:a:b").</summary>
		public static SceneObject Find(object refId)
		{
			lock (objects)
				return objects.FirstOrDefault(o => Equals(o.RefId, refId) || (refId is string s && Fmt(o.RefId) == s));
		}

		public static void Reset()
		{
			lock (objects) objects.Clear();
			lock (Log) Log.Clear();
			Configurations.Clear();
			RuntimeSettings.Clear();
			ClippingObjects = new List<object>();
			MaterialTable = null;
		}

		public static void Write(string line)
		{
			lock (Log) Log.Add(line);
			Console.WriteLine("[viewer] " + line);
		}

		internal static void Put(SceneObject o)
		{
			lock (objects)
			{
				objects.RemoveAll(x => Equals(x.RefId, o.RefId));
				objects.Add(o);
			}
			var shown = new Bag();
			foreach (var kv in o.State) if (kv.Key != "ref_id") shown[kv.Key] = kv.Value;
			Write($"create {o.Kind} {Fmt(o.RefId)}{(shown.Count > 0 ? " " + Fmt(shown) : "")}{Describe(o.Data)}");
		}

		internal static bool Update(Bag state)
		{
			var id = state.TryGetValue("ref_id", out var r) ? r : null;
			var o = Find(id);
			if (o == null) return false;
			var changes = new Bag();
			foreach (var kv in state)
			{
				o.State[kv.Key] = kv.Value;
				if (kv.Key != "ref_id") changes[kv.Key] = kv.Value;
			}
			Write($"update {Fmt(id)} {Fmt(changes)}");
			return true;
		}

		internal static bool Destroy(object id)
		{
			int n;
			lock (objects) n = objects.RemoveAll(x => Equals(x.RefId, id));
			if (n > 0) Write($"destroy {Fmt(id)}");
			return n > 0;
		}

		internal static bool DestroyGroup(object group)
		{
			int n;
			lock (objects) n = objects.RemoveAll(x => Equals(x.GroupId, group));
			if (n > 0) Write($"destroy group {Fmt(group)}: {n} objects");
			return true;
		}

		static string Describe(object data)
		{
			if (!(data is Bag b)) return data == null ? "" : " " + Fmt(data);
			if (b.TryGetValue("parts", out var parts)) return $" parts={((IList)parts).Count}";
			if (b.TryGetValue("text", out var t)) return $" text={Fmt(t)}";
			if (b.Get<string>("path") != null) return $" path={Fmt(b["path"])}";
			var pos = b.Get<List<float>>("pos"); var idx = b.Get<List<uint>>("idx");
			return $" vertices={(pos?.Count ?? 0) / 3} indices={idx?.Count ?? 0}";
		}

		/// <summary>Readable text of a value: numbers invariant, strings quoted, objects by their fields.</summary>
		public static string Fmt(object v)
		{
			switch (v)
			{
				case null: return "null";
				case string s: return "\"" + s + "\"";
				case float f: return f.ToString("0.####", CultureInfo.InvariantCulture);
				case double d: return d.ToString("0.####", CultureInfo.InvariantCulture);
				case bool b: return b ? "true" : "false";
				case IDictionary<string, object> bag: return string.Join(" ", bag.Select(kv => kv.Key + "=" + Fmt(kv.Value)));
				case IList l: return $"[{l.Count}]";
			}
			var t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is TimeSpan) return Convert.ToString(v, CultureInfo.InvariantCulture);
			if (t.GetMethod("ToString", Type.EmptyTypes).DeclaringType != typeof(object)) return v.ToString();
			return "{" + string.Join(" ", t.GetFields().Select(fi => fi.Name + "=" + Fmt(fi.GetValue(v)))) + "}";
		}

		static readonly MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance);

		/// <summary>Deep copy of a value made of public fields, as the native side copies what it is given.</summary>
		public static object Copy(object v)
		{
			if (v == null || v is string || v.GetType().IsValueType) return v;
			if (v is Bag b) return CopyBag(b);
			if (v is Array a) return a.Clone();
			if (v is IList l)
			{
				var r = (IList)Activator.CreateInstance(v.GetType());
				foreach (var x in l) r.Add(Copy(x));
				return r;
			}
			var c = clone.Invoke(v, null);
			foreach (var fi in v.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
				fi.SetValue(c, Copy(fi.GetValue(v)));
			return c;
		}

		internal static Bag CopyBag(Bag b)
		{
			var r = new Bag();
			foreach (var kv in b) r[kv.Key] = Copy(kv.Value);
			return r;
		}
	}
}
