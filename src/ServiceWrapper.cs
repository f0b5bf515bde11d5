using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the sessionful link to the application server: net.tcp to the given host and port,
    /// without transport security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                "net.tcp://" + host + ":" + port + "/");
            KnownTypesBehavior.Apply(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }
    }

    /// <summary>
    /// Mono never hands an operation's [ServiceKnownType] to the serializer of a synchronous
    /// operation, so an object[] inside an object-typed parameter or result would fail; this
    /// serializer behavior adds the operation's own known types itself. Used on both ends.
    /// </summary>
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        OperationDescription operation;

        public KnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            List<Type> tipos = new List<Type>(knownTypes);
            tipos.AddRange(operation.KnownTypes);
            return base.CreateSerializer(type, name, ns, tipos);
        }

        public static void Apply(ContractDescription contract)
        {
            foreach (OperationDescription op in contract.Operations)
            {
                op.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                op.Behaviors.Add(new KnownTypesBehavior(op));
            }
        }
    }
}
