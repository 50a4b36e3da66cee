// Servicio simulado (stand-in): inicia ServidorSimulado en localhost:8731 hasta que se corta el proceso.
using System;
using System.Threading;

namespace ServiciosSimulados
{
    class Program
    {
        static void Main(string[] args)
        {
            ServidorSimulado servidor = new ServidorSimulado();
            servidor.Iniciar();
            Console.WriteLine("Servicios simulados en http://localhost:" + ServidorSimulado.Puerto + "/ (Ctrl+C para terminar)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
