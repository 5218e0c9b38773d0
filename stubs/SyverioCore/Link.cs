// Stand-in for the Syverio SDK's native viewer link: a TCP link to every viewer address (user
// index = position in the address list) kept open for the life of the interface, and the calls
// the viewer interface makes, applied to the in-process Scene and Headset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace SyverioCore
{
	public class Link
	{
		static readonly List<Link> open = new List<Link>();

		public readonly uint Client;
		public readonly string[] Addresses;
		readonly TcpClient[] sockets;
		readonly bool[] closed;
		readonly Xf[] world;
		readonly Headset.Player player = new Headset.Player();
		bool shut;
		int snapshots;

		Link(uint client, string[] addresses)
		{
			Client = client;
			Addresses = addresses;
			sockets = new TcpClient[addresses.Length];
			closed = new bool[addresses.Length];
			world = addresses.Select(_ => new Xf()).ToArray();
		}

		/// <summary>
		/// Links to every "host:port" address within the timeout. Errors are (address, message)
		/// pairs; a refused address is retried for at most a second (the viewer may be starting).
		/// </summary>
		public static Link Start(uint client, IEnumerable<string> addresses, TimeSpan timeout, List<string[]> errors)
		{
			var link = new Link(client, addresses.ToArray());
			Scene.Reset();
			var end = DateTime.Now + timeout;
			var retryEnd = DateTime.Now + TimeSpan.FromTicks(Math.Min(timeout.Ticks, TimeSpan.TicksPerSecond));
			for (int i = 0; i < link.Addresses.Length; i++)
			{
				var address = link.Addresses[i];
				string error = null;
				while (true)
				{
					try
					{
						int colon = address.LastIndexOf(':');
						var tcp = new TcpClient();
						var task = tcp.ConnectAsync(address.Substring(0, colon), int.Parse(address.Substring(colon + 1)));
						var left = end - DateTime.Now;
						if (left < TimeSpan.Zero || !task.Wait(left)) { tcp.Close(); error = "timed out"; break; }
						link.sockets[i] = tcp;
						var w = new StreamWriter(tcp.GetStream()) { AutoFlush = true };
						w.WriteLine($"link client={client} user={i}");
						var user = i;
						new Thread(() => link.Watch(user)) { IsBackground = true }.Start();
						error = null;
						break;
					}
					catch (Exception e)
					{
						error = (e.InnerException ?? e).Message;
						if (DateTime.Now > retryEnd) break;
						Thread.Sleep(100);
					}
				}
				if (error != null)
				{
					link.closed[i] = true;
					errors.Add(new[] { address, error });
					Scene.Write($"link user {i} {address} failed: {error}");
				}
				else Scene.Write($"link user {i} {address}");
			}
			lock (open) open.Add(link);
			return link;
		}

		/// <summary>Marks the user's link closed when the viewer ends it.</summary>
		void Watch(int user)
		{
			try
			{
				var s = sockets[user].GetStream();
				var buf = new byte[256];
				while (s.Read(buf, 0, buf.Length) > 0) { }
			}
			catch (Exception) { }
			if (!closed[user] && !shut) Scene.Write($"link user {user} closed by the viewer");
			closed[user] = true;
		}

		public int Users => Addresses.Length;
		public bool IsOpen(uint user) => !shut && user < Users && !closed[user];
		public bool IsOpenAny => !shut && closed.Any(c => !c);
		public int Connected => closed.Count(c => !c);

		public void Shutdown()
		{
			if (shut) return;
			shut = true;
			foreach (var s in sockets) s?.Close();
			lock (open) open.Remove(this);
			Scene.Write("shutdown");
		}

		public static void StopAll()
		{
			Link[] all;
			lock (open) all = open.ToArray();
			foreach (var l in all) l.Shutdown();
		}

		public bool Create(string kind, object data, Bag state)
		{
			if (!IsOpenAny || !state.ContainsKey("ref_id")) return false;
			Scene.Put(new SceneObject { RefId = state["ref_id"], Kind = kind, Data = data, State = Scene.CopyBag(state) });
			return true;
		}

		public bool CreateInstance(Bag state, object source)
		{
			var src = Scene.Find(source);
			return src != null && Create("instance", src.Data, state);
		}

		public bool Update(Bag state) => IsOpenAny && Scene.Update(Scene.CopyBag(state));
		public bool Destroy(object id) => IsOpenAny && id != null && Scene.Destroy(id);
		public bool DestroyGroup(object id) => IsOpenAny && Scene.DestroyGroup(id);

		public bool Configure(uint user, object config)
		{
			if (!IsOpen(user)) return false;
			Scene.Configurations[user] = Scene.Copy(config);
			Scene.Write($"configure user {user} {Scene.Fmt(config)}");
			return true;
		}

		public bool SetRuntimeSettings(uint user, Bag settings)
		{
			if (!IsOpen(user)) return false;
			if (!Scene.RuntimeSettings.TryGetValue(user, out var cur)) Scene.RuntimeSettings[user] = cur = new Bag();
			foreach (var kv in settings) cur[kv.Key] = kv.Value;
			Scene.Write($"runtime settings user {user} {Scene.Fmt(settings)}");
			return true;
		}

		public bool SetClippingObjects(List<object> clips)
		{
			if (!IsOpenAny) return false;
			Scene.ClippingObjects = clips.Select(Scene.Copy).ToList();
			Scene.Write($"clipping {string.Join(" ", clips.Select(Scene.Fmt))}".TrimEnd() + (clips.Count == 0 ? " none" : ""));
			return true;
		}

		public bool UpdateMaterialTable(Bag table)
		{
			if (!IsOpenAny) return false;
			Scene.MaterialTable = Scene.CopyBag(table);
			var mats = table.Get<List<Bag>>("material") ?? new List<Bag>();
			Scene.Write($"material table {Scene.Fmt(table.Get<string>("name"))}: {string.Join(", ", mats.Select(m => Scene.Fmt(m.Get<string>("name"))))}");
			return true;
		}

		public bool Notify(uint user, string text)
		{
			if (!IsOpen(user)) return false;
			Scene.Write($"notify user {user} {Scene.Fmt(text)}");
			return true;
		}

		public string Snapshot(uint user, uint width, uint height)
		{
			if (!IsOpen(user)) return "";
			var path = Path.Combine("Snapshots", $"snapshot_{user}_{++snapshots:D3}_{width}x{height}.png");
			Scene.Write($"snapshot user {user} {width}x{height} {path}");
			return path;
		}

		public string Model(uint user) => IsOpen(user) ? Headset.Model : null;

		/// <summary>The user's world (as last set), hmd and two controllers from the next frame; null if not linked.</summary>
		public Status GetStatus(uint user)
		{
			if (!IsOpen(user)) return null;
			var frame = player.Next(user);
			Ctrl C(char hand, int role) => frame.TryGetValue(hand, out var c) ? new Ctrl { role = role, valid = c.valid, buttons = c.buttons, pose = c.pose.Clone() } : new Ctrl { role = role };
			return new Status
			{
				world = world[user].Clone(),
				hmd = frame.TryGetValue('H', out var h) ? h.pose.Clone() : new Xf(),
				ctrls = new[] { C('L', 0), C('R', 1) }
			};
		}

		public bool SetStatus(uint user, Xf worldXform)
		{
			if (!IsOpen(user) || worldXform == null) return false;
			if (world[user].ToString() != worldXform.ToString()) Scene.Write($"world user {user} {worldXform}");
			world[user] = worldXform.Clone();
			return true;
		}
	}
}
