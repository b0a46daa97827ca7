/*
 * Declares the COM-exposed contract whose implementation forwards each call to a remote WCF
 * service and turns failures into COMException.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Midas;

namespace KBiRHFitBD
{
    [ComVisible(true)]
    [Guid("133D5148-0F8E-47CE-AD01-E60C79350A4B")]    
    /*
    Interface que expondrá los métodos de la librería
    en COM.
     */
    public interface IKBiRHFit
    {
        /// <summary>
        /// Call first, since it builds the service channel; the server and port are kept so a
        /// reconnect can rebuild it.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStPuerto);
        /// <summary>
        /// Returns 1 with the error text on a communication failure or timeout; the input is kept
        /// for re-login on reconnect.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
