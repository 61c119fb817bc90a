/*
 * Exposes a sessioned WCF service to COM callers by forwarding each interface method to the
 * channel held in com and turning WCF errors into COMException. Set_Appserver must run first to
 * create that channel. ProgramLogin should come next, because the login input it stores in
 * g_data_in is what InicializaServer replays after rebuilding the channel. Service faults are
 * rethrown with their message. Depending on the method, communication failures and timeouts either
 * trigger a reconnect, login and one resend, or are reported with the inactivity text. COM-side
 * DBNull arguments are turned into the object arrays the service contract expects.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using System.ServiceModel.Channels;

namespace KactusClient
{
    /// <summary>
    /// AutoDual exposes the public members through a dual interface, so both late-bound and
    /// early-bound COM clients can call them. COM clients create the object by its ProgId and Guid,
    /// so changing either breaks existing registrations.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("E69B81A8-4EC0-4F05-B865-6E38C74AAF4D")]
    [ProgId("KNmGDpreBD.KNmGDpre")]
    public class AppServerBridge:  IAppServerBridge , Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// This text follows the exception type name when a connection fails or times out, and
        /// tells the user that the idle time was exceeded and to sign in again.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region "Tipificadas"

        /// <summary>
        /// Replaced by Set_Appserver on every reconnect. The previous channel is aborted there, and
        /// only the current one is closed in Dispose.
        /// </summary>
        ServiceReference.IAppServerWcf com;

        #endregion
    #region "Globales"

        /// <summary>
        /// These fields hold the state InicializaServer needs to reconnect. ProgramLogin sets
        /// g_data_in and Set_Appserver sets g_host and g_port. g_data_out and g_Txterror receive
        /// the outputs of the replayed login.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        private string g_host;
        private string g_port;

        #endregion

    #region "Métodos del la interface IAppServer"

        /// <summary>
        /// Sends a change delta to the named provider. A null result becomes DBNull.Value, so COM
        /// callers get an empty variant rather than a null reference.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object Data;
            object NOData;

            try
            {
                Data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Data == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return Data;
                }
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // above the next one; otherwise service faults would trigger a reconnect and a
                // resend.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Rebuilds the channel and logs in again, then resends once. An exception from
                // this second attempt leaves the method unwrapped, because sibling catch blocks do
                // not handle exceptions thrown inside a catch.
                InicializaServer();
                NOData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (NOData == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return NOData;
                }
            }
            catch (System.TimeoutException ex)
            {
                // The server may have applied the delta, so it is not sent again.
                InicializaServer();
                // The resulting text is the type name joined to Message with no separator, e.g.
                // "System.TimeoutException" directly followed by the inactivity text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }



        /// <summary>
        /// Fetches records from a provider after normalizing COM empties: a null CommandText
        /// becomes "", and Params is always sent as an object array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            object Data;
            object[] po;
            object NOData;

            if (CommandText == null)
            {
                CommandText = "";
            }

            // DBNull is swapped for "" here so that it gets wrapped below. For example, DBNull
            // gives po = {""}, a scalar 5 gives po = {5}, and an existing object[] is sent as is.
            if (Params == DBNull.Value)
            {
                Params = "";
            }

            if (Params is object[] && !(Params is DBNull))
            {
                po = (object[])Params;
            }
            else
            {
                po = new object[1];
                po[0] = Params;
            }

            try
            {
                Data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref po, ref OwnerData);
                // After a successful call the caller's Params is set to an empty string; po is not
                // copied back into it.
                Params = "";
                return Data;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                NOData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref po, ref OwnerData);
                Params = "";
                return NOData;
            }
            catch (System.TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timed-out read is resent once after reconnecting, with
                // the same po.
                InicializaServer();
                NOData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref po, ref OwnerData);
                Params = "";
                return NOData;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Forwards a provider request. Any Data that is not DBNull must already be an object[].
        /// Another type throws InvalidCastException here, outside the try, so it reaches the caller
        /// unwrapped.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] po;

            if (Data != DBNull.Value)
            {
                po = (object[])Data;
            }
            else
            {
                po = new object[1];
                po[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, po);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A lost connection causes a reconnect and one resend; a timeout is reported
                // without resending.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, po);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Lists provider names, following the same reconnect-once rule as AS_DataRequest.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Reads provider parameters. OwnerData passes by reference in both directions, and a lost
        /// connection triggers one resend.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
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
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects. A lost connection is reported as a COMException carrying the WCF
        /// message, so this method never sends the command twice.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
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
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

    #endregion

    #region "Métodos Propios"

        /// <summary>
        /// Logs in on the current channel and returns the service's result code. The input is saved
        /// in g_data_in before the cast, so InicializaServer can replay the same login after each
        /// reconnect.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            object[] po;
            object[] mo;

            try
            {
                g_data_in = p_data_in;
                po = (object[])p_data_in;
                int ret;
                ret = com.ProgramLogin(po, out mo, out p_txtError);
                p_data_out = mo;
                return ret;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Connection failures and timeouts do not throw here: the result is 0, p_data_out
                // is a boxed 0 and p_txtError holds the WCF message. InicializaServer throws only
                // on 1, so a 0 from this path lets the reconnecting method go on to resend.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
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
        /// Runs a generic service call, sending a DBNull input as {""}. It never reconnects; lost
        /// connections and timeouts both come back as the type name plus the inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] po;

            if (pDataIN is DBNull)
            {
                po = new object[1];
                po[0] = "";
            }
            else
            {
                po = (object[])pDataIN;
            }

            try
            {
                int ret;
                object[] Data;

                ret = com.Generic(po, out Data);
                pDataOUT = Data;
                return ret;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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
        /// This method and the ones after it through AsignaEmpresa share one pattern: no reconnect,
        /// and error text with two spaces between the type name and the message.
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
            catch (CommunicationException ex)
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
            catch (CommunicationException ex)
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
        /// The input must be an object[]. The cast sits inside the try, so a wrong type becomes a
        /// COMException that starts with InvalidCastException's full name.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            object[] poPrograma;
            object[] moData;

            try
            {
                poPrograma = (object[])pArrPrograma;
                com.BuscarPathProgramaArreglo(poPrograma, pStParams, pStTipUsua, pStCodUsua, out moData);
                pDataOUT = moData;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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
                object[] poDataIN;
                poDataIN = (object[])pDataIN;
                return com.GenerarRMT(poDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] poDataIN;
                poDataIN = (object[])pDataIN;
                com.AsignaEmpresa(poDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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
        /// On a communication failure, the statement is sent a second time after the reconnect. On a
        /// timeout it reconnects but does not send it again.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] poData;
            object[] moData;

            try
            {
                poData = (object[])pDataIN;
                int ret;
                ret = com.EjecutarSQL(poData, out moData, out pStError);
                pDataOUT = moData;
                return ret;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects, logs in, then resends the same input once. pDataIN is cast again
                // because poData is not definitely assigned in this handler.
                InicializaServer();
                object[] po;
                po = (object[])pDataIN;
                object[] mo;
                int ret;
                ret = com.EjecutarSQL(po, out mo, out pStError);
                pDataOUT = mo;
                return ret;
            }
            catch (TimeoutException ex)
            {
                // The server may have run the statement, so it is not sent again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Calls a named server function and does not reconnect on any failure.
        /// </summary>
        public int ExecRemoteFunction(String FunctionName, object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] poData;
                poData = (object[])pDataIn;
                object[] moData;
                int ret;
                ret = com.ExecRemoteFunction(FunctionName, poData, out moData, out pStError);
                pDataOut = moData;
                return ret;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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
        /// Resends once after reconnecting on both lost connections and timeouts. Each handler
        /// re-casts pDataIn for the same definite-assignment reason as EjecutarSQL.
        /// </summary>
        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {

            object[] poData;
            object[] moData;

            try
            {
                poData = (object[])pDataIn;
                int ret;
                ret = com.Progreso(poData, out moData, out pStError);
                pDataOut = moData;
                return ret;
            }

            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] po;
                po = (object[])pDataIn;
                object[] mo;
                int ret;
                ret = com.Progreso(po, out mo, out pStError);
                pDataOut = mo;
                return ret;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                object[] po;
                po = (object[])pDataIn;
                object[] mo;
                int ret;
                ret = com.Progreso(po, out mo, out pStError);
                pDataOut = mo;
                return ret;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

    #region "Utilidad - Inicializar Servidor"
        /// <summary>
        /// Rebuilds the channel from the last host and port, then replays the stored login. A
        /// result of 1 counts as a failed login and is raised with the service's error text; any
        /// other value lets the caller resend. Exceptions from here pass through the calling method
        /// unwrapped.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        /// <summary>
        /// Host and port are saved first so that InicializaServer reconnects to the same endpoint.
        /// Abort is used rather than Close because the old channel may already be faulted, and
        /// Abort does not throw in that state.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IAppServerWcf>(host, port).Channel;
        }
        #endregion

    #region "Utilidad - Comunicacion WCF"

        /// <summary>
        /// Close throws on a faulted WCF channel, so a faulted channel is aborted instead;
        /// otherwise Close ends the session normally. Nothing happens if Set_Appserver was never
        /// called.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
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

        #endregion

    }

}
