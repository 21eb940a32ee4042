// The host's --server-port N: starts the game's server stand-in on 127.0.0.1:N and points the game's master server address at it.
using System.IO;
using Common.Cryptography;
using GameServer;

public static class ServerOption
{
	static GameServerHost s_server;

	// Called by the host's start: with --server-port, (re)starts the server with its data in dataPath/server.
	public static void Apply(string dataPath)
	{
		if (Program.ServerPort <= 0) return;
		s_server?.Dispose();
		s_server = Start(Program.ServerPort, dataPath);
		s_server.Log = endpoint => System.Console.Error.WriteLine("[server] " + endpoint);
	}

	// Starts a server on 127.0.0.1:port (0 = a free one) with its data in dataPath/server, and sets the game's
	// master server address to it, encrypted as SyncGame decrypts it. The caller disposes the server.
	public static GameServerHost Start(int port, string dataPath)
	{
		// The save key is a literal inside SyncGame, the one of m_syncGameInfo in angle brackets.
		var server = new GameServerHost(Path.Combine(dataPath, "server"), SyncGame.m_masterServerAddressInfo, SyncGame.m_syncGameIV,
			"<" + SyncGame.m_syncGameInfo + ">", SyncGame.m_syncGameIV);
		server.Start(port);
		g_Globals.m_masterServerURL = AES.Encrypt(server.BaseAddress, SyncGame.m_masterServerAddressInfo, SyncGame.m_syncGameIV);
		return server;
	}
}
