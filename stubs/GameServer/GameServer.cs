// Stand-in for the game's server: a small HTTP server on 127.0.0.1 that answers the requests of the
// game's WebServices client (settings, coupons, server time, purchase receipts, scores) from what
// the host or a test gave it and what it stored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Boomlagoon.JSON;

namespace GameServer
{
    public class GameServer : IDisposable
    {
        // The same constant key as the game's WebServices holds.
        static readonly byte[] ProofKey = Encoding.UTF8.GetBytes("alnero-purchase-proof-1");

        readonly object m_lock = new object();
        readonly Dictionary<string, Dictionary<string, string>> m_settings = new Dictionary<string, Dictionary<string, string>>();
        readonly Dictionary<string, int> m_gems = new Dictionary<string, int>();
        readonly Dictionary<string, string> m_cheats = new Dictionary<string, string>();
        readonly HashSet<string> m_receipts = new HashSet<string>();
        readonly Dictionary<string, Dictionary<string, int>> m_scores = new Dictionary<string, Dictionary<string, int>>();
        HttpListener m_listener;
        Thread m_thread;

        /// <summary>Base url, no trailing slash; null until started. For the host/tests.</summary>
        public string Url { get; private set; }

        /// <summary>Starts listening on a free port of 127.0.0.1. For the host/tests.</summary>
        public void Start()
        {
            if (m_listener != null)
                return;
            for (int attempt = 0; ; attempt++)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                HttpListener listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try
                {
                    listener.Start();
                }
                catch (HttpListenerException)
                {
                    listener.Close();
                    if (attempt >= 4)
                        throw;
                    continue;
                }
                m_listener = listener;
                Url = "http://127.0.0.1:" + port;
                break;
            }
            m_thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
            m_thread.Start(m_listener);
        }

