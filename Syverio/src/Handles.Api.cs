/*
 * Native-backed records for mesh, text, aggregate, material and material table data, each kept as
 * a Bag of named entries. Each protected constructor builds the Bag with its preset entries,
 * registers it with Native.New into a stack slot and passes the slot's address to MovableImpl.
 * Every property and helper re-reads the Bag through Native.Get on each access and reads or writes
 * one named entry, so the values live only in the native object. Move casts the handle to its data
 * type and wraps it in the matching Movable, and the MovableImpl methods release the native object
 * through Native.Free.
 */
using System.Collections.Generic;
using SyverioCore;

namespace Syverio
{
	public partial class MeshDataHandle : IRenderable<MeshData>
	{
		/// <summary>
		/// A new, empty native mesh: positions, normals, uvs, indices, an optional file path and
		/// the data type (0 triangles, 1 segments).
		/// </summary>
		protected unsafe MeshDataHandle()
		{
			// The slot only carries the pointer from Native.New into MovableImpl; the mesh Bag
			// starts with empty pos, nor, uvs and idx lists and mesh_data_type 0u, while path is
			// not preset.
			std.bu slot;
			slot.p = Native.New(new Bag { ["pos"] = new List<float>(), ["nor"] = new List<float>(), ["uvs"] = new List<float>(), ["idx"] = new List<uint>(), ["mesh_data_type"] = 0u });
			movable = new MovableImpl(&slot);
		}
		/// <summary>
		/// Fetched anew through Native.Get on every access and cast to Bag, so the handle itself
		/// holds no copy of the entries.
		/// </summary>
		internal unsafe Bag bag
		{
			get
			{
				return (Bag)Native.Get(native);
			}
		}
		/// <summary>
		/// The getter wraps the Bag's own List&lt;float&gt; through NativeList's implicit
		/// conversion, so Add on the result changes the stored list; the setter stores value.items,
		/// the list that wrapper holds.
		/// </summary>
		public NativeList<float> pos { get { return bag.Get<List<float>>("pos"); } set { bag["pos"] = value.items; } }
		public NativeList<float> nor { get { return bag.Get<List<float>>("nor"); } set { bag["nor"] = value.items; } }
		public NativeList<float> uvs { get { return bag.Get<List<float>>("uvs"); } set { bag["uvs"] = value.items; } }
		public NativeList<uint> idx { get { return bag.Get<List<uint>>("idx"); } set { bag["idx"] = value.items; } }
		public string path { get { return bag.Get<string>("path"); } set { bag["path"] = value; } }
		/// <summary>
		/// Stored as uint, so reads and writes use Get&lt;uint&gt;; the constructor presets 0u.
		/// </summary>
		public uint mesh_data_type { get { return bag.Get<uint>("mesh_data_type"); } set { bag["mesh_data_type"] = value; } }
		/// <summary>
		/// Appends one float to the stored list through the wrapper the pos getter returns; no
		/// setter is involved.
		/// </summary>
		public void add_pos(float value) { pos.Add(value); }
		public void add_nor(float value) { nor.Add(value); }
		public void add_idx(uint value) { idx.Add(value); }
		/// <summary>
		/// The cast to MeshData throws InvalidCastException when this handle is not one.
		/// </summary>
		public MeshDataMovable Move()
		{
			return new MeshDataMovable((MeshData)this);
		}

		internal partial class MovableImpl
		{
			/// <summary>
			/// Frees the native object and nulls the pointer so it is not freed or read again
			/// through this field.
			/// </summary>
			private unsafe void tn()
			{
				Native.Free(native);
				native = null;
			}
		}
	}

	public partial class TextDataHandle : Text
	{
		protected unsafe TextDataHandle()
		{
			std.bw slot;
			// Starts with an empty Bag: anchor, font and text exist only once they are set.
			slot.p = Native.New(new Bag());
			movable = new MovableImpl(&slot);
		}
		internal unsafe Bag bag
		{
			get
			{
				return (Bag)Native.Get(native);
			}
		}
		public Point3 anchor { get { return bag.Get<Point3>("anchor"); } set { bag["anchor"] = value; } }
		public uint font { get { return bag.Get<uint>("font"); } set { bag["font"] = value; } }
		public string text { get { return bag.Get<string>("text"); } set { bag["text"] = value; } }
		public TextDataMovable Move()
		{
			return new TextDataMovable((TextData)this);
		}

