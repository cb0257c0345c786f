// Stand-in for the support web service (WCF, basicHttpBinding) that the Data Manager reaches through its
// StudioWebServiceProxy endpoint to send a support file. It hosts the proxy's contract on the given address:
// Login opens a session for the ids it is given (the password is taken as sent); every other call needs that
// session. A transfer is prepared once the agreement is acknowledged; its Begin/Send/End steps write the chunks
// to <folder>/<transfer id>/<file name>, End checks the length and the SHA-256 hash (base64) of what arrived,
// Abort drops the transfer's folder, and CreateSupportRecord writes SupportRecord.xml beside an ended file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.ServiceModel;
using Pridanor.Common.Data;
using Pridanor.Tools.DataManager.StudioWebServicesProxy;

namespace Pridanor.Stubs
{
    // Mono's service host sends a fault's own reason only with IncludeExceptionDetailInFaults, and never its code.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class SupportService : IStudioWebServiceProxy, IDisposable
    {
        public const string DefaultAddress = "http://127.0.0.1:8733/StudioWebService";
        public const int ChunkSize = 32 * 1024;
        public const string Agreement = @"{\rtf1\ansi Support agreement (support service stand-in): the file sent is kept for support.\par}";

        private class Session
        {
            public Context Context;
            public bool Acknowledged;
        }

        private class Transfer
        {
            public Guid SessionId;
            public string FilePath;
            public long FileLength;
            public bool Ended;
            public Guid SupportId;
        }

        private readonly Dictionary<Guid, Session> sessions = new Dictionary<Guid, Session>();
        private readonly Dictionary<Guid, Transfer> transfers = new Dictionary<Guid, Transfer>();
        private readonly ServiceHost host;

        public string Folder { get; private set; }

        public SupportService(string address, string folder)
        {
            Folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(Folder);
            // as the StudioWebServiceBinding of the Data Manager's app.config
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = 16777216 };
            binding.ReaderQuotas.MaxStringContentLength = 16777216;
            binding.ReaderQuotas.MaxArrayLength = 16777216;
            host = new ServiceHost(this);
            host.AddServiceEndpoint(typeof(IStudioWebServiceProxy), binding, address);
            host.Open();
        }

