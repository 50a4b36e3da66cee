/*
 * Runs as a Windows service that builds three folder paths from one configured base path and gives
 * them to a Validador. OnStart and OnContinue start validation, and OnStop and OnPause stop it.
 * The same Validador instance is reused across pause and continue.
 */
using System;
using System.Configuration;
using System.IO;
using System.ServiceProcess;

namespace ValidadorPRISATROServicio
{
    public partial class ValidadorServicio : ServiceBase
    {
        private string pathIda;
        private string pathRta;
        private string pathBackup;

        private ValidadorPRISATRO.Validador validador;

        public ValidadorServicio()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // The suffix is appended with no separator, so "rutas" must end in one. For example,
            // "C:\datos\" gives "C:\datos\IDA". If the setting is missing, the result is just the
            // relative path "IDA".
            pathIda = String.Format("{0}IDA", obtenerPath());
            pathRta = String.Format("{0}RTA", obtenerPath());
            pathBackup = String.Format("{0}BKP", obtenerPath());

            validador = new ValidadorPRISATRO.Validador();
            validador.dirIda = new DirectoryInfo(pathIda);
            validador.dirRta = new DirectoryInfo(pathRta);
            validador.dirBackup = new DirectoryInfo(pathBackup);
            validador.IniciarValidacion();
        }


        protected override void OnStop()
        {
            // The validador field stays null until OnStart runs, so stopping before a start does
            // nothing.
            if (validador != null)
            {
                validador.PararValidacion();
            }
        }

        protected override void OnPause()
        {
            if (validador != null)
            {
                validador.PararValidacion();
            }
        }

        protected override void OnContinue()
        {
            if (validador != null)
            {
                validador.IniciarValidacion();
            }
        }

        /// <summary>
        /// Reads the setting again on each call, and OnStart calls this three times.
        /// </summary>
        public string obtenerPath()
        {
            return System.Configuration.ConfigurationManager.AppSettings["rutas"];
        }
    }
}
