using System;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Xml.Linq;
using Model.Concrete;
using Model.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Model.Services
{
    /// <summary>
    /// La API de recepción de Hacienda (enviar un comprobante, consultar su estado) con el token del
    /// usuario de la API de la empresa, y lo que los servicios leen de la base de datos.
    /// </summary>
    internal class RecepcionHacienda
    {
        public Empresa Empresa { get; private set; }
        public bool Produccion { get; private set; }
        public string Error { get; private set; }

        public RecepcionHacienda()
        {
            this.Empresa = new EFEmpresaCRRepository().Empresas.FirstOrDefault();
            this.Produccion = new EFConfiguracionRepository().getConfiguracion()?.Produccion ?? false;
        }

        // El JSON que la API espera para el comprobante firmado.
        public string crearJson(string clave, XDocument xml, string tipoEmisor, string numeroEmisor, string tipoReceptor, string numeroReceptor, string consecutivoReceptor = null)
        {
            var json = new JObject
            {
                ["clave"] = clave,
                ["fecha"] = xml.Root.Elements().FirstOrDefault(e => e.Name.LocalName == "FechaEmision" || e.Name.LocalName == "FechaEmisionDoc")?.Value
                    ?? DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                ["emisor"] = new JObject { ["tipoIdentificacion"] = tipoEmisor, ["numeroIdentificacion"] = numeroEmisor }
            };
            if (!string.IsNullOrEmpty(numeroReceptor))
                json["receptor"] = new JObject { ["tipoIdentificacion"] = tipoReceptor, ["numeroIdentificacion"] = numeroReceptor };
            if (consecutivoReceptor != null)
                json["consecutivoReceptor"] = consecutivoReceptor;
            json["comprobanteXml"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(texto(xml)));
            return json.ToString(Formatting.None);
        }

        // El XML tal como se firmó (sin sangría, que rompería la firma).
        public static string texto(XDocument xml)
        {
            return (xml.Declaration != null ? xml.Declaration + "\n" : "") + xml.ToString(SaveOptions.DisableFormatting);
        }

        // POST del comprobante; true cuando Hacienda lo recibe (202). Todo es síncrono: las vistas
        // esperan los servicios con .Result en el hilo de la interfaz.
        public bool enviar(string json)
        {
            using (HttpClient client = cliente())
            {
                if (client == null) return false;
                HttpResponseMessage response = client.PostAsync(url(), new StringContent(json, Encoding.UTF8, "application/json")).Result;
                if (response.IsSuccessStatusCode) return true;
                this.Error = causa(response);
                return false;
            }
        }

        // Envía el comprobante firmado y, cuando Hacienda lo recibe, guarda en el historial el registro
        // con el XML y el JSON enviados (y su estado, si se pide); null si no lo recibe (Error dice por qué).
        public RegistroHistorial registrar(RegistroHistorial registro, XDocument xml, string json, bool consultarEstado = false)
        {
            if (!this.enviar(json)) return null;
            registro.FacturaXml = texto(xml);
            registro.JsonEnvio = json;
            registro.FechaCreacion = DateTime.Now;
            if (consultarEstado) this.consultar(registro);
            new EFRegistroHistorialRepository().save(registro);
            return registro;
        }

        // El estado del registro escrito en él; false si la consulta falla, con el motivo en error.
        public static bool consultarEstado(RegistroHistorial registro, out string error)
        {
            try
            {
                var recepcion = new RecepcionHacienda();
                bool consultado = recepcion.consultar(registro);
                error = recepcion.Error;
                return consultado;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex);
                error = ex.Message;
                return false;
            }
        }

        // GET del estado de la clave del registro y lo escribe en él; false si la consulta falla.
        public bool consultar(RegistroHistorial registro)
        {
            using (HttpClient client = cliente())
            {
                if (client == null) return false;
                HttpResponseMessage response = client.GetAsync(url() + "/" + registro.Clave).Result;
                if (!response.IsSuccessStatusCode)
                {
                    this.Error = causa(response);
                    return false;
                }
                string json = response.Content.ReadAsStringAsync().Result;
                JObject estado = JObject.Parse(json);
                string respuestaXml = Encoding.UTF8.GetString(Convert.FromBase64String((string)estado["respuesta-xml"] ?? ""));
                registro.EstadoFactura = (string)estado["ind-estado"];
                registro.IsRechazado = registro.EstadoFactura == "rechazado";
                registro.RespuestaXml = respuestaXml;
                registro.JsonRespuesta = json;
                registro.EstatusFactura = respuestaXml.Length == 0 ? registro.EstadoFactura
                    : XDocument.Parse(respuestaXml).Root.Elements().FirstOrDefault(e => e.Name.LocalName == "DetalleMensaje")?.Value;
                return true;
            }
        }

        private HttpClient cliente()
        {
            var token = new TokenHacienda();
            token.consultar(this.Empresa?.ApiUsuario, this.Empresa?.ApiClave, this.Produccion);
            if (token.IsFail)
            {
                this.Error = "Token: " + token.FailDescription;
                return null;
            }
            var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", token.accessToken);
            return client;
        }

        private string url()
        {
            return ConfigurationManager.AppSettings[this.Produccion ? "UrlRecepcionProduccion" : "UrlRecepcionPruebas"];
        }

        private static string causa(HttpResponseMessage response)
        {
            return string.Format("{0} {1}: {2}", (int)response.StatusCode, response.ReasonPhrase,
                response.Headers.Contains("X-Error-Cause") ? string.Join(" ", response.Headers.GetValues("X-Error-Cause")) : "");
        }
    }
}
