// Stand-in for the Google.ProtocolBuffers 2.x runtime: the descriptor holders that each generated
// file's Protocol class fills in, naming its message types.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Google.ProtocolBuffers.Descriptors;

namespace Google.ProtocolBuffers.Descriptors
{
    public sealed class FileDescriptor
    {
        private readonly IList<MessageDescriptor> messageTypes;

        public FileDescriptor(params string[] messageTypeNames)
        {
            List<MessageDescriptor> types = new List<MessageDescriptor>();
            foreach (string typeName in messageTypeNames)
            {
                types.Add(new MessageDescriptor(typeName));
            }
            messageTypes = new ReadOnlyCollection<MessageDescriptor>(types);
        }

        /// <summary>
        /// In the order the names were given.
        /// </summary>
        public IList<MessageDescriptor> MessageTypes
        {
            get { return messageTypes; }
        }
    }

    public sealed class MessageDescriptor
    {
        private readonly string name;

        internal MessageDescriptor(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }
    }
}

namespace Google.ProtocolBuffers.FieldAccess
{
    /// <summary>
    /// Ties a generated message type and its builder to the descriptor of that type.
    /// </summary>
    public sealed class FieldAccessorTable<TMessage, TBuilder>
        where TMessage : GeneratedMessage<TMessage, TBuilder>
        where TBuilder : GeneratedBuilder<TMessage, TBuilder>
    {
        private readonly MessageDescriptor descriptor;

        public FieldAccessorTable(MessageDescriptor descriptor)
        {
            this.descriptor = descriptor;
        }

        public MessageDescriptor Descriptor
        {
            get { return descriptor; }
        }
    }
}
