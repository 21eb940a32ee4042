// Stands in for the game's own server: the master server (ms.php), the game server's *.php endpoints and its receipt check (vpp.php), on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Common.Cryptography;

namespace GameServer
{
	/// <summary>
	/// A small HTTP server answering what the game asks, in the formats its client code parses. It keeps, in memory and in
	/// dataFolder/server.json: the players' saves by Facebook id (as JSON), the sticker swaps a player's save does not show
	/// yet, the migration codes it handed out, the promo codes it was given, the daily reward and the announcement it
	/// offers (set in the file before the start). It validates no purchase.
	/// The key and IV texts are the game's; the host passes them, nothing here holds them.
	/// </summary>
	public sealed class GameServerHost : IDisposable
	{
		sealed class Swap
		{
			public string Fb { get; set; }
			public int Ms { get; set; }
			public int Fs { get; set; }
			public int Re { get; set; }
		}

		sealed class Data
		{
			public Dictionary<string, JsonObject> Saves { get; set; } = new();
			public Dictionary<string, List<Swap>> PendingSwaps { get; set; } = new();
			public Dictionary<string, JsonObject> Migrations { get; set; } = new();
			public Dictionary<string, string> PromoCodes { get; set; } = new();
			/// The accounts whose first save a device has just merged with its own (isc.php): the save it sends next is kept.
			public HashSet<string> Merged { get; set; } = new();
			/// The daily reward schedule rod.php hands out: kind "t" (tokens) or anything else (sticker packs), and the
			/// amounts of the 5 days of a streak; no amounts = no reward on offer.
			public string DailyRewardKind { get; set; } = "t";
			public int[] DailyRewardAmounts { get; set; }
			/// The object ann.php answers (Title, Text, Link); none = no announcement ("{}").
			public JsonObject Announcement { get; set; }
		}

		readonly string m_file, m_addressKey, m_addressIv, m_saveKey, m_saveIv;
		readonly Data m_data = new Data();
		HttpListener m_listener;

		/// <summary>The analytics events sae.php received, each its query fields (lock the list to read it while the game runs).</summary>
		public readonly List<Dictionary<string, string>> AnalyticsEvents = new();
		/// <summary>Told the endpoint of each request.</summary>
		public Action<string> Log;

		public int Port { get; private set; }
		public string BaseAddress => "http://127.0.0.1:" + Port + "/";

		/// addressKey/addressIv encrypt the base address that ms.php answers; saveKey/saveIv (the salt and key of
		/// PlayerSaveData.DataToString) open and make the "v;m" saves.
		public GameServerHost(string dataFolder, string addressKey, string addressIv, string saveKey, string saveIv)
		{
			m_file = Path.Combine(dataFolder, "server.json");
			(m_addressKey, m_addressIv, m_saveKey, m_saveIv) = (addressKey, addressIv, saveKey, saveIv);
			if (File.Exists(m_file)) m_data = JsonSerializer.Deserialize<Data>(File.ReadAllText(m_file)) ?? new Data();
		}

