/*
 * Defines a WCF contract that requires a session. Its single initiating request-reply operation
 * runs an installer at a given path with arguments and returns one of the listed install event
 * argument types.
 */
using System;
using System.ServiceModel;
using Pridanor.Agent.Core.Models;

namespace Pridanor.Agent.Core
{
  [ServiceContract(SessionMode = SessionMode.Required)]
  public interface IUploaderUpdateService
  {
    [ServiceKnownType(typeof(InstallCompletedEventArgs))]
    [ServiceKnownType(typeof(InstallFailedEventArgs))]
    [ServiceKnownType(typeof(InstallEventArgsBase))]
    [ServiceKnownType(typeof(ResponseEventArgs))]
    [OperationContract(IsInitiating = true, IsOneWay = false)]
    InstallEventArgsBase PerformUpdateOnInstaller(string path, string args, string downloadDomain,
      DateTime downloadTime, string token, bool selfUpdate);
  }
}
