/*
 * Declares the COM-visible interface for the bridge's own operations, which AppServerBridge
 * implements alongside the Midas IAppServer methods.
 */
using System;
using System.Runtime.InteropServices;

namespace KactusClient
{
    [Guid("CE7254D6-F33E-48C9-A33A-75F00FA2671D")]
    [ComVisible(true)]
    public interface IAppServerBridge
    {
        /// <summary>
        /// Call this before any other member: it creates the channel they all use and records the
        /// host and port used for reconnects.
        /// </summary>
        void Set_Appserver(string host, string port);

        #region "Métodos de la interface IAppServerBridge"

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int ExecRemoteFunction(String FunctionName, object pDataIn, out object pDataOut, out string pStError);
        int Progreso(object pDataIn, out object pDataOut, out string pStError);

        #endregion
    }
}
