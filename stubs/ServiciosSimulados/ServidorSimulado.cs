// Servicio simulado (stand-in) de los servicios externos que no se pueden alcanzar desde aqui: los
// servicios SOAP de validacion de los financiadores (validarXML, y getRequestFarmaciaADESFA y
// getCancelationFarmaciaADESFA de wsPadron) y el servicio REST de PRISATRO (GET /sitelrest/v1/txs/xml).
// No es ninguno de esos servicios: responde el mismo MensajeADESFA recibido con una Rta que dice que
// operacion respondio, con que CodAccion y que empresa. Comprime con gzip cuando el pedido lo acepta.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace ServiciosSimulados
{
    public class ServidorSimulado : IDisposable
    {
        public const int Puerto = 8731;

        private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        private readonly TcpListener escucha = new TcpListener(IPAddress.Loopback, Puerto);

        public void Iniciar()
        {
            escucha.Start();
            new Thread(Aceptar) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            escucha.Stop();
        }

        private void Aceptar()
        {
            try
            {
                while (true)
                {
                    TcpClient cliente = escucha.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(x => Atender(cliente));
                }
            }
            catch (Exception)
            {
                // Dispose corta la espera de AcceptTcpClient.
            }
        }

        #region HTTP
        private static void Atender(TcpClient cliente)
        {
            using (cliente)
            {
                NetworkStream flujo = cliente.GetStream();
                string estado = "200 OK", tipo = "text/xml; charset=utf-8", respuesta, aceptada = "";
                try
                {
                    string[] lineas = LeerEncabezado(flujo).Split(new[] { "\r\n" }, StringSplitOptions.None);
                    string[] pedido = lineas[0].Split(' ');
                    var encabezados = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 1; i < lineas.Length; i++)
                    {
                        int dosPuntos = lineas[i].IndexOf(':');
                        if (dosPuntos > 0)
                            encabezados[lineas[i].Substring(0, dosPuntos).Trim()] = lineas[i].Substring(dosPuntos + 1).Trim();
                    }
                    encabezados.TryGetValue("Accept-Encoding", out aceptada);
                    if (encabezados.ContainsKey("Expect"))
                        Escribir(flujo, "HTTP/1.1 100 Continue\r\n\r\n");

                    string largo;
                    byte[] cuerpo = new byte[encabezados.TryGetValue("Content-Length", out largo) ? int.Parse(largo) : 0];
                    for (int leidos = 0; leidos < cuerpo.Length; )
                        leidos += flujo.Read(cuerpo, leidos, cuerpo.Length - leidos);

                    if (pedido[0] == "GET" && pedido[1].StartsWith("/sitelrest/v1/txs/xml?"))
                    {
                        tipo = "application/xml; charset=utf-8";
                        respuesta = ResponderPRISATRO(pedido[1].Substring(pedido[1].IndexOf('?') + 1));
                    }
                    else
                    {
                        respuesta = ResponderSoap(pedido[1], Encoding.UTF8.GetString(cuerpo));
                    }
                }
                catch (Exception e)
                {
                    // Un pedido que no se entiende recibe un error, sin cortar el servicio.
                    estado = "500 Internal Server Error";
                    // A request that cannot be read gets a 500 status whose body is the exception
                    // message as plain text, not the SOAP 1.1 Fault envelope that SOAP 1.1
                    // services send with a 500 error, so a SOAP client sees an unexpected content
                    // type here instead of a fault it can parse.
                    tipo = "text/plain; charset=utf-8";
                    respuesta = e.Message;
                }

                byte[] datos = Encoding.UTF8.GetBytes(respuesta);
                string codificacion = "";
                if ((aceptada ?? "").Contains("gzip"))
                {
                    var comprimido = new MemoryStream();
                    using (var gzip = new GZipStream(comprimido, CompressionMode.Compress))
                        gzip.Write(datos, 0, datos.Length);
                    datos = comprimido.ToArray();
                    codificacion = "Content-Encoding: gzip\r\n";
                }
                try
                {
                    Escribir(flujo, "HTTP/1.1 " + estado + "\r\nContent-Type: " + tipo + "\r\n" + codificacion + "Content-Length: " + datos.Length + "\r\nConnection: close\r\n\r\n");
                    flujo.Write(datos, 0, datos.Length);
                }
                catch (IOException)
                {
                    // El cliente ya cerro la conexion.
                }
            }
        }

        private static string LeerEncabezado(Stream flujo)
        {
            var encabezado = new StringBuilder();
            while (!encabezado.ToString().EndsWith("\r\n\r\n"))
            {
                int b = flujo.ReadByte();
                if (b < 0)
                    break;
                encabezado.Append((char)b);
            }
            return encabezado.ToString().TrimEnd();
        }

        private static void Escribir(Stream flujo, string texto)
        {
            byte[] datos = Encoding.ASCII.GetBytes(texto);
            flujo.Write(datos, 0, datos.Length);
        }
        #endregion

        #region Servicios
        /// <summary>
        /// Una llamada SOAP 1.1: la operacion es el primer elemento del Body; empresa viene como
        /// parametro (validarXML) o como Username del AuthHeader (wsPadron).
        /// </summary>
        private static string ResponderSoap(string ruta, string sobre)
        {
            var pedido = new XmlDocument();
            pedido.LoadXml(sobre);
            var ns = new XmlNamespaceManager(pedido.NameTable);
            ns.AddNamespace("s", Soap);
            XmlElement operacion = (XmlElement)pedido.SelectSingleNode("/s:Envelope/s:Body/*", ns);
            XmlNode empresa = operacion.SelectSingleNode("*[local-name()='empresa']")
                ?? pedido.SelectSingleNode("/s:Envelope/s:Header/*/*[local-name()='Username']", ns);
            XmlNode mensaje = operacion.SelectSingleNode("*[local-name()='mensaje']");

            string rta = ResponderMensaje(ruta + " " + operacion.LocalName, empresa == null ? "" : empresa.InnerText, mensaje == null ? "" : mensaje.InnerText);

            var respuesta = new XmlDocument();
            respuesta.LoadXml("<s:Envelope xmlns:s=\"" + Soap + "\"><s:Body/></s:Envelope>");
            XmlElement resultado = respuesta.CreateElement(operacion.LocalName + "Response", operacion.NamespaceURI);
            string nombre = operacion.LocalName == "validarXML" ? "respuesta" : operacion.LocalName + "Result";
            resultado.AppendChild(respuesta.CreateElement(nombre, operacion.NamespaceURI)).InnerText = rta;
            respuesta.DocumentElement.FirstChild.AppendChild(resultado);
            return respuesta.OuterXml;
        }

        /// <summary>
        /// GET con version, empresa, actividad, licencia y mensaje en la consulta; el MensajeADESFA
        /// de la respuesta viaja escapado (&amp;lt; &amp;gt;) dentro del cuerpo.
        /// </summary>
        private static string ResponderPRISATRO(string consulta)
        {
            var parametros = new Dictionary<string, string>();
            foreach (string par in consulta.Split('&'))
            {
                int igual = par.IndexOf('=');
                if (igual > 0)
                    parametros[par.Substring(0, igual)] = Uri.UnescapeDataString(par.Substring(igual + 1));
            }
            string empresa, mensaje;
            parametros.TryGetValue("empresa", out empresa);
            parametros.TryGetValue("mensaje", out mensaje);

            XmlElement cuerpo = new XmlDocument().CreateElement("string");
            cuerpo.InnerText = ResponderMensaje("/sitelrest/v1/txs/xml", empresa, mensaje);
            return cuerpo.OuterXml;
        }

        /// <summary>
        /// Devuelve el MensajeADESFA recibido con su Rta: CodRtaGeneral 0 si el mensaje es un
        /// MensajeADESFA, 1 si no lo es.
        /// </summary>
        private static string ResponderMensaje(string operacion, string empresa, string mensaje)
        {
            var doc = new XmlDocument();
            XmlNode encabezado = null;
            string error = null;
            try
            {
                doc.LoadXml(mensaje ?? "");
                encabezado = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje");
            }
            catch (XmlException e)
            {
                error = e.Message;
            }
            string codigo = encabezado == null ? "1" : "0";
            if (encabezado == null)
            {
                doc.LoadXml("<MensajeADESFA><EncabezadoMensaje/></MensajeADESFA>");
                encabezado = doc.DocumentElement.FirstChild;
            }

            XmlNode codAccion = encabezado["CodAccion"];
            XmlNode rta = encabezado["Rta"] ?? encabezado.AppendChild(doc.CreateElement("Rta"));
            rta.RemoveAll();
            rta.AppendChild(doc.CreateElement("CodRtaGeneral")).InnerText = codigo;
            rta.AppendChild(doc.CreateElement("Descripcion")).InnerText = operacion + " CodAccion " + (codAccion == null ? "" : codAccion.InnerText)
                + " empresa " + empresa + (error == null ? "" : ": el mensaje no es un MensajeADESFA " + error);
            return doc.OuterXml;
        }
        #endregion
    }
}
