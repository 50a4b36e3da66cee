/*
 * xUnit tests that run the SYVODEX validator against ServidorSimulado and check, through the
 * echoed MensajeADESFA, which service each financiador reaches and how the message is rewritten
 * before sending. Folders are handed over explicitly as DirectoryInfo objects, to Validador
 * through its fields and to Transaccion as arguments, so no working directory is changed.
 * ServidorSimulado's Descripcion joins route, SOAP operation, CodAccion and empresa, which lets
 * one assertion pin down the client and operation used. Parallel runs are disabled because every
 * test instance binds the same fixed port 8731.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using ServiciosSimulados;
using ValidadorSYVODEX;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValidadorSYVODEX.Tests
{
    /// <summary>
    /// Cada prueba trabaja en sus propias IDA, RTA y BKP, con el servicio simulado escuchando donde
    /// apunta App.config.
    /// </summary>
    public class ValidadorSYVODEXTests : IDisposable
    {
        /// <summary>
        /// Only the path is chosen here; raiz and its folders are created by Validar or by
        /// IniciarValidacion. Dispose deletes raiz recursively, which throws if it does not exist,
        /// so every test must create it by one of those routes.
        /// </summary>
        private readonly string raiz = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly DirectoryInfo ida, rta, bkp;
        private readonly ServidorSimulado servidor = new ServidorSimulado();

        public ValidadorSYVODEXTests()
        {
            ida = new DirectoryInfo(Path.Combine(raiz, "IDA"));
            rta = new DirectoryInfo(Path.Combine(raiz, "RTA"));
            bkp = new DirectoryInfo(Path.Combine(raiz, "BKP"));
            servidor.Iniciar();
        }

        public void Dispose()
        {
            servidor.Dispose();
            Directory.Delete(raiz, true);
        }

        /// <summary>
        /// Defaults are formulario 1, CodAccion 290020, Preautorizacion 7, Apellido PEREZ and
        /// credential 1234567890, the values later tests expect to see replaced or kept.
        /// </summary>
        private static string Pedido(string financiador, string formulario = "1", string codAccion = "290020")
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><MensajeADESFA version=\"1.0\"><EncabezadoMensaje><CodAccion>" + codAccion
                + "</CodAccion></EncabezadoMensaje><EncabezadoReceta><Financiador><Codigo>" + financiador + "</Codigo></Financiador>"
                + "<Formulario><Numero>" + formulario + "</Numero></Formulario><Preautorizacion><Codigo>7</Codigo></Preautorizacion>"
                + "<Beneficiario><Apellido>PEREZ</Apellido></Beneficiario><Credencial><Numero>1234567890</Numero></Credencial></EncabezadoReceta></MensajeADESFA>";
        }

        /// <summary>Deja el pedido en IDA, corre una pasada de Transaccion y lee la respuesta de RTA.</summary>
        private XmlDocument Validar(string contenido)
        {
            // Create makes missing parents, including raiz, and does nothing for a folder that
            // already exists.
            ida.Create(); rta.Create(); bkp.Create();
            File.WriteAllText(Path.Combine(ida.FullName, "receta.xml"), contenido);
            // One synchronous pass, so the response file must exist when the call returns.
            new Transaccion().EnviarValidacion(ida, rta, bkp);
            var respuesta = new XmlDocument();
            // Load throws if RTA holds anything but XML, so even error responses are expected to
            // be XML.
            respuesta.Load(Path.Combine(rta.FullName, "receta.xml"));
            return respuesta;
        }

        private static string Texto(XmlDocument doc, string ruta)
        {
            return doc.SelectSingleNode(ruta).InnerText;
        }

        private static bool Esperar(Func<bool> condicion)
        {
            var reloj = Stopwatch.StartNew();
            while (!condicion() && reloj.Elapsed.TotalSeconds < 10)
                Thread.Sleep(100);
            return condicion();
        }

        [Fact]
        public void AlIniciarCreaLasCarpetasYSigueBuscandoPedidos()
        {
            // The folders are set in the initializer, before IniciarValidacion, so it creates and
            // watches the test's own folders.
            using (var validador = new Validador { dirIda = ida, dirRta = rta, dirBackup = bkp })
            {
                validador.IniciarValidacion();
                Assert.True(Directory.Exists(ida.FullName) && Directory.Exists(rta.FullName) && Directory.Exists(bkp.FullName));

                foreach (string nombre in new[] { "primero.xml", "segundo.xml" })
                {
                    File.WriteAllText(Path.Combine(ida.FullName, nombre), Pedido("EXPERTA"));
                    Assert.True(Esperar(() => File.Exists(Path.Combine(rta.FullName, nombre))), nombre + " sin respuesta");
                }
            }
        }

        [Fact]
        public void UnPedidoPasaABKPSaleDeIDAYSuRespuestaLlegaARTA()
        {
            XmlDocument respuesta = Validar(Pedido("EXPERTA"));

            // BKP keeps the original text exactly, declaration included.
            Assert.Equal(Pedido("EXPERTA"), File.ReadAllText(Path.Combine(bkp.FullName, "receta.xml")));
            Assert.Empty(ida.GetFiles());
            Assert.Equal("0", Texto(respuesta, "//Rta/CodRtaGeneral"));
        }

        /// <summary>
        /// Traced through ServidorSimulado: the route names the client reached and the second word
        /// the SOAP operation. Only the GENERALOS rows carry a numeric empresa, different per
        /// financiador. OSPEOMIP picks getRequestFarmaciaADESFA for 290020 and
        /// getCancelationFarmaciaADESFA for 20010, and for those operations the server reads
        /// empresa from the AuthHeader Username.
        /// </summary>
        [Theory]
        [InlineData("PENITENC", "290020", "/Penitenciario validarXML CodAccion 290020 empresa VELRALIX")]
        [InlineData("JERSALUD", "290020", "/Jerarquicos validarXML CodAccion 290020 empresa VELRALIX")]
        [InlineData("EXPERTA", "290020", "/EXPERTA validarXML CodAccion 290020 empresa VELRALIX")]
        [InlineData("OSFATLYF", "290020", "/OSFATLYF validarXML CodAccion 290020 empresa VELRALIX")]
        [InlineData("ASOCIART", "290020", "/GENERALOS validarXML CodAccion 290020 empresa 19")]
        [InlineData("OSPF", "290020", "/GENERALOS validarXML CodAccion 290020 empresa 35")]
        [InlineData("SMGART", "290020", "/GENERALOS validarXML CodAccion 290020 empresa 11")]
        [InlineData("ANDINA", "290020", "/GENERALOS validarXML CodAccion 290020 empresa 21")]
        [InlineData("957", "290020", "/LASEGUNDA validarXML CodAccion 290020 empresa VELRALIX")]
        [InlineData("OSPEOMIP", "290020", "/OSPEOMIP getRequestFarmaciaADESFA CodAccion 290020 empresa VELRALIX")]
        [InlineData("OSPEOMIP", "20010", "/OSPEOMIP getCancelationFarmaciaADESFA CodAccion 20010 empresa VELRALIX")]
        public void CadaFinanciadorLlegaASuServicio(string financiador, string codAccion, string descripcion)
        {
            XmlDocument respuesta = Validar(Pedido(financiador, "1", codAccion));

            // ServidorSimulado answers 0 whenever the message it received parses as a
            // MensajeADESFA with an EncabezadoMensaje.
            Assert.Equal("0", Texto(respuesta, "//Rta/CodRtaGeneral"));
            Assert.Equal(descripcion, Texto(respuesta, "//Rta/Descripcion"));
        }

        /// <summary>
        /// Rows traced: formulario 1 leaves Preautorizacion 0 and formulario 5 leaves 1, replacing
        /// the 7 from Pedido, while Formulario keeps its number.
        /// </summary>
        [Theory]
        [InlineData("ASOCIART", "1", "0")]
        [InlineData("SMGART", "5", "1")]
        public void ASOCIARTYSMGARTVanEnVersion2ConSuPreautorizacion(string financiador, string formulario, string preautorizacion)
        {
            // The echoed response is the message as sent, hence the name.
            XmlDocument enviado = Validar(Pedido(financiador, formulario));

            Assert.Equal("2.0", enviado.DocumentElement.GetAttribute("version"));
            Assert.Equal(preautorizacion, Texto(enviado, "//Preautorizacion/Codigo"));
            Assert.Equal(formulario, Texto(enviado, "//Formulario/Numero"));
        }

        [Theory]
        [InlineData("JERSALUD")]
        [InlineData("EXPERTA")]
        public void LasPreautorizacionesVanComoFormulario999(string financiador)
        {
            // Formulario 4567 moves into Preautorizacion, replacing 7, Formulario becomes 999 and
            // the version stays 1.0.
            XmlDocument enviado = Validar(Pedido(financiador, "4567"));

            Assert.Equal("1.0", enviado.DocumentElement.GetAttribute("version"));
            Assert.Equal("999", Texto(enviado, "//Formulario/Numero"));
            Assert.Equal("4567", Texto(enviado, "//Preautorizacion/Codigo"));
        }

        [Fact]
        public void OSFATLYFVaConFormulario999AfiliadoYCredencialConGuiones()
        {
            // Unlike JERSALUD and EXPERTA, Preautorizacion keeps 7 here and 4567 does not appear.
            // The credential 1234567890 is split as 12, 34567, 8 and 90.
            XmlDocument enviado = Validar(Pedido("OSFATLYF", "4567"));

            Assert.Equal("999", Texto(enviado, "//Formulario/Numero"));
            Assert.Equal("7", Texto(enviado, "//Preautorizacion/Codigo"));
            Assert.Equal("AFILIADO OSFATLYF", Texto(enviado, "//Beneficiario/Apellido"));
            Assert.Equal("12-34567-8/90", Texto(enviado, "//Credencial/Numero"));
        }

        [Fact]
        public void UnArchivoQueNoEsXMLTieneRespuestaDeError()
        {
            XmlDocument respuesta = Validar("<MensajeADESFA><</MensajeADESFA>");

            Assert.Equal("99", Texto(respuesta, "//Rta/CodRtaGeneral"));
            Assert.StartsWith("2|Name cannot begin with the '<' character", Texto(respuesta, "//Rta/Descripcion"));
            // A file that fails to parse still leaves IDA.
            Assert.Empty(ida.GetFiles());
        }

        [Fact]
        public void UnFinanciadorSinServicioTieneRespuestaDeError()
        {
            XmlDocument respuesta = Validar(Pedido("PROVINCIA"));

            Assert.Equal("99", Texto(respuesta, "//Rta/CodRtaGeneral"));
            // ServidorSimulado sends a 500 only when handling a request throws, so this expects
            // code 7 together with that HTTP status.
            Assert.Equal("7|Error interno del servidor (500)", Texto(respuesta, "//Rta/Descripcion"));
        }

        [Fact]
        public void ConElServicioCaidoHayRespuestaDeError()
        {
            servidor.Dispose();

            XmlDocument respuesta = Validar(Pedido("EXPERTA"));

            Assert.Equal("99", Texto(respuesta, "//Rta/CodRtaGeneral"));
            // Code 6 here, against 5 in the PRISATRO test for the same failure.
            Assert.StartsWith("6|", Texto(respuesta, "//Rta/Descripcion"));
            // The backup is written even when sending fails.
            Assert.Equal(Pedido("EXPERTA"), File.ReadAllText(Path.Combine(bkp.FullName, "receta.xml")));
        }
    }
}
