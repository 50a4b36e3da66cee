using System;

using System.Timers;
using System.IO;
using System.Configuration;

namespace ValidadorPRISATRO
{
    /// <summary>
    /// Valida remitos y recetas electronicas
    /// </summary>
    public class Validador : IDisposable
    {
        /// <summary>
        /// Tiempo que tarda cada chequeo del buzon de IDA
        /// </summary>
        public int SegundosDeBusqueda { get; set; }

        public bool EnEjecucion { get; private set; }
        /// <summary>
        /// One-shot timer, restarted after each sweep, so sweeps never overlap.
        /// </summary>
        private Timer Tiempo;
        public DirectoryInfo dirIda{get;set;}

        
        public DirectoryInfo dirRta{get;set;}

        public DirectoryInfo dirBackup{get;set;}

        public PrisatroParams PrisatroParams { get; set; }


        public Validador()
        {
                 
            PrisatroParams prisatroParams = new PrisatroParams();

            prisatroParams.Actividad = ConfigurationManager.AppSettings["actividad"];
            prisatroParams.Empresa = ConfigurationManager.AppSettings["empresa"];
            prisatroParams.Licencia = ConfigurationManager.AppSettings["licencia"];
            prisatroParams.Version = ConfigurationManager.AppSettings["version"];
            PrisatroParams = prisatroParams;

            // Polls every 2 seconds; IniciarValidacion reapplies this value, so changing it before
            // the start takes effect.
            this.SegundosDeBusqueda = 2;
            Tiempo = new Timer(SegundosDeBusqueda * 1000);
            Tiempo.AutoReset = false;
            Tiempo.Elapsed += new ElapsedEventHandler(Tiempo_Elapsed);

        }

        /// <summary>
        /// Inicia la Busqueda de archivos en el directorio de entrada.
        /// </summary>
        public void IniciarValidacion()
        {
            verificarDirectorios();
            EnEjecucion = true;
            Tiempo.Interval = SegundosDeBusqueda * 1000;
            Tiempo.Start();


        }
        /// <summary>
        /// Espero a que termine la tarea en ejecucion y Detengo la validacion.
        /// </summary>
        public void PararValidacion()
        {
            // The lock guards the flag and the restart in Tiempo_Elapsed; a sweep in progress still
            // runs to the end.
            lock (LockObjeto)
                EnEjecucion = false;
            if (Tiempo != null)
                Tiempo.Stop();
        }

        object LockObjeto = new object();

        private void Tiempo_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping first and restarting only while EnEjecucion holds prevents a sweep from
            // starting after PararValidacion.
            Tiempo.Stop();
            Transaccion t = new Transaccion();
            t.EnviarValidacion(dirIda,dirRta,dirBackup, PrisatroParams);
            lock (LockObjeto)
                if (EnEjecucion)
                    Tiempo.Start();
            
        }

       private void verificarDirectorios()
         {
             
            // Plain concatenation, so the "rutas" setting must end in a path separator.
            dirIda = new DirectoryInfo(obtenerPath() + "IDA");
            dirRta = new DirectoryInfo(obtenerPath() + "RTA");
            dirBackup = new DirectoryInfo(obtenerPath() + "BKP");
             
            crearDirectorios();
            // Throws if any folder still does not exist after creation, which stops
            // IniciarValidacion before the timer starts.
            if (dirIda == null || dirRta == null || dirBackup == null||!dirIda.Exists || !dirRta.Exists || !dirBackup.Exists)
                throw new IOException("Directorios \\VALIDA\\PRISATRO\\IDA y \\VALIDA\\PRISATRO\\RTA no creados!");
         }

        private void crearDirectorios()
        {
            if (!dirIda.Exists)
            {
                dirIda.Create();
                // DirectoryInfo caches Exists, so a fresh instance is made after Create for the
                // check that follows.
                dirIda = new DirectoryInfo(obtenerPath() + "IDA");
            }
            // intentara crearme la carpeta RTA si no estaba
            if (!dirRta.Exists)
            {
                dirRta.Create();
                dirRta = new DirectoryInfo(obtenerPath() + "RTA");
            }

            if (!dirBackup.Exists)
            {
                dirBackup.Create();
                dirBackup = new DirectoryInfo(obtenerPath() + "BKP");
            }
        }

        /// <summary>
        /// Utilizado para obtener el directorio base de Trabajo
        /// </summary>
        public string obtenerPath()
        {
            return ConfigurationManager.AppSettings["rutas"];
        }

        public void Dispose()
        {
            PararValidacion();
            if (Tiempo != null)
            {
                Tiempo.Dispose();
                Tiempo = null;
            }
        }
    }

}
