using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KactusClient.ServiceReference
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", Name = "IKNmGDpreWCF", ConfigurationName = "ServiceReference.IKNmGDpreWCF", SessionMode = SessionMode.Required)]
    public interface IAppServerWcf
    {
        [OperationContract(Action = "http://kactus/IKNmGDpreWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmGDpreWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmGDpreWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmGDpreWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmGDpreWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmGDpreWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmGDpreWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmGDpreWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmGDpreWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmGDpreWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmGDpreWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmGDpreWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmGDpreWCF/AS_Execute", ReplyAction = "http://kactus/IKNmGDpreWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmGDpreWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmGDpreWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmGDpreWCF/Generic", ReplyAction = "http://kactus/IKNmGDpreWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmGDpreWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmGDpreWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmGDpreWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmGDpreWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmGDpreWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmGDpreWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmGDpreWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmGDpreWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmGDpreWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmGDpreWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmGDpreWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmGDpreWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmGDpreWCF/ExecRemoteFunction", ReplyAction = "http://kactus/IKNmGDpreWCF/ExecRemoteFunctionResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ExecRemoteFunction(string FunctionName, object[] pDataIn, out object[] pDataOut, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmGDpreWCF/Progreso", ReplyAction = "http://kactus/IKNmGDpreWCF/ProgresoResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError);
    }
}
