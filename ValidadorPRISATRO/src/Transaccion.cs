/*
 * Processes each XML request in the IDA folder: it normalizes some fields of the message, saves it
 * over the input and into BKP, removes the input, sends it through AutorizadorPRISATRO and writes
 * the reply into RTA under the same file name. DondeEstoy records the step reached, so
 * InformarError can put it in the error reply when a file fails. InformarError relies on the
 * dirRta that EnviarValidacion stores first.
 */
using System;
using System.IO;
using System.Xml;


namespace ValidadorPRISATRO
{
    public class Transaccion
    {
        /// <summary>
        /// Directorio que contiene  los XML a procesar.
        /// </summary>
        public DirectoryInfo dirIda
        {
            get;set;
        }

        /// <summary>
        /// Directorio que contendra los archivos XML resultado del procesamiento
        /// </summary>
        public DirectoryInfo dirRta
        {
            get;set;
        }

        /// <summary>
        /// Utilizada para control de error.
        /// </summary>
        public string DondeEstoy
        {
            get;set;
        }

        /// <summary>
        /// A failure on one file is reported and the loop goes on with the next file; a failure
        /// listing the folder ends the sweep silently through the outer catch.
        /// </summary>
        public void EnviarValidacion(DirectoryInfo dirIda, DirectoryInfo dirRta, DirectoryInfo dirBackup, PrisatroParams prisatroParams)
        {
            DondeEstoy = "1";
            this.dirIda = dirIda;
            this.dirRta = dirRta;
            try
            {

                // buscar archivos en formato XML en el directorio IDA.
                foreach (var item in dirIda.GetFiles("*.xml"))
                {
                    if (item.Exists) // el archivo existe
                    {
                        string ArchivoXML = item.FullName;
                        string NombreArchivo = item.Name;
                        // respaldar archivo XML de entrada en backup
                        try
                        {
                            // File.Copy does not overwrite, so when BKP already holds a file of
                            // that name the copy throws and is ignored; the backup is rewritten at
                            // step 4.1 anyway.
                            File.Copy(ArchivoXML, string.Format(@"{0}\{1}", dirBackup.FullName, NombreArchivo));
                        }
                        catch (Exception)
                        {
                        }
                        
                        try
                        {
                            DondeEstoy = "2";
                            // me abro el archivo xml y leo el contenido del mismo
                            StreamReader Archivo = new StreamReader(ArchivoXML);
                            string mensaje = Archivo.ReadToEnd();
                            Archivo.Close();
                            // cargar el documento xml a partir del string
                            XmlDocument xmlDocument = new XmlDocument();
                            // The replacement runs on the raw text before parsing, so it changes
                            // tag names and values alike.
                            mensaje = mensaje.Replace("cvc2", "CSC");
                            xmlDocument.LoadXml(mensaje);

                            // A root that is not found, or XML that does not parse, raises an
                            // exception that the generic catch turns into an error reply before
                            // deleting the file.
                            XmlNode root = xmlDocument.SelectSingleNode("/MensajeADESFA");
                            root.Attributes.RemoveAll();

                            XmlNode encabezado = xmlDocument.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje");

                            XmlElement CodAccion = encabezado["CodAccion"];
                            string cod = encabezado["CodAccion"].InnerText;
                            // Leading zeros are dropped, e.g. "020010" becomes "20010"; tipo_txt
                            // is read after this, so the comparison below sees the trimmed code.
                            CodAccion.InnerText = cod.TrimStart('0');

                            string tipo_txt = encabezado["CodAccion"].InnerText;

                            string codigo_empresa = xmlDocument.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Prestador/Codigo").InnerText;

                            var financiador = xmlDocument.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Financiador");

                            // The financier Cuit is overwritten with a fixed value; a missing
                            // Financiador or Cuit element throws and the file gets an error reply.
                            financiador["Cuit"].InnerText = "30546741253";

                            DondeEstoy = "2.1";
                            XmlNode credencial = xmlDocument.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Credencial");
                            string contratistaRegimen = credencial["Plan"].InnerText;
                            XmlElement credencialPlan = credencial["Plan"];
                            // The plan code also loses its leading zeros, e.g. "0042" becomes
                            // "42".
                            credencialPlan.InnerText = contratistaRegimen.TrimStart('0');

                            // EsProvisorio is set to "N" for every action code except 20010, and
                            // only when the element is present.
                            if ((tipo_txt != "20010") && (credencial.SelectSingleNode("EsProvisorio") != null))
                            {
                                credencial["EsProvisorio"].InnerText = "N";
                            }

                            DondeEstoy = "2.2";

                            var prestador = xmlDocument.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Prestador");

                            string institutoMedico = prestador["Codigo"].InnerText;

                            XmlElement CodigoPresta = prestador["Codigo"];
                            // Zeros are trimmed before whitespace, so "0015 " becomes "15" while "
                            // 0015" keeps its zeros as "0015".
                            institutoMedico = CodigoPresta.InnerText = institutoMedico.TrimStart('0').Trim();


                            string respuesta = "";
                           
                            DondeEstoy = "3";

                            encabezado = xmlDocument.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje");

                            XmlWriterSettings settings = new XmlWriterSettings();
                            settings.Indent = true;
                            settings.NewLineOnAttributes = false;
                            // Saving over the input produces the text sent below; CallRest strips
                            // this indentation again and drops everything before <MensajeADESFA,
                            // the XML declaration included.
                            using (XmlWriter writer = XmlWriter.Create(ArchivoXML, settings))
                            { xmlDocument.Save(writer); }
                            DondeEstoy = "4";
                            // Re-reading the saved file makes mensaje the normalized document
                            // rather than the received text.
                            StreamReader Archivo1 = new StreamReader(ArchivoXML);
                            mensaje = Archivo1.ReadToEnd();
                            Archivo1.Close();


                            if (!string.IsNullOrWhiteSpace(mensaje))
                            {
                                DondeEstoy = "4.1";
                                // This overwrites the BKP copy, so the backup ends up holding the
                                // normalized message, not the received one.
                                StreamWriter wri = new StreamWriter(string.Format(@"{0}\{1}", dirBackup.FullName, NombreArchivo));
                                wri.WriteLine(mensaje);
                                wri.Close();
                                DondeEstoy = "4.2";
                            }

                            DondeEstoy = "5";

                            try
                            {
                                // The input leaves IDA before the service is called, so a failed
                                // call is not repeated on the next sweep; a failed delete is
                                // ignored and the file is processed again.
                                File.Delete(ArchivoXML);
                            }
                            catch (Exception)
                            {
                                
                            }
                            

                            AutorizadorPRISATRO autorizador = new AutorizadorPRISATRO();
                            // Respondemos
                            respuesta = autorizador.ValidarReceta(mensaje, prisatroParams);

                            if (!string.IsNullOrWhiteSpace(respuesta))
                            {
                                DondeEstoy = "8";
                                // The reply keeps the input's file name, so requests and answers
                                // pair up by name; a blank reply writes nothing.
                                StreamWriter w = new StreamWriter(string.Format(@"{0}\{1}", dirRta.FullName, NombreArchivo));
                                w.WriteLine(respuesta);
                                w.Close();
                                DondeEstoy = "9";
                            }
                        }
                        catch (AggregateException e)
                        {
                            // The blocking .Result calls in CallRest wrap failures in
                            // AggregateException; the inner exception is reported so the reply
                            // shows the real cause, with DondeEstoy still at "5".
                            InformarError(NombreArchivo, e.InnerException);
                        }
                        catch (Exception e)
                        {
                            InformarError(NombreArchivo, e);
                            // A file that failed before step 5 leaves IDA once its error is
                            // written, so it is not answered again on every sweep.
                            try
                            {
                                File.Delete(ArchivoXML);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                
                // no haremos nada, porq es un directorio de la cual no tenemos acceso.
            }
        }

        /// <summary>
        /// Removes the first node that the XPath in nodeText selects under nodo; RemoveChild throws
        /// unless that node is a direct child, and a null nodo or no match does nothing.
        /// </summary>
        private static void RemoveXmlChild(XmlNode nodo, string nodeText)
        {
            if (nodo == null)
                return;

            XmlNode node = nodo.SelectSingleNode(nodeText);
            if (node != null)
            {
                nodo.RemoveChild(node);
            }
        }

        /// <summary>
        /// Colocar la informacion de error en el archivo XML
        /// </summary>
        private void InformarError(string ArchivoXML, Exception Ex)
        {
            
            string Mensaje = null;
            // A FormatException's message is written as the whole reply, without the XML wrapper
            // or step marker.
            if (Ex is System.FormatException)
            {
                Mensaje = Ex.Message;
            }
            else
            {
                // Generic error reply with general response code 99; the placeholder receives the
                // step marker, the message and the stack trace, escaped as XML text.
                Mensaje = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>\r\n<MensajeADESFA><EncabezadoMensaje><Rta><CodRtaGeneral>99</CodRtaGeneral>\r\n\t\t\t<Descripcion>{ERROR}</Descripcion>\r\n\t\t\t<Mensaje></Mensaje>\r\n\t\t</Rta>\r\n\t</EncabezadoMensaje>\r\n</MensajeADESFA>\r\n";
                Mensaje = Mensaje.Replace("{ERROR}", System.Security.SecurityElement.Escape(DondeEstoy + "|" + Ex.Message + Ex.StackTrace)); // retorna en el mensaje el error y el lugar de ejecucion para validacion de error
            }

            
            // The parameter holds the file name only; the reply replaces any file of that name in
            // RTA and is written in ISO-8859-1, matching the template's declaration.
            StreamWriter w = new StreamWriter(string.Format(@"{0}\{1}", dirRta.FullName, ArchivoXML), false, System.Text.Encoding.GetEncoding("iso-8859-1"));
            w.WriteLine(Mensaje);
            w.Close();
        }
    }
}
