namespace Pridanor.Tools.DataManager.StudioWebServicesProxy {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="StudioWebServicesProxy.IStudioWebServiceProxy", SessionMode=System.ServiceModel.SessionMode.NotAllowed)]
    public interface IStudioWebServiceProxy {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStudioWebServiceProxy/Login", ReplyAction="http://tempuri.org/IStudioWebServiceProxy/LoginResponse")]
        Pridanor.Common.Data.Context Login(System.Guid systemId, System.Guid userId, System.Guid productId, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStudioWebServiceProxy/Logout", ReplyAction="http://tempuri.org/IStudioWebServiceProxy/LogoutResponse")]
        void Logout(Pridanor.Common.Data.Context clientContext);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStudioWebServiceProxy/CheckSession", ReplyAction="http://tempuri.org/IStudioWebServiceProxy/CheckSessionResponse")]
        bool CheckSession(Pridanor.Common.Data.Context clientContext);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStudioWebServiceProxy/BeginFileTransferToServer", ReplyAction="http://tempuri.org/IStudioWebServiceProxy/BeginFileTransferToServerResponse")]
        Pridanor.Common.Data.XFileTransfer BeginFileTransferToServer(Pridanor.Common.Data.Context clientContext, Pridanor.Common.Data.XFileTransfer xFileTransfer);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStudioWebServiceProxy/SendFileToServer", ReplyAction="http://tempuri.org/IStudioWebServiceProxy/SendFileToServerResponse")]
        Pridanor.Common.Data.XFileTransfer SendFileToServer(Pridanor.Common.Data.Context clientContext, Pridanor.Common.Data.XFileTransfer xFileTransfer);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStudioWebServiceProxy/EndFileTransferToServer", ReplyAction="http://tempuri.org/IStudioWebServiceProxy/EndFileTransferToServerResponse")]
        Pridanor.Common.Data.XFileTransfer EndFileTransferToServer(Pridanor.Common.Data.Context clientContext, Pridanor.Common.Data.XFileTransfer xFileTransfer);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStudioWebServiceProxy/AbortFileTransferToServer", ReplyAction="http://tempuri.org/IStudioWebServiceProxy/AbortFileTransferToServerResponse")]
        Pridanor.Common.Data.XFileTransfer AbortFileTransferToServer(Pridanor.Common.Data.Context clientContext, Pridanor.Common.Data.XFileTransfer xFileTransfer);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStudioWebServiceProxy/GetSupportAgreement", ReplyAction="http://tempuri.org/IStudioWebServiceProxy/GetSupportAgreementResponse")]
        string GetSupportAgreement(Pridanor.Common.Data.Context clientContext, string cultureCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStudioWebServiceProxy/AcknowledgeSupportAgreement", ReplyAction="http://tempuri.org/IStudioWebServiceProxy/AcknowledgeSupportAgreementResponse")]
        void AcknowledgeSupportAgreement(Pridanor.Common.Data.Context clientContext);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStudioWebServiceProxy/IsAuthorizedToSendToSupport", ReplyAction="http://tempuri.org/IStudioWebServiceProxy/IsAuthorizedToSendToSupportResponse")]
        bool IsAuthorizedToSendToSupport(Pridanor.Common.Data.Context clientContext, string serialNumber);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStudioWebServiceProxy/PrepareSupportFileTransferToServer", ReplyAction="http://tempuri.org/IStudioWebServiceProxy/PrepareSupportFileTransferToServerResponse")]
        System.Guid PrepareSupportFileTransferToServer(Pridanor.Common.Data.Context clientContext, Pridanor.Common.Data.XFileInfo xFileInfo, string serialNumber);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStudioWebServiceProxy/CreateSupportRecord", ReplyAction="http://tempuri.org/IStudioWebServiceProxy/CreateSupportRecordResponse")]
        System.Guid CreateSupportRecord(Pridanor.Common.Data.Context clientContext, System.Guid transferId, Pridanor.Common.Data.XFileInfo xFileInfo);
    }
}
