namespace AppServerProxy.ServiceReference {
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKBpMzpgnWCF", SessionMode=SessionMode.Required)]
    public interface IAppServerService
    {
        
        [OperationContractAttribute(Action="http://kactus/IKBpMzpgnWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKBpMzpgnWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKBpMzpgnWCF/AS_GetRecords", ReplyAction="http://kactus/IKBpMzpgnWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKBpMzpgnWCF/AS_DataRequest", ReplyAction="http://kactus/IKBpMzpgnWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [OperationContractAttribute(Action="http://kactus/IKBpMzpgnWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKBpMzpgnWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [OperationContractAttribute(Action="http://kactus/IKBpMzpgnWCF/AS_GetParams", ReplyAction="http://kactus/IKBpMzpgnWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKBpMzpgnWCF/AS_RowRequest", ReplyAction="http://kactus/IKBpMzpgnWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKBpMzpgnWCF/AS_Execute", ReplyAction="http://kactus/IKBpMzpgnWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKBpMzpgnWCF/ProgramLogin", ReplyAction="http://kactus/IKBpMzpgnWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [OperationContractAttribute(Action="http://kactus/IKBpMzpgnWCF/Generic", ReplyAction="http://kactus/IKBpMzpgnWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [OperationContractAttribute(Action="http://kactus/IKBpMzpgnWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKBpMzpgnWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [OperationContractAttribute(Action="http://kactus/IKBpMzpgnWCF/ActualizarSalidas", ReplyAction="http://kactus/IKBpMzpgnWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [OperationContractAttribute(Action="http://kactus/IKBpMzpgnWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKBpMzpgnWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [OperationContractAttribute(Action="http://kactus/IKBpMzpgnWCF/GenerarRMT", ReplyAction="http://kactus/IKBpMzpgnWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [OperationContractAttribute(Action="http://kactus/IKBpMzpgnWCF/AsignaEmpresa", ReplyAction="http://kactus/IKBpMzpgnWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [OperationContractAttribute(Action="http://kactus/IKBpMzpgnWCF/EjecutarSQL", ReplyAction="http://kactus/IKBpMzpgnWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