        static void Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : DefaultAddress;
            using (var service = new SupportService(address, args.Length > 1 ? args[1] : "SupportFiles"))
            {
                Console.WriteLine("support service on " + address + ", files in " + service.Folder + ", Enter to stop");
                Console.ReadLine();
            }
        }

        public void Dispose()
        {
            host.Close();
        }

        private Session GetSession(Context clientContext)
        {
            Session session;
            if (clientContext == null || !sessions.TryGetValue(clientContext.SessionId, out session) ||
                session.Context.SystemId != clientContext.SystemId || session.Context.UserId != clientContext.UserId)
            {
                throw new FaultException("Invalid SessionId");
            }
            return session;
        }

        private Transfer GetTransfer(Context clientContext, Guid transferId)
        {
            var session = GetSession(clientContext);
            Transfer transfer;
            if (!transfers.TryGetValue(transferId, out transfer) || transfer.SessionId != session.Context.SessionId)
            {
                throw new FaultException("Unknown transfer " + transferId);
            }
            return transfer;
        }

        public Context Login(Guid systemId, Guid userId, Guid productId, string password)
        {
            var context = new Context { SystemId = systemId, UserId = userId, SessionId = Guid.NewGuid() };
            sessions[context.SessionId] = new Session { Context = context };
            return context;
        }

        public void Logout(Context clientContext)
        {
            sessions.Remove(GetSession(clientContext).Context.SessionId);
        }

        public bool CheckSession(Context clientContext)
        {
            return clientContext != null && sessions.ContainsKey(clientContext.SessionId);
        }

        public string GetSupportAgreement(Context clientContext, string cultureCode)
        {
            GetSession(clientContext);
            return Agreement;
        }

        public void AcknowledgeSupportAgreement(Context clientContext)
        {
            GetSession(clientContext).Acknowledged = true;
        }

        public bool IsAuthorizedToSendToSupport(Context clientContext, string serialNumber)
        {
            GetSession(clientContext);
            return !string.IsNullOrEmpty(serialNumber);
        }

        public Guid PrepareSupportFileTransferToServer(Context clientContext, XFileInfo xFileInfo, string serialNumber)
        {
            var session = GetSession(clientContext);
            if (!session.Acknowledged || string.IsNullOrEmpty(serialNumber))
            {
                throw new FaultException("The support agreement is not acknowledged or the receiver is not authorized.");
            }
            var transferId = Guid.NewGuid();
            transfers[transferId] = new Transfer { SessionId = session.Context.SessionId };
            return transferId;
        }

        public XFileTransfer BeginFileTransferToServer(Context clientContext, XFileTransfer xFileTransfer)
        {
            var transfer = GetTransfer(clientContext, xFileTransfer.Id);
            var folder = Path.Combine(Folder, xFileTransfer.Id.ToString("N"));
            Directory.CreateDirectory(folder);
            transfer.FilePath = Path.Combine(folder, Path.GetFileName(xFileTransfer.FileName));
            transfer.FileLength = xFileTransfer.FileLength;
            File.WriteAllBytes(transfer.FilePath, new byte[0]);
            return new XFileTransfer { Id = xFileTransfer.Id, ChunkSize = ChunkSize };
        }

        public XFileTransfer SendFileToServer(Context clientContext, XFileTransfer xFileTransfer)
        {
            var transfer = GetTransfer(clientContext, xFileTransfer.Id);
            var data = xFileTransfer.Data;
            using (var stream = new FileStream(transfer.FilePath, FileMode.Append))
            {
                if (data == null || stream.Length != xFileTransfer.Offset || stream.Length + data.Length > transfer.FileLength)
                {
                    throw new FaultException("The chunk at " + xFileTransfer.Offset + " does not follow the " + stream.Length + " bytes received.");
                }
                stream.Write(data, 0, data.Length);
                return new XFileTransfer { Id = xFileTransfer.Id, Offset = stream.Length };
            }
        }

        public XFileTransfer EndFileTransferToServer(Context clientContext, XFileTransfer xFileTransfer)
        {
            var transfer = GetTransfer(clientContext, xFileTransfer.Id);
            var received = File.ReadAllBytes(transfer.FilePath);
            using (var sha = SHA256.Create())
            {
                if (received.Length != xFileTransfer.FileLength || Convert.ToBase64String(sha.ComputeHash(received)) != xFileTransfer.Hash)
                {
                    throw new FaultException("The file received does not match the length and hash sent.");
                }
            }
            transfer.Ended = true;
            return new XFileTransfer { Id = xFileTransfer.Id, FileLength = received.Length, Hash = xFileTransfer.Hash };
        }

        public XFileTransfer AbortFileTransferToServer(Context clientContext, XFileTransfer xFileTransfer)
        {
            var transfer = GetTransfer(clientContext, xFileTransfer.Id);
            if (transfer.FilePath != null)
            {
                Directory.Delete(Path.GetDirectoryName(transfer.FilePath), true);
            }
            transfers.Remove(xFileTransfer.Id);
            return new XFileTransfer { Id = xFileTransfer.Id };
        }

        public Guid CreateSupportRecord(Context clientContext, Guid transferId, XFileInfo xFileInfo)
        {
            var transfer = GetTransfer(clientContext, transferId);
            if (!transfer.Ended)
            {
                throw new FaultException("The transfer " + transferId + " has not ended.");
            }
            if (transfer.SupportId != Guid.Empty)
            {
                throw new FaultException("A support record exists for the transfer " + transferId + ".");
            }
            transfer.SupportId = Guid.NewGuid();
            xFileInfo.SetAttribute("SupportId", transfer.SupportId);
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(transfer.FilePath), "SupportRecord.xml"), xFileInfo.FullOuterXml());
            return transfer.SupportId;
        }
    }
}
