/*
 * Registers ReceiverApi as the IReceiverApi implementation in a Unity container, with an empty
 * InjectionConstructor so Unity uses its parameterless constructor.
 */
namespace Pridanor.Agent.Core.Extensions
{
    using Receiver.Common;
    using Unity;
    using Unity.Injection;

    public static class UnityContainerExtensions
    {
        public static void RegisterReceiverApi(this UnityContainer container)
        {
            container.RegisterType<IReceiverApi, ReceiverApi>(
                new InjectionConstructor
                {
                });
        }
    }
}
