using pb = global::Google.ProtocolBuffers;
using pbc = global::Google.ProtocolBuffers.Collections;
using pbd = global::Google.ProtocolBuffers.Descriptors;
using scg = global::System.Collections.Generic;
/// <summary>
/// The chunks of one file: its required checksum (field 1), the required authorization for fetching
/// it (field 2) and its ChunkInfo entries in file order (field 3).
/// </summary>
public sealed class FileChunkList : pb::GeneratedMessage<FileChunkList, FileChunkList.Builder> {
    public FileChunkList() { }
    private static readonly FileChunkList defaultInstance = new Builder().BuildPartial();
    public static FileChunkList DefaultInstance {
        get { return defaultInstance; }
    }

    public override FileChunkList DefaultInstanceForType {
        get { return defaultInstance; }
    }

    protected override FileChunkList ThisMessage {
        get { return this; }
    }

    public static pbd::MessageDescriptor Descriptor {
        get { return global::Protocol.internal__static_FileChunkList__Descriptor; }
    }

    protected override pb::FieldAccess.FieldAccessorTable<FileChunkList, FileChunkList.Builder> InternalFieldAccessors {
        get { return global::Protocol.internal__static_FileChunkList__FieldAccessorTable; }
    }

    public const int FileChecksumFieldNumber = 1;
    private bool hasFileChecksum;
    private pb::ByteString fileChecksum_ = pb::ByteString.Empty;
    public bool HasFileChecksum {
        get { return hasFileChecksum; }
    }
    public pb::ByteString FileChecksum {
        get { return fileChecksum_; }
    }

    public const int AuthorizationFieldNumber = 2;
    private bool hasAuthorization;
    private string authorization_ = "";
    public bool HasAuthorization {
        get { return hasAuthorization; }
    }
    public string Authorization {
        get { return authorization_; }
    }

    public const int ChunkInfoFieldNumber = 3;
    private pbc::PopsicleList<global::ChunkInfo> chunkInfo_ = new pbc::PopsicleList<global::ChunkInfo>();
    public scg::IList<global::ChunkInfo> ChunkInfoList {
        get { return chunkInfo_; }
    }
    public int ChunkInfoCount {
        get { return chunkInfo_.Count; }
    }
    public global::ChunkInfo GetChunkInfo(int index) {
        return chunkInfo_[index];
    }

    public override bool IsInitialized {
        get {
            if (!hasFileChecksum) return false;
            if (!hasAuthorization) return false;
            foreach (global::ChunkInfo element in ChunkInfoList) {
                if (!element.IsInitialized) return false;
            }
            return true;
        }
    }

    public override void WriteTo(pb::CodedOutputStream output) {
        int size = SerializedSize;
        if (HasFileChecksum) {
            output.WriteBytes(1, FileChecksum);
        }
        if (HasAuthorization) {
            output.WriteString(2, Authorization);
        }
        foreach (global::ChunkInfo element in ChunkInfoList) {
            output.WriteMessage(3, element);
        }
        UnknownFields.WriteTo(output);
    }

    private int memoizedSerializedSize = -1;
    public override int SerializedSize {
        get {
            int size = memoizedSerializedSize;
            if (size != -1) return size;

            size = 0;
            if (HasFileChecksum) {
                size += pb::CodedOutputStream.ComputeBytesSize(1, FileChecksum);
            }
            if (HasAuthorization) {
                size += pb::CodedOutputStream.ComputeStringSize(2, Authorization);
            }
            foreach (global::ChunkInfo element in ChunkInfoList) {
                size += pb::CodedOutputStream.ComputeMessageSize(3, element);
            }
            size += UnknownFields.SerializedSize;
            memoizedSerializedSize = size;
            return size;
        }
    }

    public static Builder CreateBuilder() { return new Builder(); }
    public override Builder CreateBuilderForType() { return new Builder(); }
    public static Builder CreateBuilder(FileChunkList prototype) {
        return new Builder().MergeFrom(prototype);
    }

    public override Builder ToBuilder() { return CreateBuilder(this); }

