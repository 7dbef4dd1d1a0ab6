/*
 * A WCF operation behavior, applied as an attribute on a contract operation. It replaces the
 * operation's DataContractSerializer with a NetDataContractSerializer on both the client proxy and
 * the service dispatcher. NetDataContractSerializer writes .NET type names into the message, so
 * both ends must have the same types available.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;

namespace SYRIVO.Setup.Updater.Interfaces
{
    public class NetDataContractAttribute : System.Attribute, IOperationBehavior
    {
        public NetDataContractAttribute()
        {
        }

        public void AddBindingParameters(OperationDescription description, BindingParameterCollection parameters)
        {
        }

        public void ApplyClientBehavior(OperationDescription description, ClientOperation proxy)
        {
            ReplaceDataContractSerializerOperationBehavior(description);
        }

        public void ApplyDispatchBehavior(OperationDescription description, DispatchOperation dispatch)
        {
            ReplaceDataContractSerializerOperationBehavior(description);
        }

        public void Validate(OperationDescription description)
        {
        }

        /// <summary>
        /// If the operation carries no DataContractSerializerOperationBehavior, nothing is replaced
        /// and the default serialization stays. The old behavior is removed first, so only one
        /// serializer behavior remains.
        /// </summary>
        private static void ReplaceDataContractSerializerOperationBehavior(OperationDescription description)
        {
            DataContractSerializerOperationBehavior dcsOperationBehavior = description.Behaviors.Find<DataContractSerializerOperationBehavior>();
            
            if (dcsOperationBehavior != null)
            {
                description.Behaviors.Remove(dcsOperationBehavior);
                description.Behaviors.Add(new NetDataContractSerializerOperationBehavior(description));
            }
        }

        public class NetDataContractSerializerOperationBehavior : DataContractSerializerOperationBehavior
        {
            public NetDataContractSerializerOperationBehavior(OperationDescription operationDescription)
                : base(operationDescription)
            {
            }

            /// <summary>
            /// The type, name, namespace and known types are ignored. NetDataContractSerializer
            /// records the CLR type in the XML itself, so it needs no known-types list.
            /// </summary>
            public override XmlObjectSerializer CreateSerializer(System.Type type, string name, string ns, IList<System.Type> knownTypes)
            {
                return new NetDataContractSerializer();
            }

            public override XmlObjectSerializer CreateSerializer(System.Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<System.Type> knownTypes)
            {
                return new NetDataContractSerializer();
            }
        }
    }
}
