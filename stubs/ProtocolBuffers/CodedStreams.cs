// Stand-in for the Google.ProtocolBuffers 2.x runtime: CodedInputStream, CodedOutputStream and
// WireFormat with the field-level calls the generated messages make. Varints, tags, lengths and
// UTF-8 are read and written by Google.Protobuf's coded streams underneath.
using System.IO;
using GP = Google.Protobuf;

namespace Google.ProtocolBuffers
{
    public sealed class CodedInputStream
    {
        private readonly GP.CodedInputStream input;
        private uint lastTag;

        internal CodedInputStream(GP.CodedInputStream input)
        {
            this.input = input;
        }

        internal GP.CodedInputStream Input
        {
            get { return input; }
        }

        /// <summary>
        /// Returns 0 at the end of the input.
        /// </summary>
        public uint ReadTag()
        {
            lastTag = input.ReadTag();
            return lastTag;
        }

        public ByteString ReadBytes()
        {
            return new ByteString(input.ReadBytes());
        }

        public string ReadString()
        {
            return input.ReadString();
        }

        public bool ReadBool()
        {
            return input.ReadBool();
        }

        public int ReadInt32()
        {
            return input.ReadInt32();
        }

        public long ReadInt64()
        {
            return input.ReadInt64();
        }

        public uint ReadUInt32()
        {
            return input.ReadUInt32();
        }

        /// <summary>
        /// Reads a length-delimited embedded message into builder. The builder sees only the bytes of
        /// that message, and must stop at their end rather than on an end-group tag.
        /// </summary>
        public void ReadMessage(IBuilder builder, ExtensionRegistry extensionRegistry)
        {
            CodedInputStream message = new CodedInputStream(input.ReadBytes().CreateCodedInput());
            builder.WeakMergeFrom(message, extensionRegistry);
            message.CheckLastTagWas(0);
        }

        internal void CheckLastTagWas(uint value)
        {
            if (lastTag != value)
            {
                throw new InvalidProtocolBufferException("Protocol message end-group tag did not match expected tag.");
            }
        }

        /// <summary>
        /// Reads the varint size in front of a delimited message one byte at a time, so nothing past
        /// it is taken from the stream; Google.Protobuf decodes it.
        /// </summary>
        internal static int ReadDelimitedSize(Stream stream)
        {
            byte[] varint = new byte[10];
            int count = 0;
            int b;
            do
            {
                b = stream.ReadByte();
                if (b == -1)
                {
                    throw InvalidProtocolBufferException.TruncatedMessage();
                }
                varint[count++] = (byte)b;
            }
            while ((b & 0x80) != 0 && count < varint.Length);
            try
            {
                return new GP.CodedInputStream(varint, 0, count).ReadLength();
            }
            catch (GP.InvalidProtocolBufferException e)
            {
                throw new InvalidProtocolBufferException(e.Message, e);
            }
        }
    }

    public sealed class CodedOutputStream
    {
        private readonly GP.CodedOutputStream output;

        internal CodedOutputStream(GP.CodedOutputStream output)
        {
            this.output = output;
        }

        internal GP.CodedOutputStream Output
        {
            get { return output; }
        }

        public void WriteBytes(int fieldNumber, ByteString value)
        {
            output.WriteTag(fieldNumber, GP.WireFormat.WireType.LengthDelimited);
            output.WriteBytes(value.Value);
        }

        public void WriteString(int fieldNumber, string value)
        {
            output.WriteTag(fieldNumber, GP.WireFormat.WireType.LengthDelimited);
            output.WriteString(value);
        }

        public void WriteBool(int fieldNumber, bool value)
        {
            output.WriteTag(fieldNumber, GP.WireFormat.WireType.Varint);
            output.WriteBool(value);
        }

        public void WriteInt32(int fieldNumber, int value)
        {
            output.WriteTag(fieldNumber, GP.WireFormat.WireType.Varint);
            output.WriteInt32(value);
        }

        public void WriteInt64(int fieldNumber, long value)
        {
            output.WriteTag(fieldNumber, GP.WireFormat.WireType.Varint);
            output.WriteInt64(value);
        }

        public void WriteUInt32(int fieldNumber, uint value)
        {
            output.WriteTag(fieldNumber, GP.WireFormat.WireType.Varint);
            output.WriteUInt32(value);
        }

        /// <summary>
        /// The length prefix comes from value.SerializedSize, so that must match what WriteTo writes.
        /// </summary>
        public void WriteMessage(int fieldNumber, IMessage value)
        {
            output.WriteTag(fieldNumber, GP.WireFormat.WireType.LengthDelimited);
            output.WriteLength(value.SerializedSize);
            value.WriteTo(this);
        }

        public static int ComputeBytesSize(int fieldNumber, ByteString value)
        {
            return GP.CodedOutputStream.ComputeTagSize(fieldNumber) + ComputeBytesSizeNoTag(value);
        }

        public static int ComputeBytesSizeNoTag(ByteString value)
        {
            return GP.CodedOutputStream.ComputeBytesSize(value.Value);
        }

        public static int ComputeStringSize(int fieldNumber, string value)
        {
            return GP.CodedOutputStream.ComputeTagSize(fieldNumber) + GP.CodedOutputStream.ComputeStringSize(value);
        }

        public static int ComputeBoolSize(int fieldNumber, bool value)
        {
            return GP.CodedOutputStream.ComputeTagSize(fieldNumber) + GP.CodedOutputStream.ComputeBoolSize(value);
        }

        public static int ComputeInt32Size(int fieldNumber, int value)
        {
            return GP.CodedOutputStream.ComputeTagSize(fieldNumber) + GP.CodedOutputStream.ComputeInt32Size(value);
        }

        public static int ComputeInt64Size(int fieldNumber, long value)
        {
            return GP.CodedOutputStream.ComputeTagSize(fieldNumber) + GP.CodedOutputStream.ComputeInt64Size(value);
        }

        public static int ComputeUInt32Size(int fieldNumber, uint value)
        {
            return GP.CodedOutputStream.ComputeTagSize(fieldNumber) + GP.CodedOutputStream.ComputeUInt32Size(value);
        }

        public static int ComputeMessageSize(int fieldNumber, IMessage value)
        {
            int size = value.SerializedSize;
            return GP.CodedOutputStream.ComputeTagSize(fieldNumber) + GP.CodedOutputStream.ComputeLengthSize(size) + size;
        }

        /// <summary>
        /// Writes message into an array of exactly its SerializedSize; a size that does not match
        /// the bytes written throws.
        /// </summary>
        internal static byte[] ToByteArray(IMessage message)
        {
            byte[] data = new byte[message.SerializedSize];
            GP.CodedOutputStream output = new GP.CodedOutputStream(data);
            message.WriteTo(new CodedOutputStream(output));
            output.CheckNoSpaceLeft();
            return data;
        }
    }

    public static class WireFormat
    {
        public static bool IsEndGroupTag(uint tag)
        {
            return GP.WireFormat.GetTagWireType(tag) == GP.WireFormat.WireType.EndGroup;
        }
    }
}
