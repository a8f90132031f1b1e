/*
 * Exposes a COM-creatable object that forwards each call to a session-based WCF service channel
 * and turns service errors into COMException for COM callers. Set_Appserver creates the channel
 * and remembers the host and port. ProgramLogin records its input in g_data_in, so the expected
 * order is Set_Appserver, then ProgramLogin, then the other calls. Several methods catch
 * CommunicationException, call InicializaServer to rebuild the channel and replay that login, and
 * retry the call once; the rest wrap the failure in a COMException instead. Inputs arriving as
 * untyped COM values or DBNull are reshaped into the object arrays the service contract expects.
 */
using KNmPacntBD.ServiceReference;
using Midas;
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KNmPacntBD
{
    [ComVisible(true)]
    [ProgId("KNmPacntBD.KNmPacnt")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("F0645595-6252-4BC7-87D1-8AB939599B5A")]
    public class KNmPacnt : IKNmPacnt, IAppServer, IDisposable
    {
        /// <summary>
        /// Notice appended after the exception type name when a call times out or the channel fails
        /// without a retry; it tells the user the idle time ran out and to log in again.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Proxy for the service contract: every forwarding method calls through it, Set_Appserver
        /// replaces it, and Dispose closes or aborts it.
        /// </summary>
        private IKNmPacntWCF com;

        /// <summary>
        /// Last input given to ProgramLogin, kept so InicializaServer can replay the same login on
        /// a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the outputs of a replayed login; g_Txterror becomes the message of the
        /// COMException thrown when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror; 
        /// <summary>
        /// Endpoint from the last Set_Appserver, reused by InicializaServer so that reconnection
        /// targets the same server.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Does no work: COM activation needs a public parameterless constructor, and the object is
        /// unusable until Set_Appserver creates the channel.
        /// </summary>
        public KNmPacnt()
        {
        }

        /// <summary>
        /// Reconnects after a communication failure by building a fresh channel from the stored
        /// host and port, then sending the stored login again. ProgramLogin reports communication
        /// and timeout failures as a return of 1 rather than throwing, so a reconnect that cannot
        /// reach the server surfaces here as a COMException carrying that error text.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_host, g_port);

            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // The Channel exposed by ServiceWrapper for this host and port is stored as the proxy
            // all forwarding methods use.
            com = new ServiceWrapper<IKNmPacntWCF>(host, port).Channel;
        }

        /// <summary>
        /// Forwards an update delta. A null result from the service is returned as DBNull.Value so
        /// the COM caller receives a null variant. On CommunicationException it reconnects and
        /// retries once; an exception thrown by that retry is outside these handlers and reaches
        /// the caller unwrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object obj = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj == null)
                {
                    return DBNull.Value;
                }
                return obj;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object _obj =  this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (_obj == null)
                {
                    return DBNull.Value;
                }
                return _obj;
            }
            catch (TimeoutException exception)
            {
                // Timeouts are not retried here; the caller gets the exception type name followed
                // by the idle-time notice.
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// The contract needs an object array, so DBNull becomes a one-element array holding an
        /// empty string. Any other non-array value fails the cast before the try, so the caller
        /// sees an InvalidCastException rather than a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objArray;
            if (Data == DBNull.Value)
            {
                objArray = new object[1];
                objArray[0] = "";
            }
            else
            {
                objArray = (object[])Data;
            }
            try
            {
                return this.com.AS_DataRequest(ProviderName, objArray);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Rebuild the channel and replay the login, then resend the same array once.
                InicializaServer();

                return this.com.AS_DataRequest(ProviderName, objArray);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Forwards a parameter request; OwnerData flows both ways by reference. Communication
        /// failures get one reconnect and retry, as in AS_ApplyUpdates.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Asks the service for its provider names, with the same single reconnect-and-retry on
        /// communication failure.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Reads records after normalising the COM inputs: a null CommandText becomes an empty
        /// string, and Params is sent as an array, wrapped in one if needed. For example, Params =
        /// 5 is sent as {5}, DBNull is sent as {""}, and an existing object[] goes unchanged.
        /// Unlike the other methods, a timeout here also triggers a reconnect and one retry.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params == DBNull.Value)
            {
                Params = "";
            }
            object[] objParams;
            if ((Params is object[]) && (Params != DBNull.Value))
            {
                objParams = (object[])Params;
            }
            else
            {
                objParams = new object[1];
                objParams[0] = Params;
            }
            try
            {
                Object dataSet = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);                
                // The caller's Params is overwritten with an empty string after every successful
                // call, so any parameters the service returns in objParams are not passed back.
                Params = "";
                return dataSet;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                Object dataSet = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);

                Params = "";
                return dataSet;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Object dataSet = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return dataSet;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Forwards a row request with the usual single reconnect-and-retry on communication
        /// failure; Row is passed through without reshaping.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Runs a provider command without any retry: a communication failure is rethrown with only
        /// its own message, and Params goes to the service as given, not wrapped in an array.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Logs in on the current channel. The input is stored before the cast so InicializaServer
        /// can replay it, even if this attempt fails. Communication and timeout failures do not
        /// throw: they return 1, set p_data_out to the boxed integer 0 and put the exception
        /// message in p_txtError. A non-array input fails the cast inside the try and becomes a
        /// COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError)
        {
            try
            {
                this.g_data_in = p_data_in;
                object[] p_data = (object[])p_data_in;
                object[] pDataOUT;
                int Resultado = this.com.ProgramLogin(p_data, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return Resultado;
            }
            catch (FaultException ex)
            {                
                throw new COMException(ex.Message);
            }
            catch (CommunicationException Ex )
            {
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 1;
            }
            catch (TimeoutException Ex)
            {
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 1;
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.Message);
            }
        }

        /// <summary>
        /// Sends a general request with no reconnect on failure. DBNull becomes a one-element array
        /// holding an empty string; any other non-array input throws InvalidCastException before
        /// the try and reaches the caller unwrapped.
        /// </summary>
        public Int32 Generic(object pDataIN, out object pDataOUT)
        {
            object[] pArreglo;
            if (pDataIN is DBNull)
            {
                pArreglo = new object[1];
                pArreglo[0] = "";
            }
            else
            { 
                pArreglo = (object[])pDataIN;            
            }
            object[] pDataOut;
            try
            {                
                int Resultado = this.com.Generic(pArreglo, out pDataOut);
                pDataOUT = pDataOut;
                return Resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + this.Message);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + this.Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time. This method and the ones below it, except
        /// EjecutarSQL, report communication failures as a COMException with the idle-time notice
        /// instead of reconnecting.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException( e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }                         
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a non-array argument is reported as a
                // COMException naming InvalidCastException.
                object[] pArrayPrograma = (object[])pArrPrograma;
                object[] pDataOut;
                this.com.BuscarPathProgramaArreglo(pArrayPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }  
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Same cast-inside-try handling as BuscarPathProgramaArreglo; the service's
                // integer result is returned unchanged.
                object[] pArreglo = (object[])pDataIN;
                return this.com.GenerarRMT(pArreglo);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }  
        }

        /// <summary>
        /// Sends the array and returns nothing; failures follow the same wrapping as GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pArreglo = (object[])pDataIN;
                this.com.AsignaEmpresa(pArreglo);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }  
        }

        /// <summary>
        /// Runs a request through the service and returns its result code, output array and error
        /// text. A communication failure triggers a reconnect and one retry, with the input cast
        /// again. If the input is not an array, the first cast fails; since that is not a
        /// CommunicationException, it goes to the generic handler instead.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pArreglo = (object[])pDataIN;
                object[] pDataOut;
                int Resultado = this.com.EjecutarSQL(pArreglo,out pDataOut,out pStError);
                pDataOUT = pDataOut;
                return Resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                object[] pArreglo = (object[])pDataIN;
                object[] pDataOut;

                int Resultado = this.com.EjecutarSQL(pArreglo, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return Resultado;

            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }  
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Releases the channel if one was created. A faulted WCF channel is aborted because Close
        /// on a faulted channel throws; otherwise it is closed gracefully.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)this.com).Abort();
                }
                else
                {
                    ((IClientChannel)this.com).Close();
                }
            }            
        }
    }
}
