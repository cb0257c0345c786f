namespace Pridanor.Tools.DataManager.StudioWebServicesProxy {
    using System;
    using System.Diagnostics;
    using System.ServiceModel;
    using Pridanor.Common.Data;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class StudioWebServiceProxyClient : System.ServiceModel.ClientBase<IStudioWebServiceProxy>, IStudioWebServiceProxy {
        public StudioWebServiceProxyClient() {
        }

        public StudioWebServiceProxyClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        public StudioWebServiceProxyClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public StudioWebServiceProxyClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public StudioWebServiceProxyClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public Pridanor.Common.Data.Context Login(System.Guid systemId, System.Guid userId, System.Guid productId, string password) {
            return base.Channel.Login(systemId, userId, productId, password);
        }

        public void Logout(Pridanor.Common.Data.Context clientContext) {
            base.Channel.Logout(clientContext);
        }

        public bool CheckSession(Pridanor.Common.Data.Context clientContext) {
            return base.Channel.CheckSession(clientContext);
        }

        public Pridanor.Common.Data.XFileTransfer BeginFileTransferToServer(Pridanor.Common.Data.Context clientContext, Pridanor.Common.Data.XFileTransfer xFileTransfer) {
            return base.Channel.BeginFileTransferToServer(clientContext, xFileTransfer);
        }

        public Pridanor.Common.Data.XFileTransfer SendFileToServer(Pridanor.Common.Data.Context clientContext, Pridanor.Common.Data.XFileTransfer xFileTransfer) {
            return base.Channel.SendFileToServer(clientContext, xFileTransfer);
        }

        public Pridanor.Common.Data.XFileTransfer EndFileTransferToServer(Pridanor.Common.Data.Context clientContext, Pridanor.Common.Data.XFileTransfer xFileTransfer) {
            return base.Channel.EndFileTransferToServer(clientContext, xFileTransfer);
        }

        public Pridanor.Common.Data.XFileTransfer AbortFileTransferToServer(Pridanor.Common.Data.Context clientContext, Pridanor.Common.Data.XFileTransfer xFileTransfer) {
            return base.Channel.AbortFileTransferToServer(clientContext, xFileTransfer);
        }

        public string GetSupportAgreement(Pridanor.Common.Data.Context clientContext, string cultureCode) {
            return base.Channel.GetSupportAgreement(clientContext, cultureCode);
        }
        
        public void AcknowledgeSupportAgreement(Pridanor.Common.Data.Context clientContext) {
            base.Channel.AcknowledgeSupportAgreement(clientContext);
        }
        
        public bool IsAuthorizedToSendToSupport(Pridanor.Common.Data.Context clientContext, string serialNumber) {
            return base.Channel.IsAuthorizedToSendToSupport(clientContext, serialNumber);
        }

        public System.Guid PrepareSupportFileTransferToServer(Context clientContext, XFileInfo xFileInfo, string serialNumber) {
            return base.Channel.PrepareSupportFileTransferToServer(clientContext, xFileInfo, serialNumber);
        }

        public Guid CreateSupportRecord(Context clientContext, Guid transferId, XFileInfo xFileInfo) {
            return base.Channel.CreateSupportRecord(clientContext, transferId, xFileInfo);
        }
    }
}
