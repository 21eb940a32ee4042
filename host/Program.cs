// The start: plays the engine's part. dotnet run --project host -- [--data DIR] [--script FILE] [--server-port N] [--seed N]
// [--facebook ID:Name,FriendId:FriendName,...] [--google ACCOUNT]
using System.IO;

public static class Program
{
	/// <summary>
	/// Set from --server-port; it stays 0 when that option is not given.
	/// </summary>
	public static int ServerPort;
	/// <summary>
	/// Null unless --seed is given; HostCommands.Start seeds the engine's random numbers only when
	/// it has a value.
	/// </summary>
	public static int? Seed;

	public static int Main(string[] args)
	{
		string data = Path.Combine(Directory.GetCurrentDirectory(), "host-data"), script = null;
		// Options are read as name/value pairs. An unknown name, a missing value, or a port or
		// seed that is not an integer falls through to the usage line and exit code 1; for
		// example, "--seed x" fails its TryParse.
		for (int i = 0; i < args.Length; i += 2)
		{
			string value = i + 1 < args.Length ? args[i + 1] : null;
			if (value != null && args[i] == "--data") data = value;
			else if (value != null && args[i] == "--script") script = value;
			else if (value != null && args[i] == "--server-port" && int.TryParse(value, out int port)) ServerPort = port;
			else if (value != null && args[i] == "--seed" && int.TryParse(value, out int seed)) Seed = seed;
			else if (value != null && args[i] == "--facebook") Facebook.Unity.FB.Account = value;
			else if (value != null && args[i] == "--google") GooglePlayGames.PlayGamesPlatform.AccountId = value;
			else
			{
				System.Console.Error.WriteLine("usage: host [--data DIR] [--script FILE] [--server-port N] [--seed N] [--facebook ID:Name,...] [--google ACCOUNT]");
				return 1;
			}
		}
		TextWriter output = System.Console.Out;
		// Must run before any command: it resets the engine and loads the boot scene.
		HostCommands.Start(data, output);
		using TextReader input = script != null ? File.OpenText(script) : System.Console.In;
		// Reading stops at the end of input, or when Execute reports quit or a quit requested by
		// the game.
		for (string line; (line = input.ReadLine()) != null && HostCommands.Execute(line, output);) { }
		return 0;
	}
}
