using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

/// <summary>
/// The server stand-in, run in-process on a free loopback port for the whole test run. The site
/// settings are pointed at it before anything reads them (VLSiteData keeps the first read).
/// </summary>
public static class TestServer
{
	public static readonly int Port = FreePort();
	public static readonly string Url = "http://127.0.0.1:" + Port + "/";
	public static readonly string DataDir = Path.GetFullPath(Path.Combine(System.AppContext.BaseDirectory, "../../../../stubs/GameServer/data"));
	public static GameServerStub.GameServer Server { get; private set; }

	static TestServer()
	{
		EngineHost.RegisterResource("SiteData", new TextAsset(System.Text.Encoding.UTF8.GetBytes("{\"domain\":\"" + Url + "\",\"asset_extension\":\"unity3d\",\"review_count\":3,\"store_url\":\"market://details?id=com.example.storyreader\"}")));
		_ = VLSiteData.Site.Domain;
	}

	/// <summary>Starts the server if it is not running.</summary>
	public static void Start()
	{
		if (Server != null) return;
		Server = new GameServerStub.GameServer(Port, DataDir);
		Server.Start();
	}

	/// <summary>Stops the server, so requests fail until the next Start.</summary>
	public static void Stop()
	{
		if (Server == null) return;
		Server.Stop();
		Server = null;
	}

	private static int FreePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}
}
