/*
 * Holds one protocol-buffer message, FileInfoEx, and its nested Builder, which together read, hold
 * and write a record of thirteen numbered scalar fields plus a repeated list of FileAttribute
 * messages. A caller fills a Builder with Set, Add and Merge calls or parses bytes into it, then
 * calls BuildPartial (or a base build method) to take the finished FileInfoEx. The Builder and the
 * message share one storage object, result, until the hand-off; after it the builder's reference
 * is nulled and the attribute list is frozen. Serialization first computes and caches
 * SerializedSize, then writes each present field in field-number order, then any unknown fields
 * kept from parsing.
 */
namespace Data.Model
{
    using Google.ProtocolBuffers;
    using Google.ProtocolBuffers.Collections;
    using Google.ProtocolBuffers.Descriptors;
    using Google.ProtocolBuffers.FieldAccess;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// A built instance has no remaining writer: all fields are private, only the nested Builder
    /// assigns them, and BuildPartial drops the builder's reference and freezes the attribute list.
    /// </summary>
    public sealed class FileInfoEx : GeneratedMessage<FileInfoEx, FileInfoEx.Builder>
    {
        /// <summary>
        /// These numbers are the protobuf field numbers used on the wire; a tag is the field number
        /// shifted left three bits ORed with the wire type, so Attributes (13, length-delimited
        /// type 2) gives 13*8+2 = 106 = 0x6a, the case used in the parse loop. No field 11 exists
        /// here, so a field 11 in input is kept as an unknown field.
        /// </summary>
        public const int AtimeFieldNumber = 9;
        public const int AttributesFieldNumber = 13;
        public const int CtimeFieldNumber = 10;
        public const int DecryptedSizeFieldNumber = 15;
        public const int EncryptionKeyFieldNumber = 3;
        public const int EncryptionKeyVersionFieldNumber = 14;
        public const int GroupFieldNumber = 7;
        public const int InodeNumberFieldNumber = 4;
        public const int KeybagIDFieldNumber = 1;
        public const int ModeFieldNumber = 5;
        public const int MtimeFieldNumber = 8;
        public const int ProtectionClassFieldNumber = 12;
        public const int TargetFieldNumber = 2;
        public const int UserFieldNumber = 6;
        private long atime_;
        /// <summary>
        /// The repeated field stays mutable while the builder owns it and is made read-only in
        /// BuildPartial; an absent list is simply empty, with no has-flag.
        /// </summary>
        private PopsicleList<FileAttribute> attributes_ = new PopsicleList<FileAttribute>();
        private long ctime_;
        private int decryptedSize_;
        /// <summary>
        /// Shared empty message returned by DefaultInstance; MergeFrom compares against it by
        /// reference to skip merging it.
        /// </summary>
        private static readonly FileInfoEx defaultInstance;
        /// <summary>
        /// Reference fields start at empty values so getters never return null when the field is
        /// absent; the has-flags below, not these values, decide whether a field is present.
        /// </summary>
        private ByteString encryptionKey_ = ByteString.Empty;
        private int encryptionKeyVersion_;
        private int group_;
        /// <summary>
        /// Each scalar field has a flag so a value explicitly set to 0 or empty is still written
        /// and merged, while an unset one is skipped; for example SetMode(0) makes HasMode true and
        /// WriteTo emits field 5 with value 0.
        /// </summary>
        private bool hasAtime;
        private bool hasCtime;
        private bool hasDecryptedSize;
        private bool hasEncryptionKey;
        private bool hasEncryptionKeyVersion;
        private bool hasGroup;
        private bool hasInodeNumber;
        private bool hasKeybagID;
        private bool hasMode;
        private bool hasMtime;
        private bool hasProtectionClass;
        private bool hasTarget;
        private bool hasUser;
        private long inodeNumber_;
        private int keybagID_;
        /// <summary>
        /// -1 means the size has not been computed; SerializedSize fills it on the first call and
        /// returns it unchanged afterwards.
        /// </summary>
        private int memoizedSerializedSize = -1;
        private int mode_;
        private long mtime_;
        private int protectionClass_;
        private string target_ = "";
        private int user_;

