// Stand-in for the headset (a device): world, hmd and two controllers per user. Controller frames
// are replayed from the text file named by the environment variable SYVERIO_CONTROLLER_FRAMES;
// the headset model comes from SYVERIO_HEADSET_MODEL.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SyverioCore
{
	/// <summary>A pose: translation, rotation (angles in radians about x, y, z) and scale.</summary>
	public class Xf
	{
		public float[] t = { 0, 0, 0 }, r = { 0, 0, 0 }, s = { 1, 1, 1 };
		public Xf Clone() => new Xf { t = (float[])t.Clone(), r = (float[])r.Clone(), s = (float[])s.Clone() };
		public override string ToString() => $"t({Scene.Fmt(t[0])},{Scene.Fmt(t[1])},{Scene.Fmt(t[2])}) r({Scene.Fmt(r[0])},{Scene.Fmt(r[1])},{Scene.Fmt(r[2])}) s({Scene.Fmt(s[0])},{Scene.Fmt(s[1])},{Scene.Fmt(s[2])})";
	}

	public class Ctrl
	{
		public int role;             // 0 left, 1 right
		public bool valid = true;
		public ulong buttons;
		public Xf pose = new Xf();
	}

	public class Status
	{
		public Xf world, hmd;
		public Ctrl[] ctrls;
	}

	public static class Headset
	{
		public const ulong Menu = 0x02, Side = 0x04, Pad = 0x100000000, Trigger = 0x200000000;
		public static string Model => Environment.GetEnvironmentVariable("SYVERIO_HEADSET_MODEL") ?? "Generic VR Headset";

		/// <summary>
		/// Frames file (path in SYVERIO_CONTROLLER_FRAMES). Blocks of lines separated by blank lines;
		/// each block is one frame. A line is
		///     user hand buttons tx ty tz [rx ry rz]
		/// user: user index; hand: L or R (a controller) or H (the headset); buttons: '-' for none,
		/// names joined by '+' (menu, side, pad, trigger) or a number (0x... hex); t: translation;
		/// r: rotation angles in radians (default 0). '#' starts a comment. A user's frames are the
		/// blocks that name it, in order; each GetStatus of that user takes the next, the last one
		/// repeats. A controller not named in a frame is idle (valid, no buttons, at the origin).
		/// Example, user 0 holding the left pad, then pulling the right trigger:
		///     0 L pad 0 0 1
		///     0 R - 0.2 0 1
		///
		///     0 L pad 0 0 1
		///     0 R trigger 0.2 0 1 0 0 1.57
		/// </summary>
		public static List<Dictionary<uint, Dictionary<char, Ctrl>>> Parse(string text)
		{
			var frames = new List<Dictionary<uint, Dictionary<char, Ctrl>>>();
			Dictionary<uint, Dictionary<char, Ctrl>> cur = null;
			foreach (var raw in text.Split('\n'))
			{
				var line = raw.Split('#')[0].Trim();
				if (line.Length == 0) { cur = null; continue; }
				var f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (cur == null) frames.Add(cur = new Dictionary<uint, Dictionary<char, Ctrl>>());
				uint user = uint.Parse(f[0]);
				char hand = char.ToUpperInvariant(f[1][0]);
				var c = new Ctrl { role = hand == 'R' ? 1 : 0, buttons = Buttons(f[2]) };
				for (int i = 0; i < 6 && 3 + i < f.Length; i++)
					(i < 3 ? c.pose.t : c.pose.r)[i % 3] = float.Parse(f[3 + i], CultureInfo.InvariantCulture);
				if (!cur.ContainsKey(user)) cur[user] = new Dictionary<char, Ctrl>();
				cur[user][hand] = c;
			}
			return frames;
		}

		static ulong Buttons(string s)
		{
			if (s == "-") return 0;
			if (s.StartsWith("0x")) return ulong.Parse(s.Substring(2), NumberStyles.HexNumber);
			if (char.IsDigit(s[0])) return ulong.Parse(s);
			ulong b = 0;
			foreach (var n in s.ToLowerInvariant().Split('+'))
				b |= n == "menu" ? Menu : n == "side" ? Side : n == "pad" ? Pad : n == "trigger" ? Trigger : throw new FormatException("button " + n);
			return b;
		}

		/// <summary>Per-user replay position over the frames of the file currently named.</summary>
		internal class Player
		{
			string path;
			List<Dictionary<uint, Dictionary<char, Ctrl>>> frames = new List<Dictionary<uint, Dictionary<char, Ctrl>>>();
			readonly Dictionary<uint, int> next = new Dictionary<uint, int>();

			internal Dictionary<char, Ctrl> Next(uint user)
			{
				var p = Environment.GetEnvironmentVariable("SYVERIO_CONTROLLER_FRAMES");
				if (p != path)
				{
					path = p;
					next.Clear();
					frames = string.IsNullOrEmpty(p) ? new List<Dictionary<uint, Dictionary<char, Ctrl>>>() : Parse(File.ReadAllText(p));
				}
				var mine = frames.Where(fr => fr.ContainsKey(user)).Select(fr => fr[user]).ToList();
				if (mine.Count == 0) return new Dictionary<char, Ctrl>();
				next.TryGetValue(user, out int i);
				next[user] = i + 1;
				return mine[Math.Min(i, mine.Count - 1)];
			}
		}
	}
}
