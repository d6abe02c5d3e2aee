using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a new session channel of the contract T to the application server. servidor is the
    /// server's host name and puerto its TCP port; the endpoint is named after the contract.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private T channel;

        public ServiceWrapper(string servidor, string puerto)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name));
            KnownTypesBehavior.Apply(factory.Endpoint.Contract);
            channel = factory.CreateChannel();
        }

        public T Channel
        {
            get { return channel; }
        }
    }

    /// <summary>
    /// Mono's serializer of a synchronous operation ignores the types declared with
    /// ServiceKnownType, so an object[] inside an object argument or result fails. This behaviour
    /// takes the place of the default one and hands the operation's known types to its serializer.
    /// </summary>
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private OperationDescription operation;

        public KnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public static void Apply(ContractDescription contract)
        {
            foreach (OperationDescription operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            }
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            List<Type> types = new List<Type>(knownTypes);
            types.AddRange(operation.KnownTypes);
            return base.CreateSerializer(type, name, ns, types);
        }
    }
}
