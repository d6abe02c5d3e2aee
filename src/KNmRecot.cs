/*
 * Lets COM clients reach a remote WCF service. KNmRecot implements IKNmRecot and Midas.IAppServer
 * by forwarding each call, with matching arguments, to the channel held in com. Set_Appserver must
 * run first to build that channel. ProgramLogin then stores its input in g_data_in, so
 * InicializaServer can rebuild the channel from the stored host and port and log in again.
 * AS_ApplyUpdates, AS_GetRecords and EjecutarSQL reconnect and retry once after a communication
 * failure or timeout. AS_DataRequest, AS_GetProviderNames, AS_GetParams and AS_RowRequest do so
 * only after a communication failure. Other failures become COMException, and Dispose releases the
 * channel.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
namespace KNmRecotBD
{
    /// <summary>
    /// The ProgId lets COM clients create the object by name, and AutoDual also exposes the public
    /// members through a dual class interface. The parameterless constructor leaves com null.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("CB59DCA8-10DA-4762-BFA3-83E81ABA22F3"), ProgId("KNmRecotBD.KNmRecot")]
    public class KNmRecot : KNmRecotBD.IKNmRecot, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The client channel that every forwarding call uses. It stays null until Set_Appserver
        /// runs, so earlier calls end in the general catch. Each reconnection replaces it with a
        /// new channel.
        /// </summary>
        private ServiceReference.IKNmRecotWCF com;
        /// <summary>
        /// Holds the input of the most recent ProgramLogin call, which InicializaServer replays on
        /// reconnection. It is null until ProgramLogin has run.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the output and error text of the replayed login. g_Txterror becomes the
        /// COMException message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, kept so InicializaServer can build a
        /// fresh channel to the same endpoint.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// Fixed user-facing text about exceeded inactivity. It replaces the exception's own
        /// message for timeouts and communication failures that are not retried, and is appended
        /// after the type name.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public KNmRecot()
        {
        }

        /// <summary>
        /// Reconnects after a lost channel by building a new one from the stored endpoint and
        /// repeating the last login. It is called only from catch blocks and needs Set_Appserver
        /// and ProgramLogin to have run before.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            // A result of 1 is raised as a failed login. A communication failure or timeout inside
            // ProgramLogin yields 0, so that case does not throw here.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        /// <summary>
        /// Stores the endpoint for later reconnection and replaces any existing channel with a new
        /// one. It does not log in, so ProgramLogin is called separately.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            if (com != null)
            {
                // After a lost connection the old channel may still say Opened, and Close would
                // wait on it, so it is aborted.
                ((System.ServiceModel.IClientChannel)com).Abort();
            }
            // ServiceWrapper builds the channel for the given host and port. Dispose and the abort
            // above cast it to IClientChannel, so the returned channel must implement that
            // interface.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmRecotWCF>(servidor, puerto).Channel;

        }
        /// <summary>
        /// Forwards a Midas update packet. A null result becomes DBNull, so the COM caller receives
        /// DBNull instead of null.
        /// </summary>
        public Object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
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
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Reconnects and retries once. The retry sits outside the try, so a second failure
                // reaches the caller as the raw exception rather than a COMException.
                InicializaServer();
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
            catch (TimeoutException ex) {
                InicializaServer();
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
            catch (Exception ex)
            {
                // The type name is joined to the message with no separator, so
                // System.InvalidCastException is directly followed by its text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM Params variant into the object array the service contract expects,
        /// then forwards the record request.
        /// </summary>
        public Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // Anything that is not an object array ends up wrapped in a one-element array. DBNull
            // becomes {""}, a string "x" becomes {"x"}, and an object array passes unchanged.
            if (Params is System.DBNull)
            {
                Params = "";
            }
            object[] PARAMS;


            if (Params is object[] && !(Params is DBNull))
            {
                PARAMS = (object[])Params;
            }
            else
            {
                PARAMS = new Object[1];
                PARAMS[0] = Params;
            }
            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref PARAMS, ref OwnerData);
                // Params is reset to an empty string after the call, so whatever the service wrote
                // back into PARAMS does not reach the caller.
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Reconnects and retries once with the same PARAMS. A failure of the retry is not
                // converted to COMException.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref PARAMS, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException ex) {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref PARAMS, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Forwards a data request. Unlike the update and record calls, a timeout here is not
        /// retried but reported with the fixed inactivity message.
        /// </summary>
        public Object AS_DataRequest(String ProviderName, object Data)
        {
            object[] DATA = null;
            // DBNull becomes {""}. Any other value is cast before the try, so a non-array throws
            // InvalidCastException straight to the caller, and null passes through as a null
            // array.
            if (!(Data is System.DBNull))
            {
                DATA = (object[])Data;
            }
            else
            {
                DATA = new Object[1];
                DATA[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, DATA);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, DATA);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {                
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Lists provider names. It retries once after a communication failure, while a timeout
        /// reports the inactivity message.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Fetches provider parameters, passing OwnerData through by reference. It follows the same
        /// retry rules as AS_GetProviderNames.
        /// </summary>
        public Object AS_GetParams(String ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Forwards a row request with the same retry rules: one reconnect after a communication
        /// failure and none after a timeout.
        /// </summary>
        public Object AS_RowRequest(String ProviderName, object Row, int RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Executes a provider command without any reconnection. A communication failure is
        /// reported with its own message, and the channel is left as it was.
        /// </summary>
        public void AS_Execute(String ProviderName, string CommandText, ref object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Logs in through the service. The raw input is stored in g_data_in before the cast, so
        /// InicializaServer later replays it even if this call failed.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException here, which the last catch turns
                // into a COMException carrying only the message.
                object[] DATAIN = (object[])p_data_in;
                object[] DATAOUT;
                int SALIDA= com.ProgramLogin(DATAIN, out DATAOUT, out p_txtError);
                p_data_out = DATAOUT;
                return SALIDA;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication failures and timeouts are not thrown. Instead p_data_out becomes
                // the boxed integer 0, p_txtError gets the message, and 0 is returned.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
         }
         
        /// <summary>
        /// Forwards a generic request array, with DBNull becoming {""}. The cast of any other value
        /// happens before the try, so its failure is not wrapped. There is no retry: communication
        /// failures and timeouts report the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] DATA;
            if (pDataIN is System.DBNull)
            {
                DATA = new object[1];
                DATA[0] = "";
            }
            else
            {
                DATA = (object[])pDataIN;
            }
            try
            {
                object[] DATAOUT;
                int SALIDA= com.Generic( DATA, out DATAOUT);
                pDataOUT = DATAOUT;
                return SALIDA;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Asks the service for its current date and time, with no retry. Every failure except a
        /// fault is reported as the type name, two spaces and a message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the program code to the service. Errors are reported the same way as in
        /// BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Casts the program array inside the try, so a non-array argument becomes a COMException.
        /// There is no retry after a lost connection.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] ARRPROGRAMA = (object[])pArrPrograma;
                object[] DATAOUT;
                com.BuscarPathProgramaArreglo(ARRPROGRAMA, pStParams, pStTipUsua, pStCodUsua, out DATAOUT);
                pDataOUT = DATAOUT;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] DATAIN =(object[]) pDataIN;
                return com.GenerarRMT(DATAIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the input array to the service and gets no result back. Error handling matches
        /// GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] DATAIN = (object[])pDataIN;
                com.AsignaEmpresa(DATAIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Runs a request through the service's EjecutarSQL and returns its integer result, with
        /// the error text in pStError. Communication failures and timeouts get one reconnect and
        /// retry.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] DATAIN = (object[])pDataIN;
                object[] DATAOUT;
                int SALIDA= com.EjecutarSQL(DATAIN, out DATAOUT, out pStError);
                pDataOUT = DATAOUT;
                return SALIDA;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                // The input is cast again because the try block's locals are out of scope here.
                // Exceptions from the retried call are not converted.
                object[] DATAIN = (object[])pDataIN;
                object[] DATAOUT;
                int SALIDA = com.EjecutarSQL(DATAIN, out DATAOUT, out pStError);
                pDataOUT = DATAOUT;
                return SALIDA;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                object[] DATAIN = (object[])pDataIN;
                object[] DATAOUT;
                int SALIDA = com.EjecutarSQL(DATAIN, out DATAOUT, out pStError);
                pDataOUT = DATAOUT;
                return SALIDA;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closes the channel, or aborts it when faulted, since Close on a faulted WCF channel
        /// throws. It does nothing if Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
            }
        }
    }
}
