using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cheese.Tests {
	/// <summary>
	/// Plays the game as a user does: the example host in its own process, fed commands, with the
	/// configuration server stand-in behind http_proxy.
	/// </summary>
	static class Session {
		public static readonly string repo = FindRepo();
		static Process server;

		static string FindRepo() {
			var dir = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "Cheese.sln"))) dir = Path.GetDirectoryName(dir);
			return dir;
		}

		// Before any request of this process, so that the game's configuration here comes from the
		// server stand-in too.
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void StartServer() {
			System.Net.Http.HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:8642");
			server = Process.Start(new ProcessStartInfo("python3", Path.Combine(repo, "stubs", "config-server.py")) { RedirectStandardError = true });
			server.BeginErrorReadLine();
			AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Kill();
			for (var i = 0; i < 50; i++) {
				try {
					using (new TcpClient("127.0.0.1", 8642)) return;
				} catch (SocketException) {
					Thread.Sleep(100);
				}
			}
		}

		/// <summary>A new working folder, with saved progress when given.</summary>
		public static string Folder(string progress = null, string prefs = "") {
			var dir = Directory.CreateTempSubdirectory("cheese").FullName;
			var entries = progress == null ? prefs : "\"stats\": " + JsonString(progress) + (prefs == "" ? "" : ", " + prefs);
			File.WriteAllText(Path.Combine(dir, "PlayerPrefs.json"), "{" + entries + "}");
			return dir;
		}

		static string JsonString(string s) => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

		/// <summary>Stats' saved form: "1-1:3 1-2:2" won levels with their stars, "slow_time:1" power-ups.</summary>
		public static string Progress(int coins = 0, string won = "", string powerups = "", string gifts = "") {
			string map(string items, Func<string[], string> value) => "{" + string.Join(",", items.Split(' ', StringSplitOptions.RemoveEmptyEntries)
				.Select(i => i.Split(':')).Select(kv => "\"" + kv[0] + "\":" + value(kv))) + "}";
			return "{\"coins\":" + coins + ",\"muted\":false,\"adFree\":false,\"powerups\":" + map(powerups, kv => kv[1]) +
				",\"cashUpgrades\":{},\"bestCuts\":" + map(won, kv => "2") + ",\"stars\":" + map(won, kv => kv[1]) +
				",\"gifts\":[" + string.Join(",", gifts.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(g => "\"" + g + "\"")) + "]}";
		}

		/// <summary>Every level of the first worlds won with three stars: all six worlds open.</summary>
		public static string AllOpen(int coins = 0, string powerups = "", string gifts = "2-1 2-2") =>
			Progress(coins, string.Join(" ", from w in new[] { 1, 3, 4 } from l in Enumerable.Range(1, 15) select w + "-" + l + ":3") + " 2-1:3", powerups, gifts);

		public static string Play(string commands, string folder = null, string proxy = "http://127.0.0.1:8642") {
			var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll")) {
				WorkingDirectory = folder ?? Folder(),
				RedirectStandardInput = true,
				RedirectStandardOutput = true
			};
			start.Environment["http_proxy"] = proxy;
			using (var game = Process.Start(start)) {
				game.StandardInput.Write(commands + "\nquit\n");
				game.StandardInput.Close();
				var output = game.StandardOutput.ReadToEnd();
				Assert.True(game.WaitForExit(60000));
				Assert.DoesNotContain("Unhandled exception", output);
				return output;
			}
		}

		/// <summary>What each show printed, in order.</summary>
		public static string[] Shows(string output) =>
			Regex.Matches(output, @"^Screen:.*\n(  .*\n)*", RegexOptions.Multiline).Select(m => m.Value).ToArray();

		/// <summary>The points of the cheese outline in a show, in screen pixels.</summary>
		public static (float x, float y)[] Outline(string show) =>
			Regex.Matches(Regex.Match(show, "  cheese (.*)").Groups[1].Value, @"\((-?\d+),(-?\d+)\)")
				.Select(m => (float.Parse(m.Groups[1].Value), float.Parse(m.Groups[2].Value))).ToArray();

		public static float Area((float x, float y)[] poly) =>
			Math.Abs(Enumerable.Range(0, poly.Length).Sum(i => poly[i].x * poly[(i + 1) % poly.Length].y - poly[(i + 1) % poly.Length].x * poly[i].y)) / 2;

		/// <summary>
		/// A proxy in front of the configuration: the first host fails, the others get
		/// stubs/config.json. It gives the port it listens on.
		/// </summary>
		public static int FailingFirstProxy() {
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var config = File.ReadAllBytes(Path.Combine(repo, "stubs", "config.json"));
			new Thread(() => {
				while (true) {
					using (var client = listener.AcceptTcpClient())
					using (var stream = client.GetStream()) {
						var request = new StreamReader(stream).ReadLine() ?? "";
						var body = request.Contains("//1.") ? new byte[0] : config;
						var head = (body.Length == 0 ? "HTTP/1.1 503 Unavailable" : "HTTP/1.1 200 OK") +
							"\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
						stream.Write(Encoding.ASCII.GetBytes(head));
						stream.Write(body);
					}
				}
			}) { IsBackground = true }.Start();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}
	}
}