        /// <summary>
        /// Runs once before the type is first used, creating the shared empty instance and touching
        /// the Protocol descriptor.
        /// </summary>
        static FileInfoEx()
        {
            // BuildPartial is used because it does no required-field check; the empty instance has
            // none of its required fields set, so IsInitialized is false for it.
            defaultInstance = new Builder().BuildPartial();
            // The value is discarded; reading this static member makes the runtime initialize the
            // Protocol type when FileInfoEx is first used.
            object obj2 = Protocol.Descriptor;
        }

        public static Builder CreateBuilder()
        {
            return new Builder();
        }

        /// <summary>
        /// The new builder starts with only the fields set in prototype, plus its attributes and
        /// unknown fields, via the typed MergeFrom.
        /// </summary>
        public static Builder CreateBuilder(FileInfoEx prototype)
        {
            return new Builder().MergeFrom(prototype);
        }

        public override Builder CreateBuilderForType()
        {
            return new Builder();
        }

        public FileAttribute GetAttributes(int index)
        {
            return this.attributes_[index];
        }

        /// <summary>
        /// Reads a varint length prefix and then exactly that many bytes as one message, so several
        /// messages written one after another in a stream can be read one at a time.
        /// </summary>
        public static FileInfoEx ParseDelimitedFrom(Stream input)
        {
            return CreateBuilder().MergeDelimitedFrom(input).BuildParsed();
        }

        public static FileInfoEx ParseDelimitedFrom(Stream input, ExtensionRegistry extensionRegistry)
        {
            return CreateBuilder().MergeDelimitedFrom(input, extensionRegistry).BuildParsed();
        }

        /// <summary>
        /// Every ParseFrom overload follows one path: a fresh builder, a MergeFrom of the input,
        /// then the base BuildParsed to finish the message.
        /// </summary>
        public static FileInfoEx ParseFrom(ByteString data)
        {
            return CreateBuilder().MergeFrom(data).BuildParsed();
        }

        public static FileInfoEx ParseFrom(byte[] data)
        {
            return CreateBuilder().MergeFrom(data).BuildParsed();
        }

        public static FileInfoEx ParseFrom(ByteString data, ExtensionRegistry extensionRegistry)
        {
            return CreateBuilder().MergeFrom(data, extensionRegistry).BuildParsed();
        }

        public static FileInfoEx ParseFrom(byte[] data, ExtensionRegistry extensionRegistry)
        {
            return CreateBuilder().MergeFrom(data, extensionRegistry).BuildParsed();
        }

        public static FileInfoEx ParseFrom(CodedInputStream input)
        {
            return CreateBuilder().MergeFrom(input).BuildParsed();
        }

        public static FileInfoEx ParseFrom(Stream input)
        {
            return CreateBuilder().MergeFrom(input).BuildParsed();
        }

        public static FileInfoEx ParseFrom(CodedInputStream input, ExtensionRegistry extensionRegistry)
        {
            return CreateBuilder().MergeFrom(input, extensionRegistry).BuildParsed();
        }

        public static FileInfoEx ParseFrom(Stream input, ExtensionRegistry extensionRegistry)
        {
            return CreateBuilder().MergeFrom(input, extensionRegistry).BuildParsed();
        }

        /// <summary>
        /// Returns a new builder preloaded with this message's set fields, leaving this instance
        /// unchanged.
        /// </summary>
        public override Builder ToBuilder()
        {
            return CreateBuilder(this);
        }

