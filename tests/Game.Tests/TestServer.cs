using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using GameCommon;
using UnityEngine;

namespace Game.Tests {
	/// <summary>
	/// The metrics server stand-in in its own process on a free 127.0.0.1 port, with a fresh state
	/// file, and the engine reset with the game's settings pointed at it and every scene registered.
	/// </summary>
	public sealed class TestServer : IDisposable {
		public readonly string url;
		public readonly string dataDir;
		/// <summary>Every message the game logged, errors prefixed "error: ".</summary>
		public readonly List<string> logs = new List<string>();
		private readonly ProcessStartInfo start;
		private Process process;

		public TestServer(params string[] serverArgs) {
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop();
			url = "http://127.0.0.1:" + port;
			dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dataDir);

			start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
			start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "MetricsServer.dll"));
			start.ArgumentList.Add(port.ToString());
			start.ArgumentList.Add("--state");
			start.ArgumentList.Add(Path.Combine(dataDir, "server_state.json"));
			foreach (string arg in serverArgs) {
				start.ArgumentList.Add(arg);
			}
			Restart();

			EngineHost.Reset();
			Application.persistentDataPath = Path.Combine(dataDir, "game");
			SCAPI.serverUrl = url;
			SCAPI.Reset();
			SessionInfo.instance.Clear();
			Application.absoluteURL = string.Empty;
			SCErrorReporter.dsn = "http://public:secret@127.0.0.1:" + port + "/1";
			ConnectivityChecker.CAPTIVE_PORTAL_TEST_URI = url + "/";
			ConnectivityChecker.DNS_TEST_HOST = "localhost";
			ConnectivityChecker.PING_TEST_HOSTS = new[] { "127.0.0.1" };
			Scenes.RegisterAll();
			Application.logMessageReceived += OnLog;
		}

		/// <summary>Loads a scene as the host does and returns the printed screen.</summary>
		public string Load(string scene) {
			return Play("load " + scene);
		}

		/// <summary>Runs the host's commands (click, type, key, wait, load) and returns what it printed.</summary>
		public string Play(params string[] commands) {
			var printed = new StringBuilder();
			foreach (string command in commands) {
				Program.Run(command);
				printed.Append(Program.Settle());
			}
			return printed.ToString();
		}

		/// <summary>Stops the server process: the game then gets no connection.</summary>
		public void Kill() {
			process.Kill();
			process.WaitForExit();
		}

		/// <summary>Starts the server (again) on the same port with the same state file.</summary>
		public void Restart() {
			process = Process.Start(start);
			process.StandardOutput.ReadLine();
		}

		/// <summary>As a new game process would start: engine, SCAPI and SessionInfo fresh; same data folder and server.</summary>
		public void NewProcess() {
			EngineHost.Reset();
			SCAPI.Reset();
			SessionInfo.instance.Clear();
			Scenes.RegisterAll();
		}

		private void OnLog(string condition, string stackTrace, LogType type) {
			logs.Add((type == LogType.Error || type == LogType.Exception ? "error: " : "") + condition);
		}

		public void Dispose() {
			Application.logMessageReceived -= OnLog;
			process.Kill();
			process.WaitForExit();
			EngineHost.Reset();
			Directory.Delete(dataDir, true);
		}
	}
}
