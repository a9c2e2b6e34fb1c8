using pb = global::Google.ProtocolBuffers;
using pbd = global::Google.ProtocolBuffers.Descriptors;
/// <summary>
/// One chunk of a file: its required checksum (field 1), an optional encryption key (field 2) and
/// its required length in bytes (field 3).
/// </summary>
public sealed class ChunkInfo : pb::GeneratedMessage<ChunkInfo, ChunkInfo.Builder> {
    public ChunkInfo() { }
    private static readonly ChunkInfo defaultInstance = new Builder().BuildPartial();
    public static ChunkInfo DefaultInstance {
        get { return defaultInstance; }
    }

    public override ChunkInfo DefaultInstanceForType {
        get { return defaultInstance; }
    }

    protected override ChunkInfo ThisMessage {
        get { return this; }
    }

    public static pbd::MessageDescriptor Descriptor {
        get { return global::Protocol.internal__static_ChunkInfo__Descriptor; }
    }

    protected override pb::FieldAccess.FieldAccessorTable<ChunkInfo, ChunkInfo.Builder> InternalFieldAccessors {
        get { return global::Protocol.internal__static_ChunkInfo__FieldAccessorTable; }
    }

    public const int ChunkChecksumFieldNumber = 1;
    private bool hasChunkChecksum;
    private pb::ByteString chunkChecksum_ = pb::ByteString.Empty;
    public bool HasChunkChecksum {
        get { return hasChunkChecksum; }
    }
    public pb::ByteString ChunkChecksum {
        get { return chunkChecksum_; }
    }

    public const int ChunkEncryptionKeyFieldNumber = 2;
    private bool hasChunkEncryptionKey;
    private pb::ByteString chunkEncryptionKey_ = pb::ByteString.Empty;
    public bool HasChunkEncryptionKey {
        get { return hasChunkEncryptionKey; }
    }
    public pb::ByteString ChunkEncryptionKey {
        get { return chunkEncryptionKey_; }
    }

    public const int ChunkLengthFieldNumber = 3;
    private bool hasChunkLength;
    private uint chunkLength_;
    public bool HasChunkLength {
        get { return hasChunkLength; }
    }
    public uint ChunkLength {
        get { return chunkLength_; }
    }

    public override bool IsInitialized {
        get {
            if (!hasChunkChecksum) return false;
            if (!hasChunkLength) return false;
            return true;
        }
    }

    public override void WriteTo(pb::CodedOutputStream output) {
        int size = SerializedSize;
        if (HasChunkChecksum) {
            output.WriteBytes(1, ChunkChecksum);
        }
        if (HasChunkEncryptionKey) {
            output.WriteBytes(2, ChunkEncryptionKey);
        }
        if (HasChunkLength) {
            output.WriteUInt32(3, ChunkLength);
        }
        UnknownFields.WriteTo(output);
    }

    private int memoizedSerializedSize = -1;
    public override int SerializedSize {
        get {
            int size = memoizedSerializedSize;
            if (size != -1) return size;

            size = 0;
            if (HasChunkChecksum) {
                size += pb::CodedOutputStream.ComputeBytesSize(1, ChunkChecksum);
            }
            if (HasChunkEncryptionKey) {
                size += pb::CodedOutputStream.ComputeBytesSize(2, ChunkEncryptionKey);
            }
            if (HasChunkLength) {
                size += pb::CodedOutputStream.ComputeUInt32Size(3, ChunkLength);
            }
            size += UnknownFields.SerializedSize;
            memoizedSerializedSize = size;
            return size;
        }
    }

    public static Builder CreateBuilder() { return new Builder(); }
    public override Builder CreateBuilderForType() { return new Builder(); }
    public static Builder CreateBuilder(ChunkInfo prototype) {
        return new Builder().MergeFrom(prototype);
    }

    public override Builder ToBuilder() { return CreateBuilder(this); }

    public sealed class Builder : pb::GeneratedBuilder<ChunkInfo, Builder> {
        private ChunkInfo result = new ChunkInfo();

        protected override Builder ThisBuilder {
            get { return this; }
        }

        protected override ChunkInfo MessageBeingBuilt {
            get { return result; }
        }

        public override Builder Clear() {
            result = new ChunkInfo();
            return this;
        }

