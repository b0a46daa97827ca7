/*
 * Walks a KBiRHFit client through its calls against the server whose host and port are the first
 * two arguments, printing each result. It logs in as the user in the third argument and sets
 * company EMP01. It then writes two rows to the "Empleados" provider, lists the providers, reads
 * the rows back, asks for the server date and runs one SQL statement. A ProgramLogin result of 1
 * ends the run, and a COMException from a later call ends it early. The client is disposed in
 * finally either way.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using KBiRHFitBD;

namespace KBiRHFitExample
{
    /*
    Hace la parte del cliente Delphi: las llamadas que haría por COM a KBiRHFitBD.KBiRHFit.
    Uso: dotnet run --project examples/KBiRHFitExample -- <servidor> <puerto> <usuario>
     */
    class Program
    {
        /// <summary>
        /// Prints nested object[] values recursively as bracketed comma lists, so the delta below
        /// prints as [[1, Ana], [2, Luis]]. Anything else goes through Convert.ToString, which
        /// turns null into an empty string.
        /// </summary>
        static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo != null ? "[" + string.Join(", ", arreglo.Select(Texto)) + "]" : Convert.ToString(valor);
        }

        static void Main(string[] args)
        {
            KBiRHFit cliente = new KBiRHFit();
            try
            {
                cliente.Set_Appserver(args[0], args[1]);
                // parametros and ownerData are passed by ref, so each later call sees whatever the
                // client wrote back into them.
                object dataOut, ownerData = null, parametros = DBNull.Value;
                string txtError;
                if (cliente.ProgramLogin(new object[] { args[2] }, out dataOut, out txtError) == 1)
                {
                    Console.WriteLine("ProgramLogin: " + txtError);
                    return;
                }
                Console.WriteLine("ProgramLogin: " + Texto(dataOut));

                cliente.AsignaEmpresa(new object[] { "EMP01" });
                Console.WriteLine("AsignaEmpresa: EMP01");

                object delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
                int errores;
                cliente.AS_ApplyUpdates("Empleados", delta, 0, out errores, ref ownerData);
                Console.WriteLine("AS_ApplyUpdates: " + Texto(delta) + " errores " + errores);
                Console.WriteLine("AS_GetProviderNames: " + Texto(cliente.AS_GetProviderNames()));

                int recsOut;
                object filas = cliente.AS_GetRecords("Empleados", -1, out recsOut, 0, "", ref parametros, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + Texto(filas) + " RecsOut " + recsOut);

                Console.WriteLine("BuscarFechaServidor: " + cliente.BuscarFechaServidor());

                int resultado = cliente.EjecutarSQL(new object[] { "UPDATE EMPLEADOS SET ACTIVO = 'S'" }, out dataOut, out txtError);
                Console.WriteLine("EjecutarSQL: " + resultado + " " + Texto(dataOut) + " " + txtError);
            }
            catch (COMException ex)
            {
                Console.WriteLine("COMException: " + ex.Message);
            }
            finally
            {
                cliente.Dispose();
                Console.WriteLine("Dispose");
            }
        }
    }
}
