using pb = global::Google.ProtocolBuffers;
using pbd = global::Google.ProtocolBuffers.Descriptors;
/// <summary>
/// An error reported for a file or a chunk: a required error domain (field 1) and code (field 2),
/// and an optional description (field 3).
/// </summary>
public sealed class ErrorResponse : pb::GeneratedMessage<ErrorResponse, ErrorResponse.Builder> {
    public ErrorResponse() { }
    private static readonly ErrorResponse defaultInstance = new Builder().BuildPartial();
    public static ErrorResponse DefaultInstance {
        get { return defaultInstance; }
    }

    public override ErrorResponse DefaultInstanceForType {
        get { return defaultInstance; }
    }

    protected override ErrorResponse ThisMessage {
        get { return this; }
    }

    public static pbd::MessageDescriptor Descriptor {
        get { return global::Protocol.internal__static_ErrorResponse__Descriptor; }
    }

    protected override pb::FieldAccess.FieldAccessorTable<ErrorResponse, ErrorResponse.Builder> InternalFieldAccessors {
        get { return global::Protocol.internal__static_ErrorResponse__FieldAccessorTable; }
    }

    public const int DomainFieldNumber = 1;
    private bool hasDomain;
    private string domain_ = "";
    public bool HasDomain {
        get { return hasDomain; }
    }
    public string Domain {
        get { return domain_; }
    }

    public const int ErrorCodeFieldNumber = 2;
    private bool hasErrorCode;
    private uint errorCode_;
    public bool HasErrorCode {
        get { return hasErrorCode; }
    }
    public uint ErrorCode {
        get { return errorCode_; }
    }

    public const int ErrorDescriptionFieldNumber = 3;
    private bool hasErrorDescription;
    private string errorDescription_ = "";
    public bool HasErrorDescription {
        get { return hasErrorDescription; }
    }
    public string ErrorDescription {
        get { return errorDescription_; }
    }

    public override bool IsInitialized {
        get {
            if (!hasDomain) return false;
            if (!hasErrorCode) return false;
            return true;
        }
    }

    public override void WriteTo(pb::CodedOutputStream output) {
        int size = SerializedSize;
        if (HasDomain) {
            output.WriteString(1, Domain);
        }
        if (HasErrorCode) {
            output.WriteUInt32(2, ErrorCode);
        }
        if (HasErrorDescription) {
            output.WriteString(3, ErrorDescription);
        }
        UnknownFields.WriteTo(output);
    }

    private int memoizedSerializedSize = -1;
    public override int SerializedSize {
        get {
            int size = memoizedSerializedSize;
            if (size != -1) return size;

            size = 0;
            if (HasDomain) {
                size += pb::CodedOutputStream.ComputeStringSize(1, Domain);
            }
            if (HasErrorCode) {
                size += pb::CodedOutputStream.ComputeUInt32Size(2, ErrorCode);
            }
            if (HasErrorDescription) {
                size += pb::CodedOutputStream.ComputeStringSize(3, ErrorDescription);
            }
            size += UnknownFields.SerializedSize;
            memoizedSerializedSize = size;
            return size;
        }
    }

    public static Builder CreateBuilder() { return new Builder(); }
    public override Builder CreateBuilderForType() { return new Builder(); }
    public static Builder CreateBuilder(ErrorResponse prototype) {
        return new Builder().MergeFrom(prototype);
    }

    public override Builder ToBuilder() { return CreateBuilder(this); }

    public sealed class Builder : pb::GeneratedBuilder<ErrorResponse, Builder> {
        private ErrorResponse result = new ErrorResponse();

        protected override Builder ThisBuilder {
            get { return this; }
        }

        protected override ErrorResponse MessageBeingBuilt {
            get { return result; }
        }

        public override Builder Clear() {
            result = new ErrorResponse();
            return this;
        }

        public override Builder Clone() {
            return new Builder().MergeFrom(result);
        }

        public override pbd::MessageDescriptor DescriptorForType {
            get { return global::ErrorResponse.Descriptor; }
        }

        public override global::ErrorResponse DefaultInstanceForType {
            get { return global::ErrorResponse.DefaultInstance; }
        }

        public override ErrorResponse BuildPartial() {
            if (result == null) {
                throw new global::System.InvalidOperationException("build() has already been called on this Builder");
            }
            ErrorResponse returnMe = result;
            result = null;
            return returnMe;
        }

        public override Builder MergeFrom(ErrorResponse other) {
            if (other == global::ErrorResponse.DefaultInstance) return this;
            if (other.HasDomain) {
                Domain = other.Domain;
            }
            if (other.HasErrorCode) {
                ErrorCode = other.ErrorCode;
            }
            if (other.HasErrorDescription) {
                ErrorDescription = other.ErrorDescription;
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
                        Domain = input.ReadString();
                        continue;
                    }
                    // Tag 16 is field 2 as a varint (2 << 3 | 0).
                    case 16: {
                        ErrorCode = input.ReadUInt32();
                        continue;
                    }
                    case 26: {
                        ErrorDescription = input.ReadString();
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


        public bool HasDomain {
            get { return result.HasDomain; }
        }
        public string Domain {
            get { return result.Domain; }
            set { SetDomain(value); }
        }
        public Builder SetDomain(string value) {
            pb::ThrowHelper.ThrowIfNull(value, "value");
            result.hasDomain = true;
            result.domain_ = value;
            return this;
        }
        public Builder ClearDomain() {
            result.hasDomain = false;
            result.domain_ = "";
            return this;
        }

        public bool HasErrorCode {
            get { return result.HasErrorCode; }
        }
        public uint ErrorCode {
            get { return result.ErrorCode; }
            set { SetErrorCode(value); }
        }
        public Builder SetErrorCode(uint value) {
            result.hasErrorCode = true;
            result.errorCode_ = value;
            return this;
        }
        public Builder ClearErrorCode() {
            result.hasErrorCode = false;
            result.errorCode_ = 0;
            return this;
        }

        public bool HasErrorDescription {
            get { return result.HasErrorDescription; }
        }
        public string ErrorDescription {
            get { return result.ErrorDescription; }
            set { SetErrorDescription(value); }
        }
        public Builder SetErrorDescription(string value) {
            pb::ThrowHelper.ThrowIfNull(value, "value");
            result.hasErrorDescription = true;
            result.errorDescription_ = value;
            return this;
        }
        public Builder ClearErrorDescription() {
            result.hasErrorDescription = false;
            result.errorDescription_ = "";
            return this;
        }
    }
    static ErrorResponse() {
        object o = global::Protocol.Descriptor;
    }
}