        public override Builder Clone() {
            return new Builder().MergeFrom(result);
        }

        public override pbd::MessageDescriptor DescriptorForType {
            get { return global::ChunkInfo.Descriptor; }
        }

        public override global::ChunkInfo DefaultInstanceForType {
            get { return global::ChunkInfo.DefaultInstance; }
        }

        public override ChunkInfo BuildPartial() {
            if (result == null) {
                throw new global::System.InvalidOperationException("build() has already been called on this Builder");
            }
            ChunkInfo returnMe = result;
            result = null;
            return returnMe;
        }

        public override Builder MergeFrom(ChunkInfo other) {
            if (other == global::ChunkInfo.DefaultInstance) return this;
            if (other.HasChunkChecksum) {
                ChunkChecksum = other.ChunkChecksum;
            }
            if (other.HasChunkEncryptionKey) {
                ChunkEncryptionKey = other.ChunkEncryptionKey;
            }
            if (other.HasChunkLength) {
                ChunkLength = other.ChunkLength;
            }
            this.MergeUnknownFields(other.UnknownFields);
            return this;
        }

        public override Builder MergeFrom(pb::CodedInputStream input, pb::ExtensionRegistry extensionRegistry) {
            pb::UnknownFieldSet.Builder unknownFields = null;
            uint tag;
            while ((tag = input.ReadTag()) != 0) {
                switch (tag) {
                    case 10: {
                        ChunkChecksum = input.ReadBytes();
                        continue;
                    }
                    case 18: {
                        ChunkEncryptionKey = input.ReadBytes();
                        continue;
                    }
                    // Tag 24 is field 3 as a varint (3 << 3 | 0).
                    case 24: {
                        ChunkLength = input.ReadUInt32();
                        continue;
                    }
                }

                if (pb::WireFormat.IsEndGroupTag(tag)) {
                    if (unknownFields != null) {
                        this.UnknownFields = unknownFields.Build();
                    }
                    return this;
                }
                if (unknownFields == null) {
                    unknownFields = pb::UnknownFieldSet.CreateBuilder(this.UnknownFields);
                }
                ParseUnknownField(input, unknownFields, extensionRegistry, tag);
            }

            if (unknownFields != null) {
                this.UnknownFields = unknownFields.Build();
            }
            return this;
        }


        public bool HasChunkChecksum {
            get { return result.HasChunkChecksum; }
        }
        public pb::ByteString ChunkChecksum {
            get { return result.ChunkChecksum; }
            set { SetChunkChecksum(value); }
        }
        public Builder SetChunkChecksum(pb::ByteString value) {
            pb::ThrowHelper.ThrowIfNull(value, "value");
            result.hasChunkChecksum = true;
            result.chunkChecksum_ = value;
            return this;
        }
        public Builder ClearChunkChecksum() {
            result.hasChunkChecksum = false;
            result.chunkChecksum_ = pb::ByteString.Empty;
            return this;
        }

        public bool HasChunkEncryptionKey {
            get { return result.HasChunkEncryptionKey; }
        }
        public pb::ByteString ChunkEncryptionKey {
            get { return result.ChunkEncryptionKey; }
            set { SetChunkEncryptionKey(value); }
        }
        public Builder SetChunkEncryptionKey(pb::ByteString value) {
            pb::ThrowHelper.ThrowIfNull(value, "value");
            result.hasChunkEncryptionKey = true;
            result.chunkEncryptionKey_ = value;
            return this;
        }
        public Builder ClearChunkEncryptionKey() {
            result.hasChunkEncryptionKey = false;
            result.chunkEncryptionKey_ = pb::ByteString.Empty;
            return this;
        }

        public bool HasChunkLength {
            get { return result.HasChunkLength; }
        }
        public uint ChunkLength {
            get { return result.ChunkLength; }
            set { SetChunkLength(value); }
        }
        public Builder SetChunkLength(uint value) {
            result.hasChunkLength = true;
            result.chunkLength_ = value;
            return this;
        }
        public Builder ClearChunkLength() {
            result.hasChunkLength = false;
            result.chunkLength_ = 0;
            return this;
        }
    }
    static ChunkInfo() {
        object o = global::Protocol.Descriptor;
    }
}
