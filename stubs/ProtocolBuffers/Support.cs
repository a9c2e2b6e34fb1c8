// Stand-in for the Google.ProtocolBuffers 2.x runtime: ByteString, UnknownFieldSet, ExtensionRegistry,
// ThrowHelper, the exceptions and the generated-code attribute. Byte strings and unknown fields are
// held by their Google.Protobuf counterparts.
using System;
using System.IO;
using Google.ProtocolBuffers.Descriptors;
using GP = Google.Protobuf;

namespace Google.ProtocolBuffers
{
    /// <summary>
    /// Immutable bytes.
    /// </summary>
    public sealed class ByteString
    {
        private static readonly ByteString empty = new ByteString(GP.ByteString.Empty);
        private readonly GP.ByteString value;

        internal ByteString(GP.ByteString value)
        {
            this.value = value;
        }

        public static ByteString Empty
        {
            get { return empty; }
        }

        internal GP.ByteString Value
        {
            get { return value; }
        }

        public static ByteString CopyFrom(byte[] bytes)
        {
            return new ByteString(GP.ByteString.CopyFrom(bytes));
        }

        public byte[] ToByteArray()
        {
            return value.ToByteArray();
        }
    }

    /// <summary>
    /// Fields read from input that the message does not know, kept as read so they are written
    /// back. Immutable; a Builder gathers them while parsing.
    /// </summary>
    public sealed class UnknownFieldSet
    {
        private static readonly UnknownFieldSet empty = new UnknownFieldSet(null);
        private readonly GP.UnknownFieldSet fields;

        private UnknownFieldSet(GP.UnknownFieldSet fields)
        {
            this.fields = fields;
        }

        internal static UnknownFieldSet Empty
        {
            get { return empty; }
        }

        public int SerializedSize
        {
            get { return fields == null ? 0 : fields.CalculateSize(); }
        }

        public static Builder CreateBuilder(UnknownFieldSet original)
        {
            return new Builder(GP.UnknownFieldSet.Clone(original.fields));
        }

        public void WriteTo(CodedOutputStream output)
        {
            if (fields != null)
            {
                fields.WriteTo(output.Output);
            }
        }

        internal UnknownFieldSet MergedWith(UnknownFieldSet other)
        {
            if (other.fields == null)
            {
                return this;
            }
            return new UnknownFieldSet(GP.UnknownFieldSet.MergeFrom(GP.UnknownFieldSet.Clone(fields), other.fields));
        }

        public sealed class Builder
        {
            private GP.UnknownFieldSet fields;

            internal Builder(GP.UnknownFieldSet fields)
            {
                this.fields = fields;
            }

            /// <summary>
            /// Hands the gathered fields to a new set; the builder starts empty again.
            /// </summary>
            public UnknownFieldSet Build()
            {
                UnknownFieldSet built = new UnknownFieldSet(fields);
                fields = null;
                return built;
            }

            /// <summary>
            /// Takes the field whose tag input has just read.
            /// </summary>
            internal void MergeFieldFrom(CodedInputStream input)
            {
                fields = GP.UnknownFieldSet.MergeFieldFrom(fields, input.Input);
            }
        }
    }

    /// <summary>
    /// Extensions known while parsing. The messages declare none, so the empty registry is the only one.
    /// </summary>
    public sealed class ExtensionRegistry
    {
        private static readonly ExtensionRegistry empty = new ExtensionRegistry();

        private ExtensionRegistry()
        {
        }

        public static ExtensionRegistry Empty
        {
            get { return empty; }
        }
    }

    public static class ThrowHelper
    {
        public static void ThrowIfNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }

    /// <summary>
    /// Input that is not a valid message: truncated, malformed, or lacking required fields.
    /// </summary>
    public sealed class InvalidProtocolBufferException : IOException
    {
        public InvalidProtocolBufferException(string message)
            : base(message)
        {
        }

        public InvalidProtocolBufferException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        internal static InvalidProtocolBufferException TruncatedMessage()
        {
            return new InvalidProtocolBufferException("While parsing a protocol message, the input ended unexpectedly in the middle of a field.");
        }
    }

    /// <summary>
    /// Build was called on a builder whose message lacks required fields.
    /// </summary>
    public sealed class UninitializedMessageException : Exception
    {
        public UninitializedMessageException(MessageDescriptor descriptor)
            : base(Describe(descriptor))
        {
        }

        internal static string Describe(MessageDescriptor descriptor)
        {
            return "Message " + descriptor.Name + " is missing required fields.";
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ProtocolBuffersGeneratedAttribute : Attribute
    {
    }
}
