/// <summary>
/// Holds three optional byte-string fields, numbered 1 to 3, and converts them to and from the
/// protocol buffer wire format. IsInitialized checks only field 3 (DataChecksum), so that is the
/// one field a message must carry. Values are set on the nested Builder, which writes into one
/// private message and hands it over from BuildPartial. Every static ParseFrom and
/// ParseDelimitedFrom overload creates a fresh builder, merges the input into it and finishes with
/// BuildParsed. WriteTo emits only fields whose presence flag is set, and appends any unknown
/// fields kept from parsing.
/// </summary>
public sealed class ChunkReference : Google.ProtocolBuffers.GeneratedMessage<ChunkReference, ChunkReference.Builder> {
    /// <summary>
    /// Shared empty message, built once in the static constructor. Builder.MergeFrom compares
    /// against it by reference to skip work, and DefaultInstanceForType returns it.
    /// </summary>
    private static readonly ChunkReference defaultInstance;
    /// <summary>
    /// These numbers match the tags in the builder's parse loop. A length-delimited field's tag is
    /// field number × 8 + 2, so field 3 gives 26, field 2 gives 18 and field 1 gives 10.
    /// </summary>
    public const int DataChecksumFieldNumber = 3;
    public const int PackageChecksumFieldNumber = 2;
    public const int PackageIndexFieldNumber = 1;
    /// <summary>
    /// Presence is tracked apart from the values because an unset field and a field set to an empty
    /// byte string both hold ByteString.Empty. Only these flags decide whether WriteTo and
    /// SerializedSize include a field.
    /// </summary>
    private bool hasDataChecksum;
    private bool hasPackageChecksum;
    private bool hasPackageIndex;
    static ChunkReference() {
        // BuildPartial does no initialization check. That matters here: this empty instance has no
        // DataChecksum, so its IsInitialized is false.
        defaultInstance = ((Google.ProtocolBuffers.AbstractBuilder<ChunkReference, ChunkReference.Builder>)new ChunkReference.Builder()).BuildPartial();
        // Reading this static property makes Protocol's static members initialize together with
        // this type, before Descriptor or the accessor table are looked up.
        _ = Protocol.Descriptor;
    }
    public static ChunkReference.Builder CreateBuilder() {
        return new ChunkReference.Builder();
    }
    public static ChunkReference.Builder CreateBuilder(ChunkReference prototype) {
        return ((Google.ProtocolBuffers.AbstractBuilder<ChunkReference, ChunkReference.Builder>)new ChunkReference.Builder()).MergeFrom(prototype);
    }
    public override ChunkReference.Builder CreateBuilderForType() {
        return new ChunkReference.Builder();
    }
    public static ChunkReference ParseDelimitedFrom(System.IO.Stream input) {
        // The delimited overloads first read a length prefix, so one stream can hold several
        // messages back to back. The plain ParseFrom overloads take their whole input as one
        // message.
        return ((Google.ProtocolBuffers.AbstractBuilder<ChunkReference, ChunkReference.Builder>)CreateBuilder()).MergeDelimitedFrom(input).BuildParsed();
    }
    public static ChunkReference ParseDelimitedFrom(System.IO.Stream input, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
        return ((Google.ProtocolBuffers.AbstractBuilder<ChunkReference, ChunkReference.Builder>)CreateBuilder()).MergeDelimitedFrom(input, extensionRegistry).BuildParsed();
    }
    public static ChunkReference ParseFrom(Google.ProtocolBuffers.ByteString data) {
        return ((Google.ProtocolBuffers.AbstractBuilder<ChunkReference, ChunkReference.Builder>)CreateBuilder()).MergeFrom(data).BuildParsed();
    }
    public static ChunkReference ParseFrom(byte[] data) {
        return ((Google.ProtocolBuffers.AbstractBuilder<ChunkReference, ChunkReference.Builder>)CreateBuilder()).MergeFrom(data).BuildParsed();
    }
    public static ChunkReference ParseFrom(Google.ProtocolBuffers.CodedInputStream input) {
        return ((Google.ProtocolBuffers.AbstractBuilder<ChunkReference, ChunkReference.Builder>)CreateBuilder()).MergeFrom(input).BuildParsed();
    }
    public static ChunkReference ParseFrom(System.IO.Stream input) {
        return ((Google.ProtocolBuffers.AbstractBuilder<ChunkReference, ChunkReference.Builder>)CreateBuilder()).MergeFrom(input).BuildParsed();
    }
    public static ChunkReference ParseFrom(Google.ProtocolBuffers.ByteString data, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
        return ((Google.ProtocolBuffers.AbstractBuilder<ChunkReference, ChunkReference.Builder>)CreateBuilder()).MergeFrom(data, extensionRegistry).BuildParsed();
    }
    public static ChunkReference ParseFrom(byte[] data, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
        return ((Google.ProtocolBuffers.AbstractBuilder<ChunkReference, ChunkReference.Builder>)CreateBuilder()).MergeFrom(data, extensionRegistry).BuildParsed();
    }
    public static ChunkReference ParseFrom(Google.ProtocolBuffers.CodedInputStream input, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
        return ((Google.ProtocolBuffers.AbstractBuilder<ChunkReference, ChunkReference.Builder>)CreateBuilder()).MergeFrom(input, extensionRegistry).BuildParsed();
    }
    public static ChunkReference ParseFrom(System.IO.Stream input, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
        return ((Google.ProtocolBuffers.AbstractBuilder<ChunkReference, ChunkReference.Builder>)CreateBuilder()).MergeFrom(input, extensionRegistry).BuildParsed();
    }
    public override ChunkReference.Builder ToBuilder() {
        return CreateBuilder(this);
    }
    public override void WriteTo(Google.ProtocolBuffers.CodedOutputStream output) {
        // Evaluating SerializedSize fills memoizedSerializedSize before any bytes are written, so
        // later size lookups reuse the cached sum.
        _ = ((Google.ProtocolBuffers.AbstractMessage<ChunkReference, ChunkReference.Builder>)this).SerializedSize;
        // Fields are written in ascending field-number order. Unknown fields kept from parsing
        // come last, so a parse followed by a rewrite carries them through unchanged.
        if (HasPackageIndex) {
            output.WriteBytes(1, PackageIndex);
        }
        if (HasPackageChecksum) {
            output.WriteBytes(2, PackageChecksum);
        }
        if (HasDataChecksum) {
            output.WriteBytes(3, DataChecksum);
        }
        ((Google.ProtocolBuffers.AbstractMessage<ChunkReference, ChunkReference.Builder>)this).UnknownFields.WriteTo(output);
    }
    public static ChunkReference DefaultInstance {
        get {
            return defaultInstance;
        }
    }
    public override ChunkReference DefaultInstanceForType {
        get {
            return defaultInstance;
        }
    }
    public static Google.ProtocolBuffers.Descriptors.MessageDescriptor Descriptor {
        get {
            return Protocol.internal__static_ChunkReference__Descriptor;
        }
    }
    public Google.ProtocolBuffers.ByteString DataChecksum {
        get {
            return dataChecksum_;
        }
    }
    public bool HasDataChecksum {
        get {
            return hasDataChecksum;
        }
    }
    public bool HasPackageChecksum {
        get {
            return hasPackageChecksum;
        }
    }
    public bool HasPackageIndex {
        get {
            return hasPackageIndex;
        }
    }
    protected override Google.ProtocolBuffers.FieldAccess.FieldAccessorTable<ChunkReference, ChunkReference.Builder> InternalFieldAccessors {
        get {
            return Protocol.internal__static_ChunkReference__FieldAccessorTable;
        }
    }
    /// <summary>
    /// A message with PackageIndex and PackageChecksum set but no DataChecksum reports false. One
    /// with only DataChecksum reports true.
    /// </summary>
    public override bool IsInitialized {
        get {
            return hasDataChecksum;
        }
    }
    public Google.ProtocolBuffers.ByteString PackageChecksum {
        get {
            return packageChecksum_;
        }
    }
    public Google.ProtocolBuffers.ByteString PackageIndex {
        get {
            return packageIndex_;
        }
    }
    public override int SerializedSize {
        get {
            // The value -1 means "not yet computed". The first read sums each set field plus the
            // unknown fields and caches the total. Each bytes field costs one tag byte, a varint
            // length and the data: a 20-byte DataChecksum alone gives 1 + 1 + 20 = 22, and a
            // 200-byte value needs a two-byte length, giving 203.
            int size = memoizedSerializedSize;
            if (size == -1) {
                size = 0;
                if (HasPackageIndex) {
                    size += Google.ProtocolBuffers.CodedOutputStream.ComputeBytesSize(1, PackageIndex);
                }
                if (HasPackageChecksum) {
                    size += Google.ProtocolBuffers.CodedOutputStream.ComputeBytesSize(2, PackageChecksum);
                }
                if (HasDataChecksum) {
                    size += Google.ProtocolBuffers.CodedOutputStream.ComputeBytesSize(3, DataChecksum);
                }
                size += ((Google.ProtocolBuffers.AbstractMessage<ChunkReference, ChunkReference.Builder>)this).UnknownFields.SerializedSize;
                memoizedSerializedSize = size;
            }
            return size;
        }
    }
    protected override ChunkReference ThisMessage {
        get {
            return this;
        }
    }
    /// <summary>
    /// Unset fields read as ByteString.Empty rather than null, and the Clear methods restore that
    /// value.
    /// </summary>
    private Google.ProtocolBuffers.ByteString dataChecksum_ = Google.ProtocolBuffers.ByteString.Empty;
    private int memoizedSerializedSize = -1;
    private Google.ProtocolBuffers.ByteString packageChecksum_ = Google.ProtocolBuffers.ByteString.Empty;
    private Google.ProtocolBuffers.ByteString packageIndex_ = Google.ProtocolBuffers.ByteString.Empty;
    public ChunkReference() {
    }
    /// <summary>
    /// Writes directly into one private ChunkReference instance. Every setter, clearer and merge
    /// returns the builder itself so calls can be chained.
    /// </summary>
    public sealed class Builder : Google.ProtocolBuffers.GeneratedBuilder<ChunkReference, ChunkReference.Builder> {
        public override ChunkReference BuildPartial() {
            // result is null only after an earlier BuildPartial. Dropping the reference after
            // handing the message over keeps later builder calls from changing the returned
            // message.
            if ((object)result == null) {
                throw new System.InvalidOperationException("build() has already been called on this Builder");
            }
            ChunkReference returnMe = result;
            result = null;
            return returnMe;
        }
        public override ChunkReference.Builder Clear() {
            // Replaces the message outright instead of resetting each field. This is also what
            // makes a builder usable again after BuildPartial has taken its message.
            result = new ChunkReference();
            return this;
        }
        public ChunkReference.Builder ClearDataChecksum() {
            result.hasDataChecksum = false;
            result.dataChecksum_ = Google.ProtocolBuffers.ByteString.Empty;
            return this;
        }
        public ChunkReference.Builder ClearPackageChecksum() {
            result.hasPackageChecksum = false;
            result.packageChecksum_ = Google.ProtocolBuffers.ByteString.Empty;
            return this;
        }
        public ChunkReference.Builder ClearPackageIndex() {
            result.hasPackageIndex = false;
            result.packageIndex_ = Google.ProtocolBuffers.ByteString.Empty;
            return this;
        }
        public override ChunkReference.Builder Clone() {
            return ((Google.ProtocolBuffers.AbstractBuilder<ChunkReference, ChunkReference.Builder>)new ChunkReference.Builder()).MergeFrom(result);
        }
        public override ChunkReference.Builder MergeFrom(ChunkReference other) {
            // The reference test against the shared default instance is a quick exit, since that
            // instance has nothing set. Fields set on other overwrite ours and fields it lacks are
            // left alone: merging {PackageIndex=A} into {PackageIndex=B, DataChecksum=C} gives {A,
            // C}.
            if ((object)other != (object)ChunkReference.DefaultInstance) {
                if (other.HasPackageIndex) {
                    PackageIndex = other.PackageIndex;
                }
                if (other.HasPackageChecksum) {
                    PackageChecksum = other.PackageChecksum;
                }
                if (other.HasDataChecksum) {
                    DataChecksum = other.DataChecksum;
                }
                this.MergeUnknownFields(((Google.ProtocolBuffers.AbstractMessage<ChunkReference, ChunkReference.Builder>)other).UnknownFields);
            }
            return this;
        }
        public override ChunkReference.Builder MergeFrom(Google.ProtocolBuffers.CodedInputStream input) {
            return ((Google.ProtocolBuffers.AbstractBuilder<ChunkReference, ChunkReference.Builder>)this).MergeFrom(input, Google.ProtocolBuffers.ExtensionRegistry.Empty);
        }
        public override ChunkReference.Builder MergeFrom(Google.ProtocolBuffers.IMessage other) {
            if ((object)other is ChunkReference) {
                return ((Google.ProtocolBuffers.AbstractBuilder<ChunkReference, ChunkReference.Builder>)this).MergeFrom((ChunkReference)(object)other);
            }
            base.MergeFrom(other);
            return this;
        }
        public override ChunkReference.Builder MergeFrom(Google.ProtocolBuffers.CodedInputStream input, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
            // The unknown-field builder is created only when the first unrecognised tag appears.
            // It starts from the existing UnknownFields, so earlier unknown data is kept, and
            // input with only known tags leaves UnknownFields as it was.
            Google.ProtocolBuffers.UnknownFieldSet.Builder unknownFields = null;
            while (true) {
                // ReadTag returns 0 once the input is used up, which ends the loop. If a tag
                // repeats, its value overwrites the earlier one, so the last occurrence wins.
                uint tag = input.ReadTag();
                switch (tag) {
                case 0:
                    if ((object)unknownFields != null) {
                        this.UnknownFields = unknownFields.Build();
                    }
                    return this;
                case 10:
                    PackageIndex = input.ReadBytes();
                    continue;
                case 18:
                    PackageChecksum = input.ReadBytes();
                    continue;
                case 26:
                    DataChecksum = input.ReadBytes();
                    continue;
                }
                // An end-group tag ends this message without error. Any other unrecognised tag is
                // parsed into the unknown-field set instead of being dropped.
                if (Google.ProtocolBuffers.WireFormat.IsEndGroupTag(tag)) {
                    if ((object)unknownFields != null) {
                        this.UnknownFields = unknownFields.Build();
                    }
                    return this;
                }
                if ((object)unknownFields == null) {
                    unknownFields = Google.ProtocolBuffers.UnknownFieldSet.CreateBuilder(this.UnknownFields);
                }
                ParseUnknownField(input, unknownFields, extensionRegistry, tag);
            }
        }
        public ChunkReference.Builder SetDataChecksum(Google.ProtocolBuffers.ByteString value) {
            // Null is rejected before any state changes. An empty ByteString is accepted and still
            // marks the field present, so it is written as a zero-length field.
            Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object)value, "value");
            result.hasDataChecksum = true;
            result.dataChecksum_ = value;
            return this;
        }
        public ChunkReference.Builder SetPackageChecksum(Google.ProtocolBuffers.ByteString value) {
            Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object)value, "value");
            result.hasPackageChecksum = true;
            result.packageChecksum_ = value;
            return this;
        }
        public ChunkReference.Builder SetPackageIndex(Google.ProtocolBuffers.ByteString value) {
            Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object)value, "value");
            result.hasPackageIndex = true;
            result.packageIndex_ = value;
            return this;
        }
        public override ChunkReference DefaultInstanceForType {
            get {
                return ChunkReference.DefaultInstance;
            }
        }
        public override Google.ProtocolBuffers.Descriptors.MessageDescriptor DescriptorForType {
            get {
                return ChunkReference.Descriptor;
            }
        }
        /// <summary>
        /// The setter goes through SetDataChecksum, so assigning the property applies the same null
        /// check and presence flag.
        /// </summary>
        public Google.ProtocolBuffers.ByteString DataChecksum {
            get {
                return result.DataChecksum;
            }
            set {
                SetDataChecksum(value);
            }
        }
        public bool HasDataChecksum {
            get {
                return result.HasDataChecksum;
            }
        }
        public bool HasPackageChecksum {
            get {
                return result.HasPackageChecksum;
            }
        }
        public bool HasPackageIndex {
            get {
                return result.HasPackageIndex;
            }
        }
        protected override ChunkReference MessageBeingBuilt {
            get {
                return result;
            }
        }
        public Google.ProtocolBuffers.ByteString PackageChecksum {
            get {
                return result.PackageChecksum;
            }
            set {
                SetPackageChecksum(value);
            }
        }
        public Google.ProtocolBuffers.ByteString PackageIndex {
            get {
                return result.PackageIndex;
            }
            set {
                SetPackageIndex(value);
            }
        }
        protected override ChunkReference.Builder ThisBuilder {
            get {
                return this;
            }
        }
        private ChunkReference result = new ChunkReference();
        public Builder() {
        }
    }
}
