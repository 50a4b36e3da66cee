/*
 * Polls a request folder for XML files, adjusts some of them by payer code, sends each to the
 * matching validation web service and writes the answer to a response folder. Validador runs a
 * one-shot timer; each tick creates a Transaccion and calls EnviarValidacion with the three
 * folders, then restarts the timer only while EnEjecucion is true, so passes never overlap.
 * EnviarValidacion copies each request to the backup folder, parses it, edits header fields,
 * deletes it from IDA, calls the service and writes the reply under the same file name in RTA.
 * Failures become error reply files from InformarError, tagged with the DondeEstoy stage reached.
 */
using System;

namespace ValidadorSYVODEX
{
    /// <summary>
    /// Handles one pass over the request folder; a new instance is made for each timer tick, so the
    /// stage marker and folder fields do not carry over between passes.
    /// </summary>
    public class Transaccion
    {
        public System.IO.DirectoryInfo dirIda { get; set; }

        /// <summary>
        /// Kept on the instance because InformarError reads this field rather than a parameter;
        /// both folder fields are assigned at the start of EnviarValidacion, before any error reply
        /// can be written.
        /// </summary>
        public System.IO.DirectoryInfo dirRta { get; set; }

        /// <summary>
        /// Stage reached for the file in progress, from "1" to "9"; InformarError puts it in front
        /// of the error text so a reply shows how far processing got.
        /// </summary>
        public string DondeEstoy { get; set; }

