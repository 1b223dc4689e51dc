// Stand-in for the game's server (not in this project): answers the requests the scripts make,
// each answer computed from the request and the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

namespace GameServerStub
{
    /// <summary>
    /// HttpListener on 127.0.0.1 and localhost. Data folder:
    ///   script/{type}/{id}.bytes  story packages,
    ///   stories.json              {"types": {"{type}": {"scenarios": [ids in play order],
    ///                              "return_view_name": "...", "branches": {"{id}": {"{sheet}:{answer}": "{next id}"}},
    ///                              "play_check_extra": {"{id}": {reply fields added to that scenario's play check}}}}}.
    ///   extra_story.json          {"genre": [{genre_id, file_name}], "story": [{genre_id, gstory_type_id, sort_number, ...}]}.
    /// </summary>
    public class GameServer
    {
        public class Report
        {
            public string DlapUid;
            public string StackTraces;
        }

        public readonly string DataDir;
        /// <summary>Error reports received, oldest first (lock it while reading).</summary>
        public readonly List<Report> Reports = new List<Report>();
        /// <summary>CGI path → handler: request parameters (query and form) in, JSON reply object out (null: 404).</summary>
        public readonly Dictionary<string, Func<Dictionary<string, string>, object>> Cgis;

        private static readonly Regex StoryPath = new Regex(@"dl/gstory/([^/]+)/script/([^/]+)\.bytes$");
        private static readonly JsonSerializerOptions Relaxed = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private readonly HttpListener _Listener = new HttpListener();

        public GameServer(int port, string dataDir)
        {
            DataDir = dataDir;
            _Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _Listener.Prefixes.Add("http://localhost:" + port + "/");
            Cgis = new Dictionary<string, Func<Dictionary<string, string>, object>> {
                { "cgi-bin/appli/appli_user_play_check.cgi", PlayCheck },
                { "cgi-bin/appli/appli_get_follow_scenario.cgi", FollowScenario },
                { "cgi-bin/appli/appli_errorreport_handler.cgi", ErrorReport },
                { "cgi-bin/appli/appli_get_extra_story.cgi", ExtraStory },
            };
        }

        public void Start()
        {
            _Listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _Listener.Close();
        }