		/// Listens on 127.0.0.1:port (0 = a free port, see Port).
		public void Start(int port)
		{
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			m_listener = new HttpListener();
			m_listener.Prefixes.Add(BaseAddress);
			m_listener.Start();
			HttpListener listener = m_listener;
			Task.Run(async () =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext context;
					try { context = await listener.GetContextAsync(); }
					catch (Exception) { return; }
					Handle(context);
				}
			});
		}

		public void Stop()
		{
			m_listener?.Close();
			m_listener = null;
		}

		public void Dispose() => Stop();

		/// A 10-digit code pcv.php accepts, answering result (a PromoCodeResult name). Kept in the data file.
		public void AddPromoCode(string code, string result)
		{
			lock (m_data) { m_data.PromoCodes[code] = result; Write(); }
		}

		/// Keeps a player's save (JSON as PlayerSaveData.Serialize makes it) for migration; returns the 9-digit code that
		/// rpd.php takes (once) to hand it to a device.
		public string AddMigrationCode(string saveJson)
		{
			lock (m_data)
			{
				string code;
				do code = Random.Shared.Next(100000000, 1000000000).ToString(); while (m_data.Migrations.ContainsKey(code));
				m_data.Migrations[code] = (JsonObject)JsonNode.Parse(saveJson);
				Write();
				return code;
			}
		}

		/// The save the server keeps for a Facebook id (JSON), or null.
		public string GetSave(string fbId)
		{
			lock (m_data) return m_data.Saves.TryGetValue(fbId, out JsonObject save) ? save.ToJsonString() : null;
		}

		/// Puts a player's save (JSON) on the server, as if that player had synced (e.g. a friend).
		public void PutSave(string fbId, string saveJson)
		{
			lock (m_data) { m_data.Saves[fbId] = (JsonObject)JsonNode.Parse(saveJson); Write(); }
		}

		void Handle(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath.TrimStart('/'), reply;
			int status = 200;
			try
			{
				string raw = context.Request.RawUrl, query = raw.Contains('?') ? raw.Substring(raw.IndexOf('?') + 1) : "";
				Dictionary<string, string> rawQuery = Fields(query, false), fields = Fields(query, true);
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					foreach (var f in Fields(reader.ReadToEnd(), true)) fields[f.Key] = f.Value;
				Log?.Invoke(path);
				lock (m_data)
				{
					switch (path)
					{
						case "ms.php": reply = AES.Encrypt(BaseAddress, m_addressKey, m_addressIv); break;
						case "spd.php": reply = SyncPlayer(fields); break;
						case "isc.php": reply = IncreaseSyncCounter(fields); break;
						case "ssp.php": reply = SwapSticker(fields); break;
						case "pcv.php": reply = PromoCode(rawQuery); break;
						case "rpd.php": reply = Migrate(fields); break;
						case "ann.php": reply = m_data.Announcement?.ToJsonString() ?? "{}"; break;
						case "rod.php": reply = DailyReward(); break;
						case "sae.php": lock (AnalyticsEvents) AnalyticsEvents.Add(fields); reply = "OK"; break;
						case "vpp.php": reply = "{\"Ret\":\"Invalid\"}"; break;
						default: status = 404; reply = "Not Found"; break;
					}
				}
			}
			catch (Exception e) { status = 500; reply = e.GetType().Name; }
			try
			{
				byte[] bytes = Encoding.UTF8.GetBytes(reply);
				context.Response.StatusCode = status;
				context.Response.ContentType = "text/plain; charset=utf-8";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception) { }
		}

		// spd.php V, M[, R=1]: keeps the player's save; answers it and the saves of the player's friends the server has.
		string SyncPlayer(Dictionary<string, string> f)
		{
			JsonObject save = Open(f, out string id);
			if (save == null) return "ERROR save";
			var reply = new StringBuilder(Line(id, Keep(id, save, Get(f, "R") == "1")));
			foreach (string friend in Strings(save, "friends").Distinct())
				if (friend != id && m_data.Saves.TryGetValue(friend, out JsonObject friendSave)) reply.Append(Line(friend, friendSave));
			return reply.ToString();
		}

		// isc.php I, H: the player's save has been merged with the device's; counts the sync.
		string IncreaseSyncCounter(Dictionary<string, string> f)
		{
			string id = Get(f, "I");
			if (Md5(id + "/" + id) != Get(f, "H").ToLowerInvariant() || !m_data.Saves.TryGetValue(id, out JsonObject save)) return "ERROR";
			save["ssc"] = Int(save["ssc"]) + 1;
			m_data.Merged.Add(id);
			Write();
			return "OK";
		}

		// ssp.php V, M, FI, MS, FS, H: the player gives sticker MS for the friend FI's sticker FS (both spare ones);
		// the friend's save gets the swap and its notice. Answers both saves.
		string SwapSticker(Dictionary<string, string> f)
		{
			string friendId = Get(f, "FI");
			if (Md5(Get(f, "FS") + "$" + friendId + Get(f, "MS")) != Get(f, "H").ToLowerInvariant()) return "ERROR hash";
			JsonObject save = Open(f, out string id);
			if (save == null) return "ERROR save";
			save = Keep(id, save, false);
			if (!Strings(save, "friends").Contains(friendId) || !m_data.Saves.TryGetValue(friendId, out JsonObject friend)) return "ERROR friend";
			int mine = int.Parse(Get(f, "MS")), theirs = int.Parse(Get(f, "FS"));
			if (!Ints(save, "stickersOff").Contains(mine) || !Ints(friend, "stickersOff").Contains(theirs)) return "ERROR stickers";
			Trade(save, mine, theirs);
			var swap = new Swap { Fb = id, Ms = theirs, Fs = mine };
			Apply(friend, swap);
			if (!m_data.PendingSwaps.TryGetValue(friendId, out List<Swap> pending)) m_data.PendingSwaps[friendId] = pending = new List<Swap>();
			pending.Add(swap);
			Write();
			return Line(id, save) + Line(friendId, friend);
		}

		// pcv.php P, GV, GP, PB, H (H over the values as sent): the code's PromoCodeResult name, else "Error".
		string PromoCode(Dictionary<string, string> q)
		{
			string code = Get(q, "P");
			if (Md5(code + "&" + Get(q, "GV") + Get(q, "GP") + Get(q, "PB")) != Get(q, "H").ToLowerInvariant()) return "Error";
			return m_data.PromoCodes.TryGetValue(code, out string result) ? result : "Error";
		}

		// rpd.php V, M, P: hands the save kept under migration code P to the device (once).
		string Migrate(Dictionary<string, string> f)
		{
			string code = Get(f, "P");
			if (Open(f, out _, false) == null) return "ERROR save";
			if (!m_data.Migrations.Remove(code, out JsonObject save)) return "ERROR code";
			Write();
			return Line(code, save);
		}

		// rod.php: "refDay|kind|a1|a2|a3|a4|a5", refDay = today in whole days since 2015-01-01.
		string DailyReward()
		{
			int[] amounts = m_data.DailyRewardAmounts;
			if (amounts == null || amounts.Length != 5) return string.Empty;
			int today = (int)Math.Floor((DateTime.Now - new DateTime(2015, 1, 1)).TotalSeconds / (24 * 60 * 60));
			return today + "|" + m_data.DailyRewardKind + "|" + string.Join("|", amounts);
		}

		// The player's save as sent: kept, with the server's sync counter, and with the swaps made for the player that the
		// save does not show yet made again (a reset drops them). A device that has not synced the stored save yet (its
		// counter below the stored one, and not the device that has just merged it) gets the stored save instead, unless
		// it resets it.
		JsonObject Keep(string id, JsonObject save, bool reset)
		{
			if (m_data.Saves.TryGetValue(id, out JsonObject old))
			{
				if (!m_data.Merged.Remove(id) && !reset && Int(old["ssc"]) > Int(save["ssc"])) save = old;
				else save["ssc"] = Math.Max(Int(save["ssc"]), Int(old["ssc"]));
			}
			if (m_data.PendingSwaps.TryGetValue(id, out List<Swap> pending))
			{
				List<Swap> shown = Swaps(save);
				if (!reset) pending.RemoveAll(p => shown.Any(s => s.Fb == p.Fb && s.Ms == p.Ms && s.Fs == p.Fs));
				if (reset || pending.Count == 0) m_data.PendingSwaps.Remove(id);
				else foreach (Swap p in pending) Apply(save, p);
			}
			m_data.Saves[id] = save;
			Write();
			return save;
		}

		// Gives one spare sticker give and gets a spare get.
		static void Trade(JsonObject save, int give, int get)
		{
			List<int> off = Ints(save, "stickersOff");
			off.Remove(give);
			off.Add(get);
			save["stickersOff"] = new JsonArray(off.Select(n => (JsonNode)n).ToArray());
		}

		// Makes a swap on the save of the one it was made for and puts its notice first (a save keeps 20).
		static void Apply(JsonObject save, Swap swap)
		{
			Trade(save, swap.Ms, swap.Fs);
			List<Swap> swaps = Swaps(save);
			swaps.Insert(0, swap);
			for (int i = 0; i < 20; i++)
			{
				save.Remove("swap" + i);
				if (i < swaps.Count) save["swap" + i] = new JsonObject { ["fb"] = swaps[i].Fb, ["ms"] = swaps[i].Ms, ["fs"] = swaps[i].Fs, ["re"] = swaps[i].Re };
			}
		}

		static List<Swap> Swaps(JsonObject save)
		{
			var swaps = new List<Swap>();
			for (int i = 0; i < 20; i++)
				if (save["swap" + i] is JsonObject s) swaps.Add(new Swap { Fb = s["fb"]?.ToString() ?? "", Ms = Int(s["ms"]), Fs = Int(s["fs"]), Re = Int(s["re"]) });
			return swaps;
		}

		// The save in fields V, M ("v;m" of PlayerSaveData.DataToString) when its check holds, with its Facebook id.
		JsonObject Open(Dictionary<string, string> f, out string id, bool needsId = true)
		{
			id = "";
			string v = Get(f, "V");
			if (v == "" || Md5(m_saveKey + v) != Get(f, "M").ToLowerInvariant()) return null;
			JsonObject save;
			try { save = JsonNode.Parse(AES.Decrypt(v, m_saveKey, m_saveIv)) as JsonObject; }
			catch (Exception) { return null; }
			id = (save?["fb"] as JsonObject)?["fbid"]?.ToString() ?? "";
			return needsId && id == "" ? null : save;
		}

		// A reply line: "=<id>|<v>;<m>".
		string Line(string id, JsonObject save)
		{
			string v = AES.Encrypt(save.ToJsonString(), m_saveKey, m_saveIv);
			return "=" + id + "|" + v + ";" + Md5(m_saveKey + v) + "\n";
		}

		void Write()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(m_file));
			File.WriteAllText(m_file, JsonSerializer.Serialize(m_data));
		}

		static Dictionary<string, string> Fields(string text, bool decode)
		{
			var fields = new Dictionary<string, string>();
			foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string key = eq < 0 ? pair : pair.Substring(0, eq), value = eq < 0 ? "" : pair.Substring(eq + 1);
				fields[decode ? WebUtility.UrlDecode(key) : key] = decode ? WebUtility.UrlDecode(value) : value;
			}
			return fields;
		}

		static string Get(Dictionary<string, string> f, string key) => f.TryGetValue(key, out string value) ? value : "";
		static string Md5(string text) => MyMD5.MD5.GetHashString(text).ToLowerInvariant();
		static int Int(JsonNode n) => n != null && int.TryParse(n.ToString(), out int i) ? i : 0;
		static List<int> Ints(JsonObject save, string key) => (save[key] as JsonArray)?.Select(Int).ToList() ?? new List<int>();
		static List<string> Strings(JsonObject save, string key) => (save[key] as JsonArray)?.Select(n => n?.ToString() ?? "").ToList() ?? new List<string>();
	}
}