        /// <summary>
        /// Each file has its own try, so one bad request does not stop the rest. The outer catch
        /// covers failures such as listing the folder, which end the pass quietly until the next
        /// tick.
        /// </summary>
        public void EnviarValidacion(System.IO.DirectoryInfo dirIda, System.IO.DirectoryInfo dirRta, System.IO.DirectoryInfo dirBackup)
        {
            DondeEstoy = "1";

            this.dirIda = dirIda;
            this.dirRta = dirRta;

            try
            {
                foreach (System.IO.FileInfo Archivo in dirIda.GetFiles("*.xml"))
                {
                    if (Archivo.Exists)
                    {
                        string ArchivoXML = Archivo.FullName;
                        string Name = Archivo.Name;

                        #region backupIda
                        try
                        {
                            // File.Copy without overwrite throws when a backup of the same name
                            // already exists; the empty catch keeps the older copy and carries on.
                            System.IO.File.Copy(ArchivoXML, string.Format(@"{0}\{1}", dirBackup.FullName, Name));
                        }
                        catch { }
                        #endregion

                        try
                        {
                            DondeEstoy = "2";
                            var lector = new System.IO.StreamReader(ArchivoXML);
                            var mensaje = lector.ReadToEnd();
                            lector.Close();

                            var doc = new System.Xml.XmlDocument();
                            // With no resolver, no external DTDs or entities are fetched while the
                            // request is parsed.
                            doc.XmlResolver = null;
                            doc.LoadXml(mensaje);

                            var node = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje");
                            // A missing element makes node null and throws here. The request then
                            // gets an error reply instead of being sent, and leaves IDA.
                            bool EsCancelacion = node["CodAccion"].InnerText == "20010";

                            node = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Financiador");
                            var CodigoFinanciador = node["Codigo"].InnerText;

                            node = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Formulario");
                            var NumeroFormulario = node["Numero"].InnerText;

                            // For these three codes the root gets version="2.0" and
                            // Preautorizacion/Codigo is set from the form number: "1" gives "0",
                            // any other value gives "1".
                            if (CodigoFinanciador == "ASOCIART" || CodigoFinanciador == "SMGART" || CodigoFinanciador == "PROVINCIA")
                            {
                                #region ATTR version
                                System.Xml.XmlAttribute attr;
                                attr = doc.CreateAttribute("version");
                                attr.Value = "2.0";
                                node = doc.SelectSingleNode("/MensajeADESFA");
                                node.Attributes.SetNamedItem(attr);
                                #endregion

                                #region Checkear Preautorizaciones=0 (Definitivos) y los del mutual=1 (Provisorios)
                                node = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Preautorizacion");
                                node["Codigo"].InnerText = NumeroFormulario == "1" ? "0" : "1";
                                #endregion

                                mensaje = doc.InnerXml;
                            }
                            //Para los que son preautorizaciones
                            if (CodigoFinanciador == "JERSALUD" || CodigoFinanciador == "EXPERTA")
                            {
                                // node still points to Formulario from the lookup above, so Numero
                                // here is the form number. Example: form "4521" becomes "999" and
                                // Preautorizacion/Codigo receives "4521"; forms "1" and "999" are
                                // left as they are.
                                if (NumeroFormulario != "1" && NumeroFormulario != "999")
                                {
                                    node["Numero"].InnerText = "999";
                                    node = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Preautorizacion");
                                    node["Codigo"].InnerText = NumeroFormulario;
                                }
                            }
                            //Para los que son directos!!!
                            else if (CodigoFinanciador == "OSFATLYF")
                            {
                                // Same Formulario node as above; only the form number is replaced,
                                // with no Preautorizacion change.
                                if (NumeroFormulario != "1" && NumeroFormulario != "999")
                                {
                                    node["Numero"].InnerText = "999";
                                }

                                node = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Beneficiario");
                                node["Apellido"].InnerText = "AFILIADO OSFATLYF";


                                node = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Credencial");
                                var CredencialSolo = node["Numero"].InnerText;

                                // The inserts go right to left using offsets from the original
                                // length, so no insert shifts a later position. Example:
                                // "1234567890" becomes "12345678/90", then "1234567-8/90", then
                                // "12-34567-8/90". Numbers shorter than 10 characters are sent
                                // unchanged.
                                if (CredencialSolo.Length >= 10)
                                {
                                    node["Numero"].InnerText = CredencialSolo.Insert(CredencialSolo.Length - 2, "/")
                                                                             .Insert(CredencialSolo.Length - 3, "-")
                                                                             .Insert(CredencialSolo.Length - 8, "-");
                                }
                            }

                            // Serialized again after all edits, so every payer path sends the
                            // edited document.
                            mensaje = doc.InnerXml;
                            DondeEstoy = "5";
                            try
                            {
                                #region elimino del IDA
                                // The request leaves IDA before the call, so a failed or hanging
                                // call is not retried on the next tick; the backup copy is then
                                // the only remaining input.
                                System.IO.File.Delete(ArchivoXML);
                                #endregion
                            }
                            catch { }
                            DondeEstoy = "6";
                            // Process-wide ServicePointManager setting that turns off the Expect:
                            // 100-continue handshake for later HTTP requests, including these
                            // service calls.
                            System.Net.ServicePointManager.Expect100Continue = false;

                            string Respuesta = null;
                            // Each payer code picks its own client; the GENERALOS client serves
                            // four codes that differ only in the second argument. A code not
                            // listed leaves Respuesta null.
                            if (CodigoFinanciador == "PENITENC")
                            {
                                Respuesta = new ValidacionPenitenciario.ValidacionServicio().validarXML("1.0", "VELRALIX", "X", "0", mensaje);
                            }
                            else if (CodigoFinanciador == "JERSALUD")
                            {
                                Respuesta = new ValidacionJerarquicos.ValidacionServicio().validarXML("1.0", "VELRALIX", "X", "0", mensaje);
                            }
                            else if (CodigoFinanciador == "EXPERTA")
                            {
                                Respuesta = new ValidacionEXPERTA.ValidacionPortClient().validarXML("1.0", "VELRALIX", "X", "0", mensaje);
                            }
                            else if (CodigoFinanciador == "OSFATLYF")
                            {
                                Respuesta = new ValidacionOSFATLYF.ValidacionPortClient().validarXML("1.0", "VELRALIX", "X", "0", mensaje);
                            }
                            else if (CodigoFinanciador == "ASOCIART")
                            {
                                Respuesta = new ValidacionGENERALOS.ValidacionPortClient().validarXML("1.0", "19", "X", "0", mensaje);
                            }
                            else if (CodigoFinanciador == "OSPF")
                            {
                                Respuesta = new ValidacionGENERALOS.ValidacionPortClient().validarXML("1.0", "35", "X", "0", mensaje);
                            }
                            else if (CodigoFinanciador == "SMGART")
                            {
                                Respuesta = new ValidacionGENERALOS.ValidacionPortClient().validarXML("1.0", "11", "X", "0", mensaje);
                            }
                            else if (CodigoFinanciador == "ANDINA")
                            {
                                Respuesta = new ValidacionGENERALOS.ValidacionPortClient().validarXML("1.0", "21", "X", "0", mensaje);
                            }
                            else if (CodigoFinanciador == "957")
                            {
                                Respuesta = new ValidacionLASEGUNDA.ValidacionPortClient().validarXML("1.0", "VELRALIX", "X", "0", mensaje);
                            }
                            else if (CodigoFinanciador == "OSPEOMIP")
                            {
                                // This client sends a SOAP auth header; EsCancelacion, true when
                                // CodAccion was "20010", chooses the cancellation call over the
                                // request call.
                                var WS = new ValidacionOSPEOMIPCancelacion.wsPadron();
                                WS.AuthHeaderValue = new ValidacionOSPEOMIPCancelacion.AuthHeader();
                                WS.AuthHeaderValue.Username = "VELRALIX";
                                WS.AuthHeaderValue.Password = "<OSPEOMIP_PASSWORD>";

                                if (EsCancelacion)
                                    Respuesta = WS.getCancelationFarmaciaADESFA(mensaje);
                                else
                                    Respuesta = WS.getRequestFarmaciaADESFA(mensaje);
                            }

                            DondeEstoy = "7";
                            // A null or empty reply, including the one left by an unmatched payer
                            // code, becomes an error reply reporting stage 7.
                            if (string.IsNullOrEmpty(Respuesta)) 
                                throw new Exception("Error interno del servidor (500)");
                            DondeEstoy = "8";


                            #region Vuelca el archivo generado en la carpeta de respuesta
                            // The reply takes the request's file name, replacing any earlier file
                            // of that name in RTA, and is written in StreamWriter's default UTF-8
                            // rather than the iso-8859-1 used for error replies.
                            System.IO.StreamWriter escritor = new System.IO.StreamWriter(string.Format(@"{0}\{1}", dirRta.FullName, Name));
                            escritor.WriteLine(Respuesta);
                            escritor.Close();
                            #endregion

                            DondeEstoy = "9";
                        }
                        catch (Exception e1)
                        {
                            InformarError(Name, e1);
                            // A request that failed before stage 5 leaves IDA only once its error
                            // reply is written, so it is not answered again on every pass.
                            try
                            {
                                System.IO.File.Delete(ArchivoXML);
                            }
                            catch { }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Reads the app setting named "RUTA" followed by the payer code, for example "RUTAOSPF";
        /// AppSettings returns null for a key that is not configured.
        /// </summary>
        private string ObtenerValidador(string Financiador, string ArchivoXML)
        {
            try
            {
                return System.Configuration.ConfigurationManager.AppSettings["RUTA" + Financiador];
            }
            catch (Exception)
            {
                InformarError(ArchivoXML, new Exception("El Financiador '" + Financiador + "' no es valido para la autorizacion actual."));
            }
            return "";
        }

        /// <summary>
        /// Same lookup as ObtenerValidador with the "CODIGO" prefix.
        /// </summary>
        private string ObtenerCodigoFinanciador(string Financiador, string ArchivoXML)
        {
            try
            {
                return System.Configuration.ConfigurationManager.AppSettings["CODIGO" + Financiador];
            }
            catch (Exception)
            {
                InformarError(ArchivoXML, new Exception("El Financiador '" + Financiador + "' no es valido para la autorizacion actual."));
            }
            return "";
        }

        /// <summary>
        /// Writes a fixed reply with the error text into RTA under the given name, replacing any
        /// file there, in iso-8859-1 to match its XML declaration. If this write throws inside
        /// EnviarValidacion's catch, the exception reaches the outer catch and ends the pass.
        /// </summary>
        private void InformarError(string ArchivoXML, Exception Ex)
        {
            string msg = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>" + System.Environment.NewLine
        + "<MensajeADESFA><EncabezadoMensaje><Rta><CodRtaGeneral>99</CodRtaGeneral>" + System.Environment.NewLine
        + "			<Descripcion>{ERROR}</Descripcion>" + System.Environment.NewLine
        + "			<Mensaje></Mensaje>" + System.Environment.NewLine
        + "		</Rta>" + System.Environment.NewLine
        + "	</EncabezadoMensaje>" + System.Environment.NewLine + "</MensajeADESFA>" + System.Environment.NewLine;
            // Descripcion reads as stage and message, for example "6|Unable to connect to the
            // remote server", escaped as XML text. CodRtaGeneral 99 marks the reply as a local error.
            msg = msg.Replace("{ERROR}", System.Security.SecurityElement.Escape(DondeEstoy + "|" + Ex.Message));

            #region Vuelca el archivo generado en la carpeta de respuesta
            System.IO.StreamWriter sw = new System.IO.StreamWriter(string.Format(@"{0}\{1}", dirRta.FullName, ArchivoXML), false, System.Text.Encoding.GetEncoding("iso-8859-1"));
            sw.WriteLine(msg);
            sw.Close();
            #endregion
        }
    }

    /// <summary>
    /// Drives the polling loop. dirIda, dirRta and dirBackup must be set before IniciarValidacion,
    /// which creates and checks them before the first tick.
    /// </summary>
    public class Validador : IDisposable
    {
        #region Propiedades
        private System.Timers.Timer Tiempo;
        /// <summary>
        /// Gap in seconds between the end of one pass and the start of the next; read in the
        /// constructor and again in IniciarValidacion, so a value set before starting applies.
        /// </summary>
        public int SegundosDeBusqueda { get; set; } // = 2 segundos
        public bool EnEjecucion { get; private set; }

        /// <summary>
        /// Guards EnEjecucion between PararValidacion and the restart check in Tiempo_Elapsed.
        /// </summary>
        private object LockObjeto = new object();

        public System.IO.DirectoryInfo dirIda { get; set; }
        public System.IO.DirectoryInfo dirRta { get; set; }
        public System.IO.DirectoryInfo dirBackup { get; set; }
        #endregion

        #region PublicMetodos
        public Validador()
        {
            SegundosDeBusqueda = 2;

            Tiempo = new System.Timers.Timer(SegundosDeBusqueda * 1000);
            // With AutoReset off the timer fires once per Start, so a slow pass delays the next
            // one instead of overlapping it.
            Tiempo.AutoReset = false;
            Tiempo.Elapsed += new System.Timers.ElapsedEventHandler(Tiempo_Elapsed);
        }

        public void IniciarValidacion()
        {
            //Verificar directorios ida/rta!

            verificarDirectorios();
            EnEjecucion = true;
            // Re-applies the gap in case it changed after construction; for example 5 seconds
            // gives 5000 ms.
            Tiempo.Interval = SegundosDeBusqueda * 1000;
            Tiempo.Start();
        }

        public void PararValidacion()
        {
            lock (LockObjeto)
            {
                EnEjecucion = false;
            }
            if (Tiempo != null)
            {
                Tiempo.Stop();
            }
        }

        /// <summary>
        /// Raised on a thread-pool thread by System.Timers.Timer; because of the restart below, the
        /// interval counts from the end of each pass.
        /// </summary>
        void Tiempo_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Tiempo.Stop();

            Transaccion t = new Transaccion();
            t.EnviarValidacion(dirIda, dirRta, dirBackup);

            // Checked after the pass, so stopping during a pass prevents the next tick without
            // interrupting the current one. The lock keeps PararValidacion from landing between
            // the check and the restart.
            lock (LockObjeto)
            {
                if (EnEjecucion)
                    Tiempo.Start();
            }
        }

        /// <summary>
        /// Throws IOException when any folder is still missing after creation, which stops
        /// IniciarValidacion before the timer starts.
        /// </summary>
        private void verificarDirectorios()
        {
            // Missing folders are created first, so the check below fails only when they still
            // cannot be found. Refresh drops the Exists value that DirectoryInfo cached before Create.
            crearDirectorios();
            dirIda.Refresh(); dirRta.Refresh(); dirBackup.Refresh();

            if (dirIda == null || dirRta == null || dirBackup == null || !dirIda.Exists || !dirRta.Exists || !dirBackup.Exists)
            {
                throw new System.IO.IOException("Directorios \\VALIDA\\SYVODEX\\IDA y \\VALIDA\\SYVODEX\\RTA no creados!");
            }
        }

        /// <summary>
        /// Creates only the folders that do not exist; DirectoryInfo.Create also creates missing
        /// parent folders.
        /// </summary>
        private void crearDirectorios()
        {
            if (!dirIda.Exists)
            {
                dirIda.Create();
            }
            if (!dirRta.Exists)
            {
                dirRta.Create();
            }
            if (!dirBackup.Exists)
            {
                dirBackup.Create();
            }
        }
        #endregion

        #region dispose
        /// <summary>
        /// Stops polling, then disposes the timer. A pass already running still finishes, and its
        /// restart check then sees EnEjecucion false, so the disposed timer is not started again.
        /// </summary>
        public void Dispose()
        {
            PararValidacion();

            if (Tiempo != null)
            {
                Tiempo.Dispose();
                Tiempo = null;
            }
        }
        #endregion
    }
}
