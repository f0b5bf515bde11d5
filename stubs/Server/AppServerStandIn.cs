// Stand-in for the application server, which is not on these machines: it hosts the contract of
// src/ServiceReference/IAppServerService.cs over net.tcp, one instance per session, and answers
// from what it is sent. Usage: AppServerStandIn PORT USER PASSWORD
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using AppServerProxy.ServiceReference;
using KactusDiscovery;

namespace AppServerStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        static string usuario;
        static string clave;
        /// <summary>
        /// Rows of each provider, shared by all sessions for the life of the process.
        /// </summary>
        static readonly Dictionary<string, List<object>> proveedores = new Dictionary<string, List<object>>();

        bool logueado;
        object[] empresa;
        string salidas;

        /// <summary>
        /// Opens the service at net.tcp://localhost:port/, accepting only the given user and password.
        /// </summary>
        public static ServiceHost Abrir(int port, string user, string password)
        {
            usuario = user;
            clave = password;
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            KnownTypesBehavior.Apply(host.AddServiceEndpoint(typeof(IAppServerService),
                new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/").Contract);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Abrir(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("Servidor de prueba escuchando en el puerto " + args[0] + "; Ctrl+C para terminar.");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        void ValidarSesion()
        {
            if (!logueado)
                throw new FaultException("La sesión no ha ingresado al servidor");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            logueado = pDataIN != null && pDataIN.Length == 2 && Equals(pDataIN[0], usuario) && Equals(pDataIN[1], clave);
            pDataOUT = logueado ? new object[] { usuario } : new object[0];
            pStError = logueado ? "" : "Usuario o clave no válidos";
            return logueado ? 0 : 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            lock (proveedores)
            {
                if (!proveedores.ContainsKey(ProviderName))
                    proveedores[ProviderName] = new List<object>();
                proveedores[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidarSesion();
            object[] filas;
            lock (proveedores)
            {
                if (!proveedores.ContainsKey(ProviderName))
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
                filas = proveedores[ProviderName].Take(Count == -1 ? int.MaxValue : Count).ToArray();
            }
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            lock (proveedores)
                return string.Join(",", proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarSesion();
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarSesion();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidarSesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            salidas = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            empresa = pDataIN;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }
}
