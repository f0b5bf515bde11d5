/*
 * Exposes a WCF session service to COM clients. Each public method takes COM-friendly object
 * arguments, turns DBNull or variant arrays into the object[] the service contract expects, calls
 * the shared channel in com, and rethrows WCF failures as COMException. Set_Appserver must run
 * first to create the channel, then ProgramLogin to open the session. Together they record the
 * host, port and login input that InicializaServer uses to rebuild the channel and log in again.
 * Several calls catch CommunicationException, reconnect and retry once, while others only report
 * the failure, often with the inactivity message; Dispose closes or aborts the current channel.
 */
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using AppServerProxy.ServiceReference;
using KactusDiscovery;

namespace AppServerProxy
{
    /// <summary>
    /// AutoDual generates a dual class interface, so COM clients can call members either through
    /// dispatch or through the vtable; the ProgId is the name COM callers use to create an
    /// instance.
    /// </summary>
    [ComVisible(true)]
    [Guid("2F626E69-A305-4A79-8A46-4E9CD99FD8C6")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KBpMzpgnBD.KBpMzpgn")]      
    public class AppServerClient: IAppServerClient, IAppServer, IDisposable
    {         
        /// <summary>
        /// Channel proxy to the session service. It is null until Set_Appserver runs and is
        /// replaced on every reconnect, so each method reads the field anew rather than keeping its
        /// own reference.
        /// </summary>
        IAppServerService com;
        /// <summary>
        /// Last input passed to ProgramLogin, replayed by InicializaServer when it reconnects.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receive the output and error text of a replayed login; InicializaServer reads only
        /// g_Txterror, as the exception message when the login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// The host and port are kept so InicializaServer can rebuild the channel after a drop.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// Spanish message telling the user the inactivity time was exceeded and to sign in again;
        /// it is appended to the exception type name, with no separator in the AS_ methods and
        /// Generic and two spaces elsewhere.
        /// </summary>
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Creates no channel. Until Set_Appserver is called, com is null, and a service call fails
        /// inside its try block and comes back as a COMException naming NullReferenceException.
        /// </summary>
        public AppServerClient()
      	{
            
      	}

        /// <summary>
        /// Rebuilds the channel from the saved host and port and replays the saved login, so the
        /// retried call runs in a logged-in session. It throws only when the login returns 1; a
        /// communication or timeout error caught inside ProgramLogin returns 0, so the caller still
        /// goes on to its retry on the new channel.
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
        /// Replaces the channel, aborting the old one, without logging in; a new session needs
        /// ProgramLogin afterwards.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {          
            g_host = valueA;
            g_port = valueB;

            IAppServerService anterior = com;
            // The new channel is built before the old one is dropped; Abort ends the old one at
            // once and, unlike Close, does not throw if that channel is already faulted.
            com = new ServiceWrapper<IAppServerService>(valueA, valueB).Channel;
            if (anterior != null)
                ((IClientChannel)anterior).Abort();
        }

        #region IAppServer Implementation

        /// <summary>
        /// On a communication error this reconnects and retries exactly once; an error in the retry
        /// is not caught here. Updates may therefore be applied twice if the first call reached the
        /// server before the link dropped. A timeout is not retried, since the updates may have
        /// been applied before the reply timed out.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object ret;
            try
            {
                ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop passes as a null
                // variant rather than an empty one.
                if (ret == null)
                    return DBNull.Value;
                return ret;
            }
             catch (FaultException e)
            {
                 // FaultException derives from CommunicationException, so this handler must stay
                 // before the CommunicationException one, or server faults would trigger a
                 // reconnect and retry; the fault text is passed on without a type name.
                 throw new COMException(e.Message);
            }
             catch (CommunicationException)
            {
                InicializaServer();
                // The retry runs outside any handler of this try, so a second failure reaches the
                // caller as the raw exception, not as a COMException.
                ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret == null)
                    return DBNull.Value;
                return ret;
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
             catch (Exception e)
            {
                 throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] arreglo;
            // The service is given an empty string rather than null for CommandText.
            if (CommandText == null)
                CommandText = "";
            // Params arrives as a COM variant: DBNull becomes an empty string, a variant array
            // passes through as object[], and any other single value is wrapped in a one-element
            // array. For example DBNull ends as [""] and the integer 5 as [5].
            if (Params is System.DBNull)
                Params = "";
            if (Params is object[])
            {
                if (!(Params is System.DBNull))
                   arreglo = (object[])Params;
                else
                {
                    arreglo = new object[1];
                    arreglo[0] = Params;
                }
            }
            else
            {
                arreglo = new object[1];
                arreglo[0] = Params;
            }
            object Mensj;
            try
            {
                Mensj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arreglo, ref OwnerData);
                // The array the service may have changed through ref is not copied back; after any
                // successful call the caller gets an empty string in Params.
                Params = "";
                return Mensj;
            }
             catch (FaultException e)
            {
                 throw new COMException(e.Message);
            }
             catch (CommunicationException)
            {
                InicializaServer();
                Mensj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arreglo, ref OwnerData);
                Params = "";
                return Mensj;
            }
            catch (TimeoutException)
            {
                // Unlike the other AS_ methods, a timeout here also reconnects and retries once; a
                // failure in that retry propagates uncaught.
                InicializaServer();
                Mensj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arreglo, ref OwnerData);
                Params = "";
                return Mensj;
            }
             catch (Exception e)
            {
                 throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] arreglo;
            // This cast runs before the try, so Data that is neither DBNull nor an object[] raises
            // InvalidCastException to the caller instead of a COMException; DBNull is sent as
            // [""].
            if (!(Data is System.DBNull))
                arreglo = (object[])Data;
            else
            {
                arreglo = new object[1];
                arreglo[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, arreglo);
            }
             catch (FaultException e)
            {
                 throw new COMException(e.Message);
            }
             catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arreglo);
            }
            catch (TimeoutException e)
            {
                // Timeouts here are not retried, unlike AS_GetRecords.
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            } 
            catch (Exception e)
            {
                 throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
             catch (FaultException e)
            {
                 throw new COMException(e.Message);
            }
             catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            } 
            catch (Exception e)
            {
                 throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
             catch (FaultException e)
            {
                 throw new COMException(e.Message);
            }
             catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            } 
            catch (Exception e)
            {
                 throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
             catch (FaultException e)
            {
                 throw new COMException(e.Message);
            }
             catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            } 
            catch (Exception e)
            {
                 throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params,
           ref object OwnerData)
        {
            try
            {
                // Params and OwnerData go through by ref as they are, without the DBNull and array
                // conversion that AS_GetRecords applies.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
             catch (FaultException e)
            {
                 throw new COMException(e.Message);
            }
             catch (CommunicationException e)
            {
                   // This AS_ method does not reconnect on a communication error; the caller gets
                   // only the bare message.
                   throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            } 
            catch (Exception e)
            {
                 throw new COMException(e.GetType().FullName  + e.Message);
            }
        }

        #endregion

        #region IAppServerClient Implementation

        public Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the call so InicializaServer can replay it, and it
                // stays saved even if this login fails.
                g_data_in = p_data_in;
                // The cast is inside the try, so input that is not an array ends in the last
                // handler as a COMException carrying only the message.
                object[] args = (object[])p_data_in;
                object[] validado;
                int valor = com.ProgramLogin(args, out validado, out p_txtError);
                p_data_out = validado;
                return valor;
            }
             catch (FaultException e)
            {
                 throw new COMException(e.Message);
            }
             catch (CommunicationException e)
            {
                // Communication and timeout failures do not throw: p_data_out becomes the boxed
                // integer 0, p_txtError the exception message, and the result 0, which
                // InicializaServer does not treat as a failed login.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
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

        public Int32 Generic(object pDataIN, out object pDataOUT)
        {
            object[] arreglo;
            // DBNull input is sent as [""]; the cast sits before the try, so any other input that
            // is not an array throws InvalidCastException uncaught here.
            if (pDataIN is System.DBNull)
            {
                arreglo = new object[1];
                arreglo[0] = "";
            }
            else
                arreglo = (object[])pDataIN;
            try
            {
                object[] argout;
                int valor = com.Generic(arreglo, out argout);
                pDataOUT = argout;
                return valor;
            }
             catch (FaultException e)
            {
                 throw new COMException(e.Message);
            }
             catch (CommunicationException e)
            {
                // Communication errors are not retried here; both they and timeouts are reported
                // with the inactivity message.
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            } 
            catch (Exception e)
            {
                 throw new COMException(e.GetType().FullName + e.Message);
            }
        }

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
             catch (CommunicationException e)
            {
                // No retry on communication errors here either; these messages put two spaces
                // between the type name and the text.
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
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
             catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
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
                // The cast is inside the try, so an argument that is not an array becomes a
                // COMException naming InvalidCastException.
                object[] arreglo = (object[])pArrPrograma;
                object[] argout;
                com.BuscarPathProgramaArreglo(arreglo, pStParams, pStTipUsua, pStCodUsua, out argout);
                pDataOUT = argout;
            }
             catch (FaultException e)
            {
                 throw new COMException(e.Message);
            }
             catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            } 
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public Int32 GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arreglo = (object[])pDataIN;
                return com.GenerarRMT(arreglo);
            }
             catch (FaultException e)
            {
                 throw new COMException(e.Message);
            }
             catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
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
                object[] arreglo = (object[])pDataIN;
                com.AsignaEmpresa(arreglo);
            }
             catch (FaultException e)
            {
                 throw new COMException(e.Message);
            }
             catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            } 
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// On a communication error this logs in again and runs the SQL once more, so a statement
        /// that had already executed before the drop may run twice. A timeout is not retried,
        /// since the statement may have run before the reply timed out.
        /// </summary>
        public Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arreglo = (object[])pDataIN;
                object[] argout;
                int valor = com.EjecutarSQL(arreglo, out argout, out pStError);
                pDataOUT = argout;
                return valor;
            }
             catch (FaultException e)
            {
                 throw new COMException(e.Message);
            }
             catch (CommunicationException)
            {
                InicializaServer();
                // pDataIN is cast again because the local from the try block is out of scope here;
                // this retry is outside the handlers, so a second failure propagates as is.
                object[] arreglo = (object[])pDataIN;
                object[] argout;
                int valor = com.EjecutarSQL(arreglo, out argout, out pStError);
                pDataOUT = argout;
                return valor;
            }
             catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            } 
            catch (Exception e)
            {
                 throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
   
        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }
        
        public void Dispose()
        {
            // Close on a faulted WCF channel throws, so a faulted channel is aborted and any other
            // is closed gracefully.
            if (com != null )
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
    }
}