        /// <summary>Stops listening. For the host/tests.</summary>
        public void Stop()
        {
            if (m_listener == null)
                return;
            m_listener.Close();
            m_thread.Join(2000);
            m_listener = null;
            m_thread = null;
            Url = null;
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>The settings strings answered for that language. For the host/tests.</summary>
        public void SetSettings(string lang, Dictionary<string, string> strings)
        {
            lock (m_lock)
                m_settings[lang] = new Dictionary<string, string>(strings);
        }

        /// <summary>A coupon code worth that many gems, usable once. For the host/tests.</summary>
        public void AddGemsCoupon(string code, int gems)
        {
            lock (m_lock)
                m_gems[code] = gems;
        }

        /// <summary>A coupon code that turns on the named cheat, reusable. For the host/tests.</summary>
        public void AddCheatCoupon(string code, string cheat)
        {
            lock (m_lock)
                m_cheats[code] = cheat;
        }

        /// <summary>Makes the server accept this purchase receipt. For tests.</summary>
        public void AcceptReceipt(string receipt)
        {
            lock (m_lock)
                m_receipts.Add(receipt);
        }

        void Serve(object state)
        {
            HttpListener listener = (HttpListener)state;
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            int status = 200;
            JSONObject reply;
            try
            {
                string path = context.Request.RawUrl;
                int query = path.IndexOf('?');
                if (query >= 0)
                    path = path.Substring(0, query);
                string[] parts = path.Trim('/').Split('/');
                for (int i = 0; i < parts.Length; i++)
                    parts[i] = Uri.UnescapeDataString(parts[i]);
                JSONObject body = null;
                if (context.Request.HttpMethod == "POST")
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body = JSONObject.Parse(reader.ReadToEnd());
                lock (m_lock)
                    reply = Route(parts, context.Request.HttpMethod, body, ref status);
            }
            catch (Exception)
            {
                status = 500;
                reply = null;
            }
            Send(context.Response, status, reply);
        }

        // parts[0] is the app name; "/app/multi/time" is the time too.
        JSONObject Route(string[] parts, string method, JSONObject body, ref int status)
        {
            bool get = method == "GET";
            bool post = method == "POST";
            if (parts.Length == 3 && parts[0] == "app" && parts[1] == "multi" && parts[2] == "time" && get)
                return Time();
            if (parts.Length == 3 && parts[1] == "settings" && get)
                return Settings(parts[2], ref status);
            if (parts.Length == 2 && parts[1] == "time" && get)
                return Time();
            if (parts.Length == 2 && parts[1] == "coupon" && post)
                return Coupon(body, ref status);
            if (parts.Length == 2 && parts[1] == "purchase" && post)
                return Purchase(body, ref status);
            if (parts.Length == 3 && parts[1] == "scores" && post)
                return Scores(parts[2], body, ref status);
            if (parts.Length == 4 && parts[1] == "scores" && parts[3] == "put" && post)
                return PutScore(parts[2], body, ref status);
            status = 404;
            return null;
        }

        // An unset language falls back to "en" when that is set; "lang" names the one answered.
        JSONObject Settings(string lang, ref int status)
        {
            if (!m_settings.ContainsKey(lang))
                lang = "en";
            if (!m_settings.ContainsKey(lang))
            {
                status = 404;
                return null;
            }
            JSONObject strings = new JSONObject();
            foreach (KeyValuePair<string, string> entry in m_settings[lang])
                strings.Add(entry.Key, entry.Value);
            JSONObject reply = new JSONObject();
            reply.Add("strings", strings);
            reply.Add("lang", lang);
            return reply;
        }

        static JSONObject Time()
        {
            DateTime now = DateTime.UtcNow;
            JSONObject reply = new JSONObject();
            reply.Add("iso", now.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'"));
            reply.Add("timestamp", (double)new DateTimeOffset(now).ToUnixTimeSeconds());
            return reply;
        }

        JSONObject Coupon(JSONObject body, ref int status)
        {
            string code = body == null ? null : body.GetString("code");
            if (string.IsNullOrEmpty(code))
            {
                status = 400;
                return null;
            }
            JSONObject reply = new JSONObject();
            int gems;
            string cheat;
            if (m_gems.TryGetValue(code, out gems))
            {
                m_gems.Remove(code);
                reply.Add("gems", gems);
            }
            else if (m_cheats.TryGetValue(code, out cheat))
            {
                reply.Add("cheat", cheat);
            }
            else
            {
                status = 404;
                return null;
            }
            return reply;
        }

        JSONObject Purchase(JSONObject body, ref int status)
        {
            string receipt = body == null ? null : body.GetString("receipt");
            string nonce = body == null ? null : body.GetString("nonce");
            if (string.IsNullOrEmpty(receipt) || string.IsNullOrEmpty(nonce))
            {
                status = 400;
                return null;
            }
            if (!m_receipts.Contains(receipt))
            {
                status = 403;
                return null;
            }
            JSONObject reply = new JSONObject();
            reply.Add("proof", HexDigest(ProofKey, nonce));
            return reply;
        }

        // Only the asked players that have a score, in the order asked.
        JSONObject Scores(string board, JSONObject body, ref int status)
        {
            JSONArray players = body == null ? null : body.GetArray("players");
            if (players == null)
            {
                status = 400;
                return null;
            }
            Dictionary<string, int> scores;
            m_scores.TryGetValue(board, out scores);
            JSONArray list = new JSONArray();
            foreach (JSONValue player in players)
            {
                int score;
                if (player != null && player.Str != null && scores != null && scores.TryGetValue(player.Str, out score))
                {
                    JSONObject entry = new JSONObject();
                    entry.Add("player", player.Str);
                    entry.Add("score", score);
                    list.Add(entry);
                }
            }
            JSONObject reply = new JSONObject();
            reply.Add("scores", list);
            return reply;
        }

        JSONObject PutScore(string board, JSONObject body, ref int status)
        {
            string player = body == null ? null : body.GetString("player");
            double score = body == null ? double.NaN : body.GetNumber("score");
            if (string.IsNullOrEmpty(player) || double.IsNaN(score))
            {
                status = 400;
                return null;
            }
            if (!m_scores.ContainsKey(board))
                m_scores[board] = new Dictionary<string, int>();
            m_scores[board][player] = (int)score;
            JSONObject reply = new JSONObject();
            reply.Add("player", player);
            reply.Add("score", (int)score);
            return reply;
        }

        // HMAC-SHA256 of the UTF-8 data as lowercase hex, as the game's WebData.HexDigest.
        static string HexDigest(byte[] key, string data)
        {
            using (HMACSHA256 hmac = new HMACSHA256(key))
                return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(data))).ToLowerInvariant();
        }

        static void Send(HttpListenerResponse response, int status, JSONObject reply)
        {
            try
            {
                string reason = Reason(status);
                response.StatusCode = status;
                response.StatusDescription = reason;
                if (status != 200)
                    response.Headers["X-STATUS"] = status + " " + reason;
                byte[] bytes = Encoding.UTF8.GetBytes(reply == null ? "{}" : reply.ToString());
                response.ContentType = "application/json";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
            catch (Exception)
            {
                response.Abort();
            }
        }

        static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 400: return "Bad Request";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                default: return "Internal Server Error";
            }
        }
    }
}
