// Stand-in for the Google.ProtocolBuffers 2.x runtime: the message and builder base classes that the
// generated messages derive from. Only the members those files call; the bytes are read and written
// by CodedInputStream/CodedOutputStream, which hand the wire format to Google.Protobuf.
using System.Collections.Generic;
using System.IO;
using Google.ProtocolBuffers.Descriptors;
using Google.ProtocolBuffers.FieldAccess;

namespace Google.ProtocolBuffers
{
    public interface IMessage
    {
        int SerializedSize { get; }

        void WriteTo(CodedOutputStream output);
    }

    public interface IBuilder
    {
        IBuilder WeakMergeFrom(CodedInputStream input, ExtensionRegistry extensionRegistry);
    }

    public abstract class AbstractMessage<TMessage, TBuilder> : IMessage
        where TMessage : AbstractMessage<TMessage, TBuilder>
        where TBuilder : AbstractBuilder<TMessage, TBuilder>
    {
        public abstract bool IsInitialized { get; }

        public abstract int SerializedSize { get; }

        public abstract UnknownFieldSet UnknownFields { get; }

        public abstract TMessage DefaultInstanceForType { get; }

        public abstract void WriteTo(CodedOutputStream output);

        public abstract TBuilder CreateBuilderForType();

        public abstract TBuilder ToBuilder();

        public byte[] ToByteArray()
        {
            return CodedOutputStream.ToByteArray(this);
        }

        /// <summary>
        /// Writes the size as a varint, then the message, so several messages can follow one another
        /// in one stream (read back with ParseDelimitedFrom).
        /// </summary>
        public void WriteDelimitedTo(Stream output)
        {
            Google.Protobuf.CodedOutputStream coded = new Google.Protobuf.CodedOutputStream(output, true);
            coded.WriteLength(SerializedSize);
            WriteTo(new CodedOutputStream(coded));
            coded.Flush();
        }
    }

    public abstract class GeneratedMessage<TMessage, TBuilder> : AbstractMessage<TMessage, TBuilder>
        where TMessage : GeneratedMessage<TMessage, TBuilder>
        where TBuilder : GeneratedBuilder<TMessage, TBuilder>
    {
        private UnknownFieldSet unknownFields = UnknownFieldSet.Empty;

        protected abstract TMessage ThisMessage { get; }

        protected abstract FieldAccessorTable<TMessage, TBuilder> InternalFieldAccessors { get; }

        public override UnknownFieldSet UnknownFields
        {
            get { return unknownFields; }
        }

        internal void SetUnknownFields(UnknownFieldSet fields)
        {
            unknownFields = fields;
        }
    }

