using pb = global::Google.ProtocolBuffers;
using pbd = global::Google.ProtocolBuffers.Descriptors;
/// <summary>
/// Where a storage host serves chunks: its host name (field 1), port (field 2), request method
/// (field 3) and URI (field 4), all required.
/// </summary>
public sealed class HostInfo : pb::GeneratedMessage<HostInfo, HostInfo.Builder> {
    public HostInfo() { }
    private static readonly HostInfo defaultInstance = new Builder().BuildPartial();
    public static HostInfo DefaultInstance {
        get { return defaultInstance; }
    }

    public override HostInfo DefaultInstanceForType {
        get { return defaultInstance; }
    }

    protected override HostInfo ThisMessage {
        get { return this; }
    }

    public static pbd::MessageDescriptor Descriptor {
        get { return global::Protocol.internal__static_HostInfo__Descriptor; }
    }

    protected override pb::FieldAccess.FieldAccessorTable<HostInfo, HostInfo.Builder> InternalFieldAccessors {
        get { return global::Protocol.internal__static_HostInfo__FieldAccessorTable; }
    }

    public const int HostnameFieldNumber = 1;
    private bool hasHostname;
    private string hostname_ = "";
    public bool HasHostname {
        get { return hasHostname; }
    }
    public string Hostname {
        get { return hostname_; }
    }

    public const int PortFieldNumber = 2;
    private bool hasPort;
    private uint port_;
    public bool HasPort {
        get { return hasPort; }
    }
    public uint Port {
        get { return port_; }
    }

    public const int MethodFieldNumber = 3;
    private bool hasMethod;
    private string method_ = "";
    public bool HasMethod {
        get { return hasMethod; }
    }
    public string Method {
        get { return method_; }
    }

    public const int UriFieldNumber = 4;
    private bool hasUri;
    private string uri_ = "";
    public bool HasUri {
        get { return hasUri; }
    }
    public string Uri {
        get { return uri_; }
    }

    public override bool IsInitialized {
        get {
            if (!hasHostname) return false;
            if (!hasPort) return false;
            if (!hasMethod) return false;
            if (!hasUri) return false;
            return true;
        }
    }

    public override void WriteTo(pb::CodedOutputStream output) {
        int size = SerializedSize;
        if (HasHostname) {
            output.WriteString(1, Hostname);
        }
        if (HasPort) {
            output.WriteUInt32(2, Port);
        }
        if (HasMethod) {
            output.WriteString(3, Method);
        }
        if (HasUri) {
            output.WriteString(4, Uri);
        }
        UnknownFields.WriteTo(output);
    }

    private int memoizedSerializedSize = -1;
    public override int SerializedSize {
        get {
            int size = memoizedSerializedSize;
            if (size != -1) return size;

            size = 0;
            if (HasHostname) {
                size += pb::CodedOutputStream.ComputeStringSize(1, Hostname);
            }
            if (HasPort) {
                size += pb::CodedOutputStream.ComputeUInt32Size(2, Port);
            }
            if (HasMethod) {
                size += pb::CodedOutputStream.ComputeStringSize(3, Method);
            }
            if (HasUri) {
                size += pb::CodedOutputStream.ComputeStringSize(4, Uri);
            }
            size += UnknownFields.SerializedSize;
            memoizedSerializedSize = size;
            return size;
        }
    }

    public static Builder CreateBuilder() { return new Builder(); }
    public override Builder CreateBuilderForType() { return new Builder(); }
    public static Builder CreateBuilder(HostInfo prototype) {
        return new Builder().MergeFrom(prototype);
    }

    public override Builder ToBuilder() { return CreateBuilder(this); }

    public sealed class Builder : pb::GeneratedBuilder<HostInfo, Builder> {
        private HostInfo result = new HostInfo();

        protected override Builder ThisBuilder {
            get { return this; }
        }

        protected override HostInfo MessageBeingBuilt {
            get { return result; }
        }

        public override Builder Clear() {
            result = new HostInfo();
            return this;
        }

        public override Builder Clone() {
            return new Builder().MergeFrom(result);
        }

        public override pbd::MessageDescriptor DescriptorForType {
            get { return global::HostInfo.Descriptor; }
        }

        public override global::HostInfo DefaultInstanceForType {
            get { return global::HostInfo.DefaultInstance; }
        }

        public override HostInfo BuildPartial() {
            if (result == null) {
                throw new global::System.InvalidOperationException("build() has already been called on this Builder");
            }
            HostInfo returnMe = result;
            result = null;
            return returnMe;
        }

        public override Builder MergeFrom(HostInfo other) {
            if (other == global::HostInfo.DefaultInstance) return this;
            if (other.HasHostname) {
                Hostname = other.Hostname;
            }
            if (other.HasPort) {
                Port = other.Port;
            }
            if (other.HasMethod) {
                Method = other.Method;
            }
            if (other.HasUri) {
                Uri = other.Uri;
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
                        Hostname = input.ReadString();
                        continue;
                    }
                    // Tag 16 is field 2 as a varint (2 << 3 | 0).
                    case 16: {
                        Port = input.ReadUInt32();
                        continue;
                    }
                    case 26: {
                        Method = input.ReadString();
                        continue;
                    }
                    case 34: {
                        Uri = input.ReadString();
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


        public bool HasHostname {
            get { return result.HasHostname; }
        }
        public string Hostname {
            get { return result.Hostname; }
            set { SetHostname(value); }
        }
        public Builder SetHostname(string value) {
            pb::ThrowHelper.ThrowIfNull(value, "value");
            result.hasHostname = true;
            result.hostname_ = value;
            return this;
        }
        public Builder ClearHostname() {
            result.hasHostname = false;
            result.hostname_ = "";
            return this;
        }

        public bool HasPort {
            get { return result.HasPort; }
        }
        public uint Port {
            get { return result.Port; }
            set { SetPort(value); }
        }
        public Builder SetPort(uint value) {
            result.hasPort = true;
            result.port_ = value;
            return this;
        }
        public Builder ClearPort() {
            result.hasPort = false;
            result.port_ = 0;
            return this;
        }

        public bool HasMethod {
            get { return result.HasMethod; }
        }
        public string Method {
            get { return result.Method; }
            set { SetMethod(value); }
        }
        public Builder SetMethod(string value) {
            pb::ThrowHelper.ThrowIfNull(value, "value");
            result.hasMethod = true;
            result.method_ = value;
            return this;
        }
        public Builder ClearMethod() {
            result.hasMethod = false;
            result.method_ = "";
            return this;
        }

        public bool HasUri {
            get { return result.HasUri; }
        }
        public string Uri {
            get { return result.Uri; }
            set { SetUri(value); }
        }
        public Builder SetUri(string value) {
            pb::ThrowHelper.ThrowIfNull(value, "value");
            result.hasUri = true;
            result.uri_ = value;
            return this;
        }
        public Builder ClearUri() {
            result.hasUri = false;
            result.uri_ = "";
            return this;
        }
    }
    static HostInfo() {
        object o = global::Protocol.Descriptor;
    }
}
