/*
 * Starts the folder validator, then blocks on a key press so polling continues.
 */
using ValidadorPRISATRO;
using System;

namespace ValidadorPRISATRO
{
    class program
    {

        static void Main(string[] args)
        {
            Validador oValidador = new Validador();
            oValidador.IniciarValidacion();
            Console.ReadKey();
        }
    }
}
