using pb = global::Google.ProtocolBuffers;
using pbd = global::Google.ProtocolBuffers.Descriptors;
/// <summary>
/// Per-chunk error report: a required chunk checksum (field 1) and a required ErrorResponse (field
/// 2).
/// </summary>
public sealed class ChunkError : pb::GeneratedMessage<ChunkError, ChunkError.Builder> {
    public ChunkError() { }
    private static readonly ChunkError defaultInstance = new Builder().BuildPartial();
    public static ChunkError DefaultInstance {
        get { return defaultInstance; }
    }

    public override ChunkError DefaultInstanceForType {
        get { return defaultInstance; }
    }

    protected override ChunkError ThisMessage {
        get { return this; }
    }

    public static pbd::MessageDescriptor Descriptor {
        get { return global::Protocol.internal__static_ChunkError__Descriptor; }
    }

    protected override pb::FieldAccess.FieldAccessorTable<ChunkError, ChunkError.Builder> InternalFieldAccessors {
        get { return global::Protocol.internal__static_ChunkError__FieldAccessorTable; }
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

    public const int ErrorResponseFieldNumber = 2;
    private bool hasErrorResponse;
    private global::ErrorResponse errorResponse_ = global::ErrorResponse.DefaultInstance;
    public bool HasErrorResponse {
        get { return hasErrorResponse; }
    }
    public global::ErrorResponse ErrorResponse {
        get { return errorResponse_; }
    }

    public override bool IsInitialized {
        get {
            if (!hasChunkChecksum) return false;
            if (!hasErrorResponse) return false;
            if (!ErrorResponse.IsInitialized) return false;
            return true;
        }
    }

    public override void WriteTo(pb::CodedOutputStream output) {
        int size = SerializedSize;
        if (HasChunkChecksum) {
            output.WriteBytes(1, ChunkChecksum);
        }
        if (HasErrorResponse) {
            output.WriteMessage(2, ErrorResponse);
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
            if (HasErrorResponse) {
                size += pb::CodedOutputStream.ComputeMessageSize(2, ErrorResponse);
            }
            size += UnknownFields.SerializedSize;
            memoizedSerializedSize = size;
            return size;
        }
    }

    public static Builder CreateBuilder() { return new Builder(); }
    public override Builder CreateBuilderForType() { return new Builder(); }
    public static Builder CreateBuilder(ChunkError prototype) {
        return new Builder().MergeFrom(prototype);
    }

    public override Builder ToBuilder() { return CreateBuilder(this); }

    public sealed class Builder : pb::GeneratedBuilder<ChunkError, Builder> {
        private ChunkError result = new ChunkError();

        protected override Builder ThisBuilder {
            get { return this; }
        }

        protected override ChunkError MessageBeingBuilt {
            get { return result; }
        }

        public override Builder Clear() {
            result = new ChunkError();
            return this;
        }

        public override Builder Clone() {
            return new Builder().MergeFrom(result);
        }

        public override pbd::MessageDescriptor DescriptorForType {
            get { return global::ChunkError.Descriptor; }
        }

        public override global::ChunkError DefaultInstanceForType {
            get { return global::ChunkError.DefaultInstance; }
        }

        public override ChunkError BuildPartial() {
            if (result == null) {
                throw new global::System.InvalidOperationException("build() has already been called on this Builder");
            }
            ChunkError returnMe = result;
            result = null;
            return returnMe;
        }

        public override Builder MergeFrom(ChunkError other) {
            if (other == global::ChunkError.DefaultInstance) return this;
            if (other.HasChunkChecksum) {
                ChunkChecksum = other.ChunkChecksum;
            }
            if (other.HasErrorResponse) {
                MergeErrorResponse(other.ErrorResponse);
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
                        global::ErrorResponse.Builder subBuilder = global::ErrorResponse.CreateBuilder();
                        if (HasErrorResponse) {
                            subBuilder.MergeFrom(ErrorResponse);
                        }
                        input.ReadMessage(subBuilder, extensionRegistry);
                        ErrorResponse = subBuilder.BuildPartial();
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

        public bool HasErrorResponse {
            get { return result.HasErrorResponse; }
        }
        public global::ErrorResponse ErrorResponse {
            get { return result.ErrorResponse; }
            set { SetErrorResponse(value); }
        }
        public Builder SetErrorResponse(global::ErrorResponse value) {
            pb::ThrowHelper.ThrowIfNull(value, "value");
            result.hasErrorResponse = true;
            result.errorResponse_ = value;
            return this;
        }
        public Builder SetErrorResponse(global::ErrorResponse.Builder builderForValue) {
            pb::ThrowHelper.ThrowIfNull(builderForValue, "builderForValue");
            result.hasErrorResponse = true;
            result.errorResponse_ = builderForValue.Build();
            return this;
        }
        public Builder MergeErrorResponse(global::ErrorResponse value) {
            pb::ThrowHelper.ThrowIfNull(value, "value");
            if (result.HasErrorResponse &&
                result.errorResponse_ != global::ErrorResponse.DefaultInstance) {
                result.errorResponse_ = global::ErrorResponse.CreateBuilder(result.errorResponse_).MergeFrom(value).BuildPartial();
            } else {
                result.errorResponse_ = value;
            }
            result.hasErrorResponse = true;
            return this;
        }
        public Builder ClearErrorResponse() {
            result.hasErrorResponse = false;
            result.errorResponse_ = global::ErrorResponse.DefaultInstance;
            return this;
        }
    }
    static ChunkError() {
        object o = global::Protocol.Descriptor;
    }
}
