/*
 * Starts the game server on a port the system picks, with three test accounts written to a temp
 * file, and collects its report lines. It sets the server as the default proxy for WebRequest and
 * HttpClient, so requests to the game's host name from this process go to the local server. Get
 * goes through the same route.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;

namespace WordClick.Tests
{
    /// <summary>The game server stand-in on a free port, reached as the HTTP proxy, as the phone's http_proxy does.</summary>
    sealed class ServerRun : IDisposable
    {
        public readonly GameServer.Server Server;
        public readonly System.Collections.Generic.List<string> Lines = new System.Collections.Generic.List<string>();

        public ServerRun()
        {
            var accounts = Path.Combine(Path.GetTempPath(), "wc-accounts-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(accounts, "ann annpass\nbob bobpass\ncid cidpass\n");
            Server = new GameServer.Server(0, accounts) { Report = line => { lock (Lines) Lines.Add(line); } };
            Server.Start();
            // Port 0 is passed to the server, so the real port is read back after Start.
            var proxy = new WebProxy("http://127.0.0.1:" + Server.Port);
            WebRequest.DefaultWebProxy = proxy;
            HttpClient.DefaultProxy = proxy;
        }

        public bool Has(string text) { lock (Lines) return Lines.Exists(l => l.Contains(text)); }

        public string Get(string path)
        {
            using (var client = new HttpClient())
                return client.GetStringAsync("http://word-game.example/" + path).Result;
        }

        /// <summary>
        /// Only the server is stopped; the proxy settings stay until the next ServerRun replaces
        /// them.
        /// </summary>
        public void Dispose() { Server.Stop(); }
    }
}