        /// <summary>
        /// Fields are written in ascending field number, with the attribute list at position 13
        /// between ProtectionClass (12) and EncryptionKeyVersion (14); only present scalars are
        /// written.
        /// </summary>
        public override void WriteTo(CodedOutputStream output)
        {
            // Reading SerializedSize here fills memoizedSerializedSize before any bytes are
            // written.
            int num = this.SerializedSize;
            if (this.HasKeybagID)
            {
                output.WriteInt32(1, this.KeybagID);
            }
            if (this.HasTarget)
            {
                output.WriteString(2, this.Target);
            }
            if (this.HasEncryptionKey)
            {
                output.WriteBytes(3, this.EncryptionKey);
            }
            if (this.HasInodeNumber)
            {
                output.WriteInt64(4, this.InodeNumber);
            }
            if (this.HasMode)
            {
                output.WriteInt32(5, this.Mode);
            }
            if (this.HasUser)
            {
                output.WriteInt32(6, this.User);
            }
            if (this.HasGroup)
            {
                output.WriteInt32(7, this.Group);
            }
            if (this.HasMtime)
            {
                output.WriteInt64(8, this.Mtime);
            }
            if (this.HasAtime)
            {
                output.WriteInt64(9, this.Atime);
            }
            if (this.HasCtime)
            {
                output.WriteInt64(10, this.Ctime);
            }
            if (this.HasProtectionClass)
            {
                output.WriteInt32(12, this.ProtectionClass);
            }
            // Each attribute is written as its own length-delimited entry with tag 13, in list
            // order; an empty list writes nothing.
            using (IEnumerator<FileAttribute> enumerator = this.AttributesList.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    FileAttribute current = enumerator.Current;
                    output.WriteMessage(13, current);
                }
            }
            if (this.HasEncryptionKeyVersion)
            {
                output.WriteInt32(14, this.EncryptionKeyVersion);
            }
            if (this.HasDecryptedSize)
            {
                output.WriteInt32(15, this.DecryptedSize);
            }
            // Fields that were unknown when parsed are written back last, so a parse-then-write
            // pass keeps them.
            base.UnknownFields.WriteTo(output);
        }

        /// <summary>
        /// Value getters return the stored value or its default (0, empty) when the field is
        /// absent; check the matching Has property to tell the two apart.
        /// </summary>
        public long Atime =>
            this.atime_;

        public int AttributesCount =>
            this.attributes_.Count;

        /// <summary>
        /// Exposes the stored list itself; on a built message it is read-only because BuildPartial
        /// called MakeReadOnly.
        /// </summary>
        public IList<FileAttribute> AttributesList =>
            this.attributes_;

        public long Ctime =>
            this.ctime_;

        public int DecryptedSize =>
            this.decryptedSize_;

        public static FileInfoEx DefaultInstance =>
            defaultInstance;

        public override FileInfoEx DefaultInstanceForType =>
            defaultInstance;

        /// <summary>
        /// Descriptor and field accessor table come from the Protocol type; the base class uses
        /// them for reflection-style field access.
        /// </summary>
        public static MessageDescriptor Descriptor =>
            Protocol.internal__static_FileInfoEx__Descriptor;

        public ByteString EncryptionKey =>
            this.encryptionKey_;

        public int EncryptionKeyVersion =>
            this.encryptionKeyVersion_;

        public int Group =>
            this.group_;

        public bool HasAtime =>
            this.hasAtime;

        public bool HasCtime =>
            this.hasCtime;

        public bool HasDecryptedSize =>
            this.hasDecryptedSize;

        public bool HasEncryptionKey =>
            this.hasEncryptionKey;

        public bool HasEncryptionKeyVersion =>
            this.hasEncryptionKeyVersion;

        public bool HasGroup =>
            this.hasGroup;

        public bool HasInodeNumber =>
            this.hasInodeNumber;

        public bool HasKeybagID =>
            this.hasKeybagID;

        public bool HasMode =>
            this.hasMode;

        public bool HasMtime =>
            this.hasMtime;

        public bool HasProtectionClass =>
            this.hasProtectionClass;

        public bool HasTarget =>
            this.hasTarget;

        public bool HasUser =>
            this.hasUser;

        public long InodeNumber =>
            this.inodeNumber_;

        protected override FieldAccessorTable<FileInfoEx, Builder> InternalFieldAccessors =>
            Protocol.internal__static_FileInfoEx__FieldAccessorTable;

