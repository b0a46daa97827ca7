using KactusDiscovery;
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using System.Security;
using Midas;
using System.IO.Compression;

namespace KBiRHFitBD
{
    /// <summary>
    /// AutoDual generates a COM class interface that also exposes the IAppServer members. The
    /// ProgId is the name late-bound COM clients use to create the object.
    /// </summary>
    [ComVisible(true)]
    [Guid("F6DFD9B4-537F-4507-BA5E-1B7AAD198FF8")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KBiRHFitBD.KBiRHFit")]
    public class KBiRHFit : IKBiRHFit, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the WCF service. It stays null until Set_Appserver runs, and every forwarding
        /// member uses it.
        /// </summary>
        ServiceReference.IKBiRHFitWCF com;
        /// <summary>
        /// Appended to the exception type name when a call fails from a lost connection or a
        /// timeout. Earlier methods join the two with no separator, later ones with two spaces.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public KBiRHFit()
        {}

        /// <summary>
        /// Last login input and output. g_data_in is what InicializaServer replays on reconnect.
        /// </summary>
        object g_data_in, g_data_out;
        string g_Txterror, g_servidor, g_puerto;
        /// <summary>
        /// Builds a new channel from the last server and port, then replays the last login input. A
        /// login result of 1 becomes a COMException with the login error text, so a failed
        /// reconnect ends the retry before anything is resent.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        #region IAppServer Members
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    // A null reply is handed to COM as DBNull.Value, which a COM caller receives
                    // as a VT_NULL variant rather than VT_EMPTY.
                    return System.DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                // Es posible que se halla cerrado la conexion y se intente actualizar
                // los datos de un cds, cuando detecta la excepcion de comunicacion, reestablece
                // los valores del proveedor del servidor y vuelve a realizar la transacccion
                InicializaServer();
                // If the resend fails, its exception leaves this catch block unwrapped. The later
                // catch clauses of this try never see it.
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (TimeoutException te)
            {
                // Es posible que se halla cerrado la conexion y se intente actualizar
                // los datos de un cds, cuando detecta la excepcion de comunicacion, reestablece
                // los valores del proveedor del servidor; no vuelve a realizar la transacccion,
                // el servidor pudo haberla aplicado ya
                InicializaServer();
                // The caller sees the timeout type name followed by the inactivity text, not the
                // timeout's own message.
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut,
                                    int Options, string CommandText, ref object Params,
                                    ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A DBNull parameter list becomes an empty string. Below it is wrapped in a
            // one-element array, because the service contract takes object[].
            if (Params is System.DBNull)
            {
                Params = "";
            }

            // An object[] passes through as is. Any other value, including the empty string set
            // above, is wrapped as the single element of a new array.
            object[] paramscom;
            if (Params is object[] && !(Params is System.DBNull))
            {
                paramscom = (object[])Params;
            }
            else
            {
                paramscom = new object[1];
                paramscom[0] = Params;
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,
                                                    ref paramscom, ref OwnerData);

                // The caller always gets an empty string back in Params. Whatever the service
                // writes into paramscom is not copied back.
                Params = "";                
                return result;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                // Es posible que se halla cerrado la conexion y se intente actualizar
                // los datos de un cds, cuando detecta la excepcion de comunicacion, reestablece
                // los valores del proveedor del servidor y vuelve a realizar la transacccion
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,
                                                ref paramscom, ref OwnerData);

                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // Es posible que se halla cerrado la conexion y se intente actualizar
                // los datos de un cds, cuando detecta la excepcion de comunicacion, reestablece
                // los valores del proveedor del servidor y vuelve a realizar la transacccion
                InicializaServer();
                // Unlike AS_ApplyUpdates, a timeout here reconnects and resends the request.
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,
                                                ref paramscom, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] DataList;
            // Any value other than DBNull is cast to object[]. The cast runs before the try, so a
            // non-array argument surfaces as InvalidCastException rather than COMException.
            if (!(Data is System.DBNull))
            {
                DataList = (object[])Data;
            }
            else
            {
                DataList = new object[1];
                DataList[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, DataList);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                // Es posible que se halla cerrado la conexion y se intente actualizar
                // los datos de un cds, cuando detecta la excepcion de comunicacion, reestablece
                // los valores del proveedor del servidor y vuelve a realizar la transacccion
                InicializaServer();
                return com.AS_DataRequest(ProviderName, DataList);
            }
            catch (TimeoutException te)
            {
                // Timeouts here are reported without reconnecting.
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// GetProviderNames
        /// </summary>
        /// <returns></returns>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                // Es posible que se halla cerrado la conexion y se intente actualizar
                // los datos de un cds, cuando detecta la excepcion de comunicacion, reestablece
                // los valores del proveedor del servidor y vuelve a realizar la transacccion
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// AS_GetParams
        /// </summary>
        /// <param name="ProviderName"></param>
        /// <param name="OwnerData"></param>
        /// <returns></returns>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                // Es posible que se halla cerrado la conexion y se intente actualizar
                // los datos de un cds, cuando detecta la excepcion de comunicacion, reestablece
                // los valores del proveedor del servidor y vuelve a realizar la transacccion
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// AS_RowRequest
        /// </summary>
        /// <param name="ProviderName"></param>
        /// <param name="Row"></param>
        /// <param name="RequestType"></param>
        /// <param name="OwnerData"></param>
        /// <returns></returns>
        public object AS_RowRequest(string ProviderName, object Row,
                                    int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                // Es posible que se halla cerrado la conexion y se
                // intente actualizar los datos de un cds, cuando 
                // detecta la excepcion de comunicacion, reestablece
                // los valores del proveedor del servidor y vuelve a 
                // realizar la transacccion
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// AS_Execute
        /// </summary>
        /// <param name="ProviderName"></param>
        /// <param name="CommandText"></param>
        /// <param name="Params"></param>
        /// <param name="OwnerData"></param>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException commEx)
            {
                throw new COMException(commEx.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// ProgramLogin
        /// </summary>
        /// <param name="p_data_in"></param>
        /// <param name="p_data_out"></param>
        /// <param name="p_txtError"></param>
        /// <returns></returns>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            //Almacenando valores apra restablcer en la comunicacion
            try
            {
                // Saved before the cast so that InicializaServer can replay this exact login after
                // the connection is lost.
                g_data_in = p_data_in;
                object[] data_in = (object[])p_data_in;
                object[] data_out;
                int resultado = com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return resultado;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException commEx)
            {
                // Communication and timeout failures come back as result 1 with the error text
                // instead of as an exception. InicializaServer relies on this value to detect a
                // failed reconnect.
                p_data_out = 0;
                p_txtError = commEx.Message;
                return 1;
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] parametros;
            // DBNull from COM becomes a one-element array holding an empty string. Any other value
            // must be an object[]; the cast runs outside the try.
            if (pDataIN is System.DBNull)
            {
                parametros = new object[1];
                parametros[0] = "";
            }
            else
            {
                parametros = (object[])pDataIN;
            }

            try
            {
                object[] msgRtn;
                int iRtn = com.Generic(parametros, out msgRtn);
                pDataOUT = msgRtn;
                return iRtn;
            }
            catch (FaultException faultEx)
            {
                // Error al ejecutar la tarea del server (lanzado por el servidor)
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException commEx)
            {
                // Generic never reconnects. Communication and timeout failures both report the
                // type name followed by the inactivity text.
                throw new COMException(commEx.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Busca la fecha del servidor
        /// </summary>
        /// <returns></returns>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);                
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Actualiza las salidas
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // This cast sits inside the try, so a non-array argument reaches the caller as a
                // COMException with the exception type name.
                object[] pDataIN = (object[])pArrPrograma;
                object[] DatosRtn;
                com.BuscarPathProgramaArreglo(pDataIN, pStParams, pStTipUsua, pStCodUsua, out DatosRtn);

                pDataOUT = DatosRtn;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Este metodo generara la ruta de los ReportModelType(*.*ReportType) que guardar el kactusserver.exe
        /// por lo que dichos archivos los enviara al cliente hacia la ruta por default de reporte.
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <returns></returns>
        public int GenerarRMT(object pDataIN)
        {
            // Data para la funcion
            object[] ObjReceptor = (object[])pDataIN;            

            // Llamada al server de WCF
            try
            {
                return com.GenerarRMT(ObjReceptor);
            }
            catch (FaultException faultEx)
            {
                // Lanzado por el server de WCF, se recupera del faulTexception de netframework                
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Asigna la empresa para la conexion de agentes inteligntes
        /// </summary>
        /// <param name="pDataIN"></param>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] ObjReceptor = (object[])pDataIN;

                com.AsignaEmpresa(ObjReceptor);                
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] parametros = (object[])pDataIN;
                object[] msgRtn;
                int iRtn = com.EjecutarSQL(parametros, out msgRtn, out pStError);
                pDataOUT = msgRtn;
                return iRtn;
            }
            catch (FaultException faultEx)
            {
                // Error al ejecutar la tarea del server (lanzado por el servidor)
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                // Es posible que se halla cerrado la conexion y se intente actualizar
                // los datos de un cds, cuando detecta la excepcion de comunicacion, reestablece
                // los valores del proveedor del servidor y vuelve a realizar la transacccion
                InicializaServer();

                object[] parametros = (object[])pDataIN;
                object[] msgRtn;
                int iRtn = com.EjecutarSQL(parametros, out msgRtn, out pStError);
                pDataOUT = msgRtn;
                return iRtn;
            }
            catch (TimeoutException te)
            {
                // Tiempo de espera de la tarea excedido... el servidor pudo haberla ejecutado: no se reenvia
                InicializaServer();

                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #region Metodos privados

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }
        #endregion

        /// <summary>
        /// Server and port are kept so InicializaServer can build a new channel after a
        /// communication failure. Each call replaces com with a new channel.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            com = new ServiceWrapper<ServiceReference.IKBiRHFitWCF>(pStServidor, pStPuerto).Channel;
        }

        /// <summary>
        /// Does nothing if Set_Appserver never created a channel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted instead.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
