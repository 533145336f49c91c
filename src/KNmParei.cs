/*
 * Exposes the Midas IAppServer methods and the IKNmParei operations to COM callers, and forwards
 * each call to a session-based WCF channel held in com. Set_Appserver must run first, because com
 * stays null until then. ProgramLogin should follow, so that its input is saved for replay. Each
 * method turns COM variants such as DBNull into the object[] arguments the contract expects, and
 * turns WCF and other exceptions into COMException. After a CommunicationException, several
 * methods call InicializaServer, which rebuilds the channel from the saved Set_Appserver values
 * and repeats the saved login; the method then sends its request once more.
 */
using System;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmPareiBD
{
    /// <summary>
    /// AutoDual exposes the public members to COM through a dual interface, and the ProgId lets
    /// late-bound clients create the class by name. Changing the Guid or ProgId breaks clients
    /// registered against the current ones.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual), System.Runtime.InteropServices.Guid("86B12841-7B44-4F1E-B733-C0FD16A37CBF"), System.Runtime.InteropServices.ProgId("KNmPareiBD.KNmParei")]
    public class KNmParei : IKNmParei, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the WCF service, replaced by every Set_Appserver call. While it is null, each
        /// forwarded call throws NullReferenceException inside its try, and the general catch turns
        /// that into a COMException.
        /// </summary>
        KNmPareiBD.ServiceReference.IKNmPareiWCF com;
        /// <summary>
        /// Text appended to the exception type name when a timeout or communication failure is
        /// reported to the caller, asking the user to log in again.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        // instancia que recoge parámetros pasados por el framework en el método ProgramLogin y utilizados para reinstanciar
        // el appserver
        private object g_data_in;
        /// <summary>
        /// Receive the outputs of the login that InicializaServer repeats; g_Txterror becomes the
        /// COMException message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Arguments of the latest Set_Appserver call, kept so InicializaServer can build the same
        /// channel again.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Sends a delta to the service and returns its result. A null result becomes DBNull.Value,
        /// so the COM caller receives a Null variant instead of an empty reference.
        /// </summary>
        public System.Object AS_ApplyUpdates(System.String ProviderName, System.Object Delta, System.Int32 MaxErrors, out System.Int32 ErrorCount, ref System.Object OwnerData)
        {
            object returnObj;
            try
            {
                returnObj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (returnObj == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return returnObj;
                }
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                // After a broken connection, the channel is rebuilt, the login repeated and the
                // delta sent a second time. An exception from this second attempt is not caught
                // here and reaches the caller unchanged.
                InicializaServer();
                returnObj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (returnObj == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return returnObj;
                }
            }
            catch (TimeoutException ex)
            {
                // The server may have applied the delta already, so it is not sent again.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch(System.Exception k)
            {
                throw new System.Runtime.InteropServices.COMException(k.GetType().FullName + k.Message);
            }
        }

        /// <summary>
        /// Normalizes inputs before the try. A null CommandText becomes "". Params is passed on as
        /// is when it is already an object[], otherwise it is wrapped in a one-element array. For
        /// example, Params = DBNull gives {""}, Params = 5 gives {5}, and Params = {1, 2} is sent
        /// unchanged.
        /// </summary>
        public System.Object AS_GetRecords(System.String ProviderName, System.Int32 Count, out System.Int32 RecsOut, System.Int32 Options, System.String CommandText, ref System.Object Params, ref System.Object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            if (Params is System.DBNull)
            {
                Params = "";
            }

            object[] arrParams;

            if ((Params is Object[]) && (!(Params is System.DBNull)))
            {
                arrParams = (object[])Params;
            }
            else
            {
                arrParams = new object[] { Params };
            }
            object returnObj;
            try
            {
                returnObj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // The caller's Params is reset to an empty string after the call, so values the
                // service writes back into arrParams are not returned through Params.
                Params = "";
                return returnObj;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                returnObj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return returnObj;
            }
            catch (TimeoutException ex)
            {
                // Unlike AS_ApplyUpdates and EjecutarSQL, a timeout here is handled like a broken
                // connection: the channel is rebuilt, the login repeated and the request resent
                // once.
                InicializaServer();
                returnObj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return returnObj;
            }
            catch (System.Exception k)
            {
                throw new System.Runtime.InteropServices.COMException(k.GetType().FullName + k.Message);
            }
        }

        /// <summary>
        /// DBNull Data is replaced by {""}. Any other value is cast to object[] before the try, so
        /// a non-array value throws InvalidCastException to the caller without being converted to a
        /// COMException.
        /// </summary>
        public System.Object AS_DataRequest(System.String ProviderName, System.Object Data)
        {
            object[] arrParams;

            if (!(Data is System.DBNull))
            {
                arrParams = (object[])Data;
            }
            else
            {
                arrParams = new object[] { "" };
            }
            try
            {
                return com.AS_DataRequest(ProviderName, arrParams);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                // Same recovery as AS_ApplyUpdates: rebuild the channel, repeat the login and
                // resend once. A timeout is reported rather than retried.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrParams);
            }
            catch (TimeoutException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception k)
            {
                throw new System.Runtime.InteropServices.COMException(k.GetType().FullName + k.Message);
            }
        }

        public System.Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                // A broken connection is retried once on a rebuilt channel; AS_GetParams and
                // AS_RowRequest below follow the same pattern.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception k)
            {
                throw new System.Runtime.InteropServices.COMException(k.GetType().FullName + k.Message);
            }
        }

        public System.Object AS_GetParams(System.String ProviderName, ref System.Object OwnerData)
        {
            try
            {
                // OwnerData is passed by reference, so whatever the service writes into it reaches
                // the COM caller.
                return com.AS_GetParams(ProviderName, ref  OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref  OwnerData);
            }
            catch (TimeoutException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception k)
            {
                throw new System.Runtime.InteropServices.COMException(k.GetType().FullName + k.Message);
            }
        }

        public System.Object AS_RowRequest(System.String ProviderName, System.Object Row, System.Int32 RequestType, ref System.Object OwnerData)
        {
            try
            {
                // Row and RequestType are passed through unchanged; no COM variant conversion
                // happens here.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception k)
            {
                throw new System.Runtime.InteropServices.COMException(k.GetType().FullName + k.Message);
            }
        }

        /// <summary>
        /// The only IAppServer method in this class that does not retry after a broken connection.
        /// A CommunicationException is reported with its own message instead of the type name and
        /// Message text.
        /// </summary>
        public void AS_Execute(System.String ProviderName, System.String CommandText, ref System.Object Params, ref System.Object OwnerData)
        {
            try
            {                
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException(cex.Message);
            }
            catch (TimeoutException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception k)
            {
                throw new System.Runtime.InteropServices.COMException(k.GetType().FullName + k.Message);
            }
        }

        /// <summary>
        /// Stores p_data_in in g_data_in before calling the service, so even a failed login leaves
        /// the latest input for InicializaServer to replay. The cast to object[] is inside the try,
        /// so a non-array input becomes a COMException carrying only the exception message. The
        /// service's return value is passed through unchanged.
        /// </summary>
        public int ProgramLogin(System.Object p_data_in, out System.Object p_data_out, out string p_txtError)
        {
            object[] arrData;
            object[] arrDataOut;
            int valor;

            try
            {
                // Se actualiza la variable global para reinstanciar la WCF cuando es llamada desde la capa cliente
                g_data_in = p_data_in;

                arrData = (object[])p_data_in;
                valor = com.ProgramLogin(arrData, out arrDataOut, out p_txtError);
                p_data_out = arrDataOut;
                return valor;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                // A broken connection or timeout is not thrown. Instead the method returns 0, sets
                // p_data_out to the boxed integer 0 and puts the exception message in p_txtError.
                // This method never calls InicializaServer, so the replayed login inside
                // InicializaServer cannot recurse.
                p_data_out = 0;
                p_txtError = cex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.Exception k)
            {
                throw new System.Runtime.InteropServices.COMException(k.Message);
            }
        }

        /// <summary>
        /// DBNull input becomes {""}; other values are cast to object[] before the try, so a
        /// non-array input escapes as InvalidCastException. Communication failures and timeouts are
        /// not retried; they are reported as the exception type name followed by Message.
        /// </summary>
        public int Generic(System.Object pDataIN, out System.Object pDataOUT)
        {
            object[] arrData;
            object[] arrDataOut;
            int valor;

            if (pDataIN is System.DBNull)
            {
                arrData = new object[] { "" };
            }
            else
            {
                arrData = (object[])pDataIN;
            }
            
            try
            {
                valor = com.Generic(arrData, out arrDataOut);
                pDataOUT = arrDataOut;
                return valor;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException(cex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception k)
            {
                throw new System.Runtime.InteropServices.COMException(k.GetType().FullName + k.Message);
            }
        }

        /// <summary>
        /// Returns the service's DateTime unchanged. Apart from their FaultException branches, this
        /// method and the ones after it put two spaces between the exception type name and the
        /// message text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception k)
            {
                throw new System.Runtime.InteropServices.COMException(k.GetType().FullName + "  " + k.Message);
            }
        }

        /// <summary>
        /// Forwards the program code string without any check; failures are never retried.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {

            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception k)
            {
                throw new System.Runtime.InteropServices.COMException(k.GetType().FullName + "  " + k.Message);
            }
        }

        /// <summary>
        /// arrData is reused as the out argument, so after the call it holds the service's result
        /// rather than the input, and that result is returned in pDataOUT. The cast is inside the
        /// try, so a non-array pArrPrograma becomes a COMException.
        /// </summary>
        public void BuscarPathProgramaArreglo(System.Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out System.Object pDataOUT)
        {
            try
            {
                object[] arrData = (object[])pArrPrograma;
                com.BuscarPathProgramaArreglo(arrData, pStParams, pStTipUsua, pStCodUsua, out arrData);
                pDataOUT = arrData;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception k)
            {
                throw new System.Runtime.InteropServices.COMException(k.GetType().FullName + "  " + k.Message);
            }
        }

        /// <summary>
        /// The input is cast to object[] inside the try, and the service's integer result is
        /// returned as is; no failure is retried.
        /// </summary>
        public int GenerarRMT(System.Object pDataIN)
        {
            try
            {
                object[] arrData = (object[])pDataIN;
                return com.GenerarRMT(arrData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception k)
            {
                throw new System.Runtime.InteropServices.COMException(k.GetType().FullName + "  " + k.Message);
            }
        }

        /// <summary>
        /// Same conversion as GenerarRMT but with no result; any failure surfaces as a
        /// COMException, and the call is not repeated.
        /// </summary>
        public void AsignaEmpresa(System.Object pDataIN)
        {
            try
            {
                object[] arrData = (object[])pDataIN;
                com.AsignaEmpresa(arrData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception k)
            {
                throw new System.Runtime.InteropServices.COMException(k.GetType().FullName + "  " + k.Message);
            }
        }

        /// <summary>
        /// Forwards the request and returns the service's integer, output array and error text.
        /// After a broken connection it rebuilds the channel and runs the request once more; a
        /// timeout is only reported.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] arrDataIn;
            object[] arrDataOut;
            int valor;

            try
            {
                arrDataIn = (object[])pDataIN;
                valor = com.EjecutarSQL(arrDataIn, out arrDataOut, out pStError);
                pDataOUT = arrDataOut;
                return valor;
            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                // The input is cast again because C# does not treat arrDataIn, assigned in the
                // try, as definitely assigned inside the catch. Both casts yield the same array.
                arrDataIn = (object[])pDataIN;
                valor = com.EjecutarSQL(arrDataIn, out arrDataOut, out pStError);
                pDataOUT = arrDataOut;
                return valor;
            }
            catch (TimeoutException ex)
            {
                // The server may have run the statement already, so it is not run again.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception k)
            {
                throw new System.Runtime.InteropServices.COMException(k.GetType().FullName + "  " + k.Message);
            }
    
        }

        /// <summary>
        /// Rebuilds the channel with the saved Set_Appserver arguments, then replays the last
        /// ProgramLogin input so the new session is logged in before the caller resends its
        /// request. A return of 1 throws the login's error text as a COMException. Any other value,
        /// including the 0 that ProgramLogin returns after a broken connection or timeout, lets the
        /// caller continue.
        /// </summary>
        private void InicializaServer()
        {            
            Set_Appserver(g_valueA, g_valueB);

            //Si se corrige la conexión se actualiza el ProgramLogin pasado desde el framework
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }  
        }
 
        /// <summary>
        /// Both values are kept so that InicializaServer can rebuild the same endpoint later. The
        /// previous channel is aborted and replaced.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            //Se actualizan las variables globales
            g_valueA = valueA;
            g_valueB = valueB;

            //Se instancia la KactusDiscovery
            KactusDiscovery.ServiceWrapper<KNmPareiBD.ServiceReference.IKNmPareiWCF> Factory;
            // The new wrapper is built before the old channel is aborted, so if construction
            // throws, com still holds the previous channel.
            Factory = new KactusDiscovery.ServiceWrapper<KNmPareiBD.ServiceReference.IKNmPareiWCF>(valueA, valueB);
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // Only the wrapper's Channel is kept; the wrapper itself is not stored.
            com = Factory.Channel;
        }

        private void OnChannelFaulted(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel is aborted because calling Close on a faulted WCF channel throws; a
        /// channel in any other state is closed normally. com keeps its reference after this call.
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
    }
}
