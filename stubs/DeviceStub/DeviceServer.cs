// Stand-in for the AI box / AI bridge device, not the device: a small HTTP server on 127.0.0.1 that
// answers DeviceManager's licence requests behind digest authentication. Its licences come from the
// file its user gives it; its licence checks always refuse, and it makes or installs no licence.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace DeviceStub
{
    public class DeviceServer
    {
        private const string Realm = "DeviceStub";
        private const string Refused = "refused: the stand-in device accepts no licence";
        private readonly HttpListener listener = new HttpListener();
        private readonly string nonce = Guid.NewGuid().ToString("N");
        private readonly string id;
        private readonly string password;
        private readonly JsonArray bridgeLicences;
        private JsonArray slots;

        // licencesJson: {"aibox": [{"no", "name", "key", "valid", "info"}], "aibridge": [{"sub_type", "name", "state"}]}
        public DeviceServer(int port, string id, string password, string licencesJson)
        {
            this.id = id;
            this.password = password;
            JsonNode file = licencesJson == null ? new JsonObject() : JsonNode.Parse(licencesJson);
            slots = file["aibox"]?.AsArray() ?? new JsonArray(Enumerable.Range(1, 4).Select(FreeSlot).ToArray());
            bridgeLicences = file["aibridge"]?.AsArray() ?? new JsonArray();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Serve);
        }

        public void Stop()
        {
            listener.Close();
        }

        private static JsonNode FreeSlot(int no)
        {
            return new JsonObject { ["no"] = no, ["name"] = "", ["key"] = "", ["valid"] = false, ["info"] = "" };
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context.Request, context.Response);
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            try
            {
                string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                if (!Authorized(request))
                {
                    response.StatusCode = 401;
                    response.AddHeader("WWW-Authenticate", $"Digest realm=\"{Realm}\", nonce=\"{nonce}\", qop=\"auth\"");
                }
                else if (body.Length > 0 && request.ContentType != "application/json")
                {
                    response.StatusCode = 415;
                }
                else
                {
                    JsonNode answer = Route(request.HttpMethod, request.Url.AbsolutePath, body);
                    response.StatusCode = answer == null ? 404 : 200;
                    if (answer != null)
                    {
                        response.ContentType = "application/json";
                        response.OutputStream.Write(Encoding.UTF8.GetBytes(answer.ToJsonString()));
                    }
                }
            }
            catch (Exception)
            {
                response.StatusCode = 400;
            }
            response.Close();
        }

        private JsonNode Route(string method, string path, string body)
        {
            switch (method + " " + path)
            {
                case "GET /api/aibox/license":
                    return slots;
                case "PUT /api/aibox/license":
                    slots = JsonNode.Parse(body).AsArray();
                    return slots;
                case "POST /api/aibox/license/validate":
                    return new JsonObject { ["valid"] = false, ["name"] = "", ["info"] = Refused };
                case "GET /api/aibridge/license":
                    return bridgeLicences;
                case "POST /api/aibridge/license":
                    string file = Encoding.UTF8.GetString(Convert.FromBase64String((string)JsonNode.Parse(body)["file_data"]));
                    return new JsonArray(JsonNode.Parse(file).AsArray()
                        .Select(licence => (JsonNode)new JsonObject { ["name"] = licence?["name"]?.ToString(), ["state"] = false, ["error"] = Refused })
                        .ToArray());
                default:
                    return null;
            }
        }

        // Digest with qop="auth": response = MD5(MD5(id:realm:password):nonce:nc:cnonce:qop:MD5(method:uri))
        private bool Authorized(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Digest "))
            {
                return false;
            }

            Dictionary<string, string> field = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(header.Substring(7), "(\\w+)=(?:\"([^\"]*)\"|([^,\\s]*))"))
            {
                field[m.Groups[1].Value] = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
            }
            if (field.GetValueOrDefault("username") != id || field.GetValueOrDefault("nonce") != nonce)
            {
                return false;
            }

            string ha1 = Md5($"{id}:{Realm}:{password}");
            string ha2 = Md5($"{request.HttpMethod}:{field.GetValueOrDefault("uri")}");
            string expected = Md5($"{ha1}:{nonce}:{field.GetValueOrDefault("nc")}:{field.GetValueOrDefault("cnonce")}:{field.GetValueOrDefault("qop")}:{ha2}");
            return expected == field.GetValueOrDefault("response");
        }

        private static string Md5(string text)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }
}
