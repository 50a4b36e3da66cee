using System.ServiceProcess;

namespace ValidadorPRISATROServicio
{
    static class Program
    {
        /// <summary>
        /// Punto de entrada principal para la aplicación.
        /// </summary>
        static void Main()
        {
            // Runs this single service under the service control manager; Run blocks until the
            // service stops.
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
            { 
                new ValidadorServicio() 
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