        /// <summary>
        /// A message is complete only when eight fields are set: InodeNumber, Mode, User, Group,
        /// Mtime, Atime, Ctime and ProtectionClass. KeybagID, Target, EncryptionKey,
        /// EncryptionKeyVersion and DecryptedSize are optional and not checked.
        /// </summary>
        public override bool IsInitialized
        {
            get
            {
                if (!this.hasInodeNumber)
                {
                    return false;
                }
                if (!this.hasMode)
                {
                    return false;
                }
                if (!this.hasUser)
                {
                    return false;
                }
                if (!this.hasGroup)
                {
                    return false;
                }
                if (!this.hasMtime)
                {
                    return false;
                }
                if (!this.hasAtime)
                {
                    return false;
                }
                if (!this.hasCtime)
                {
                    return false;
                }
                if (!this.hasProtectionClass)
                {
                    return false;
                }
                // Each attribute must be complete in turn; the first incomplete one makes the
                // whole message incomplete, and an empty list passes.
                using (IEnumerator<FileAttribute> enumerator = this.AttributesList.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        FileAttribute current = enumerator.Current;
                        if (!current.IsInitialized)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        public int KeybagID =>
            this.keybagID_;

        public int Mode =>
            this.mode_;

        public long Mtime =>
            this.mtime_;

        public int ProtectionClass =>
            this.protectionClass_;

        /// <summary>
        /// Sums the encoded size of each present field, each attribute entry and the unknown
        /// fields. For example KeybagID = 5 adds ComputeInt32Size(1, 5) = 1 tag byte + 1 varint
        /// byte = 2, while a negative Int32 value takes 10 varint bytes.
        /// </summary>
        public override int SerializedSize
        {
            get
            {
                int serializedSize = this.memoizedSerializedSize;
                // A cached size is returned at once; the work below runs only on the first call.
                if (serializedSize != -1)
                {
                    return serializedSize;
                }
                int num2 = 0;
                if (this.HasKeybagID)
                {
                    num2 += CodedOutputStream.ComputeInt32Size(1, this.KeybagID);
                }
                if (this.HasTarget)
                {
                    num2 += CodedOutputStream.ComputeStringSize(2, this.Target);
                }
                if (this.HasEncryptionKey)
                {
                    num2 += CodedOutputStream.ComputeBytesSize(3, this.EncryptionKey);
                }
                if (this.HasInodeNumber)
                {
                    num2 += CodedOutputStream.ComputeInt64Size(4, this.InodeNumber);
                }
                if (this.HasMode)
                {
                    num2 += CodedOutputStream.ComputeInt32Size(5, this.Mode);
                }
                if (this.HasUser)
                {
                    num2 += CodedOutputStream.ComputeInt32Size(6, this.User);
                }
                if (this.HasGroup)
                {
                    num2 += CodedOutputStream.ComputeInt32Size(7, this.Group);
                }
                if (this.HasMtime)
                {
                    num2 += CodedOutputStream.ComputeInt64Size(8, this.Mtime);
                }
                if (this.HasAtime)
                {
                    num2 += CodedOutputStream.ComputeInt64Size(9, this.Atime);
                }
                if (this.HasCtime)
                {
                    num2 += CodedOutputStream.ComputeInt64Size(10, this.Ctime);
                }
                if (this.HasProtectionClass)
                {
                    num2 += CodedOutputStream.ComputeInt32Size(12, this.ProtectionClass);
                }
                // Each attribute adds its tag, a length prefix and its own serialized size, so
                // nested attribute sizes are computed here too.
                using (IEnumerator<FileAttribute> enumerator = this.AttributesList.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        FileAttribute current = enumerator.Current;
                        num2 += CodedOutputStream.ComputeMessageSize(13, current);
                    }
                }
                if (this.HasEncryptionKeyVersion)
                {
                    num2 += CodedOutputStream.ComputeInt32Size(14, this.EncryptionKeyVersion);
                }
                if (this.HasDecryptedSize)
                {
                    num2 += CodedOutputStream.ComputeInt32Size(15, this.DecryptedSize);
                }
                // Unknown fields count as well, since WriteTo also emits them.
                num2 += base.UnknownFields.SerializedSize;
                // Stores the total so later calls and WriteTo reuse it.
                this.memoizedSerializedSize = num2;
                return num2;
            }
        }

        public string Target =>
            this.target_;

        protected override FileInfoEx ThisMessage =>
            this;

        public int User =>
            this.user_;

        /// <summary>
        /// Mutable companion that builds one FileInfoEx; every Set, Clear, Add and Merge call
        /// writes straight into result and returns this builder for chaining.
        /// </summary>
        public sealed class Builder : GeneratedBuilder<FileInfoEx, Builder>
        {
            /// <summary>
            /// The message under construction; it is handed out and set to null by BuildPartial,
            /// and Clear replaces it with a fresh one.
            /// </summary>
            private FileInfoEx result = new FileInfoEx();

            /// <summary>
            /// Rejects null through ThrowHelper, then appends the attribute at the end of the list.
            /// </summary>
            public Builder AddAttributes(FileAttribute value)
            {
                ThrowHelper.ThrowIfNull(value, "value");
                this.result.attributes_.Add(value);
                return this;
            }

            /// <summary>
            /// Calls Build on the given builder now and appends the resulting message, after a null
            /// check.
            /// </summary>
            public Builder AddAttributes(FileAttribute.Builder builderForValue)
            {
                ThrowHelper.ThrowIfNull(builderForValue, "builderForValue");
                this.result.attributes_.Add(builderForValue.Build());
                return this;
            }

            /// <summary>
            /// Appends all given values, in order, to the list through the base AddRange helper.
            /// </summary>
            public Builder AddRangeAttributes(IEnumerable<FileAttribute> values)
            {
                base.AddRange<FileAttribute>(values, this.result.attributes_);
                return this;
            }

            /// <summary>
            /// Hands over the current result without checking required fields. A second call on the
            /// same builder finds result null and throws InvalidOperationException, unless Clear
            /// has installed a new result in between.
            /// </summary>
            public override FileInfoEx BuildPartial()
            {
                if (this.result == null)
                {
                    throw new InvalidOperationException("build() has already been called on this Builder");
                }
                // Freezing the list here means the returned message's attributes cannot be changed
                // through AttributesList.
                this.result.attributes_.MakeReadOnly();
                FileInfoEx result = this.result;
                // Dropping the reference leaves the builder no way to change the message it just
                // returned.
                this.result = null;
                return result;
            }

            /// <summary>
            /// Starts over with a brand-new empty result, which also makes the builder usable again
            /// after BuildPartial.
            /// </summary>
            public override Builder Clear()
            {
                this.result = new FileInfoEx();
                return this;
            }

            /// <summary>
            /// Each Clear method resets its has-flag to false and its value to the field's default,
            /// so the field is left out of writing, merging and size calculation.
            /// </summary>
            public Builder ClearAtime()
            {
                this.result.hasAtime = false;
                this.result.atime_ = 0L;
                return this;
            }

            /// <summary>
            /// Empties the attribute list; the list object itself is kept.
            /// </summary>
            public Builder ClearAttributes()
            {
                this.result.attributes_.Clear();
                return this;
            }

            public Builder ClearCtime()
            {
                this.result.hasCtime = false;
                this.result.ctime_ = 0L;
                return this;
            }

            public Builder ClearDecryptedSize()
            {
                this.result.hasDecryptedSize = false;
                this.result.decryptedSize_ = 0;
                return this;
            }

            public Builder ClearEncryptionKey()
            {
                this.result.hasEncryptionKey = false;
                this.result.encryptionKey_ = ByteString.Empty;
                return this;
            }

            public Builder ClearEncryptionKeyVersion()
            {
                this.result.hasEncryptionKeyVersion = false;
                this.result.encryptionKeyVersion_ = 0;
                return this;
            }

            public Builder ClearGroup()
            {
                this.result.hasGroup = false;
                this.result.group_ = 0;
                return this;
            }

            public Builder ClearInodeNumber()
            {
                this.result.hasInodeNumber = false;
                this.result.inodeNumber_ = 0L;
                return this;
            }

            public Builder ClearKeybagID()
            {
                this.result.hasKeybagID = false;
                this.result.keybagID_ = 0;
                return this;
            }

            public Builder ClearMode()
            {
                this.result.hasMode = false;
                this.result.mode_ = 0;
                return this;
            }

            public Builder ClearMtime()
            {
                this.result.hasMtime = false;
                this.result.mtime_ = 0L;
                return this;
            }

            public Builder ClearProtectionClass()
            {
                this.result.hasProtectionClass = false;
                this.result.protectionClass_ = 0;
                return this;
            }

            public Builder ClearTarget()
            {
                this.result.hasTarget = false;
                this.result.target_ = "";
                return this;
            }

            public Builder ClearUser()
            {
                this.result.hasUser = false;
                this.result.user_ = 0;
                return this;
            }

            /// <summary>
            /// Copies the current state into a new builder with its own result, so later changes to
            /// either builder do not reach the other.
            /// </summary>
            public override Builder Clone()
            {
                return new Builder().MergeFrom(this.result);
            }

            /// <summary>
            /// Reads an attribute by position from the message still under construction.
            /// </summary>
            public FileAttribute GetAttributes(int index)
            {
                return this.result.GetAttributes(index);
            }

            /// <summary>
            /// Overwrites this builder's fields only with the fields set in other; unset fields in
            /// other leave current values alone. Attributes are appended, not replaced, so merging
            /// a message with 2 attributes into a builder holding 3 gives 5.
            /// </summary>
            public override Builder MergeFrom(FileInfoEx other)
            {
                // Reference check: merging the shared empty instance would change nothing, so it
                // is skipped.
                if (other != FileInfoEx.DefaultInstance)
                {
                    if (other.HasKeybagID)
                    {
                        this.KeybagID = other.KeybagID;
                    }
                    if (other.HasTarget)
                    {
                        this.Target = other.Target;
                    }
                    if (other.HasEncryptionKey)
                    {
                        this.EncryptionKey = other.EncryptionKey;
                    }
                    if (other.HasInodeNumber)
                    {
                        this.InodeNumber = other.InodeNumber;
                    }
                    if (other.HasMode)
                    {
                        this.Mode = other.Mode;
                    }
                    if (other.HasUser)
                    {
                        this.User = other.User;
                    }
                    if (other.HasGroup)
                    {
                        this.Group = other.Group;
                    }
                    if (other.HasMtime)
                    {
                        this.Mtime = other.Mtime;
                    }
                    if (other.HasAtime)
                    {
                        this.Atime = other.Atime;
                    }
                    if (other.HasCtime)
                    {
                        this.Ctime = other.Ctime;
                    }
                    if (other.HasProtectionClass)
                    {
                        this.ProtectionClass = other.ProtectionClass;
                    }
                    // The repeated field has no has-flag, so its non-zero count is what decides
                    // whether to copy.
                    if (other.attributes_.Count != 0)
                    {
                        base.AddRange<FileAttribute>(other.attributes_, this.result.attributes_);
                    }
                    if (other.HasEncryptionKeyVersion)
                    {
                        this.EncryptionKeyVersion = other.EncryptionKeyVersion;
                    }
                    if (other.HasDecryptedSize)
                    {
                        this.DecryptedSize = other.DecryptedSize;
                    }
                    // Unknown fields from other are merged into this builder's set, not dropped.
                    this.MergeUnknownFields(other.UnknownFields);
                }
                return this;
            }

            /// <summary>
            /// Parses with an empty extension registry.
            /// </summary>
            public override Builder MergeFrom(CodedInputStream input)
            {
                return this.MergeFrom(input, ExtensionRegistry.Empty);
            }

            /// <summary>
            /// A FileInfoEx takes the typed, field-by-field merge; any other message type goes to
            /// the base class's generic merge.
            /// </summary>
            public override Builder MergeFrom(IMessage other)
            {
                if (other is FileInfoEx)
                {
                    return this.MergeFrom((FileInfoEx)other);
                }
                base.MergeFrom(other);
                return this;
            }

            /// <summary>
            /// Reads tags until end of input or an end-group tag. A scalar seen twice keeps the
            /// later value, each attribute entry is appended, and any tag not matched below,
            /// including a known field number with an unexpected wire type, is kept as an unknown
            /// field.
            /// </summary>
            public override Builder MergeFrom(CodedInputStream input, ExtensionRegistry extensionRegistry)
            {
                // Created only when the first unknown tag appears, so input with only known fields
                // never builds an unknown-field set.
                UnknownFieldSet.Builder builder = null;
                while (true)
                {
                    // Each case value is field number * 8 + wire type; for example 8 is field 1 as
                    // a varint and 18 is field 2 length-delimited.
                    uint num = input.ReadTag();
                    switch (num)
                    {
                        // A tag of 0 marks the end of input; pending unknown fields are stored
                        // before returning.
                        case 0:
                            {
                                if (builder != null)
                                {
                                    this.UnknownFields = builder.Build();
                                }
                            }
                            return this;

                        // Assigning through the properties goes through the Set methods, so each
                        // read field also sets its has-flag.
                        case 8:
                            {
                                this.KeybagID = input.ReadInt32();
                                continue;
                            }
                        case 18:
                            {
                                this.Target = input.ReadString();
                                continue;
                            }
                        case 40:
                            {
                                this.Mode = input.ReadInt32();
                                continue;
                            }
                        case 48:
                            {
                                this.User = input.ReadInt32();
                                continue;
                            }
                        case 26:
                            {
                                this.EncryptionKey = input.ReadBytes();
                                continue;
                            }
                        case 32:
                            {
                                this.InodeNumber = input.ReadInt64();
                                continue;
                            }
                        case 72:
                            {
                                this.Atime = input.ReadInt64();
                                continue;
                            }
                        case 80:
                            {
                                this.Ctime = input.ReadInt64();
                                continue;
                            }
                        case 0x38:
                            {
                                this.Group = input.ReadInt32();
                                continue;
                            }
                        case 0x40:
                            {
                                this.Mtime = input.ReadInt64();
                                continue;
                            }
                        case 0x60:
                            {
                                this.ProtectionClass = input.ReadInt32();
                                continue;
                            }
                        // 0x6a = 106 = field 13 with wire type 2: a length-delimited nested
                        // FileAttribute.
                        case 0x6a:
                            {
                                FileAttribute.Builder builderForValue = FileAttribute.CreateBuilder();
                                input.ReadMessage(builderForValue, extensionRegistry);
                                // The nested message is read into its own fresh builder, finished
                                // with BuildPartial and appended to the list.
                                this.AddAttributes(builderForValue.BuildPartial());
                                continue;
                            }
                        case 0x70:
                            {
                                this.EncryptionKeyVersion = input.ReadInt32();
                                continue;
                            }
                        case 120:
                            {
                                this.DecryptedSize = input.ReadInt32();
                                continue;
                            }
                    }
                    // An end-group tag ends this message when it was read as a group inside an
                    // outer message; unknown fields gathered so far are saved first.
                    if (WireFormat.IsEndGroupTag(num))
                    {
                        if (builder != null)
                        {
                            this.UnknownFields = builder.Build();
                        }
                        return this;
                    }
                    // Starts from the builder's existing unknown fields so fields collected by
                    // earlier merges are kept.
                    if (builder == null)
                    {
                        builder = UnknownFieldSet.CreateBuilder(this.UnknownFields);
                    }
                    // Reads and keeps the field's data by its wire type, so reading continues past
                    // fields this type does not know.
                    base.ParseUnknownField(input, builder, extensionRegistry, num);
                }
            }

            /// <summary>
            /// Each Set method marks its field present and stores the value; value types take any
            /// value, including 0 and negatives.
            /// </summary>
            public Builder SetAtime(long value)
            {
                this.result.hasAtime = true;
                this.result.atime_ = value;
                return this;
            }

            /// <summary>
            /// Replaces the attribute at an existing position instead of adding one; null is
            /// rejected.
            /// </summary>
            public Builder SetAttributes(int index, FileAttribute value)
            {
                ThrowHelper.ThrowIfNull(value, "value");
                this.result.attributes_[index] = value;
                return this;
            }

            public Builder SetAttributes(int index, FileAttribute.Builder builderForValue)
            {
                ThrowHelper.ThrowIfNull(builderForValue, "builderForValue");
                this.result.attributes_[index] = builderForValue.Build();
                return this;
            }

            public Builder SetCtime(long value)
            {
                this.result.hasCtime = true;
                this.result.ctime_ = value;
                return this;
            }

            public Builder SetDecryptedSize(int value)
            {
                this.result.hasDecryptedSize = true;
                this.result.decryptedSize_ = value;
                return this;
            }

            /// <summary>
            /// Null is rejected before the flag is set, so a failed call leaves the field as it
            /// was.
            /// </summary>
            public Builder SetEncryptionKey(ByteString value)
            {
                ThrowHelper.ThrowIfNull(value, "value");
                this.result.hasEncryptionKey = true;
                this.result.encryptionKey_ = value;
                return this;
            }

            public Builder SetEncryptionKeyVersion(int value)
            {
                this.result.hasEncryptionKeyVersion = true;
                this.result.encryptionKeyVersion_ = value;
                return this;
            }

            public Builder SetGroup(int value)
            {
                this.result.hasGroup = true;
                this.result.group_ = value;
                return this;
            }

            public Builder SetInodeNumber(long value)
            {
                this.result.hasInodeNumber = true;
                this.result.inodeNumber_ = value;
                return this;
            }

            public Builder SetKeybagID(int value)
            {
                this.result.hasKeybagID = true;
                this.result.keybagID_ = value;
                return this;
            }

            public Builder SetMode(int value)
            {
                this.result.hasMode = true;
                this.result.mode_ = value;
                return this;
            }

            public Builder SetMtime(long value)
            {
                this.result.hasMtime = true;
                this.result.mtime_ = value;
                return this;
            }

            public Builder SetProtectionClass(int value)
            {
                this.result.hasProtectionClass = true;
                this.result.protectionClass_ = value;
                return this;
            }

            /// <summary>
            /// Rejects null the same way; an empty string is accepted and still marks Target as
            /// present.
            /// </summary>
            public Builder SetTarget(string value)
            {
                ThrowHelper.ThrowIfNull(value, "value");
                this.result.hasTarget = true;
                this.result.target_ = value;
                return this;
            }

            public Builder SetUser(int value)
            {
                this.result.hasUser = true;
                this.result.user_ = value;
                return this;
            }


            /// <summary>
            /// Builder properties read from result and write through the Set methods, so assigning
            /// null to Target or EncryptionKey also throws.
            /// </summary>
            public long Atime
            {
                get => 
                    this.result.Atime;
                set => 
                    this.SetAtime(value);
            }

            public int AttributesCount =>
                this.result.AttributesCount;

            /// <summary>
            /// Returns the live list inside result, so adding or removing here changes the message
            /// being built directly.
            /// </summary>
            public IPopsicleList<FileAttribute> AttributesList
            {
                get => 
                    this.result.attributes_;
            }

            public long Ctime
            {
                get => 
                    this.result.Ctime;
                set => 
                    this.SetCtime(value);
            }

            public int DecryptedSize
            {
                get => 
                    this.result.DecryptedSize;
                set => 
                    this.SetDecryptedSize(value);
            }

            public override FileInfoEx DefaultInstanceForType =>
                FileInfoEx.DefaultInstance;

            public override MessageDescriptor DescriptorForType =>
                FileInfoEx.Descriptor;

            public ByteString EncryptionKey
            {
                get => 
                    this.result.EncryptionKey;
                set => 
                    this.SetEncryptionKey(value);
            }

            public int EncryptionKeyVersion
            {
                get => 
                    this.result.EncryptionKeyVersion;
                set => 
                    this.SetEncryptionKeyVersion(value);
            }

            public int Group
            {
                get => 
                    this.result.Group;
                set => 
                    this.SetGroup(value);
            }

            public bool HasAtime =>
                this.result.HasAtime;

            public bool HasCtime =>
                this.result.HasCtime;

            public bool HasDecryptedSize =>
                this.result.HasDecryptedSize;

            public bool HasEncryptionKey =>
                this.result.HasEncryptionKey;

            public bool HasEncryptionKeyVersion =>
                this.result.HasEncryptionKeyVersion;

            public bool HasGroup =>
                this.result.HasGroup;

            public bool HasInodeNumber =>
                this.result.HasInodeNumber;

            public bool HasKeybagID =>
                this.result.HasKeybagID;

            public bool HasMode =>
                this.result.HasMode;

            public bool HasMtime =>
                this.result.HasMtime;

            public bool HasProtectionClass =>
                this.result.HasProtectionClass;

            public bool HasTarget =>
                this.result.HasTarget;

            public bool HasUser =>
                this.result.HasUser;

            public long InodeNumber
            {
                get => 
                    this.result.InodeNumber;
                set => 
                    this.SetInodeNumber(value);
            }

            public int KeybagID
            {
                get => 
                    this.result.KeybagID;
                set => 
                    this.SetKeybagID(value);
            }

            /// <summary>
            /// Lets the base builder class reach the message under construction.
            /// </summary>
            protected override FileInfoEx MessageBeingBuilt =>
                this.result;

            public int Mode
            {
                get => 
                    this.result.Mode;
                set => 
                    this.SetMode(value);
            }

            public long Mtime
            {
                get => 
                    this.result.Mtime;
                set => 
                    this.SetMtime(value);
            }

            public int ProtectionClass
            {
                get => 
                    this.result.ProtectionClass;
                set => 
                    this.SetProtectionClass(value);
            }

            public string Target
            {
                get => 
                    this.result.Target;
                set => 
                    this.SetTarget(value);
            }

            /// <summary>
            /// Returns this builder typed as Builder so inherited base methods can chain without
            /// casts.
            /// </summary>
            protected override Builder ThisBuilder =>
                this;

            public int User
            {
                get => 
                    this.result.User;
                set => 
                    this.SetUser(value);
            }
        }
    }
}
