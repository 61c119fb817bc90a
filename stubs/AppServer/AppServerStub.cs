// Stand-in for the application server behind IAppServerWcf (a sign-in service and a business back
// end), which is not rebuilt here. It answers each operation from its own input and the session's
// state. Run: mono AppServer.exe PORT
using System;
using System.ServiceModel;
using KactusClient.ServiceReference;

namespace AppServer
{
    // Mono sends a FaultException's own message to the client only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerStub : IAppServerWcf
    {
        private string usuario;
        private string empresa;
        private string salidas;

        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerStub));
            host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = Abrir(int.Parse(args[0]));
            Console.WriteLine("Servidor en net.tcp://localhost:" + args[0] + "/, Enter para terminar");
            Console.ReadLine();
            host.Close();
        }

        /// <summary>
        /// Checks the session has logged in, then builds the answer from the values it was sent.
        /// </summary>
        private string Eco(params object[] valores)
        {
            if (usuario == null)
            {
                throw new FaultException("La sesión no ha ingresado");
            }
            return usuario + ":" + string.Join("|", Array.ConvertAll(valores, v => v is object[] a ? "{" + string.Join(",", a) + "}" : (v ?? "null").ToString()));
        }

        private int Responder(out object[] pDataOUT, out string pStError, params object[] valores)
        {
            pDataOUT = new object[] { Eco(valores) };
            pStError = "";
            return valores.Length;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            OwnerData = Eco(ProviderName, OwnerData);
            ErrorCount = MaxErrors;
            return Delta == null ? null : Eco(Delta);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RecsOut = Params.Length;
            OwnerData = Eco(OwnerData);
            return Eco(ProviderName, Count, Options, CommandText, Params);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Eco(ProviderName, Data);
        }

        public object AS_GetProviderNames()
        {
            return Eco();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            OwnerData = Eco(OwnerData);
            return Eco(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            OwnerData = Eco(OwnerData);
            return Eco(ProviderName, Row, RequestType);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            if (string.IsNullOrEmpty(CommandText))
            {
                throw new FaultException("Comando vacío");
            }
            Params = Eco(ProviderName, CommandText, Params);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Usuario vacío";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            return Responder(out pDataOUT, out _, pDataIN);
        }

        public DateTime BuscarFechaServidor()
        {
            Eco();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Eco();
            salidas = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Eco(pArrPrograma, pStParams, pStTipUsua, pStCodUsua), empresa, salidas };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Eco();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Eco();
            empresa = string.Join(",", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                throw new FaultException("Sentencia vacía");
            }
            return Responder(out pDataOUT, out pStError, pDataIN);
        }

        public int ExecRemoteFunction(string FunctionName, object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Responder(out pDataOut, out pStError, FunctionName, pDataIn);
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Responder(out pDataOut, out pStError, pDataIn);
        }
    }
}
