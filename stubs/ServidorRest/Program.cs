// Stand-in for the company's document server: starts Servidor on localhost at the port given on
// the command line (8080 when none) and runs until it is stopped.
using System;
using System.Threading;

namespace ServidorRest
{
    static class Program
    {
        static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8080;
            new Servidor().Iniciar(puerto);
            Console.WriteLine("Servidor en http://localhost:" + puerto + "/AdminWeb/servicesrs/DDService/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
