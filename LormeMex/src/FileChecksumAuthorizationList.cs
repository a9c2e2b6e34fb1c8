/// <summary>
/// Wraps one repeated field, numbered 1, whose entries are FileChecksumAuthorization messages, and
/// converts the whole list to and from the protocol buffer wire format. Each entry is written as
/// its own length-delimited record. IsInitialized holds only when every entry reports
/// IsInitialized, so an empty list counts as initialized. The nested Builder appends, replaces or
/// clears entries in one private message's list, makes that list read-only in BuildPartial, then
/// gives the message up. Parsing reads every tag-10 record through a FileChecksumAuthorization
/// builder and appends the results in input order.
/// </summary>
public sealed class FileChecksumAuthorizationList : Google.ProtocolBuffers.GeneratedMessage<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder> {
    private static readonly FileChecksumAuthorizationList defaultInstance;
    /// <summary>
    /// As an embedded message, field 1 is length-delimited, so its tag in the parse loop is 1 × 8 +
    /// 2 = 10.
    /// </summary>
    public const int FileChecksumAuthorizationDataFieldNumber = 1;
    static FileChecksumAuthorizationList() {
        // This empty instance, built without checks, serves as the shared default. Its list is
        // made read-only by BuildPartial.
        defaultInstance = ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder>)new FileChecksumAuthorizationList.Builder()).BuildPartial();
        // Reading this static property brings Protocol's static members up with this type, before
        // any descriptor lookup.
        _ = Protocol.Descriptor;
    }
    public static FileChecksumAuthorizationList.Builder CreateBuilder() {
        return new FileChecksumAuthorizationList.Builder();
    }
    public static FileChecksumAuthorizationList.Builder CreateBuilder(FileChecksumAuthorizationList prototype) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder>)new FileChecksumAuthorizationList.Builder()).MergeFrom(prototype);
    }
    public override FileChecksumAuthorizationList.Builder CreateBuilderForType() {
        return new FileChecksumAuthorizationList.Builder();
    }
    public FileChecksumAuthorization GetFileChecksumAuthorizationData(int index) {
        // The index goes straight to the list indexer. Valid positions run from 0 to
        // FileChecksumAuthorizationDataCount − 1.
        return fileChecksumAuthorizationData_[index];
    }
    public static FileChecksumAuthorizationList ParseDelimitedFrom(System.IO.Stream input) {
        // A leading length prefix marks where this message ends, so several can share one stream.
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder>)CreateBuilder()).MergeDelimitedFrom(input).BuildParsed();
    }
    public static FileChecksumAuthorizationList ParseDelimitedFrom(System.IO.Stream input, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder>)CreateBuilder()).MergeDelimitedFrom(input, extensionRegistry).BuildParsed();
    }
    public static FileChecksumAuthorizationList ParseFrom(Google.ProtocolBuffers.ByteString data) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder>)CreateBuilder()).MergeFrom(data).BuildParsed();
    }
    public static FileChecksumAuthorizationList ParseFrom(byte[] data) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder>)CreateBuilder()).MergeFrom(data).BuildParsed();
    }
    public static FileChecksumAuthorizationList ParseFrom(Google.ProtocolBuffers.CodedInputStream input) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder>)CreateBuilder()).MergeFrom(input).BuildParsed();
    }
    public static FileChecksumAuthorizationList ParseFrom(System.IO.Stream input) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder>)CreateBuilder()).MergeFrom(input).BuildParsed();
    }
    public static FileChecksumAuthorizationList ParseFrom(Google.ProtocolBuffers.ByteString data, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder>)CreateBuilder()).MergeFrom(data, extensionRegistry).BuildParsed();
    }
    public static FileChecksumAuthorizationList ParseFrom(byte[] data, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder>)CreateBuilder()).MergeFrom(data, extensionRegistry).BuildParsed();
    }
    public static FileChecksumAuthorizationList ParseFrom(Google.ProtocolBuffers.CodedInputStream input, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder>)CreateBuilder()).MergeFrom(input, extensionRegistry).BuildParsed();
    }
    public static FileChecksumAuthorizationList ParseFrom(System.IO.Stream input, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
        return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder>)CreateBuilder()).MergeFrom(input, extensionRegistry).BuildParsed();
    }
    public override FileChecksumAuthorizationList.Builder ToBuilder() {
        return CreateBuilder(this);
    }
    public override void WriteTo(Google.ProtocolBuffers.CodedOutputStream output) {
        // Computing the size first caches it in memoizedSerializedSize, and the size of each entry
        // in that entry.
        _ = ((Google.ProtocolBuffers.AbstractMessage<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder>)this).SerializedSize;
        // Entries are written in list order, each with tag 10 and its own length prefix. A
        // repeated field has no presence flag, so an empty list writes nothing for field 1.
        foreach (FileChecksumAuthorization element in FileChecksumAuthorizationDataList) {
            output.WriteMessage(1, element);
        }
        ((Google.ProtocolBuffers.AbstractMessage<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder>)this).UnknownFields.WriteTo(output);
    }
    public static FileChecksumAuthorizationList DefaultInstance {
        get {
            return defaultInstance;
        }
    }
    public override FileChecksumAuthorizationList DefaultInstanceForType {
        get {
            return defaultInstance;
        }
    }
    public static Google.ProtocolBuffers.Descriptors.MessageDescriptor Descriptor {
        get {
            return Protocol.internal__static_FileChecksumAuthorizationList__Descriptor;
        }
    }
    public int FileChecksumAuthorizationDataCount {
        get {
            return fileChecksumAuthorizationData_.Count;
        }
    }
    public System.Collections.Generic.IList<FileChecksumAuthorization> FileChecksumAuthorizationDataList {
        get {
            // Returns the backing list itself, not a copy. For a message that came out of
            // BuildPartial, that list has been made read-only.
            return fileChecksumAuthorizationData_;
        }
    }
    protected override Google.ProtocolBuffers.FieldAccess.FieldAccessorTable<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder> InternalFieldAccessors {
        get {
            return Protocol.internal__static_FileChecksumAuthorizationList__FieldAccessorTable;
        }
    }
    public override bool IsInitialized {
        get {
            // Stops at the first failing entry. With three entries where the second lacks its
            // RebasePath, the result is false and the third is never examined.
            foreach (FileChecksumAuthorization element in FileChecksumAuthorizationDataList) {
                if (!element.IsInitialized) {
                    return false;
                }
            }
            return true;
        }
    }
    public override int SerializedSize {
        get {
            int size = memoizedSerializedSize;
            if (size == -1) {
                size = 0;
                // Each entry costs one tag byte, a varint of the entry's SerializedSize, and that
                // size. A 40-byte entry adds 1 + 1 + 40 = 42, and a 300-byte entry adds 1 + 2 +
                // 300 = 303. The total is cached after the first read.
                foreach (FileChecksumAuthorization element in FileChecksumAuthorizationDataList) {
                    size += Google.ProtocolBuffers.CodedOutputStream.ComputeMessageSize(1, element);
                }
                size += ((Google.ProtocolBuffers.AbstractMessage<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder>)this).UnknownFields.SerializedSize;
                memoizedSerializedSize = size;
            }
            return size;
        }
    }
    protected override FileChecksumAuthorizationList ThisMessage {
        get {
            return this;
        }
    }
    /// <summary>
    /// Starts empty and writable. The builder adds to it directly until BuildPartial freezes it.
    /// </summary>
    private Google.ProtocolBuffers.Collections.PopsicleList<FileChecksumAuthorization> fileChecksumAuthorizationData_ = new Google.ProtocolBuffers.Collections.PopsicleList<FileChecksumAuthorization>();
    private int memoizedSerializedSize = -1;
    public FileChecksumAuthorizationList() {
    }
    /// <summary>
    /// Works on the list of one private message. Every Add, Set, Clear and merge returns the
    /// builder for chaining.
    /// </summary>
    public sealed class Builder : Google.ProtocolBuffers.GeneratedBuilder<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder> {
        public FileChecksumAuthorizationList.Builder AddFileChecksumAuthorizationData(FileChecksumAuthorization value) {
            // Null is refused before anything is added. The same entry can be added more than
            // once, and each addition is written separately.
            Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object)value, "value");
            result.fileChecksumAuthorizationData_.Add(value);
            return this;
        }
        public FileChecksumAuthorizationList.Builder AddFileChecksumAuthorizationData(FileChecksumAuthorization.Builder builderForValue) {
            Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object)builderForValue, "builderForValue");
            // Building the element's builder here applies that element's required-field check,
            // unlike the parse path below, and consumes that builder's message.
            result.fileChecksumAuthorizationData_.Add(builderForValue.Build());
            return this;
        }
        public FileChecksumAuthorizationList.Builder AddRangeFileChecksumAuthorizationData(System.Collections.Generic.IEnumerable<FileChecksumAuthorization> values) {
            // Appends the values in enumeration order after any existing entries, using the base
            // class helper.
            base.AddRange(values, result.fileChecksumAuthorizationData_);
            return this;
        }
        public override FileChecksumAuthorizationList BuildPartial() {
            if ((object)result == null) {
                throw new System.InvalidOperationException("build() has already been called on this Builder");
            }
            // Freezing the list before the hand-over keeps the returned message's entries fixed.
            result.fileChecksumAuthorizationData_.MakeReadOnly();
            FileChecksumAuthorizationList returnMe = result;
            result = null;
            return returnMe;
        }
        public override FileChecksumAuthorizationList.Builder Clear() {
            // The new message has its own fresh list, so a list already frozen and handed out
            // stays with the message that owns it.
            result = new FileChecksumAuthorizationList();
            return this;
        }
        public FileChecksumAuthorizationList.Builder ClearFileChecksumAuthorizationData() {
            result.fileChecksumAuthorizationData_.Clear();
            return this;
        }
        public override FileChecksumAuthorizationList.Builder Clone() {
            // The copy gets the current entries appended through MergeFrom, so later additions to
            // one builder do not appear in the other.
            return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder>)new FileChecksumAuthorizationList.Builder()).MergeFrom(result);
        }
        public FileChecksumAuthorization GetFileChecksumAuthorizationData(int index) {
            return result.GetFileChecksumAuthorizationData(index);
        }
        public override FileChecksumAuthorizationList.Builder MergeFrom(FileChecksumAuthorizationList other) {
            if ((object)other != (object)FileChecksumAuthorizationList.DefaultInstance) {
                // Entries from other are appended after existing ones, not merged pair by pair.
                // Merging a two-entry list into a builder holding three gives five entries.
                if (other.fileChecksumAuthorizationData_.Count != 0) {
                    base.AddRange(other.fileChecksumAuthorizationData_, result.fileChecksumAuthorizationData_);
                }
                // Unknown fields of other are merged in even when its list is empty.
                this.MergeUnknownFields(((Google.ProtocolBuffers.AbstractMessage<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder>)other).UnknownFields);
            }
            return this;
        }
        public override FileChecksumAuthorizationList.Builder MergeFrom(Google.ProtocolBuffers.CodedInputStream input) {
            return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder>)this).MergeFrom(input, Google.ProtocolBuffers.ExtensionRegistry.Empty);
        }
        public override FileChecksumAuthorizationList.Builder MergeFrom(Google.ProtocolBuffers.IMessage other) {
            if ((object)other is FileChecksumAuthorizationList) {
                return ((Google.ProtocolBuffers.AbstractBuilder<FileChecksumAuthorizationList, FileChecksumAuthorizationList.Builder>)this).MergeFrom((FileChecksumAuthorizationList)(object)other);
            }
            base.MergeFrom(other);
            return this;
        }
        public override FileChecksumAuthorizationList.Builder MergeFrom(Google.ProtocolBuffers.CodedInputStream input, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
            Google.ProtocolBuffers.UnknownFieldSet.Builder unknownFields = null;
            while (true) {
                // Tag 0 means the input is exhausted, so the collected unknown fields are stored
                // and parsing ends.
                uint tag = input.ReadTag();
                switch (tag) {
                case 0:
                    if ((object)unknownFields != null) {
                        this.UnknownFields = unknownFields.Build();
                    }
                    return this;
                case 10: {
                    // Each record gets its own sub-builder. ReadMessage limits that builder to the
                    // record's length prefix, and BuildPartial takes the entry without checking
                    // its RebasePath. The outer IsInitialized, which visits every entry, is where
                    // a missing one shows up.
                    FileChecksumAuthorization.Builder subBuilder = FileChecksumAuthorization.CreateBuilder();
                    input.ReadMessage(subBuilder, extensionRegistry);
                    AddFileChecksumAuthorizationData(subBuilder.BuildPartial());
                    continue;
                }
                }
                // An end-group tag ends this message normally. Anything else unrecognised goes
                // into the lazily created unknown-field set instead of being discarded.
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
        public FileChecksumAuthorizationList.Builder SetFileChecksumAuthorizationData(int index, FileChecksumAuthorization value) {
            Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object)value, "value");
            // Replaces an existing entry in place and cannot append. The index must already be
            // within the list, and null is rejected first.
            result.fileChecksumAuthorizationData_[index] = value;
            return this;
        }
        public FileChecksumAuthorizationList.Builder SetFileChecksumAuthorizationData(int index, FileChecksumAuthorization.Builder builderForValue) {
            Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object)builderForValue, "builderForValue");
            // Build runs the element's required-field check and takes the passed builder's message
            // before it replaces the entry at that index.
            result.fileChecksumAuthorizationData_[index] = builderForValue.Build();
            return this;
        }
        public override FileChecksumAuthorizationList DefaultInstanceForType {
            get {
                return FileChecksumAuthorizationList.DefaultInstance;
            }
        }
        public override Google.ProtocolBuffers.Descriptors.MessageDescriptor DescriptorForType {
            get {
                return FileChecksumAuthorizationList.Descriptor;
            }
        }
        public int FileChecksumAuthorizationDataCount {
            get {
                return result.FileChecksumAuthorizationDataCount;
            }
        }
        public Google.ProtocolBuffers.Collections.IPopsicleList<FileChecksumAuthorization> FileChecksumAuthorizationDataList {
            get {
                // Returns the live list of the message being built, so edits through it change
                // that message directly.
                return result.fileChecksumAuthorizationData_;
            }
        }
        protected override FileChecksumAuthorizationList MessageBeingBuilt {
            get {
                return result;
            }
        }
        protected override FileChecksumAuthorizationList.Builder ThisBuilder {
            get {
                return this;
            }
        }
        private FileChecksumAuthorizationList result = new FileChecksumAuthorizationList();
        public Builder() {
        }
    }
}
