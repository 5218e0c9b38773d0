/*
 * Front end to the viewer link. Start builds a Link, stores it as a native object behind a
 * ViewerInterface and turns address failures into ChannelError values. The handle methods fetch
 * the Link through Native.Get on every call and forward creates, updates, destroys and settings,
 * passing the native Bags of handles and movables. Releasing the handle's MovableImpl shuts the
 * link down before freeing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyverioCore;

namespace Syverio
{
	public partial class ViewerInterfaceManager
	{
		/// <summary>
		/// Links to every viewer address ("host:port") within the timeout; user index = position in
		/// the list. An address that cannot be linked gives a ChannelError naming it.
		/// </summary>
		public static unsafe (ViewerInterface, IList<ChannelError>) Start(uint client, IEnumerable<string> addresses, TimeSpan timeout)
		{
			// Link.Start fills this with one string pair per failed address: address first,
			// message second.
			var errors = new List<string[]>();
			std.ca slot;
			slot.p = Native.New(Link.Start(client, addresses, timeout, errors));
			IList<ChannelError> channel_errors = errors.Select(e => new ChannelError { address = e[0], message = e[1] }).ToList();
			return (new ViewerInterface(&slot), channel_errors);
		}
	}

	public partial class ViewerInterfaceHandle
	{
		internal unsafe Link link
		{
			get
			{
				return (Link)Native.Get(native);
			}
		}

		/// <summary>
		/// True while the link to at least one viewer is open; false once the viewers closed it or
		/// after Shutdown.
		/// </summary>
		public bool IsOpen { get { return link != null && link.IsOpenAny; } }

		/// <summary>
		/// data must be a MeshDataHandle; any other IRenderable&lt;MeshData&gt; throws
		/// InvalidCastException on the cast.
		/// </summary>
		public bool Create(IRenderable<MeshData> data, ObjectState state) { return link.Create("mesh", ((MeshDataHandle)data).bag, state.bag); }
		public unsafe bool Create(MeshDataMovable data, ObjectStateMovable state) { return link.Create("mesh", Native.Get(data.movable.get_native()), Bag(state)); }
		public bool Create(Text data, ObjectState state) { return link.Create("text", ((TextDataHandle)data).bag, state.bag); }
		public bool Create(Text data, ObjectStateMovable state) { return link.Create("text", ((TextDataHandle)data).bag, Bag(state)); }
		public unsafe bool Create(TextDataMovable data, ObjectStateMovable state) { return link.Create("text", Native.Get(data.movable.get_native()), Bag(state)); }
		/// <summary>
		/// The kind is the lowercased type name, so a Sphere is sent as sphere and a Bezier as
		/// bezier; the shape goes through Scene.Copy first.
		/// </summary>
		public bool Create(Shape shape, ObjectStateMovable state) { return link.Create(shape.GetType().Name.ToLowerInvariant(), Scene.Copy(shape), Bag(state)); }
		public unsafe bool CreateAggregate(MultiDataMovable data, ObjectStateMovable state) { return link.Create("aggregate", Native.Get(data.movable.get_native()), Bag(state)); }
		public bool CreateInstance(ObjectStateMovable state, ID ref_id) { return link.CreateInstance(Bag(state), ref_id); }

		public bool UpdateObject(ObjectState state) { return link.Update(state.bag); }
		public bool UpdateObject(ObjectStateMovable state) { return link.Update(Bag(state)); }
		public bool DestroyObject(ID ref_id) { return link.Destroy(ref_id); }
		public bool DestroyGroup(ID group_id) { return link.DestroyGroup(group_id); }

		public unsafe bool UpdateMaterialTable(MaterialTableMovable table)
		{
			// The link receives a fresh Bag whose material list holds each material's native Bag
			// in place of its MaterialMovable wrapper; the table's own Bag is left as it is.
			var source = (Bag)Native.Get(table.movable.get_native());
			var materials = source.Get<List<MaterialMovable>>("material").Select(m => (Bag)Native.Get(m.movable.get_native())).ToList();
			return link.UpdateMaterialTable(new Bag { ["name"] = source.Get<string>("name"), ["material"] = materials });
		}

		public bool Configure(uint user, Configuration config) { return link.Configure(user, config); }

		/// <summary>
		/// Only the settings given (non-null) change.
		/// </summary>
		public bool SetRuntimeSettings(uint user, RuntimeSettings settings)
		{
			// Only settings with a value become entries: with only timeout_keepalive set, the Bag
			// has that one key.
			var bag = new Bag();
			if (settings.locked_scale_navigation.HasValue)
			{
				bag["locked_scale_navigation"] = settings.locked_scale_navigation.Value;
			}
			if (settings.timeout_keepalive.HasValue)
			{
				bag["timeout_keepalive"] = settings.timeout_keepalive.Value;
			}
			return link.SetRuntimeSettings(user, bag);
		}

		public bool SetClippingObjects(IList<ClippingObject> objects) { return link.SetClippingObjects(objects.Cast<object>().ToList()); }
		public bool StartBatching(TimeSpan timeout, bool dynamic, uint count = 0) { return link.IsOpenAny; }
		public bool StopBatching() { return link.IsOpenAny; }
		public bool WaitInitialization() { return link.IsOpenAny; }
		public bool Notify(uint user, string message) { return link.Notify(user, message); }
		public string Snapshot(uint user, SnapshotRequest request) { return link.Snapshot(user, request.resolution_width, request.resolution_height); }

		/// <summary>
		/// The user's world, hmd and controllers; null when that user's viewer is not linked.
		/// </summary>
		public unsafe OutputStatus GetStatus(uint user)
		{
			// A null from the link means no status for that user, and no native object is made.
			var status = link.GetStatus(user);
			if (status == null)
			{
				return null;
			}
			std.br slot;
			slot.p = Native.New(status);
			return new OutputStatus(&slot);
		}

		/// <summary>
		/// Entry i is user i's status; the world pose it carries becomes that user's world.
		/// </summary>
		public bool SetStatus(IList<InputStatus> status)
		{
			bool ok = true;
			// Index i is sent as user i and only worldXform goes out. A null entry makes the
			// result false without calling the link, and later entries are still sent: for [s0,
			// null, s2] users 0 and 2 are updated and false is returned.
			for (int i = 0; i < status.Count; ++i)
			{
				ok &= status[i] != null && link.SetStatus((uint)i, Conv.ToXf(status[i].worldXform));
			}
			return ok;
		}

		public SysInfo GetSysInfo(uint? user)
		{
			// A null user asks about user 0.
			var model = link.Model(user ?? 0);
			return model == null ? null : new SysInfo { model = model };
		}

		public int? GetApiVersion(uint user) { return link.IsOpen(user) ? (int?)1 : null; }
		public string GetVersion(uint user) { return link.IsOpen(user) ? "stand-in 1.0" : null; }
		public UInt64 GetNumberOfConnectedClients() { return (UInt64)link.Connected; }

		public bool Shutdown()
		{
			// Returns true whatever the link's shutdown does.
			link.Shutdown();
			return true;
		}

		/// <summary>
		/// Named like the type Bag; inside this class, Bag(state) means this method.
		/// </summary>
		private static unsafe Bag Bag(ObjectStateMovable state)
		{
			return (Bag)Native.Get(state.movable.get_native());
		}

		internal partial class MovableImpl
		{
			/// <summary>
			/// The ?. skips Shutdown when no Link is stored; the native object is then freed and
			/// the pointer nulled.
			/// </summary>
			private unsafe void ue()
			{
				((Link)Native.Get(native))?.Shutdown();
				Native.Free(native);
				native = null;
			}
		}
	}
}
