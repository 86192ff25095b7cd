/*
 * Obtains an access token from the tax authority's identity server with a password grant and keeps
 * the outcome in this instance's properties. consultar picks the URL and client id from App.config
 * by the produccion flag, posts the form, blocks on the response and reads its JSON, so a caller
 * checks IsFail and FailDescription after each call before using accessToken.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace Model.Concrete
{
    /// <summary>
    /// Token del servidor de identidad de Hacienda (password grant), de pruebas o de producción según
    /// las direcciones y client id de App.config.
    /// </summary>
    public class TokenHacienda
    {
        public void consultar(string usuario, string clave, bool produccion)
        {
            // Reset first so that a failure at any later step, including an exception, leaves
            // IsFail true and no token from an earlier call.
            this.IsFail = true;
            this.accessToken = null;
            try
            {
                string url = ConfigurationManager.AppSettings[produccion ? "UrlTokenProduccion" : "UrlTokenPruebas"];
                string clientId = ConfigurationManager.AppSettings[produccion ? "ClientIdProduccion" : "ClientIdPruebas"];
                var form = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "grant_type", "password" }, { "client_id", clientId },
                    { "username", usuario ?? "" }, { "password", clave ?? "" }
                });
                using (var client = new HttpClient())
                using (HttpResponseMessage response = client.PostAsync(url, form).Result)
                {
                    // Parsed before the status check because an error answer also carries JSON
                    // with error_description; a body that is not JSON throws and ends in the
                    // catch.
                    JObject json = JObject.Parse(response.Content.ReadAsStringAsync().Result);
                    if (response.IsSuccessStatusCode)
                    {
                        this.accessToken = (string)json["access_token"];
                        this.IsFail = this.accessToken == null;
                    }
                    // On failure the server's error_description wins, with the HTTP reason phrase
                    // as fallback; on success the description is cleared to null.
                    this.FailDescription = this.IsFail ? (string)json["error_description"] ?? response.ReasonPhrase : null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex);
                this.FailDescription = ex.GetBaseException().Message;
            }
        }

        public bool IsFail { get; set; }
        public string FailDescription { get; set; }
        public string accessToken { get; set; }
    }
}
