using System;
using System.IO;
using System.Configuration;

namespace ValidadorSYVODEX
{
    class Program
    {
        static void Main(string[] args)
        {
            Validador Validador = new Validador();

            // The "rutas" setting must end in a path separator, since folder names are appended
            // directly.
            Validador.dirIda = new DirectoryInfo(obtenerPath() + "IDA");
            Validador.dirRta = new DirectoryInfo(obtenerPath() + "RTA");
            Validador.dirBackup = new DirectoryInfo(obtenerPath() + "BKP");

            Validador.IniciarValidacion();

            // Keeps the process alive while the timer polls.
            Console.ReadKey();
        }

        public static string obtenerPath()
        {
            return ConfigurationManager.AppSettings["rutas"];
        }
    }
}
