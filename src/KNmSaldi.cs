/*
 * Exposes a COM object that forwards each IAppServer and IKNmSaldi call to a WCF channel, turns
 * COM-style object arguments into the object[] parameters the contract expects, and reports most
 * failures as COMException. Set_Appserver must run first, since it creates the channel.
 * ProgramLogin saves its input so that InicializaServer can rebuild the channel from the stored
 * server and port and log in again. AS_ApplyUpdates, AS_GetRecords and EjecutarSQL reconnect and
 * retry once on communication errors and timeouts; AS_DataRequest, AS_GetProviderNames,
 * AS_GetParams and AS_RowRequest do so only on communication errors; the rest never reconnect.
 */
using System;
using System.Runtime.InteropServices;

using KactusDiscovery;
namespace KNmSaldiBD
{
    [Guid("94796BFA-72FF-4EF0-AAED-DF8ABBBAC6FF")]
    [ProgId("KNmSaldiBD.KNmSaldi")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KNmSaldi : KNmSaldiBD.IKNmSaldi, Midas.IAppServer, System.IDisposable
    {
        /// <summary>
        /// Client channel that every call goes through. It is null until Set_Appserver runs, so an
        /// earlier call fails with a NullReferenceException that the catch-all clause wraps in a
        /// COMException.
        /// </summary>
        KNmSaldiBD.ServiceReference.IKNmSaldiWCF com;
        /// <summary>
        /// Text reported in place of the exception's own message when a method gives up on a
        /// timeout, or in some methods a communication error, without retrying; it follows the
        /// exception type name.
        /// </summary>
        string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// g_data_in keeps the last ProgramLogin input for the re-login in InicializaServer;
        /// g_data_out only receives the output of that re-login.
        /// </summary>
        object g_data_in, g_data_out;
        /// <summary>
        /// g_txtError holds the error text of a re-login; g_server and g_port are the address
        /// Set_Appserver last received, reused on reconnect.
        /// </summary>
        string g_txtError, g_server, g_port;

        /// <summary>
        /// Creates no channel; Set_Appserver has to be called before any service member.
        /// </summary>
        public KNmSaldi()
        {
        }

        /// <summary>
        /// Rebuilds the channel through Set_Appserver, which aborts the broken one and stores the
        /// same server and port again.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_port);

            // Logs in again with the last input passed to ProgramLogin, so a reconnect only
            // restores the session after a login has been made on this instance. A result of 0 is
            // treated as failure and ends the retry with the returned error text.
            if (ProgramLogin(g_data_in, out g_data_out, out g_txtError) == 0)
                throw new COMException(g_txtError);
        }


        #region Miembros de IKNmSaldi

        /// <summary>
        /// Stores the address first so InicializaServer can rebuild the same connection later, then
        /// takes a fresh channel from a ServiceWrapper for that server and port.
        /// </summary>
        public void Set_Appserver(string server, string port)
        {
            g_server = server;
            g_port = port;
            // The old channel, if any, is aborted before the new one takes its place.
            if (com != null)
                ((System.ServiceModel.IClientChannel)com).Abort();
            com = new ServiceWrapper<KNmSaldiBD.ServiceReference.IKNmSaldiWCF>(server, port).Channel;

        }


        #endregion

        private void OnChannelFaulted(Object sender, EventArgs e)
        {

        }


        #region Miembros de IDisposable

        /// <summary>
        /// Close on a faulted WCF channel throws, so a faulted channel is aborted instead; nothing
        /// happens if Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((System.ServiceModel.IClientChannel)com).Abort();
                else
                    ((System.ServiceModel.IClientChannel)com).Close();
            }
        }

        #endregion

        #region Miembros de IAppServer

        /// <summary>
        /// A null result is returned as DBNull.Value, which COM interop passes to the caller as a
        /// Null variant rather than Empty.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (System.ServiceModel.FaultException e)
            {
                // FaultException derives from CommunicationException, so faults reported by the
                // service land here first and are never retried.
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and logs in again, then repeats the call once. An exception from the
                // repeat leaves the method as it is, because code inside a catch block is not
                // covered by the sibling catch clauses.
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (System.TimeoutException)
            {
                // Timeouts get the same single reconnect and retry as communication errors.
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Arguments are normalized before the call. A null CommandText becomes an empty string.
        /// Params is passed as is when it is already an array; otherwise it is wrapped in a
        /// one-element array. For example, Params = 5 is sent as {5}, and DBNull is sent as an
        /// array holding one empty string.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object o;
            object[] arrParam;
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            if (Params is object[] && !(Params is DBNull))
                arrParam = (object[])Params;
            else
            {
                arrParam = new object[1];
                arrParam[0] = Params;
            }

            try
            {
                o = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParam, ref OwnerData);
                // On success the caller's Params comes back as an empty string; arrParam as
                // updated by the service is not copied back to it.
                Params = "";
                return o;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same single reconnect and retry as in AS_ApplyUpdates, reusing the normalized
                // arrParam.
                InicializaServer();
                o = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParam, ref OwnerData);
                Params = "";
                return o;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                o = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParam, ref OwnerData);
                Params = "";
                return o;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data other than DBNull is cast to object[] before the try, so a non-array value throws
        /// InvalidCastException straight to the caller, while null passes through as a null array.
        /// DBNull becomes an array holding one empty string.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrParam;
            if (!(Data is DBNull))
                arrParam = (object[])Data;
            else
            {
                arrParam = new object[1];
                arrParam[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, arrParam);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only communication errors reconnect and retry once. A timeout is reported with
                // InactivityMessage appended directly to the exception type name, with no
                // separator.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrParam);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same pattern as AS_DataRequest: one reconnect and retry on communication errors, and the
        /// inactivity message on timeouts.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Passes OwnerData through by reference; reconnects and retries once on communication
        /// errors only.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row goes to the service unconverted; reconnect and retry happen on communication errors
        /// only, as in AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never reconnects. A communication error is reported with its own message and a timeout
        /// with InactivityMessage.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        #region Miembros de IKNmSaldi

        /// <summary>
        /// Saves the input in g_data_in before casting it, so InicializaServer can repeat this
        /// login later. The cast is inside the try, so a non-array input becomes a COMException
        /// carrying the cast error's message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] data_in = (object[])(p_data_in);
                object[] data_out;
                int resultado = com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return resultado;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Communication errors and timeouts don't throw. The method returns 0, with
                // p_data_out set to a boxed 0 and the error text in p_txtError; InicializaServer
                // turns that result into a COMException during a reconnect.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull becomes an array holding one empty string. Any other value is cast before the
        /// try, so a non-array escapes as an InvalidCastException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrParam;
            if (pDataIN is DBNull)
            {
                arrParam = new object[1];
                arrParam[0] = "";
            }
            else arrParam = (object[])pDataIN;

            try
            {
                object[] data_out;
                int resultado = com.Generic(arrParam, out data_out);
                pDataOUT = data_out;
                return resultado;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Communication errors are not retried here; both they and timeouts are reported
                // with InactivityMessage.
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Reports communication errors and timeouts with InactivityMessage and never reconnects.
        /// From here on, the type name and the message are separated by two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Passes the code string as is; failures are reported as in BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pArrPrograma is cast inside the try, so DBNull or any other non-array becomes a
        /// COMException carrying the InvalidCastException type name. The out array is set only
        /// after the service call returns.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] data_in = (object[])(pArrPrograma);
                object[] data_out;
                com.BuscarPathProgramaArreglo(data_in, pStParams, pStTipUsua, pStCodUsua, out data_out);
                pDataOUT = data_out;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged. The input is cast to object[] as in
        /// BuscarPathProgramaArreglo, with no special handling for DBNull.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] data_in = (object[])(pDataIN);
                return com.GenerarRMT(data_in);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same conversion and error reporting as GenerarRMT, with no result.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] data_in = (object[])(pDataIN);
                com.AsignaEmpresa(data_in);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// data_out is declared outside the try so the first call and the retries share it. The
        /// input cast is repeated in each retry because the try block's local does not reach the
        /// catch clauses.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] data_out;
            try
            {
                object[] data_in = (object[])(pDataIN);
                int resultado = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return resultado;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and repeats the call once for both communication errors and timeouts;
                // an exception from the repeat leaves the method as it is.
                InicializaServer();
                object[] data_in = (object[])(pDataIN);
                int resultado = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return resultado;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object[] data_in = (object[])(pDataIN);
                int resultado = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return resultado;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion
    }
}
