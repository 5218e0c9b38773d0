// Stand-in for the Syverio viewer process (SyverioViewer.exe), a VR renderer: it listens on
// 127.0.0.1 at its port (8088, or --port=N), holds the SDK's link and exits when the last link
// closes, or when nobody links within --wait=S seconds (60). Other arguments (--force-openvr=1,
// --hololens2=1 --remote=..., ...) are headset choices and are only printed.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

static class Program
{
	static int links;
	static bool linked;

	static int Main(string[] args)
	{
		int port = 8088, wait = 60;
		foreach (var a in args)
		{
			if (a.StartsWith("--port=")) port = int.Parse(a.Substring(7));
			else if (a.StartsWith("--wait=")) wait = int.Parse(a.Substring(7));
		}
		Console.WriteLine($"SyverioViewer: port {port}, arguments: {string.Join(" ", args)}");
		var listener = new TcpListener(IPAddress.Loopback, port);
		try { listener.Start(); }
		catch (SocketException e) { Console.Error.WriteLine($"SyverioViewer: cannot listen on {port}: {e.Message}"); return 1; }
		new Thread(() =>
		{
			while (true)
			{
				TcpClient client;
				try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
				Interlocked.Increment(ref links);
				linked = true;
				new Thread(() => Hold(client)) { IsBackground = true }.Start();
			}
		}) { IsBackground = true }.Start();
		var start = DateTime.Now;
		while (linked ? Volatile.Read(ref links) > 0 : DateTime.Now - start < TimeSpan.FromSeconds(wait))
			Thread.Sleep(50);
		Console.WriteLine(linked ? "SyverioViewer: link closed, exiting" : "SyverioViewer: nobody linked, exiting");
		listener.Stop();
		return 0;
	}

	static void Hold(TcpClient client)
	{
		try
		{
			var reader = new StreamReader(client.GetStream());
			string line;
			while ((line = reader.ReadLine()) != null) Console.WriteLine("SyverioViewer: " + line);
		}
		catch (Exception) { }
		client.Close();
		Interlocked.Decrement(ref links);
	}
}