		internal partial class MovableImpl
		{
			private unsafe void tz()
			{
				Native.Free(native);
				native = null;
			}
		}
	}

	public partial class MultiDataHandle
	{
		/// <summary>
		/// An aggregate: parts of mesh and state, placed together by the aggregate's own state.
		/// </summary>
		protected unsafe MultiDataHandle()
		{
			std.bv slot;
			// parts starts empty; add appends one Bag per mesh and state pair.
			slot.p = Native.New(new Bag { ["parts"] = new List<Bag>() });
			movable = new MovableImpl(&slot);
		}
		internal unsafe Bag bag
		{
			get
			{
				return (Bag)Native.Get(native);
			}
		}
		public unsafe void add(MeshDataMovable mesh, ObjectStateMovable state)
		{
			// The mesh entry is the object Native.Get returns for the movable, while the state
			// object first goes through Scene.Copy.
			bag.Get<List<Bag>>("parts").Add(new Bag { ["mesh"] = Native.Get(mesh.movable.get_native()), ["state"] = Scene.Copy(Native.Get(state.movable.get_native())) });
		}
		public MultiDataMovable Move()
		{
			return new MultiDataMovable((MultiData)this);
		}

		internal partial class MovableImpl
		{
			private unsafe void tr()
			{
				Native.Free(native);
				native = null;
			}
		}
	}

	public partial class MaterialHandle
	{
		protected unsafe MaterialHandle()
		{
			std.bx slot;
			slot.p = Native.New(new Bag());
			movable = new MovableImpl(&slot);
		}
		internal unsafe Bag bag
		{
			get
			{
				return (Bag)Native.Get(native);
			}
		}
		public uint id { get { return bag.Get<uint>("id"); } set { bag["id"] = value; } }
		public string name { get { return bag.Get<string>("name"); } set { bag["name"] = value; } }
		public Color diffuse { get { return bag.Get<Color>("diffuse"); } set { bag["diffuse"] = value; } }
		public Color emission { get { return bag.Get<Color>("emission"); } set { bag["emission"] = value; } }
		public Color reflection { get { return bag.Get<Color>("reflection"); } set { bag["reflection"] = value; } }
		public Color specular { get { return bag.Get<Color>("specular"); } set { bag["specular"] = value; } }
		public float metallic { get { return bag.Get<float>("metallic"); } set { bag["metallic"] = value; } }
		public float multiplier { get { return bag.Get<float>("multiplier"); } set { bag["multiplier"] = value; } }
		public float reflectivity { get { return bag.Get<float>("reflectivity"); } set { bag["reflectivity"] = value; } }
		public float transparency { get { return bag.Get<float>("transparency"); } set { bag["transparency"] = value; } }
		public string texture_filename { get { return bag.Get<string>("texture_filename"); } set { bag["texture_filename"] = value; } }
		public MaterialMovable Move()
		{
			return new MaterialMovable((Material)this);
		}

		internal partial class MovableImpl
		{
			private unsafe void tw()
			{
				Native.Free(native);
				native = null;
			}
		}
	}

	public partial class MaterialTableHandle
	{
		protected unsafe MaterialTableHandle()
		{
			std.bz slot;
			// material starts as an empty List<MaterialMovable>; name is not preset.
			slot.p = Native.New(new Bag { ["material"] = new List<MaterialMovable>() });
			movable = new MovableImpl(&slot);
		}
		internal unsafe Bag bag
		{
			get
			{
				return (Bag)Native.Get(native);
			}
		}
		public string name { get { return bag.Get<string>("name"); } set { bag["name"] = value; } }
		/// <summary>
		/// Holds the MaterialMovable wrappers themselves; UpdateMaterialTable turns each into its
		/// native Bag before sending.
		/// </summary>
		public NativeList<MaterialMovable> material { get { return bag.Get<List<MaterialMovable>>("material"); } set { bag["material"] = value.items; } }
		public MaterialTableMovable Move()
		{
			return new MaterialTableMovable((MaterialTable)this);
		}

		internal partial class MovableImpl
		{
			private unsafe void ub()
			{
				Native.Free(native);
				native = null;
			}
		}
	}
}
