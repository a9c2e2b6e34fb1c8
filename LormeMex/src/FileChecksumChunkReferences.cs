/// <summary>
/// Pairs a byte-string field, number 1, with a repeated list of ChunkReference messages, number 2,
/// and converts both to and from the protocol buffer wire format. IsInitialized needs field 1
/// present and every ChunkReference in the list to report IsInitialized, which for each entry means
/// its DataChecksum is set. The nested Builder sets the byte field, edits one private message's
/// list, makes that list read-only in BuildPartial, and then gives the message up. Parsing runs
/// each tag-18 record through a ChunkReference builder and appends it in input order.
/// </summary>
public sealed class FileChecksumChunkReferences : Google.ProtocolBuffers.GeneratedMessage<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder> {
    /// <summary>
    /// Both fields are length-delimited: field 1 arrives as tag 10 and each field 2 entry as tag 18
    /// in the parse loop.
    /// </summary>
    public const int ChunkReferencesFieldNumber = 2;
    private static readonly FileChecksumChunkReferences defaultInstance;
    public const int FileChecksumFieldNumber = 1;
    /// <summary>
    /// The presence flag for field 1 is kept separately because an unset field and an empty one
    /// both hold ByteString.Empty. The list has no flag; its count alone decides what is written.
    /// </summary>
    private bool hasFileChecksum;
    static FileChecksumChunkReferences() {
        // Built with no required-field check. This empty default lacks FileChecksum, so
        // IsInitialized reports false for it.
        defaultInstance = ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder>)new FileChecksumChunkReferences.Builder()).BuildPartial();
        // Reading the property brings Protocol's static members up with this type, ahead of
        // descriptor lookups.
        _ = Protocol.Descriptor;
    }
    public static FileChecksumChunkReferences.Builder CreateBuilder() {
        return new FileChecksumChunkReferences.Builder();
    }
    public static FileChecksumChunkReferences.Builder CreateBuilder(FileChecksumChunkReferences prototype) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder>)new FileChecksumChunkReferences.Builder()).MergeFrom(prototype);
    }
    public override FileChecksumChunkReferences.Builder CreateBuilderForType() {
        return new FileChecksumChunkReferences.Builder();
    }
    public ChunkReference GetChunkReferences(int index) {
        // The index goes to the list indexer unchanged. Valid positions are 0 to
        // ChunkReferencesCount − 1.
        return chunkReferences_[index];
    }
    public static FileChecksumChunkReferences ParseDelimitedFrom(System.IO.Stream input) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder>)CreateBuilder()).MergeDelimitedFrom(input).BuildParsed();
    }
    public static FileChecksumChunkReferences ParseDelimitedFrom(System.IO.Stream input, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder>)CreateBuilder()).MergeDelimitedFrom(input, extensionRegistry).BuildParsed();
    }
    public static FileChecksumChunkReferences ParseFrom(Google.ProtocolBuffers.ByteString data) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder>)CreateBuilder()).MergeFrom(data).BuildParsed();
    }
    public static FileChecksumChunkReferences ParseFrom(byte[] data) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder>)CreateBuilder()).MergeFrom(data).BuildParsed();
    }
    public static FileChecksumChunkReferences ParseFrom(Google.ProtocolBuffers.CodedInputStream input) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder>)CreateBuilder()).MergeFrom(input).BuildParsed();
    }
    public static FileChecksumChunkReferences ParseFrom(System.IO.Stream input) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder>)CreateBuilder()).MergeFrom(input).BuildParsed();
    }
    public static FileChecksumChunkReferences ParseFrom(Google.ProtocolBuffers.ByteString data, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder>)CreateBuilder()).MergeFrom(data, extensionRegistry).BuildParsed();
    }
    public static FileChecksumChunkReferences ParseFrom(byte[] data, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder>)CreateBuilder()).MergeFrom(data, extensionRegistry).BuildParsed();
    }
    public static FileChecksumChunkReferences ParseFrom(Google.ProtocolBuffers.CodedInputStream input, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder>)CreateBuilder()).MergeFrom(input, extensionRegistry).BuildParsed();
    }
    public static FileChecksumChunkReferences ParseFrom(System.IO.Stream input, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder>)CreateBuilder()).MergeFrom(input, extensionRegistry).BuildParsed();
    }
    public override FileChecksumChunkReferences.Builder ToBuilder() {
        return CreateBuilder(this);
    }
    public override void WriteTo(Google.ProtocolBuffers.CodedOutputStream output) {
        // Evaluating the size first fills the cache for this message and, through each entry's own
        // SerializedSize, for its entries.
        _ = ((Google.ProtocolBuffers.AbstractMessage<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder>)this).SerializedSize;
        // Field 1 goes out first, and only if set. Every ChunkReference follows as a tag-18 record
        // with its own length prefix, in list order, with unknown fields last.
        if (HasFileChecksum) {
            output.WriteBytes(1, FileChecksum);
        }
        foreach (ChunkReference element in ChunkReferencesList) {
            output.WriteMessage(2, element);
        }
        ((Google.ProtocolBuffers.AbstractMessage<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder>)this).UnknownFields.WriteTo(output);
    }
    public int ChunkReferencesCount {
        get {
            return chunkReferences_.Count;
        }
    }
    public System.Collections.Generic.IList<ChunkReference> ChunkReferencesList {
        get {
            // Returns the backing list rather than a copy. For a message returned by BuildPartial,
            // that list is read-only.
            return chunkReferences_;
        }
    }
    public static FileChecksumChunkReferences DefaultInstance {
        get {
            return defaultInstance;
        }
    }
    public override FileChecksumChunkReferences DefaultInstanceForType {
        get {
            return defaultInstance;
        }
    }
    public static Google.ProtocolBuffers.Descriptors.MessageDescriptor Descriptor {
        get {
            return Protocol.internal__static_FileChecksumChunkReferences__Descriptor;
        }
    }
    public Google.ProtocolBuffers.ByteString FileChecksum {
        get {
            return fileChecksum_;
        }
    }
    public bool HasFileChecksum {
        get {
            return hasFileChecksum;
        }
    }
    protected override Google.ProtocolBuffers.FieldAccess.FieldAccessorTable<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder> InternalFieldAccessors {
        get {
            return Protocol.internal__static_FileChecksumChunkReferences__FieldAccessorTable;
        }
    }
    public override bool IsInitialized {
        get {
            // Field 1 is checked before the loop, so a message without it fails even when the list
            // is empty. With FileChecksum set and entries [ok, missing DataChecksum, ok], the loop
            // returns false at the second entry.
            if (!hasFileChecksum) {
                return false;
            }
            foreach (ChunkReference element in ChunkReferencesList) {
                if (!element.IsInitialized) {
                    return false;
                }
            }
            return true;
        }
    }
    public override int SerializedSize {
        get {
            // The value -1 means not computed yet. With a 32-byte FileChecksum (1 + 1 + 32 = 34)
            // and two 66-byte ChunkReferences (1 + 1 + 66 = 68 each), the total is 34 + 136 = 170
            // plus any unknown fields, cached after the first read.
            int size = memoizedSerializedSize;
            if (size == -1) {
                size = 0;
                if (HasFileChecksum) {
                    size += Google.ProtocolBuffers.CodedOutputStream.ComputeBytesSize(1, FileChecksum);
                }
                foreach (ChunkReference element in ChunkReferencesList) {
                    size += Google.ProtocolBuffers.CodedOutputStream.ComputeMessageSize(2, element);
                }
                size += ((Google.ProtocolBuffers.AbstractMessage<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder>)this).UnknownFields.SerializedSize;
                memoizedSerializedSize = size;
            }
            return size;
        }
    }
    protected override FileChecksumChunkReferences ThisMessage {
        get {
            return this;
        }
    }
    /// <summary>
    /// Writable while the builder fills it, and frozen by BuildPartial when the message is handed
    /// over.
    /// </summary>
    private Google.ProtocolBuffers.Collections.PopsicleList<ChunkReference> chunkReferences_ = new Google.ProtocolBuffers.Collections.PopsicleList<ChunkReference>();
    private Google.ProtocolBuffers.ByteString fileChecksum_ = Google.ProtocolBuffers.ByteString.Empty;
    private int memoizedSerializedSize = -1;
    public FileChecksumChunkReferences() {
    }
    public sealed class Builder : Google.ProtocolBuffers.GeneratedBuilder<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder> {
        /// <summary>
        /// Adds to the list of the message under construction. Every method returns the builder so
        /// calls can be chained.
        /// </summary>
        public FileChecksumChunkReferences.Builder AddChunkReferences(ChunkReference value) {
            Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object)value, "value");
            // Null is refused. The same ChunkReference may be added repeatedly, and each copy is
            // written as its own record.
            result.chunkReferences_.Add(value);
            return this;
        }
        public FileChecksumChunkReferences.Builder AddChunkReferences(ChunkReference.Builder builderForValue) {
            Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object)builderForValue, "builderForValue");
            // Building the passed builder applies ChunkReference's DataChecksum requirement and
            // takes that builder's message.
            result.chunkReferences_.Add(builderForValue.Build());
            return this;
        }
        public FileChecksumChunkReferences.Builder AddRangeChunkReferences(System.Collections.Generic.IEnumerable<ChunkReference> values) {
            // Appends the values after existing entries, in enumeration order, through the base
            // class helper.
            base.AddRange(values, result.chunkReferences_);
            return this;
        }
        public override FileChecksumChunkReferences BuildPartial() {
            if ((object)result == null) {
                throw new System.InvalidOperationException("build() has already been called on this Builder");
            }
            // Freezing the list before hand-over means the returned message's chunk references
            // cannot be changed through it afterwards.
            result.chunkReferences_.MakeReadOnly();
            FileChecksumChunkReferences returnMe = result;
            result = null;
            return returnMe;
        }
        public override FileChecksumChunkReferences.Builder Clear() {
            // Starts over with a new message and a new list, so a frozen list already handed out
            // is unaffected. This also lets the builder be reused after BuildPartial.
            result = new FileChecksumChunkReferences();
            return this;
        }
        public FileChecksumChunkReferences.Builder ClearChunkReferences() {
            result.chunkReferences_.Clear();
            return this;
        }
        public FileChecksumChunkReferences.Builder ClearFileChecksum() {
            // Clearing field 1 makes IsInitialized false until a new checksum is set.
            result.hasFileChecksum = false;
            result.fileChecksum_ = Google.ProtocolBuffers.ByteString.Empty;
            return this;
        }
        public override FileChecksumChunkReferences.Builder Clone() {
            return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder>)new FileChecksumChunkReferences.Builder()).MergeFrom(result);
        }
        public ChunkReference GetChunkReferences(int index) {
            return result.GetChunkReferences(index);
        }
        public override FileChecksumChunkReferences.Builder MergeFrom(FileChecksumChunkReferences other) {
            // Skips the shared default by reference. A set FileChecksum on other replaces ours,
            // while its chunk references are appended: merging [r1] into a builder holding [r2,
            // r3] gives [r2, r3, r1].
            if ((object)other != (object)FileChecksumChunkReferences.DefaultInstance) {
                if (other.HasFileChecksum) {
                    FileChecksum = other.FileChecksum;
                }
                if (other.chunkReferences_.Count != 0) {
                    base.AddRange(other.chunkReferences_, result.chunkReferences_);
                }
                this.MergeUnknownFields(((Google.ProtocolBuffers.AbstractMessage<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder>)other).UnknownFields);
            }
            return this;
        }
        public override FileChecksumChunkReferences.Builder MergeFrom(Google.ProtocolBuffers.CodedInputStream input) {
            return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder>)this).MergeFrom(input, Google.ProtocolBuffers.ExtensionRegistry.Empty);
        }
        public override FileChecksumChunkReferences.Builder MergeFrom(Google.ProtocolBuffers.IMessage other) {
            if ((object)other is FileChecksumChunkReferences) {
                return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumChunkReferences, FileChecksumChunkReferences.Builder>)this).MergeFrom((FileChecksumChunkReferences)(object)other);
            }
            base.MergeFrom(other);
            return this;
        }
        public override FileChecksumChunkReferences.Builder MergeFrom(Google.ProtocolBuffers.CodedInputStream input, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
            Google.ProtocolBuffers.UnknownFieldSet.Builder unknownFields = null;
            while (true) {
                // Tag 0 ends the input. A repeated tag 10 overwrites FileChecksum, so the last one
                // wins, while each tag 18 adds one more entry.
                uint tag = input.ReadTag();
                switch (tag) {
                case 0:
                    if ((object)unknownFields != null) {
                        this.UnknownFields = unknownFields.Build();
                    }
                    return this;
                case 10:
                    FileChecksum = input.ReadBytes();
                    continue;
                case 18: {
                    // The sub-builder reads exactly one length-prefixed record. BuildPartial takes
                    // it without checking its DataChecksum, and the outer IsInitialized catches
                    // that instead.
                    ChunkReference.Builder subBuilder = ChunkReference.CreateBuilder();
                    input.ReadMessage(subBuilder, extensionRegistry);
                    AddChunkReferences(subBuilder.BuildPartial());
                    continue;
                }
                }
                // An end-group tag returns normally. Other unknown tags are saved into an
                // unknown-field set that is created from the existing UnknownFields on first need.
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
        public FileChecksumChunkReferences.Builder SetChunkReferences(int index, ChunkReference value) {
            Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object)value, "value");
            // Overwrites an existing position only; it never grows the list. Null values are
            // rejected before the write.
            result.chunkReferences_[index] = value;
            return this;
        }
        public FileChecksumChunkReferences.Builder SetChunkReferences(int index, ChunkReference.Builder builderForValue) {
            Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object)builderForValue, "builderForValue");
            // Build enforces the ChunkReference's required DataChecksum and consumes the given
            // builder's message before storing it at that index.
            result.chunkReferences_[index] = builderForValue.Build();
            return this;
        }
        public FileChecksumChunkReferences.Builder SetFileChecksum(Google.ProtocolBuffers.ByteString value) {
            // Null is rejected first. Any non-null value, even an empty one, marks field 1 present
            // and so satisfies that half of IsInitialized.
            Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object)value, "value");
            result.hasFileChecksum = true;
            result.fileChecksum_ = value;
            return this;
        }
        public int ChunkReferencesCount {
            get {
                return result.ChunkReferencesCount;
            }
        }
        public Google.ProtocolBuffers.Collections.IPopsicleList<ChunkReference> ChunkReferencesList {
            get {
                // Returns the live list of the message being built, so changes through it land
                // directly in that message.
                return result.chunkReferences_;
            }
        }
        public override FileChecksumChunkReferences DefaultInstanceForType {
            get {
                return FileChecksumChunkReferences.DefaultInstance;
            }
        }
        public override Google.ProtocolBuffers.Descriptors.MessageDescriptor DescriptorForType {
            get {
                return FileChecksumChunkReferences.Descriptor;
            }
        }
        public Google.ProtocolBuffers.ByteString FileChecksum {
            get {
                return result.FileChecksum;
            }
            set {
                // Assignment goes through SetFileChecksum, so the null check and presence flag
                // apply here too.
                SetFileChecksum(value);
            }
        }
        public bool HasFileChecksum {
            get {
                return result.HasFileChecksum;
            }
        }
        protected override FileChecksumChunkReferences MessageBeingBuilt {
            get {
                return result;
            }
        }
        protected override FileChecksumChunkReferences.Builder ThisBuilder {
            get {
                return this;
            }
        }
        private FileChecksumChunkReferences result = new FileChecksumChunkReferences();
        public Builder() {
        }
    }
}