        private void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = _Listener.GetContext(); }
                catch (Exception) { return; } // closed by Stop
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath.TrimStart('/');
            int status = 200;
            object reply = null;
            string note;
            Dictionary<string, string> args = null;
            try
            {
                args = ReadArgs(ctx.Request);
                Func<Dictionary<string, string>, object> cgi;
                Match m = StoryPath.Match(path);
                if (Cgis.TryGetValue(path, out cgi)) reply = cgi(args);
                else if (m.Success) reply = Package(m.Groups[1].Value, m.Groups[2].Value);
                if (reply == null) status = 404;
            }
            catch (Exception e)
            {
                status = 500;
                reply = null;
                Console.WriteLine("  error: " + e.Message);
            }
            byte[] body = reply as byte[];
            if (body != null)
            {
                ctx.Response.ContentType = "application/octet-stream";
                note = body.Length + " bytes";
            }
            else
            {
                note = reply == null ? "" : JsonSerializer.Serialize(reply, Relaxed);
                body = Encoding.UTF8.GetBytes(note);
                ctx.Response.ContentType = "application/json; charset=utf-8";
            }
            ctx.Response.StatusCode = status;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
            Console.WriteLine(ctx.Request.HttpMethod + " /" + path + " " + JsonSerializer.Serialize(args, Relaxed) + " -> " + status + " " + note);
        }

        /// <summary>Query string and form body together (the body wins on a repeated name).</summary>
        private static Dictionary<string, string> ReadArgs(HttpListenerRequest req)
        {
            string text = req.Url.Query.TrimStart('?');
            if (req.HasEntityBody)
            {
                using (StreamReader r = new StreamReader(req.InputStream, Encoding.UTF8)) text += "&" + r.ReadToEnd();
            }
            Dictionary<string, string> args = new Dictionary<string, string>();
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0) continue;
                int i = pair.IndexOf('=');
                args[WebUtility.UrlDecode(i < 0 ? pair : pair.Substring(0, i))] = i < 0 ? "" : WebUtility.UrlDecode(pair.Substring(i + 1));
            }
            return args;
        }

        private static string Arg(Dictionary<string, string> args, string key)
        {
            string v;
            return args.TryGetValue(key, out v) ? v : null;
        }

        /// <summary>The story type's entry in stories.json, read on every request.</summary>
        private JsonNode StoryType(string type)
        {
            if (type == null) return null;
            JsonNode root = JsonNode.Parse(File.ReadAllText(Path.Combine(DataDir, "stories.json")));
            return root["types"]?[type];
        }

        private static int IndexOf(JsonNode story, string id)
        {
            JsonArray list = story["scenarios"].AsArray();
            for (int i = 0; i < list.Count; i++)
            {
                if ((string)list[i] == id) return i;
            }
            return -1;
        }

        private byte[] Package(string type, string id)
        {
            string file = Path.Combine(DataDir, "script", type, id + ".bytes");
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        /// <summary>
        /// The scenario after the played one: a branch picked by one of the choice answers
        /// ({"sheet": "answer"}), else the next in the type's list; none left: clear.
        /// </summary>
        private object PlayCheck(Dictionary<string, string> args)
        {
            string type = Arg(args, "gstory_type_id");
            string id = Arg(args, "scenario_id");
            JsonNode story = StoryType(type);
            if (story == null || IndexOf(story, id) < 0) return null;
            Dictionary<string, object> reply = new Dictionary<string, object> {
                { "gstory_type_id", type }, { "scenario_id", id }
            };
            string next = null;
            JsonObject branches = story["branches"]?[id] as JsonObject;
            string answer = Arg(args, "choice_answer");
            if (branches != null && !string.IsNullOrEmpty(answer))
            {
                foreach (var a in JsonNode.Parse(answer).AsObject())
                {
                    JsonNode to = branches[a.Key + ":" + a.Value];
                    if (to != null) { next = (string)to; break; }
                }
            }
            JsonArray list = story["scenarios"].AsArray();
            int index = IndexOf(story, id);
            if (next == null && index + 1 < list.Count) next = (string)list[index + 1];
            if (next != null)
            {
                reply["next_gstory_type_id"] = type;
                reply["next_scenario_id"] = next;
                reply["clear_flag"] = "0";
            }
            else
            {
                reply["clear_flag"] = "1";
                reply["return_view_name"] = (string)story["return_view_name"];
            }
            JsonObject extra = story["play_check_extra"]?[id] as JsonObject;
            if (extra != null)
            {
                foreach (var kv in extra) reply[kv.Key] = kv.Value.ToString();
            }
            return reply;
        }

        /// <summary>The scenarios after the given one, numbered from "1".</summary>
        private object FollowScenario(Dictionary<string, string> args)
        {
            string type = Arg(args, "gstory_type_id");
            string id = Arg(args, "scenario_id");
            JsonNode story = StoryType(type);
            if (story == null || IndexOf(story, id) < 0) return null;
            JsonArray list = story["scenarios"].AsArray();
            Dictionary<string, object> follows = new Dictionary<string, object>();
            for (int i = IndexOf(story, id) + 1; i < list.Count; i++)
            {
                follows.Add((follows.Count + 1).ToString(), (string)list[i]);
            }
            return new Dictionary<string, object> {
                { "gstory_type_id", type }, { "scenario_id", id }, { "following_next_scenario_id", follows }
            };
        }

        /// <summary>The extra stories and their genres of extra_story.json, for the user in dlap_uid.</summary>
        private object ExtraStory(Dictionary<string, string> args)
        {
            JsonObject reply = JsonNode.Parse(File.ReadAllText(Path.Combine(DataDir, "extra_story.json"))).AsObject();
            reply["dlap_uid"] = Arg(args, "dlap_uid");
            return reply;
        }

        /// <summary>Keeps the report (the request line printed to stdout shows it too).</summary>
        private object ErrorReport(Dictionary<string, string> args)
        {
            int count;
            lock (Reports)
            {
                Reports.Add(new Report { DlapUid = Arg(args, "dlap_uid"), StackTraces = Arg(args, "stack_traces") });
                count = Reports.Count;
            }
            return new Dictionary<string, object> { { "error_code", "0" }, { "report_count", count.ToString() } };
        }
    }
}
