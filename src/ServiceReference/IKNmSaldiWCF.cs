namespace KNmSaldiBD.ServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmSaldiWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmSaldiWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSaldiWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmSaldiWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSaldiWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmSaldiWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSaldiWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmSaldiWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSaldiWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmSaldiWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSaldiWCF/AS_GetParams", ReplyAction="http://kactus/IKNmSaldiWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSaldiWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmSaldiWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSaldiWCF/AS_Execute", ReplyAction="http://kactus/IKNmSaldiWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSaldiWCF/ProgramLogin", ReplyAction="http://kactus/IKNmSaldiWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSaldiWCF/Generic", ReplyAction="http://kactus/IKNmSaldiWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSaldiWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmSaldiWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSaldiWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmSaldiWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSaldiWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmSaldiWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSaldiWCF/GenerarRMT", ReplyAction="http://kactus/IKNmSaldiWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSaldiWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmSaldiWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmSaldiWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmSaldiWCF/EjecutarSQLResponse")]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
