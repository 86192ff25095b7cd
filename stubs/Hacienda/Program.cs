// Stand-in for the Ministerio de Hacienda's identity server (password grant token, Keycloak style) and its
// reception API (POST .../recepcion, GET .../recepcion/{clave}), which cannot be reached here.
// Usage: mono Hacienda.exe PORT USERNAME PASSWORD   (listens on http://127.0.0.1:PORT/ only; state in memory)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Hacienda
{
    public class Program
    {
        const int ExpiresIn = 300;

        class Token { public string Usuario; public DateTime Vence; }

        readonly string usuario, clave;
        readonly object candado = new object();
        readonly Dictionary<string, Token> accessTokens = new Dictionary<string, Token>();
        readonly Dictionary<string, Comprobante> comprobantes = new Dictionary<string, Comprobante>();

        public Program(string usuario, string clave) { this.usuario = usuario; this.clave = clave; }

        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 3 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: mono Hacienda.exe PORT USERNAME PASSWORD");
                return 2;
            }
            var program = new Program(args[1], args[2]);
            var listener = new HttpListener();
            string prefix = string.Format("http://127.0.0.1:{0}/", port);
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("listening on " + prefix);
            // Ctrl-C and SIGTERM end the process (nothing to save: everything is in memory).
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { break; }
                ThreadPool.QueueUserWorkItem(_ => program.atender(context));
            }
            return 0;
        }

        void atender(HttpListenerContext context)
        {
            var req = context.Request;
            var res = context.Response;
            string path = req.Url.AbsolutePath.TrimEnd('/');
            try
            {
                string body;
                using (var reader = new StreamReader(req.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                // Only these three routes exist and the realm path before them is ignored; any
                // other request, including a Keycloak logout, answers 404.
                if (req.HttpMethod == "POST" && path.EndsWith("/token")) token(body, res);
                else if (req.HttpMethod == "POST" && path.EndsWith("/recepcion")) recepcion(req, body, res);
                else if (req.HttpMethod == "GET" && Regex.IsMatch(path, "/recepcion/[^/]+$")) estado(req, path.Substring(path.LastIndexOf('/') + 1), res);
                else error(res, 404, "Recurso no encontrado: " + req.HttpMethod + " " + path);
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + ex);
                try { error(res, 500, "Error interno: " + ex.Message); } catch (Exception) { }
            }
            Console.WriteLine("{0} {1} {2} -> {3}", DateTime.Now.ToString("HH:mm:ss"), req.HttpMethod, req.Url.AbsolutePath, res.StatusCode);
            try { res.Close(); } catch (Exception) { }
        }

        // ---- identity server ----

        void token(string body, HttpListenerResponse res)
        {
            var form = parseForm(body);
            string grant = valor(form, "grant_type"), client = valor(form, "client_id");
            // Only the password grant is accepted; a refresh_token grant, which Keycloak supports,
            // gets 400 unsupported_grant_type here.
            if (grant != "password")
            {
                json(res, 400, new JObject { ["error"] = "unsupported_grant_type", ["error_description"] = "Unsupported grant_type" });
                return;
            }
            if (client != "api-stag" && client != "api-prod")
            {
                json(res, 401, new JObject { ["error"] = "invalid_client", ["error_description"] = "Invalid client credentials" });
                return;
            }
            if (valor(form, "username") != usuario || valor(form, "password") != clave)
            {
                json(res, 401, new JObject { ["error"] = "invalid_grant", ["error_description"] = "Invalid user credentials" });
                return;
            }
            string access = aleatorio();
            lock (candado) accessTokens[access] = new Token { Usuario = usuario, Vence = DateTime.UtcNow.AddSeconds(ExpiresIn) };
            // Unlike a Keycloak password grant, the answer has no refresh_token or
            // refresh_expires_in, and the access token is an opaque random string rather than a
            // signed JWT, so a client that refreshes tokens or reads claims from them cannot be
            // exercised against this stub.
            json(res, 200, new JObject
            {
                ["access_token"] = access, ["expires_in"] = ExpiresIn, ["token_type"] = "bearer", ["not-before-policy"] = 0,
                ["session_state"] = Guid.NewGuid().ToString(), ["scope"] = "profile email"
            });
        }

        // The user name the bearer token was issued to, or null (then 401 was answered).
        string autorizado(HttpListenerRequest req, HttpListenerResponse res)
        {
            string auth = req.Headers["Authorization"] ?? "";
            Token t = null;
            if (auth.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase))
                lock (candado)
                    if (accessTokens.TryGetValue(auth.Substring(7).Trim(), out t) && t.Vence < DateTime.UtcNow) t = null;
            if (t == null) error(res, 401, "Token inválido o vencido");
            return t == null ? null : t.Usuario;
        }

        // ---- reception API ----

        void recepcion(HttpListenerRequest req, string body, HttpListenerResponse res)
        {
            string usuarioToken = autorizado(req, res);
            if (usuarioToken == null) return;
            JObject o;
            try { o = JsonConvert.DeserializeObject<JObject>(body, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }); }
            catch (Exception) { o = null; }
            if (o == null) { error(res, 400, "El cuerpo del mensaje no es un JSON válido"); return; }
            string claveDoc = cadena(o["clave"]), xml64 = cadena(o["comprobanteXml"]);
            if (string.IsNullOrEmpty(claveDoc)) { error(res, 400, "Falta el parámetro clave"); return; }
            if (!Regex.IsMatch(claveDoc, "^[0-9]{50}$")) { error(res, 400, "El parámetro clave no tiene 50 dígitos"); return; }
            if (string.IsNullOrEmpty(xml64)) { error(res, 400, "Falta el parámetro comprobanteXml"); return; }
            byte[] xml;
            try { xml = Convert.FromBase64String(xml64); }
            catch (FormatException) { error(res, 400, "El parámetro comprobanteXml no está en base64"); return; }
            Comprobante c;
            try { c = Comprobante.Recibir(claveDoc, cadena(o["fecha"]), o["emisor"] as JObject, o["receptor"] as JObject, xml, usuarioToken); }
            catch (System.Xml.XmlException ex) { error(res, 400, "El comprobanteXml no es un XML válido: " + ex.Message); return; }
            lock (candado)
            {
                if (comprobantes.ContainsKey(claveDoc))
                {
                    error(res, 400, "El comprobante [" + claveDoc + "] ya fue recibido anteriormente.");
                    return;
                }
                comprobantes[claveDoc] = c;
            }
            Console.WriteLine("  {0} {1}: {2}", claveDoc, c.Estado, c.Detalle);
            res.StatusCode = 202;
        }

        void estado(HttpListenerRequest req, string claveDoc, HttpListenerResponse res)
        {
            if (autorizado(req, res) == null) return;
            Comprobante c;
            lock (candado) comprobantes.TryGetValue(claveDoc, out c);
            if (c == null) { error(res, 404, "El comprobante [" + claveDoc + "] no ha sido recibido."); return; }
            json(res, 200, new JObject
            {
                ["clave"] = c.Clave, ["fecha"] = c.Fecha, ["ind-estado"] = c.Estado,
                ["respuesta-xml"] = Convert.ToBase64String(c.RespuestaXml)
            });
        }

        // ---- helpers ----

        static Dictionary<string, string> parseForm(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (string par in body.Split('&'))
            {
                if (par.Length == 0) continue;
                int i = par.IndexOf('=');
                string k = i < 0 ? par : par.Substring(0, i), v = i < 0 ? "" : par.Substring(i + 1);
                form[Uri.UnescapeDataString(k.Replace('+', ' '))] = Uri.UnescapeDataString(v.Replace('+', ' '));
            }
            return form;
        }

        static string cadena(JToken t) { return t is JValue v && v.Value != null ? Convert.ToString(v.Value, System.Globalization.CultureInfo.InvariantCulture) : null; }

        static string valor(Dictionary<string, string> form, string k) { string v; return form.TryGetValue(k, out v) ? v : null; }

        static string aleatorio()
        {
            var b = new byte[32];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(b);
            return Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        static void json(HttpListenerResponse res, int status, JObject o)
        {
            byte[] b = Encoding.UTF8.GetBytes(o.ToString(Formatting.None));
            res.StatusCode = status;
            res.ContentType = "application/json";
            res.ContentLength64 = b.Length;
            res.OutputStream.Write(b, 0, b.Length);
        }

        static void error(HttpListenerResponse res, int status, string causa)
        {
            res.StatusCode = status;
            // Header values must be ASCII-safe on the wire; the real API sends plain text here.
            var ascii = new StringBuilder();
            foreach (char ch in causa.Normalize(NormalizationForm.FormD))
                if (ch >= ' ' && ch < 127) ascii.Append(ch);
            res.Headers["X-Error-Cause"] = ascii.ToString();
            if (status == 401) res.Headers["WWW-Authenticate"] = "Bearer";
        }
    }
}
