using System;
using System.ServiceModel;
using System.CodeDom.Compiler;

namespace KAcSmovcBD.ServiceReference
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKAcSmovcWCF", SessionMode = SessionMode.Required)]
    public interface IKAcSmovcWCF
    {
        [OperationContract(Action = "http://kactus/IKAcSmovcWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKAcSmovcWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKAcSmovcWCF/AS_GetRecords", ReplyAction = "http://kactus/IKAcSmovcWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object[] Params, ref object OwnerData);
        
        [OperationContract(Action = "http://kactus/IKAcSmovcWCF/AS_DataRequest", ReplyAction = "http://kactus/IKAcSmovcWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [OperationContract(Action = "http://kactus/IKAcSmovcWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKAcSmovcWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [OperationContract(Action = "http://kactus/IKAcSmovcWCF/AS_GetParams", ReplyAction = "http://kactus/IKAcSmovcWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [OperationContract(Action = "http://kactus/IKAcSmovcWCF/AS_RowRequest", ReplyAction = "http://kactus/IKAcSmovcWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [OperationContract(Action = "http://kactus/IKAcSmovcWCF/AS_Execute", ReplyAction = "http://kactus/IKAcSmovcWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKAcSmovcWCF/ProgramLogin", ReplyAction = "http://kactus/IKAcSmovcWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [OperationContract(Action = "http://kactus/IKAcSmovcWCF/Generic", ReplyAction = "http://kactus/IKAcSmovcWCF/GenericResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int Generic(object[] pDataIN,out object[] pDataOUT);
        
        [OperationContract(Action = "http://kactus/IKAcSmovcWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKAcSmovcWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();
        
        [OperationContract(Action = "http://kactus/IKAcSmovcWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKAcSmovcWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [OperationContract(Action = "http://kactus/IKAcSmovcWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKAcSmovcWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, 
                                       string pStParams, 
                                       string pStTipUsua, 
                                       string pStCodUsua, 
                                       out object[] pDataOUT);
        
        [OperationContract(Action = "http://kactus/IKAcSmovcWCF/GenerarRMT", ReplyAction = "http://kactus/IKAcSmovcWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [OperationContract(Action = "http://kactus/IKAcSmovcWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKAcSmovcWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [OperationContract(Action = "http://kactus/IKAcSmovcWCF/EjecutarSQL", ReplyAction = "http://kactus/IKAcSmovcWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [OperationContract(Action = "http://kactus/IKAcSmovcWCF/Procesar", ReplyAction = "http://kactus/IKAcSmovcWCF/ProcesarResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError);
    }
}
