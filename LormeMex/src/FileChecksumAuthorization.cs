/// <summary>
/// Carries one text field (number 1) and two byte-string fields (numbers 2 and 3), and converts
/// them to and from the protocol buffer wire format. IsInitialized is true exactly when the text
/// field is present, whatever the other two hold. The nested Builder fills one private instance and
/// gives it up from BuildPartial. The static parse overloads run a fresh builder's MergeFrom and
/// finish with BuildParsed. FileChecksumAuthorizationList stores these messages as its repeated
/// field 1 and parses each one with this builder.
/// </summary>
public sealed class FileChecksumAuthorization : Google.ProtocolBuffers.GeneratedMessage<FileChecksumAuthorization, FileChecksumAuthorization.Builder> {
    private static readonly FileChecksumAuthorization defaultInstance;
    public const int PackageChecksumFieldNumber = 3;
    public const int PackageIndexFieldNumber = 2;
    /// <summary>
    /// The string field is number 1, so the parse loop sees it as tag 10. Fields 2 and 3 arrive as
    /// tags 18 and 26, all three being length-delimited.
    /// </summary>
    public const int RebasePathFieldNumber = 1;
    /// <summary>
    /// These flags track presence of the two byte fields only. The text field's presence lives in
    /// the HasRebasePath auto-property, and all three decide what WriteTo and SerializedSize
    /// include.
    /// </summary>
    private bool hasPackageChecksum;
    private bool hasPackageIndex;
    static FileChecksumAuthorization() {
        // Built without any initialization check. The empty default lacks RebasePath, so its
        // IsInitialized is false.
        defaultInstance = ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorization, FileChecksumAuthorization.Builder>)new FileChecksumAuthorization.Builder()).BuildPartial();
        // Touching this static property makes Protocol's static members initialize along with this
        // type, before the descriptor and accessor table are read.
        _ = Protocol.Descriptor;
    }
    public static FileChecksumAuthorization.Builder CreateBuilder() {
        return new FileChecksumAuthorization.Builder();
    }
    public static FileChecksumAuthorization.Builder CreateBuilder(FileChecksumAuthorization prototype) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorization, FileChecksumAuthorization.Builder>)new FileChecksumAuthorization.Builder()).MergeFrom(prototype);
    }
    public override FileChecksumAuthorization.Builder CreateBuilderForType() {
        return new FileChecksumAuthorization.Builder();
    }
    public static FileChecksumAuthorization ParseDelimitedFrom(System.IO.Stream input) {
        // Reads a length prefix before the message, so several messages can follow one another on
        // the same stream.
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorization, FileChecksumAuthorization.Builder>)CreateBuilder()).MergeDelimitedFrom(input).BuildParsed();
    }
    public static FileChecksumAuthorization ParseDelimitedFrom(System.IO.Stream input, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorization, FileChecksumAuthorization.Builder>)CreateBuilder()).MergeDelimitedFrom(input, extensionRegistry).BuildParsed();
    }
    public static FileChecksumAuthorization ParseFrom(Google.ProtocolBuffers.ByteString data) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorization, FileChecksumAuthorization.Builder>)CreateBuilder()).MergeFrom(data).BuildParsed();
    }
    public static FileChecksumAuthorization ParseFrom(byte[] data) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorization, FileChecksumAuthorization.Builder>)CreateBuilder()).MergeFrom(data).BuildParsed();
    }
    public static FileChecksumAuthorization ParseFrom(Google.ProtocolBuffers.CodedInputStream input) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorization, FileChecksumAuthorization.Builder>)CreateBuilder()).MergeFrom(input).BuildParsed();
    }
    public static FileChecksumAuthorization ParseFrom(System.IO.Stream input) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorization, FileChecksumAuthorization.Builder>)CreateBuilder()).MergeFrom(input).BuildParsed();
    }
    public static FileChecksumAuthorization ParseFrom(Google.ProtocolBuffers.ByteString data, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorization, FileChecksumAuthorization.Builder>)CreateBuilder()).MergeFrom(data, extensionRegistry).BuildParsed();
    }
    public static FileChecksumAuthorization ParseFrom(byte[] data, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorization, FileChecksumAuthorization.Builder>)CreateBuilder()).MergeFrom(data, extensionRegistry).BuildParsed();
    }
    public static FileChecksumAuthorization ParseFrom(Google.ProtocolBuffers.CodedInputStream input, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorization, FileChecksumAuthorization.Builder>)CreateBuilder()).MergeFrom(input, extensionRegistry).BuildParsed();
    }
    public static FileChecksumAuthorization ParseFrom(System.IO.Stream input, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorization, FileChecksumAuthorization.Builder>)CreateBuilder()).MergeFrom(input, extensionRegistry).BuildParsed();
    }
    public override FileChecksumAuthorization.Builder ToBuilder() {
        return CreateBuilder(this);
    }
    public override void WriteTo(Google.ProtocolBuffers.CodedOutputStream output) {
        // Fills the memoized size before any output, so later reads of SerializedSize return the
        // cached total.
        _ = ((Google.ProtocolBuffers.AbstractMessage<FileChecksumAuthorization, FileChecksumAuthorization.Builder>)this).SerializedSize;
        if (HasRebasePath) {
            // The backing field is typed object and cast to string on each read. The string goes
            // out as length-prefixed UTF-8.
            output.WriteString(1, (string)rebasePath_);
        }
        if (HasPackageIndex) {
            output.WriteBytes(2, PackageIndex);
        }
        if (HasPackageChecksum) {
            output.WriteBytes(3, PackageChecksum);
        }
        ((Google.ProtocolBuffers.AbstractMessage<FileChecksumAuthorization, FileChecksumAuthorization.Builder>)this).UnknownFields.WriteTo(output);
    }
    public static FileChecksumAuthorization DefaultInstance {
        get {
            return defaultInstance;
        }
    }
    public override FileChecksumAuthorization DefaultInstanceForType {
        get {
            return defaultInstance;
        }
    }
    public static Google.ProtocolBuffers.Descriptors.MessageDescriptor Descriptor {
        get {
            return Protocol.internal__static_FileChecksumAuthorization__Descriptor;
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
    /// <summary>
    /// Auto-property with a private setter. The nested Builder can still assign it, which is how
    /// SetRebasePath and ClearRebasePath change presence.
    /// </summary>
    public bool HasRebasePath {
        get;
        private set;
    }
    protected override Google.ProtocolBuffers.FieldAccess.FieldAccessorTable<FileChecksumAuthorization, FileChecksumAuthorization.Builder> InternalFieldAccessors {
        get {
            return Protocol.internal__static_FileChecksumAuthorization__FieldAccessorTable;
        }
    }
    public override bool IsInitialized {
        get {
            // Only presence is tested, not content. A message carrying just PackageChecksum
            // reports false, and one whose RebasePath was set to any string reports true.
            return HasRebasePath;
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
    public string RebasePath {
        get {
            return (string)rebasePath_;
        }
    }
    public override int SerializedSize {
        get {
            // The size is computed once and cached; -1 means not yet computed. ComputeStringSize
            // counts UTF-8 bytes, not characters: a 10-character ASCII path costs 1 tag byte + 1
            // length byte + 10 = 12, and characters outside ASCII take more than one byte each.
            int size = memoizedSerializedSize;
            if (size == -1) {
                size = 0;
                if (HasRebasePath) {
                    size += Google.ProtocolBuffers.CodedOutputStream.ComputeStringSize(1, (string)rebasePath_);
                }
                if (HasPackageIndex) {
                    size += Google.ProtocolBuffers.CodedOutputStream.ComputeBytesSize(2, PackageIndex);
                }
                if (HasPackageChecksum) {
                    size += Google.ProtocolBuffers.CodedOutputStream.ComputeBytesSize(3, PackageChecksum);
                }
                size += ((Google.ProtocolBuffers.AbstractMessage<FileChecksumAuthorization, FileChecksumAuthorization.Builder>)this).UnknownFields.SerializedSize;
                memoizedSerializedSize = size;
            }
            return size;
        }
    }
    protected override FileChecksumAuthorization ThisMessage {
        get {
            return this;
        }
    }
    private int memoizedSerializedSize = -1;
    private Google.ProtocolBuffers.ByteString packageChecksum_ = Google.ProtocolBuffers.ByteString.Empty;
    private Google.ProtocolBuffers.ByteString packageIndex_ = Google.ProtocolBuffers.ByteString.Empty;
    /// <summary>
    /// Starts as a string, so RebasePath returns text even when unset. ClearRebasePath puts the
    /// same default back.
    /// </summary>
    private object rebasePath_ = "";
    public FileChecksumAuthorization() {
    }
    /// <summary>
    /// Edits one private FileChecksumAuthorization in place. Every setter, clearer and merge
    /// returns the builder itself, which allows chained calls.
    /// </summary>
    public sealed class Builder : Google.ProtocolBuffers.GeneratedBuilder<FileChecksumAuthorization, FileChecksumAuthorization.Builder> {
        public override FileChecksumAuthorization BuildPartial() {
            // A null result means BuildPartial already ran. Dropping the reference after the
            // hand-over stops later builder calls from altering the message that was returned.
            if ((object)result == null) {
                throw new System.InvalidOperationException("build() has already been called on this Builder");
            }
            FileChecksumAuthorization returnMe = result;
            result = null;
            return returnMe;
        }
        public override FileChecksumAuthorization.Builder Clear() {
            // Installs a brand-new message. That clears every field and unknown data, and lets the
            // builder be used again after BuildPartial.
            result = new FileChecksumAuthorization();
            return this;
        }
        public FileChecksumAuthorization.Builder ClearPackageChecksum() {
            result.hasPackageChecksum = false;
            result.packageChecksum_ = Google.ProtocolBuffers.ByteString.Empty;
            return this;
        }
        public FileChecksumAuthorization.Builder ClearPackageIndex() {
            result.hasPackageIndex = false;
            result.packageIndex_ = Google.ProtocolBuffers.ByteString.Empty;
            return this;
        }
        public FileChecksumAuthorization.Builder ClearRebasePath() {
            // Clearing the required field makes IsInitialized false again until a new path is set.
            result.HasRebasePath = false;
            result.rebasePath_ = "";
            return this;
        }
        public override FileChecksumAuthorization.Builder Clone() {
            // The new builder receives the current values through
            // MergeFrom(FileChecksumAuthorization), so edits to either builder stay separate from
            // then on.
            return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorization, FileChecksumAuthorization.Builder>)new FileChecksumAuthorization.Builder()).MergeFrom(result);
        }
        public override FileChecksumAuthorization.Builder MergeFrom(FileChecksumAuthorization other) {
            // Skipping the shared default by reference avoids work, since it has nothing set. Each
            // field present on other replaces ours, and absent ones leave ours intact: merging
            // {RebasePath=P} into {RebasePath=Q, PackageIndex=I} yields {P, I}.
            if ((object)other != (object)FileChecksumAuthorization.DefaultInstance) {
                if (other.HasRebasePath) {
                    RebasePath = other.RebasePath;
                }
                if (other.HasPackageIndex) {
                    PackageIndex = other.PackageIndex;
                }
                if (other.HasPackageChecksum) {
                    PackageChecksum = other.PackageChecksum;
                }
                this.MergeUnknownFields(((Google.ProtocolBuffers.AbstractMessage<FileChecksumAuthorization, FileChecksumAuthorization.Builder>)other).UnknownFields);
            }
            return this;
        }
        public override FileChecksumAuthorization.Builder MergeFrom(Google.ProtocolBuffers.CodedInputStream input) {
            return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorization, FileChecksumAuthorization.Builder>)this).MergeFrom(input, Google.ProtocolBuffers.ExtensionRegistry.Empty);
        }
        public override FileChecksumAuthorization.Builder MergeFrom(Google.ProtocolBuffers.IMessage other) {
            // Any other message type is handed to the base class's general merge.
            if ((object)other is FileChecksumAuthorization) {
                return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorization, FileChecksumAuthorization.Builder>)this).MergeFrom((FileChecksumAuthorization)(object)other);
            }
            base.MergeFrom(other);
            return this;
        }
        public override FileChecksumAuthorization.Builder MergeFrom(Google.ProtocolBuffers.CodedInputStream input, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
            // Built lazily from the current UnknownFields when the first unrecognised tag shows
            // up. Earlier unknown data survives, and input with only known tags never reassigns
            // UnknownFields.
            Google.ProtocolBuffers.UnknownFieldSet.Builder unknownFields = null;
            while (true) {
                // Tag 0 signals end of input. When a field appears more than once, the later value
                // replaces the earlier, so the last one wins.
                uint tag = input.ReadTag();
                switch (tag) {
                case 0:
                    if ((object)unknownFields != null) {
                        this.UnknownFields = unknownFields.Build();
                    }
                    return this;
                case 10:
                    // ReadString decodes the length-prefixed payload as UTF-8. This field uses
                    // SetRebasePath like any caller, so presence becomes true.
                    RebasePath = input.ReadString();
                    continue;
                case 18:
                    PackageIndex = input.ReadBytes();
                    continue;
                case 26:
                    PackageChecksum = input.ReadBytes();
                    continue;
                }
                // An end-group tag returns normally, keeping what was read. Every other
                // unrecognised tag is stored in the unknown-field set.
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
        public FileChecksumAuthorization.Builder SetPackageChecksum(Google.ProtocolBuffers.ByteString value) {
            Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object)value, "value");
            result.hasPackageChecksum = true;
            result.packageChecksum_ = value;
            return this;
        }
        public FileChecksumAuthorization.Builder SetPackageIndex(Google.ProtocolBuffers.ByteString value) {
            Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object)value, "value");
            result.hasPackageIndex = true;
            result.packageIndex_ = value;
            return this;
        }
        public FileChecksumAuthorization.Builder SetRebasePath(string value) {
            // Rejects null before touching the message. Any non-null string, whatever its length,
            // marks RebasePath present and so satisfies IsInitialized.
            Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object)value, "value");
            result.HasRebasePath = true;
            result.rebasePath_ = value;
            return this;
        }
        public override FileChecksumAuthorization DefaultInstanceForType {
            get {
                return FileChecksumAuthorization.DefaultInstance;
            }
        }
        public override Google.ProtocolBuffers.Descriptors.MessageDescriptor DescriptorForType {
            get {
                return FileChecksumAuthorization.Descriptor;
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
        public bool HasRebasePath {
            get {
                return result.HasRebasePath;
            }
        }
        protected override FileChecksumAuthorization MessageBeingBuilt {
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
        /// <summary>
        /// Assignment is routed through SetRebasePath, so the null check and presence flag apply to
        /// the property as well.
        /// </summary>
        public string RebasePath {
            get {
                return result.RebasePath;
            }
            set {
                SetRebasePath(value);
            }
        }
        protected override FileChecksumAuthorization.Builder ThisBuilder {
            get {
                return this;
            }
        }
        private FileChecksumAuthorization result = new FileChecksumAuthorization();
        public Builder() {
        }
    }
}
