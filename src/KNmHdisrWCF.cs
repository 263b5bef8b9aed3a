/*
 * Exposes a remote application service to COM callers by forwarding the AppServer and business
 * calls over a WCF channel and turning failures into COMException. Set_Appserver must run first to
 * create the channel held in com. ProgramLogin should run next, because its input is kept so that
 * InicializaServer can rebuild the channel and log in again. Most methods convert COM variants to
 * the object[] shapes the channel contract expects and call the channel once. On a communication
 * error some of them reconnect and retry a single time, while others fail at once; Dispose closes
 * or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.ServiceModel;
using KactusDiscovery;
namespace AppServerBridge
{
    /// <summary>
    /// AutoDual exposes a dual class interface, so COM clients can bind by dispatch name or through
    /// the vtable; COM clients create the object through this ProgId and Guid.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true), ProgId("KNmHdisrBD.KNmHdisr"), Guid("4B57E150-62AC-4180-83D1-7C612B4DBD71")]
    public class AppServerProxy : IAppServerProxy, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, and replaced by a new channel on each reconnect; a call
        /// made before Set_Appserver dereferences null, which the catch-all blocks report as a
        /// COMException.
        /// </summary>
        private ServiceReference.IAppServerService com;
        /// <summary>
        /// Inactivity-timeout notice in Spanish, appended to the exception type name when a call
        /// times out, or when it loses its connection in the methods that do not retry.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Login input saved by ProgramLogin so that InicializaServer can replay the same login on
        /// a fresh channel; g_data_out and g_Txterror only receive that replay's outputs.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Kept from the last Set_Appserver call so that a reconnect targets the same endpoint.
        /// </summary>
        private string g_server;
        private string g_service;
        /// <summary>
        /// Rebuilds the channel and logs in again with the saved input. Only a login result of 1
        /// raises a COMException; any other result, including the 0 that ProgramLogin returns when
        /// the connection fails or times out again, lets the caller go on to its retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_service);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        //CONSIGURACION
        public void Set_Appserver(string server, string service)
        {
            g_server = server;
            g_service = service;
            // Only the wrapper's Channel is kept; every call in this class goes through that
            // channel.
            ServiceWrapper<ServiceReference.IAppServerService> appServer =
                    new ServiceWrapper<ServiceReference.IAppServerService>(server, service);
            com = appServer.Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // Relies on the channel object also implementing IClientChannel, as WCF channel
                // proxies do; otherwise the cast throws.
                IClientChannel channel = (IClientChannel)com;
                // Close throws on a faulted channel, so a faulted one is aborted instead, which
                // drops it without a graceful shutdown.
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }

        #region AppServer
        /// <summary>
        /// FaultException must be caught before CommunicationException because it derives from it.
        /// Server faults pass on their own message, while connection failures and timeouts
        /// reconnect through InicializaServer and retry once. The retry runs inside the catch
        /// block, so a second failure escapes as the raw WCF exception rather than a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object results = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop passes as a Null variant
                // rather than an empty one.
                if (results == null) return DBNull.Value;
                return results;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Replays the input saved by the last ProgramLogin on a new channel before the
                // second attempt.
                InicializaServer();
                object results = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (results == null) return DBNull.Value;
                return results;
            }
            catch (TimeoutException ex1)
            {
                InicializaServer();
                object results = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (results == null) return DBNull.Value;
                return results;
            }
            catch (Exception e)
            {
                // The full type name is joined to the message with no separator.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike most methods here, a timeout also takes the reconnect-and-retry path.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            // A Null variant becomes an empty string, which the wrapping below sends as the
            // one-element array [""].
            if (Params is DBNull) Params = "";

            object[] arrayParamsObjeto;
            // An array passes through as is; a single value is wrapped, so Params = 5 is sent as
            // [5].
            if (Params is object[] && !(Params is DBNull))
            {
                arrayParamsObjeto = (object[])Params;
            }
            else
            {
                arrayParamsObjeto = new object[1];
                arrayParamsObjeto[0] = Params;
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrayParamsObjeto, ref OwnerData);
                // Whatever the service writes back into the params array is not copied out; on
                // success the caller's Params always comes back as an empty string.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object results = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrayParamsObjeto, ref OwnerData);
                Params = "";
                return results;
            }
            catch (TimeoutException ex1)
            {
                InicializaServer();
                object results = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrayParamsObjeto, ref OwnerData);
                Params = "";
                return results;
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A communication error reconnects and retries once, but a timeout is reported with the
        /// inactivity notice and is not retried.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrayDataObjeto;
            // Any value but DBNull is cast before the try, so a non-array throws
            // InvalidCastException straight to the caller rather than a COMException. A null Data
            // passes this check and is sent as a null array.
            if (!(Data is DBNull))
            {
                arrayDataObjeto = (object[])Data;
            }
            else
            {
                arrayDataObjeto = new object[1];
                arrayDataObjeto[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arrayDataObjeto);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrayDataObjeto);
            }
            catch (TimeoutException ex1)
            {
                throw new COMException(ex1.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Like AS_DataRequest, AS_GetParams and AS_RowRequest, this method retries only on
        /// communication errors and gives the inactivity notice on timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex1)
            {
                throw new COMException(ex1.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex1)
            {
                throw new COMException(ex1.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex1)
            {
                throw new COMException(ex1.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never retries; any failure, including a dropped connection, surfaces as a COMException.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex1)
            {
                throw new COMException(ex1.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion
        #region Metodos
        /// <summary>
        /// A failed connection or a timeout is not raised: it returns 0, sets the error text and
        /// sets p_data_out to a boxed 0. Server faults and other errors, including a non-array
        /// input, become COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast and the call so that InicializaServer can replay this
                // login later, even if this attempt fails.
                g_data_in = p_data_in;
                object[] arrayDataIN = (object[])p_data_in;
                object[] salidaarray;

                int result = com.ProgramLogin(arrayDataIN, out salidaarray, out p_txtError);
                p_data_out = salidaarray;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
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
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrayDataIN;
            // A Null variant is sent as [""]; any other value is cast outside the try, so a
            // non-array escapes unwrapped. Connection errors and timeouts both give the inactivity
            // notice.
            if (pDataIN is DBNull)
            {
                arrayDataIN = new object[1];
                arrayDataIN[0] = "";
            }
            else
            { arrayDataIN = (object[])pDataIN; }
            try
            {
                object[] salidaarray;

                int result = com.Generic(arrayDataIN, out salidaarray);
                pDataOUT = salidaarray;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// This method and the four after it never retry. Server faults keep their message,
        /// connection errors and timeouts give the inactivity notice, and other errors give the
        /// type name and message separated by two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a non-array argument is reported as a
                // COMException; the same holds in GenerarRMT and AsignaEmpresa.
                object[] arrayPrograma = (object[])pArrPrograma;

                object[] salidaarray;
                com.BuscarPathProgramaArreglo(arrayPrograma, pStParams, pStTipUsua, pStCodUsua, out salidaarray);
                pDataOUT = salidaarray;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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

                object[] arrayDataIN = (object[])pDataIN;

                return com.GenerarRMT(arrayDataIN);

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {

                object[] arrayDataIN = (object[])pDataIN;
                com.AsignaEmpresa(arrayDataIN);
              
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Both connection errors and timeouts reconnect and retry once. The retries run inside the
        /// catch blocks, so their failures escape unwrapped, and pStError comes from the retried
        /// call.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrayDataIN = (object[])pDataIN;
                object[] salidaarray;

                int result = com.EjecutarSQL(arrayDataIN, out salidaarray, out pStError);
                pDataOUT = salidaarray;
                return result;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();

                // Cast again because the variables declared in the try block are out of scope
                // here.
                object[] arrayDataIN = (object[])pDataIN;
                object[] salidaarray;

                int result = com.EjecutarSQL(arrayDataIN, out salidaarray, out pStError);
                pDataOUT = salidaarray;
                return result;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                object[] arrayDataIN = (object[])pDataIN;
                object[] salidaarray;

                int result = com.EjecutarSQL(arrayDataIN, out salidaarray, out pStError);
                pDataOUT = salidaarray;
                return result;
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion

    }
}
