/*
Stand-in del servidor de aplicaciones Kactus (el servicio WCF del contrato IKBiRHFitWCF),
que no se puede tener aquí. No es el servidor real: responde a KBiRHFit por net.tcp
con reglas simples calculadas de cada llamada.
Uso: dotnet run --project stubs/KactusServer -- <puerto> [<segundos de inactividad>]
 */
using System;
using System.Threading;

namespace KactusServer
{
    class Program
    {
        static void Main(string[] args)
        {
            int puerto = int.Parse(args[0]);
            int segundosInactividad = args.Length > 1 ? int.Parse(args[1]) : 600;

            Servidor servidor = new Servidor(puerto, segundosInactividad);
            servidor.Iniciar();
            Console.WriteLine("Servidor Kactus (stand-in) escuchando en 127.0.0.1:" + servidor.Puerto);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
