/*
 * xUnit tests that run the PRISATRO validator end to end against ServidorSimulado. Each test drops
 * a MensajeADESFA into IDA, lets Transaccion, Validador or ValidadorServicio process it, and reads
 * what ended up in RTA and BKP. Because ServidorSimulado sends back the message it received, the
 * RTA file shows exactly what was sent, plus a Descripcion naming the route and empresa. The
 * constructor gives every test a fresh temporary folder as the process working directory and
 * starts the server, and Dispose undoes both. Parallel runs are disabled for the assembly because
 * the working directory is process-wide and every ServidorSimulado binds the same fixed port 8731.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using ServiciosSimulados;
using ValidadorPRISATRO;
using ValidadorPRISATROServicio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValidadorPRISATRO.Tests
{
    /// <summary>
    /// Cada prueba corre en su propia carpeta de trabajo, donde "rutas" (VALIDA/PRISATRO/) crea IDA,
    /// RTA y BKP, con el servicio simulado escuchando en la direccion de urlPRISATRO.
    /// </summary>
    public class ValidadorPRISATROTests : IDisposable
    {
        /// <summary>
        /// Saved so Dispose can put the process back where it was; otherwise later code would run
        /// inside a deleted folder.
        /// </summary>
        private readonly string anterior = Environment.CurrentDirectory;
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own folder; the "N" format
        /// gives 32 hex digits with no hyphens.
        /// </summary>
        private readonly string raiz = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string ida, rta, bkp;
        private readonly ServidorSimulado servidor = new ServidorSimulado();

        public ValidadorPRISATROTests()
        {
            Directory.CreateDirectory(raiz);
            // ida, rta and bkp are only where the validator works if it resolves VALIDA/PRISATRO
            // against the current directory, so this must happen before any Validador or
            // ValidadorServicio is created.
            Environment.CurrentDirectory = raiz;
            ida = Path.Combine(raiz, "VALIDA", "PRISATRO", "IDA");
            rta = Path.Combine(raiz, "VALIDA", "PRISATRO", "RTA");
            bkp = Path.Combine(raiz, "VALIDA", "PRISATRO", "BKP");
            // If port 8731 is still bound, Start throws here and the test fails before it runs.
            servidor.Iniciar();
        }

        public void Dispose()
        {
            servidor.Dispose();
            // Restored before the delete, so raiz is no longer the working directory when it is
            // removed recursively with everything in IDA, RTA and BKP.
            Environment.CurrentDirectory = anterior;
            Directory.Delete(raiz, true);
        }

        /// <summary>
        /// The default CodAccion has a leading zero and Prestador, Plan, Cuit and cvc2 hold values
        /// that the normalization test expects to see changed. The credential number decodes to
        /// 12&amp;34#5+6; sent unescaped, the &amp; would split the query where ServidorSimulado
        /// cuts on '&amp;', and # would end the URL's query.
        /// </summary>
        private static string Pedido(string codAccion = "0290020")
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<MensajeADESFA version=\"1.0\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">"
                + "<EncabezadoMensaje><CodAccion>" + codAccion + "</CodAccion><Prestador><Codigo>000123</Codigo></Prestador></EncabezadoMensaje>"
                + "<EncabezadoReceta><Financiador><Codigo>PRISATRO</Codigo><Cuit>0</Cuit></Financiador>"
                + "<Credencial><Numero>12&amp;34#5+6</Numero><Plan>007</Plan><EsProvisorio>S</EsProvisorio></Credencial>"
                + "<Tarjeta><cvc2>123</cvc2></Tarjeta></EncabezadoReceta></MensajeADESFA>";
        }

        private void Dejar(string nombre, string contenido)
        {
            File.WriteAllText(Path.Combine(ida, nombre), contenido);
        }

        /// <summary>
        /// Deja el pedido en IDA, corre una pasada de Transaccion con los parametros del Validador y
        /// devuelve el texto de RTA.
        /// </summary>
        private string Validar(string contenido)
        {
            // Created here because this path skips IniciarValidacion, which the first test shows
            // is what creates the folders.
            Directory.CreateDirectory(ida); Directory.CreateDirectory(rta); Directory.CreateDirectory(bkp);
            Dejar("receta.xml", contenido);
            // A single synchronous pass; the parameters come from a new Validador so the call goes
            // to its configured URL and empresa.
            new Transaccion().EnviarValidacion(new DirectoryInfo(ida), new DirectoryInfo(rta), new DirectoryInfo(bkp), new Validador().PrisatroParams);
            // The response keeps the name of the file left in IDA, and it must already exist,
            // since nothing waits for it.
            return File.ReadAllText(Path.Combine(rta, "receta.xml"));
        }

        private static string Texto(XmlDocument doc, string ruta)
        {
            return doc.SelectSingleNode(ruta).InnerText;
        }

        /// <summary>
        /// Polls every 100 ms until the condition holds or the time runs out, then checks once more
        /// so a file that appears right at the deadline still counts; with 4 seconds that is about
        /// 40 checks.
        /// </summary>
        private static bool Esperar(Func<bool> condicion, int segundos = 10)
        {
            var reloj = Stopwatch.StartNew();
            while (!condicion() && reloj.Elapsed.TotalSeconds < segundos)
                Thread.Sleep(100);
            return condicion();
        }

        /// <summary>
        /// Callers pass 4 seconds where a response must not appear, so those checks do not take the
        /// full 10.
        /// </summary>
        private bool Respondido(string nombre, int segundos = 10)
        {
            return Esperar(() => File.Exists(Path.Combine(rta, nombre)), segundos);
        }

        [Fact]
        public void AlIniciarCreaLasCarpetasYSigueBuscandoPedidos()
        {
            // Disposing the Validador stops it before Dispose deletes the folders it watches.
            using (var validador = new Validador())
            {
                validador.IniciarValidacion();
                Assert.True(Directory.Exists(ida) && Directory.Exists(rta) && Directory.Exists(bkp));

                // Two files in turn: the second proves the validator keeps watching after
                // answering the first.
                foreach (string nombre in new[] { "primero.xml", "segundo.xml" })
                {
                    Dejar(nombre, Pedido());
                    Assert.True(Respondido(nombre), nombre + " sin respuesta");
                }
            }
        }

        /// <summary>
        /// Each row gives the CodAccion in the file, the one expected after normalization and the
        /// expected EsProvisorio: 0290020 becomes 290020 with EsProvisorio N, while 020010 becomes
        /// 20010 and keeps S, though the file always says S.
        /// </summary>
        [Theory]
        [InlineData("0290020", "290020", "N")]
        [InlineData("020010", "20010", "S")]
        public void ElPedidoSeEnviaNormalizado(string codAccion, string codAccionEnviado, string esProvisorio)
        {
            // Trimmed so the StartsWith and EndsWith checks below look at the markup itself, which
            // must then carry no XML declaration.
            string texto = Validar(Pedido(codAccion)).Trim();
            var respuesta = new XmlDocument();
            respuesta.LoadXml(texto);

            var respaldo = new XmlDocument();
            respaldo.Load(Path.Combine(bkp, "receta.xml"));
            // BKP must hold the normalized message as sent, not the original file, and the echoed
            // response must match it.
            foreach (XmlDocument enviado in new[] { respaldo, respuesta })
            {
                // The version and xmlns:xsi attributes of the file must be gone.
                Assert.Equal(0, enviado.DocumentElement.Attributes.Count);
                Assert.Equal(codAccionEnviado, Texto(enviado, "//EncabezadoMensaje/CodAccion"));
                // Traced from Pedido: 000123 becomes 123, Plan 007 becomes 7, Cuit 0 is replaced
                // by 30546741253, and cvc2 is renamed CSC.
                Assert.Equal("123", Texto(enviado, "//Prestador/Codigo"));
                Assert.Equal("30546741253", Texto(enviado, "//Financiador/Cuit"));
                Assert.Equal("7", Texto(enviado, "//Credencial/Plan"));
                Assert.Equal(esProvisorio, Texto(enviado, "//Credencial/EsProvisorio"));
                Assert.Equal("123", Texto(enviado, "//Tarjeta/CSC"));
            }
            Assert.Empty(Directory.GetFiles(ida));
            Assert.Equal("0", Texto(respuesta, "//Rta/CodRtaGeneral"));
            // ServidorSimulado builds this from the request path, so it proves the REST GET was
            // used and which empresa was sent.
            Assert.Equal("/sitelrest/v1/txs/xml CodAccion " + codAccionEnviado + " empresa VELRALIX", Texto(respuesta, "//Rta/Descripcion"));
            Assert.StartsWith("<MensajeADESFA>", texto);
            Assert.EndsWith("</MensajeADESFA>", texto);
        }

        [Fact]
        public void UnArchivoQueNoEsXMLTieneRespuestaDeError()
        {
            var respuesta = new XmlDocument();
            // The expected text after "2|" is the XML parser's own message, so this check depends
            // on the runtime's message language.
            respuesta.LoadXml(Validar("<MensajeADESFA><</MensajeADESFA>"));

            Assert.Equal("99", Texto(respuesta, "//Rta/CodRtaGeneral"));
            Assert.StartsWith("2|Name cannot begin with the '<' character", Texto(respuesta, "//Rta/Descripcion"));
            // Even a file that fails to parse leaves IDA, so it is not picked up again.
            Assert.Empty(Directory.GetFiles(ida));
        }

        [Fact]
        public void ConElServicioCaidoHayRespuestaDeError()
        {
            // Stopping the listener first makes the connection fail; the second Dispose call from
            // the class Dispose then just stops it again.
            servidor.Dispose();

            string respuesta = Validar(Pedido());

            // Checked as text, so the response only has to contain these pieces.
            Assert.Contains("<CodRtaGeneral>99</CodRtaGeneral>", respuesta);
            Assert.Contains("<Descripcion>5|", respuesta);
        }

        /// <summary>Da acceso a los pasos que el administrador de servicios llama en ValidadorServicio.</summary>
        private class Servicio : ValidadorServicio
        {
            /// <summary>
            /// An empty array stands for starting the service with no arguments.
            /// </summary>
            public void Iniciar() { OnStart(new string[0]); }
            public void Pausar() { OnPause(); }
            public void Continuar() { OnContinue(); }
            public void Detener() { OnStop(); }
        }

        [Fact]
        public void ElServicioSePausaContinuaYSeDetiene()
        {
            var servicio = new Servicio();
            servicio.Iniciar();
            Dejar("iniciado.xml", Pedido());
            Assert.True(Respondido("iniciado.xml"));

            servicio.Pausar();
            Dejar("pausado.xml", Pedido());
            // A false result only shows that nothing was answered within 4 seconds.
            Assert.False(Respondido("pausado.xml", 4));
            // Pausing leaves the file waiting in IDA rather than moving or dropping it.
            Assert.True(File.Exists(Path.Combine(ida, "pausado.xml")));

            servicio.Continuar();
            // After Continuar, the file left during the pause is answered, so pausing delays work
            // without losing it.
            Assert.True(Respondido("pausado.xml"));

            servicio.Detener();
            Dejar("detenido.xml", Pedido());
            Assert.False(Respondido("detenido.xml", 4));
        }
    }
}
