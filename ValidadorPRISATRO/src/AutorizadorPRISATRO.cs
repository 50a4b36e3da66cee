using System;
using System.Text;
using System.IO;
using System.Net.Http;
using System.Net;

namespace ValidadorPRISATRO
{
    /// <summary>
    /// Sends one prescription message to the remote authorization service over HTTP GET and returns
    /// the trimmed reply document.
    /// </summary>
    public class AutorizadorPRISATRO
    {
        private readonly HttpClient httpClient;
        #region "constructor"
        public AutorizadorPRISATRO()
        {
            httpClient = CrearHttpClient();
        }
        #endregion

        public string ValidarReceta(string mensaje, PrisatroParams prisatroParams)
        {
            return CallRest(mensaje, prisatroParams);
        }

        /// <summary>
        /// Crear el HttpClient con los headers necesarios
        /// </summary>
        /// <returns>Un HttpClient inicializado</returns>
        private HttpClient CrearHttpClient()
        {
            // Usar mayores protocolos de seguridad y permitir HTTP Expect 100/Continue
            System.Net.ServicePointManager.Expect100Continue = true;
            // Adds TLS 1.2 and drops SSL3 and TLS 1.0 while keeping any other protocol already
            // enabled; this setting is process-wide, not per client.
            System.Net.ServicePointManager.SecurityProtocol = (System.Net.ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12) & ~(SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls);
            // Crear un cliente http de .net
            var clienteHttp = new HttpClient(new HttpClientHandler() { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate});
            // La direccion base se lee de "urlPRISATRO"; sin esa clave queda la de siempre.
            clienteHttp.BaseAddress = new Uri(System.Configuration.ConfigurationManager.AppSettings["urlPRISATRO"] ?? @"https://tx.itcsoluciones.ar");
            // Agregar el Host a mano
            clienteHttp.DefaultRequestHeaders.Host = @"tx.itcsoluciones.ar";

            return clienteHttp;
        }


        /// <summary>
        /// Expects both the request and the reply to contain a MensajeADESFA root; if either is
        /// missing, IndexOf returns -1 and Substring throws.
        /// </summary>
        public string CallRest(string mensaje, PrisatroParams prisatroParams)
        {
            int start = mensaje.IndexOf("<MensajeADESFA");
            // Strips line breaks, tabs and every space so the whole document fits in one query
            // parameter; spaces inside element text are lost as well.
            mensaje = mensaje.Substring(start).Replace("\r\n", "").Replace("\t", "").Replace(" ", "");

            // The message is escaped as one query value, so '&', '#' and '+' in the XML reach the
            // service as written.
            string queryparams = "version=" + prisatroParams.Version + "&empresa=" + prisatroParams.Empresa+ "&actividad=" + prisatroParams.Actividad + "&licencia=" + prisatroParams.Licencia + "&mensaje=" + Uri.EscapeDataString(mensaje);
            string result = null;

            // Correr codigo async en codigo syncrono tiene sus complicaciones, esta es nuestra forma
            // Pedir la validacion a prisatro
            var respuesta = httpClient.GetAsync("/sitelrest/v1/txs/xml?" + queryparams).Result;

            // Pillarse el cuerpo del mensaje
            using (var stream = new StreamReader(respuesta.Content.ReadAsStreamAsync().Result, Encoding.UTF8))
            {
                // Reads the body to its end, so a chunked or decompressed reply, which has no
                // Content-Length, arrives whole.
                result = stream.ReadToEnd();
            }


            // The reply arrives with the inner document entity-escaped, so it is unescaped before
            // searching for the tags.
            result = result.Replace("&lt;", "<").Replace("&gt;", ">");
            // Recortar el documento para que quede solo la raiz <MensajeADESFA></MensajeADESFA>
            int primerIndice = result.IndexOf("<MensajeADESFA");
            // Adds 16, the length of "</MensajeADESFA>", so the cut ends after the closing tag.
            int segundoIndice = result.IndexOf("</MensajeADESFA") + 16;
            string xmlRta = result.Substring(primerIndice, segundoIndice - primerIndice);

            return xmlRta;
        }

    }

    public class PrisatroParams
    {
        public string Version { get; set; }

        public string Empresa { get; set; }

        public string Actividad { get; set; }

        public string Licencia { get; set; }
    }
}
