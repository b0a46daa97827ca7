/*
Stand-in del servidor de aplicaciones Kactus: las operaciones del contrato IKBiRHFitWCF
con reglas simples calculadas de cada llamada. El login y la empresa son de la sesión;
los proveedores, parámetros, sentencias y salidas están en un Almacen en memoria
compartido por todas las sesiones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KBiRHFitBD.ServiceReference;

namespace KactusServer
{
    public class Almacen
    {
        public readonly Dictionary<string, List<object[]>> Filas = new Dictionary<string, List<object[]>>();
        public readonly Dictionary<string, object> Parametros = new Dictionary<string, object>();
        public readonly List<object> Sentencias = new List<object>();
        public readonly List<string> Salidas = new List<string>();
    }

    public class ServicioKactus : IKBiRHFitWCF
    {
        private readonly int sesion;
        private readonly Almacen almacen;
        private string usuario, empresa;

        public ServicioKactus(int sesion, Almacen almacen)
        {
            this.sesion = sesion;
            this.almacen = almacen;
        }

        private void ValidarSesion()
        {
            if (usuario == null)
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        private List<object[]> FilasDe(string ProviderName)
        {
            if (!almacen.Filas.ContainsKey(ProviderName))
            {
                almacen.Filas[ProviderName] = new List<object[]>();
            }
            return almacen.Filas[ProviderName];
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuarioIN = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (usuarioIN == "")
            {
                pDataOUT = null;
                pStError = "Usuario no indicado";
                return 1;
            }
            usuario = usuarioIN;
            pDataOUT = new object[] { usuario, sesion };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = new object[] { empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidarSesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            lock (almacen)
            {
                almacen.Salidas.Add(pStCodProg);
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pArrPrograma.Select(p => (object)("Programas/" + p + ".exe")).ToArray();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            // No hay base de datos: las sentencias se registran
            if (pDataIN.Any(s => string.IsNullOrWhiteSpace(Convert.ToString(s))))
            {
                pDataOUT = null;
                pStError = "Sentencia SQL vacía";
                return 1;
            }
            lock (almacen)
            {
                almacen.Sentencias.AddRange(pDataIN);
                pDataOUT = almacen.Sentencias.ToArray();
            }
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            lock (almacen)
            {
                FilasDe(ProviderName).AddRange(((object[])Delta).Cast<object[]>());
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidarSesion();
            object[] filas;
            lock (almacen)
            {
                List<object[]> todas = FilasDe(ProviderName);
                filas = todas.Take(Count < 0 ? todas.Count : Count).ToArray<object>();
            }
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            // La operación no declara tipos conocidos: los nombres van en un texto separado por comas
            lock (almacen)
            {
                return string.Join(",", almacen.Filas.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarSesion();
            lock (almacen)
            {
                return almacen.Parametros.ContainsKey(ProviderName) ? almacen.Parametros[ProviderName] : null;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarSesion();
            lock (almacen)
            {
                return FilasDe(ProviderName).FirstOrDefault(f => f.Length > 0 && Equals(f[0], ((object[])Row)[0]));
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            lock (almacen)
            {
                almacen.Parametros[ProviderName] = Params;
            }
        }
    }
}
