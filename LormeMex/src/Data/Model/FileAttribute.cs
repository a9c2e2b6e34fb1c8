using pb = global::Google.ProtocolBuffers;
using pbd = global::Google.ProtocolBuffers.Descriptors;
namespace Data.Model
{
    /// <summary>
    /// One extended attribute of a file: its required name (field 1) and optional value (field 2).
    /// </summary>
    public sealed class FileAttribute : pb::GeneratedMessage<FileAttribute, FileAttribute.Builder> {
        public FileAttribute() { }
        private static readonly FileAttribute defaultInstance = new Builder().BuildPartial();
        public static FileAttribute DefaultInstance {
            get { return defaultInstance; }
        }

        public override FileAttribute DefaultInstanceForType {
            get { return defaultInstance; }
        }

        protected override FileAttribute ThisMessage {
            get { return this; }
        }

        public static pbd::MessageDescriptor Descriptor {
            get { return global::Data.Model.Protocol.internal__static_FileAttribute__Descriptor; }
        }

        protected override pb::FieldAccess.FieldAccessorTable<FileAttribute, FileAttribute.Builder> InternalFieldAccessors {
            get { return global::Data.Model.Protocol.internal__static_FileAttribute__FieldAccessorTable; }
        }

        public const int NameFieldNumber = 1;
        private bool hasName;
        private string name_ = "";
        public bool HasName {
            get { return hasName; }
        }
        public string Name {
            get { return name_; }
        }

        public const int ValueFieldNumber = 2;
        private bool hasValue;
        private pb::ByteString value_ = pb::ByteString.Empty;
        public bool HasValue {
            get { return hasValue; }
        }
        public pb::ByteString Value {
            get { return value_; }
        }

        public override bool IsInitialized {
            get {
                if (!hasName) return false;
                return true;
            }
        }

        public override void WriteTo(pb::CodedOutputStream output) {
            int size = SerializedSize;
            if (HasName) {
                output.WriteString(1, Name);
            }
            if (HasValue) {
                output.WriteBytes(2, Value);
            }
            UnknownFields.WriteTo(output);
        }

        private int memoizedSerializedSize = -1;
        public override int SerializedSize {
            get {
                int size = memoizedSerializedSize;
                if (size != -1) return size;

                size = 0;
                if (HasName) {
                    size += pb::CodedOutputStream.ComputeStringSize(1, Name);
                }
                if (HasValue) {
                    size += pb::CodedOutputStream.ComputeBytesSize(2, Value);
                }
                size += UnknownFields.SerializedSize;
                memoizedSerializedSize = size;
                return size;
            }
        }

        public static Builder CreateBuilder() { return new Builder(); }
        public override Builder CreateBuilderForType() { return new Builder(); }
        public static Builder CreateBuilder(FileAttribute prototype) {
            return new Builder().MergeFrom(prototype);
        }

        public override Builder ToBuilder() { return CreateBuilder(this); }

        public sealed class Builder : pb::GeneratedBuilder<FileAttribute, Builder> {
            private FileAttribute result = new FileAttribute();

            protected override Builder ThisBuilder {
                get { return this; }
            }

            protected override FileAttribute MessageBeingBuilt {
                get { return result; }
            }

            public override Builder Clear() {
                result = new FileAttribute();
                return this;
            }

            public override Builder Clone() {
                return new Builder().MergeFrom(result);
            }

            public override pbd::MessageDescriptor DescriptorForType {
                get { return global::Data.Model.FileAttribute.Descriptor; }
            }

            public override global::Data.Model.FileAttribute DefaultInstanceForType {
                get { return global::Data.Model.FileAttribute.DefaultInstance; }
            }

            public override FileAttribute BuildPartial() {
                if (result == null) {
                    throw new global::System.InvalidOperationException("build() has already been called on this Builder");
                }
                FileAttribute returnMe = result;
                result = null;
                return returnMe;
            }

            public override Builder MergeFrom(FileAttribute other) {
                if (other == global::Data.Model.FileAttribute.DefaultInstance) return this;
                if (other.HasName) {
                    Name = other.Name;
                }
                if (other.HasValue) {
                    Value = other.Value;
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
                            Name = input.ReadString();
                            continue;
                        }
                        case 18: {
                            Value = input.ReadBytes();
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


            public bool HasName {
                get { return result.HasName; }
            }
            public string Name {
                get { return result.Name; }
                set { SetName(value); }
            }
            public Builder SetName(string value) {
                pb::ThrowHelper.ThrowIfNull(value, "value");
                result.hasName = true;
                result.name_ = value;
                return this;
            }
            public Builder ClearName() {
                result.hasName = false;
                result.name_ = "";
                return this;
            }

            public bool HasValue {
                get { return result.HasValue; }
            }
            public pb::ByteString Value {
                get { return result.Value; }
                set { SetValue(value); }
            }
            public Builder SetValue(pb::ByteString value) {
                pb::ThrowHelper.ThrowIfNull(value, "value");
                result.hasValue = true;
                result.value_ = value;
                return this;
            }
            public Builder ClearValue() {
                result.hasValue = false;
                result.value_ = pb::ByteString.Empty;
                return this;
            }
        }
        static FileAttribute() {
            object o = global::Data.Model.Protocol.Descriptor;
        }
    }
}
