/*
 * Exposes a WCF service to COM clients: the methods of IKAcSmovc and of the Midas IAppServer
 * interface cast array arguments from object to object[], forward them over the channel held in
 * com, and turn failures into COMException. Set_Appserver must run first to build that channel,
 * and ProgramLogin should follow so its input is kept in g_data_in. InicializaServer replays both
 * calls with the stored server, port and login data. Several methods call it after a
 * CommunicationException and then repeat the request once. Dispose closes or aborts the channel
 * depending on its state.
 */
using System;
using System.Runtime.InteropServices;

using KactusDiscovery;
using System.ServiceModel;

using Midas;

namespace KAcSmovcBD
{
    /// <summary>
    /// AutoDual exposes a class interface with these public members to COM, and the ProgId lets COM
    /// clients create the object by name.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("BD7D516F-4B89-45B0-B420-D885AA3A69C6"), ProgId("KAcSmovcBD.KAcSmovc")]
    public class KAcSmovc : IKAcSmovc, IAppServer, IDisposable
    {
        /// <summary>
        /// Appended to the exception type name in the COMException raised for most timeouts and for
        /// several dropped connections, so the COM caller sees a prompt to log in again.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KAcSmovc()
        {
        }

        /// <summary>
        /// Rebuilds the channel and logs in again with the server, port and login data saved by
        /// earlier Set_Appserver and ProgramLogin calls. Only a return of 1 counts as a failed
        /// login; ProgramLogin turns communication and timeout errors into a return of 0, so those
        /// do not raise here and the caller's retry goes ahead.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(this.g_servidor, this.g_puerto);
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
            {
                throw new COMException(this.g_Txterror);
            }
        }

        /// <summary>
        /// Channel to the service; null until Set_Appserver runs, so a call made before it throws
        /// NullReferenceException inside the try and reaches the caller as a COMException.
        /// </summary>
        private ServiceReference.IKAcSmovcWCF com = null;
        /// <summary>
        /// Login input kept by ProgramLogin, plus the login output and error text it writes;
        /// InicializaServer reuses the input to log in again.
        /// </summary>
        object g_data_in;
        object g_data_out;
        String g_Txterror;

        /// <summary>
        /// Server and port saved by Set_Appserver for InicializaServer.
        /// </summary>
        String g_servidor;
        String g_puerto;


        #region Midas.IAppServer Members

        /// <summary>
        /// The AS_ methods implement IAppServer by forwarding to the service operation of the same
        /// name. FaultException is caught before CommunicationException because it derives from it;
        /// a service fault keeps only its message, while timeouts and other errors are reported
        /// with their type name.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object odata = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value so the COM caller gets a database null
                // rather than a null reference.
                if (odata == null)
                {
                    return DBNull.Value;
                }