    public abstract class AbstractBuilder<TMessage, TBuilder> : IBuilder
        where TMessage : AbstractMessage<TMessage, TBuilder>
        where TBuilder : AbstractBuilder<TMessage, TBuilder>
    {
        protected abstract TBuilder ThisBuilder { get; }

        protected abstract TMessage MessageBeingBuilt { get; }

        public abstract TMessage DefaultInstanceForType { get; }

        public abstract MessageDescriptor DescriptorForType { get; }

        public abstract TMessage BuildPartial();

        public abstract TBuilder Clear();

        public abstract TBuilder Clone();

        public abstract TBuilder MergeFrom(TMessage other);

        public abstract TBuilder MergeFrom(CodedInputStream input, ExtensionRegistry extensionRegistry);

        public virtual TBuilder MergeFrom(CodedInputStream input)
        {
            return MergeFrom(input, ExtensionRegistry.Empty);
        }

        /// <summary>
        /// A message of another type is merged field by field through its wire form: fields with a
        /// known number and wire type are taken, the rest are kept as unknown fields.
        /// </summary>
        public virtual TBuilder MergeFrom(IMessage other)
        {
            return MergeFrom(CodedOutputStream.ToByteArray(other));
        }

        /// <summary>
        /// Required fields are checked here; once built, the builder refuses a second build.
        /// </summary>
        public TMessage Build()
        {
            if (MessageBeingBuilt != null && !MessageBeingBuilt.IsInitialized)
            {
                throw new UninitializedMessageException(DescriptorForType);
            }
            return BuildPartial();
        }

        /// <summary>
        /// As Build, but a message read from input that lacks required fields is a parse error.
        /// </summary>
        public TMessage BuildParsed()
        {
            if (MessageBeingBuilt != null && !MessageBeingBuilt.IsInitialized)
            {
                throw new InvalidProtocolBufferException(UninitializedMessageException.Describe(DescriptorForType));
            }
            return BuildPartial();
        }

        public TBuilder MergeFrom(ByteString data)
        {
            return MergeFrom(data, ExtensionRegistry.Empty);
        }

        public TBuilder MergeFrom(ByteString data, ExtensionRegistry extensionRegistry)
        {
            return MergeWhole(data.Value.CreateCodedInput(), extensionRegistry);
        }

        public TBuilder MergeFrom(byte[] data)
        {
            return MergeFrom(data, ExtensionRegistry.Empty);
        }

        public TBuilder MergeFrom(byte[] data, ExtensionRegistry extensionRegistry)
        {
            return MergeWhole(new Google.Protobuf.CodedInputStream(data), extensionRegistry);
        }

        public TBuilder MergeFrom(Stream input)
        {
            return MergeFrom(input, ExtensionRegistry.Empty);
        }

        public TBuilder MergeFrom(Stream input, ExtensionRegistry extensionRegistry)
        {
            return MergeWhole(new Google.Protobuf.CodedInputStream(input, true), extensionRegistry);
        }

        public TBuilder MergeDelimitedFrom(Stream input)
        {
            return MergeDelimitedFrom(input, ExtensionRegistry.Empty);
        }

        /// <summary>
        /// Reads the varint size, then exactly that many bytes, so the stream is left at the start of
        /// the next message.
        /// </summary>
        public TBuilder MergeDelimitedFrom(Stream input, ExtensionRegistry extensionRegistry)
        {
            byte[] data = new byte[CodedInputStream.ReadDelimitedSize(input)];
            int read = 0;
            while (read < data.Length)
            {
                int count = input.Read(data, read, data.Length - read);
                if (count <= 0)
                {
                    throw InvalidProtocolBufferException.TruncatedMessage();
                }
                read += count;
            }
            return MergeFrom(data, extensionRegistry);
        }

        IBuilder IBuilder.WeakMergeFrom(CodedInputStream input, ExtensionRegistry extensionRegistry)
        {
            return MergeFrom(input, extensionRegistry);
        }

        /// <summary>
        /// Reads a whole message. Input that stops on an end-group tag is not a whole message, and
        /// wire errors from Google.Protobuf come out as this runtime's InvalidProtocolBufferException.
        /// </summary>
        private TBuilder MergeWhole(Google.Protobuf.CodedInputStream source, ExtensionRegistry extensionRegistry)
        {
            CodedInputStream input = new CodedInputStream(source);
            try
            {
                MergeFrom(input, extensionRegistry);
            }
            catch (Google.Protobuf.InvalidProtocolBufferException e)
            {
                throw new InvalidProtocolBufferException(e.Message, e);
            }
            input.CheckLastTagWas(0);
            return ThisBuilder;
        }
    }

    public abstract class GeneratedBuilder<TMessage, TBuilder> : AbstractBuilder<TMessage, TBuilder>
        where TMessage : GeneratedMessage<TMessage, TBuilder>
        where TBuilder : GeneratedBuilder<TMessage, TBuilder>
    {
        public UnknownFieldSet UnknownFields
        {
            get { return MessageBeingBuilt.UnknownFields; }
            set { MessageBeingBuilt.SetUnknownFields(value); }
        }

        public TBuilder MergeUnknownFields(UnknownFieldSet unknownFields)
        {
            UnknownFields = UnknownFields.MergedWith(unknownFields);
            return ThisBuilder;
        }

        /// <summary>
        /// Keeps the field whose tag was just read, whatever its wire type, so it is written back.
        /// </summary>
        protected void ParseUnknownField(CodedInputStream input, UnknownFieldSet.Builder unknownFields, ExtensionRegistry extensionRegistry, uint tag)
        {
            unknownFields.MergeFieldFrom(input);
        }

        protected void AddRange<T>(IEnumerable<T> source, IList<T> destination)
        {
            foreach (T element in source)
            {
                ThrowHelper.ThrowIfNull(element, "source");
                destination.Add(element);
            }
        }
    }
}