    public sealed class Builder : pb::GeneratedBuilder<FileChunkList, Builder> {
        private FileChunkList result = new FileChunkList();

        protected override Builder ThisBuilder {
            get { return this; }
        }

        protected override FileChunkList MessageBeingBuilt {
            get { return result; }
        }

        public override Builder Clear() {
            result = new FileChunkList();
            return this;
        }

        public override Builder Clone() {
            return new Builder().MergeFrom(result);
        }

        public override pbd::MessageDescriptor DescriptorForType {
            get { return global::FileChunkList.Descriptor; }
        }

        public override global::FileChunkList DefaultInstanceForType {
            get { return global::FileChunkList.DefaultInstance; }
        }

        public override FileChunkList BuildPartial() {
            if (result == null) {
                throw new global::System.InvalidOperationException("build() has already been called on this Builder");
            }
            result.chunkInfo_.MakeReadOnly();
            FileChunkList returnMe = result;
            result = null;
            return returnMe;
        }

        public override Builder MergeFrom(FileChunkList other) {
            if (other == global::FileChunkList.DefaultInstance) return this;
            if (other.HasFileChecksum) {
                FileChecksum = other.FileChecksum;
            }
            if (other.HasAuthorization) {
                Authorization = other.Authorization;
            }
            if (other.chunkInfo_.Count != 0) {
                base.AddRange(other.chunkInfo_, result.chunkInfo_);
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
                        FileChecksum = input.ReadBytes();
                        continue;
                    }
                    case 18: {
                        Authorization = input.ReadString();
                        continue;
                    }
                    case 26: {
                        global::ChunkInfo.Builder subBuilder = global::ChunkInfo.CreateBuilder();
                        input.ReadMessage(subBuilder, extensionRegistry);
                        AddChunkInfo(subBuilder.BuildPartial());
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


        public bool HasFileChecksum {
            get { return result.HasFileChecksum; }
        }
        public pb::ByteString FileChecksum {
            get { return result.FileChecksum; }
            set { SetFileChecksum(value); }
        }
        public Builder SetFileChecksum(pb::ByteString value) {
            pb::ThrowHelper.ThrowIfNull(value, "value");
            result.hasFileChecksum = true;
            result.fileChecksum_ = value;
            return this;
        }
        public Builder ClearFileChecksum() {
            result.hasFileChecksum = false;
            result.fileChecksum_ = pb::ByteString.Empty;
            return this;
        }

        public bool HasAuthorization {
            get { return result.HasAuthorization; }
        }
        public string Authorization {
            get { return result.Authorization; }
            set { SetAuthorization(value); }
        }
        public Builder SetAuthorization(string value) {
            pb::ThrowHelper.ThrowIfNull(value, "value");
            result.hasAuthorization = true;
            result.authorization_ = value;
            return this;
        }
        public Builder ClearAuthorization() {
            result.hasAuthorization = false;
            result.authorization_ = "";
            return this;
        }

        public pbc::IPopsicleList<global::ChunkInfo> ChunkInfoList {
            get { return result.chunkInfo_; }
        }
        public int ChunkInfoCount {
            get { return result.ChunkInfoCount; }
        }
        public global::ChunkInfo GetChunkInfo(int index) {
            return result.GetChunkInfo(index);
        }
        public Builder AddChunkInfo(global::ChunkInfo value) {
            pb::ThrowHelper.ThrowIfNull(value, "value");
            result.chunkInfo_.Add(value);
            return this;
        }
        public Builder AddChunkInfo(global::ChunkInfo.Builder builderForValue) {
            pb::ThrowHelper.ThrowIfNull(builderForValue, "builderForValue");
            result.chunkInfo_.Add(builderForValue.Build());
            return this;
        }
        public Builder AddRangeChunkInfo(scg::IEnumerable<global::ChunkInfo> values) {
            base.AddRange(values, result.chunkInfo_);
            return this;
        }
        public Builder ClearChunkInfo() {
            result.chunkInfo_.Clear();
            return this;
        }
    }
    static FileChunkList() {
        object o = global::Protocol.Descriptor;
    }
}