                return odata;
            }
            catch (FaultException ex1)
            {
                throw new COMException(ex1.Message);
            }
            catch (CommunicationException)
            {
                // After a dropped connection, reconnect and retry once; an exception from this
                // retry is not caught by the later catch clauses and leaves the method unwrapped.
                this.InicializaServer();
                object odata = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (odata == null)
                {
                    return DBNull.Value;
                }
                return odata;
            }
            catch (TimeoutException ex3)
            {
                // Timeouts are not retried here; the caller gets the type name followed by the
                // inactivity message.
                throw new COMException(ex3.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Normalise optional arguments: a null command text becomes empty, and a DBNull
            // parameter becomes an empty string that is then wrapped below.
            if (CommandText == null)
            {
                CommandText = "";
            }

            if (Params is DBNull)
            {
                Params = "";
            }

            object[] parametros;
            // The service expects object[], so a single value is wrapped in a one-element array;
            // for example, DBNull becomes { "" } and 5 becomes { 5 }, while an array is passed as
            // is.
            if (Params is Object[] && !(Params is DBNull))
            {
                parametros = (object[])Params;
            }
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }
            
            

            try
            {
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);

                // The ref Params handed back to the caller is reset to an empty string; any
                // changes the service made to parametros are not copied back.
                Params = "";

                return data;
            }
            catch (FaultException ex1)
            {
                throw new COMException(ex1.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return data;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return data;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // The cast runs before the try, so a Data value that is neither DBNull nor an array
            // throws InvalidCastException straight to the caller; DBNull is sent as { "" }.
            object[] parametros;
            if (!(Data is DBNull))
            {
                parametros = (object[])Data;
            }
            else
            {
                parametros = new object[1];
                parametros[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException ex1)
            {
                throw new COMException(ex1.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and retry once, as in AS_ApplyUpdates.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (TimeoutException ex3)
            {
                throw new COMException(ex3.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex1)
            {
                throw new COMException(ex1.Message);
            }
            catch (CommunicationException)
            {
                // Same reconnect and single retry as AS_ApplyUpdates.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex3)
            {
                throw new COMException(ex3.GetType().FullName + Message);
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
            catch (FaultException ex1)
            {
                throw new COMException(ex1.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex3)
            {
                throw new COMException(ex3.GetType().FullName + Message);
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
            catch (FaultException ex1)
            {
                throw new COMException(ex1.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex3)
            {
                throw new COMException(ex3.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other IAppServer methods, a dropped connection is not retried here; it is
        /// reported with its message only.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex1)
            {
                throw new COMException(ex1.Message);
            }
            catch (CommunicationException ex2)
            {
                throw new COMException(ex2.Message);
            }
            catch (TimeoutException ex3)
            {
                throw new COMException(ex3.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Saves server and port for InicializaServer and replaces com with a new channel built for
        /// them; every later call goes through this channel.
        /// </summary>
        public void Set_Appserver(String pStServidor, String pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;

            com = new ServiceWrapper<ServiceReference.IKAcSmovcWCF>(pStServidor, pStPuerto).Channel;
        }

        public int ProgramLogin(object p_data_in,
                                out object p_data_out,
                                out string p_txtError)
        {
            try
            {
                // Stored before the cast so InicializaServer can replay the same login after a
                // reconnect.
                g_data_in = p_data_in;
                Object[] data_in = (Object[])p_data_in;
                Object[] data_out;
                // The service returns an object[] and error text; the array is handed back to COM
                // as a plain object.
                int l_retorno = com.ProgramLogin(data_in, out data_out, out p_txtError);

                p_data_out = data_out;

                return l_retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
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
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(
                            object pDataIN,
                            out object pDataOUT)
        {
            object[] pData;

            // A DBNull argument is sent as { "" }; any other value must be an object[], and since
            // this cast is outside the try, anything else throws InvalidCastException unwrapped.
            if (pDataIN is DBNull)
            {
                pData = new object[1];
                pData[0] = "";
            }
            else
            {
                pData = (Object[])pDataIN;
            }

            try
            {
                Object[] data_out;
                int l_retorno = com.Generic(pData, out data_out);

                pDataOUT = data_out;

                return l_retorno;
            }
            catch (FaultException ex)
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
        /// Returns the date reported by the service. Here and in the next four methods every
        /// failure becomes a COMException, with no reconnect.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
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
            catch (FaultException ex)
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

        public void BuscarPathProgramaArreglo(object pArrPrograma,
                                              string pStParams,
                                              string pStTipUsua,
                                              string pStCodUsua,
                                              out object pDataOUT)
        {
            try
            {
                // pArrPrograma must be an object[]; another type fails the cast and is reported as
                // InvalidCastException through the general catch.
                Object[] pData = (Object[])pArrPrograma;
                Object[] data_out;

                com.BuscarPathProgramaArreglo(pData, pStParams, pStTipUsua, pStCodUsua, out data_out);

                pDataOUT = data_out;
            }
            catch (FaultException ex)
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
                // Inside the try, so a non-array argument becomes a COMException naming
                // InvalidCastException.
                Object[] pData = (Object[])pDataIN;
                return com.GenerarRMT(pData);
            }
            catch (FaultException ex)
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
                Object[] data_in = (Object[])pDataIN;

                com.AsignaEmpresa(data_in);
            }
            catch (FaultException ex)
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

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                Object[] pData = (Object[])pDataIN;
                Object[] data_out;

                int l_retorno = com.EjecutarSQL(pData, out data_out, out pStError);

                pDataOUT = data_out;

                return l_retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                Object[] pData = (Object[])pDataIN;
                Object[] data_out;

                int l_retorno = com.EjecutarSQL(pData, out data_out, out pStError);

                pDataOUT = data_out;

                return l_retorno;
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
        /// Like ProgramLogin, communication and timeout errors return 0 with the message in
        /// pStError and 0 in pDataOut instead of throwing.
        /// </summary>
        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                Object[] pData = (Object[])pDataIn;
                Object[] data_out;
                int l_retorno = com.Procesar(pData, out data_out, out pStError);

                pDataOut = data_out;

                return l_retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;

                return 0;
            }
            catch (TimeoutException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;

                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        private void OnChannelFaulted(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Releases the channel: a faulted WCF channel must be aborted, because Close on it throws;
        /// otherwise Close ends the session normally.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // The cast relies on com being a WCF channel proxy, which implements
                // IClientChannel and so exposes its state.
                IClientChannel channel = (IClientChannel)com;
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
    }
}
