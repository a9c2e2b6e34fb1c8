/*
 * Defines an immutable protocol-buffer message with eight fields, along with its mutable Builder.
 * Callers fill a Builder by calling setters, by merging another message or by reading a coded
 * stream, and then call build. BuildPartial hands over the builder's single instance and detaches
 * it. Each field pairs a value with a has-flag. IsInitialized, WriteTo, SerializedSize and the
 * merge methods all consult that flag, so only fields that were set are checked, written or
 * copied. The serialized size is computed once and cached on the instance, because the builder
 * stops referring to it once built.
 */
using pb = global::Google.ProtocolBuffers;
namespace Data.Model
{
  public sealed partial class FileEx : pb::GeneratedMessage<FileEx, FileEx.Builder> {
    /// <summary>
    /// Field numbers are the protobuf tags used on the wire. WriteTo, SerializedSize and the parse
    /// switch hard-code the same numbers, so changing a constant here alone does not change the
    /// encoding.
    /// </summary>
    public const int BoolValFieldNumber = 9;
    private bool boolVal_;
    public const int DateFieldNumber = 7;
    private long date_;
    public const int FileNameFieldNumber = 1;

    /// <summary>
    /// A shared empty instance, built once by the static constructor. MergeFrom compares against it
    /// by reference so it can skip merging an empty message.
    /// </summary>
    private static readonly FileEx defaultInstance;
    public const int DomainFieldNumber = 2;
    public const int FileSizeFieldNumber = 5;
    private long fileSize_;
    /// <summary>
    /// Each has-flag records whether its field was explicitly set. When unset, the value fields
    /// keep their defaults (empty bytes, empty string, zero, false), so presence is decided by
    /// Has*, not by the value.
    /// </summary>
    private bool hasAltFileName;

    private bool hasBoolVal;
    private bool hasDate;
    private bool hasDomain;
    private bool hasFileName;
    private bool hasFileSize;
    private bool hasInfo;
    private bool hasPath;

    private global::Google.ProtocolBuffers.ByteString altFileName_ = global::Google.ProtocolBuffers.ByteString.Empty;
    private string domain_ = "";
    private global::Google.ProtocolBuffers.ByteString fileName_ = global::Google.ProtocolBuffers.ByteString.Empty;
    public const int AltFileNameFieldNumber = 4;
    /// <summary>
    /// An unset Info points at FileInfoEx's shared default instead of null, so the Info getter
    /// never returns null.
    /// </summary>
    private global::Data.Model.FileInfoEx info_ = global::Data.Model.FileInfoEx.DefaultInstance;
    public const int InfoFieldNumber = 6;
    /// <summary>
    /// -1 marks the size as not yet computed, because any real size is zero or more.
    /// </summary>
    private int memoizedSerializedSize = -1;
    private string path_ = "";
    public const int PathFieldNumber = 3;
    /// <summary>
    /// Builds the default instance from an empty builder through BuildPartial, which does not check
    /// required fields. The default instance therefore reports IsInitialized as false.
    /// </summary>
    static FileEx() {
      defaultInstance = new FileEx.Builder().BuildPartial();
      // Reading Protocol.Descriptor forces that class's static initialization to run before FileEx
      // is used. The comparison result itself is discarded.
      object.ReferenceEquals(global::Data.Model.Protocol.Descriptor, null);
    }
    
    public static FileEx.Builder CreateBuilder() { return new FileEx.Builder(); }
    /// <summary>
    /// Returns a builder pre-filled by merging the prototype, so the prototype itself is never
    /// modified.
    /// </summary>
    public static FileEx.Builder CreateBuilder(FileEx prototype) {
      return new FileEx.Builder().MergeFrom(prototype);
    }

    public override FileEx.Builder CreateBuilderForType() { return new FileEx.Builder(); }

    public bool HasFileName {
      get { return hasFileName; }
    }
    /// <summary>
    /// FileName and AltFileName are kept as raw bytes and are not decoded, unlike Domain and Path,
    /// which are written as UTF-8 strings.
    /// </summary>
    public global::Google.ProtocolBuffers.ByteString FileName {
      get { return fileName_; }
    }
    
    public bool HasDomain {
      get { return hasDomain; }
    }
    public string Domain {
      get { return domain_; }
    }
    
    public bool HasPath {
      get { return hasPath; }
    }
    public string Path {
      get { return path_; }
    }
    
    public bool HasAltFileName {
      get { return hasAltFileName; }
    }
    public global::Google.ProtocolBuffers.ByteString AltFileName {
      get { return altFileName_; }
    }
    
    public bool HasFileSize {
      get { return hasFileSize; }
    }
    public long FileSize {
      get { return fileSize_; }
    }
    
    public bool HasInfo {
      get { return hasInfo; }
    }
    public global::Data.Model.FileInfoEx Info {
      get { return info_; }
    }
    
    public bool HasDate {
      get { return hasDate; }
    }
    public long Date {
      get { return date_; }
    }
    
    public bool HasBoolVal {
      get { return hasBoolVal; }
    }
    public bool BoolVal {
      get { return boolVal_; }
    }
    
    /// <summary>
    /// Fields 1, 2, 3, 5 and 7 are required, AltFileName and BoolVal are optional, and Info is
    /// checked recursively only when present. For example, a message with every field set except
    /// Date reports false.
    /// </summary>
    public override bool IsInitialized {
      get {
        if (!hasFileName) return false;
        if (!hasDomain) return false;
        if (!hasPath) return false;
        if (!hasFileSize) return false;
        if (!hasDate) return false;
        if (HasInfo) {
          if (!Info.IsInitialized) return false;
        }
        return true;
      }
    }
    
    /// <summary>
    /// Writes only the fields whose has-flag is set, in ascending field-number order. It then
    /// replays the unknown fields kept from parsing, so they survive a round trip.
    /// </summary>
    public override void WriteTo(pb::CodedOutputStream output) {
      // Reading SerializedSize here fills the cached size before any bytes are written.
      int size = SerializedSize;
      if (HasFileName) {
        output.WriteBytes(1, FileName);
      }
      if (HasDomain) {
        output.WriteString(2, Domain);
      }
      if (HasPath) {
        output.WriteString(3, Path);
      }
      if (HasAltFileName) {
        output.WriteBytes(4, AltFileName);
      }
      if (HasFileSize) {
        output.WriteInt64(5, FileSize);
      }
      if (HasInfo) {
        output.WriteMessage(6, Info);
      }
      if (HasDate) {
        output.WriteInt64(7, Date);
      }
      if (HasBoolVal) {
        output.WriteBool(9, BoolVal);
      }
      UnknownFields.WriteTo(output);
    }
    
    /// <summary>
    /// Sums tag and payload sizes for the set fields and the unknown fields, then caches the total.
    /// For example, with only FileSize = 5 set, the size is 1 tag byte plus 1 varint byte = 2. A
    /// negative FileSize takes 10 varint bytes, giving 11.
    /// </summary>
    public override int SerializedSize {
      get {
        int size = memoizedSerializedSize;
        if (size != -1) return size;
        
        size = 0;
        if (HasFileName) {
          size += pb::CodedOutputStream.ComputeBytesSize(1, FileName);
        }
        if (HasDomain) {
          size += pb::CodedOutputStream.ComputeStringSize(2, Domain);
        }
        if (HasPath) {
          size += pb::CodedOutputStream.ComputeStringSize(3, Path);
        }
        if (HasAltFileName) {
          size += pb::CodedOutputStream.ComputeBytesSize(4, AltFileName);
        }
        if (HasFileSize) {
          size += pb::CodedOutputStream.ComputeInt64Size(5, FileSize);
        }
        if (HasInfo) {
          size += pb::CodedOutputStream.ComputeMessageSize(6, Info);
        }
        if (HasDate) {
          size += pb::CodedOutputStream.ComputeInt64Size(7, Date);
        }
        if (HasBoolVal) {
          size += pb::CodedOutputStream.ComputeBoolSize(9, BoolVal);
        }
        size += UnknownFields.SerializedSize;
        memoizedSerializedSize = size;
        return size;
      }
    }
    
    public override Builder ToBuilder() { return CreateBuilder(this); }
    
    /// <summary>
    /// Each ParseFrom overload merges the input into a fresh builder and finishes with BuildParsed,
    /// so nothing is shared between parses.
    /// </summary>
    public static FileEx ParseFrom(pb::ByteString data) {
      return ((Builder) CreateBuilder().MergeFrom(data)).BuildParsed();
    }
    public static FileEx ParseFrom(pb::ByteString data, pb::ExtensionRegistry extensionRegistry) {
      return ((Builder) CreateBuilder().MergeFrom(data, extensionRegistry)).BuildParsed();
    }
    public static FileEx ParseFrom(byte[] data) {
      return ((Builder) CreateBuilder().MergeFrom(data)).BuildParsed();
    }
    public static FileEx ParseFrom(byte[] data, pb::ExtensionRegistry extensionRegistry) {
      return ((Builder) CreateBuilder().MergeFrom(data, extensionRegistry)).BuildParsed();
    }
    public static FileEx ParseFrom(global::System.IO.Stream input) {
      return ((Builder) CreateBuilder().MergeFrom(input)).BuildParsed();
    }
    public static FileEx ParseFrom(global::System.IO.Stream input, pb::ExtensionRegistry extensionRegistry) {
      return ((Builder) CreateBuilder().MergeFrom(input, extensionRegistry)).BuildParsed();
    }
    public static FileEx ParseFrom(pb::CodedInputStream input) {
      return ((Builder) CreateBuilder().MergeFrom(input)).BuildParsed();
    }
    public static FileEx ParseFrom(pb::CodedInputStream input, pb::ExtensionRegistry extensionRegistry) {
      return ((Builder) CreateBuilder().MergeFrom(input, extensionRegistry)).BuildParsed();
    }
    /// <summary>
    /// The delimited variants first read a varint length prefix and then read that many bytes,
    /// which lets several messages be read one after another from one stream.
    /// </summary>
    public static FileEx ParseDelimitedFrom(global::System.IO.Stream input) {
      return CreateBuilder().MergeDelimitedFrom(input).BuildParsed();
    }
    public static FileEx ParseDelimitedFrom(global::System.IO.Stream input, pb::ExtensionRegistry extensionRegistry) {
      return CreateBuilder().MergeDelimitedFrom(input, extensionRegistry).BuildParsed();
    }
    
    public override FileEx DefaultInstanceForType {
      get { return DefaultInstance; }
    }
    
    public static FileEx DefaultInstance {
      get { return defaultInstance; }
    }
    
    protected override FileEx ThisMessage {
      get { return this; }
    }
    
    /// <summary>
    /// The descriptor and the accessor table come from Protocol's static tables. The base class
    /// uses them for descriptor-driven field access.
    /// </summary>
    public static global::Google.ProtocolBuffers.Descriptors.MessageDescriptor Descriptor {
      get { return global::Data.Model.Protocol.internal__static_FileEx__Descriptor; }
    }
    
    protected override global::Google.ProtocolBuffers.FieldAccess.FieldAccessorTable<FileEx, FileEx.Builder> InternalFieldAccessors {
      get { return global::Data.Model.Protocol.internal__static_FileEx__FieldAccessorTable; }
    }
    
    #region Builder
    public sealed partial class Builder : pb::GeneratedBuilder<FileEx, Builder> {
      protected override Builder ThisBuilder {
        get { return this; }
      }
      /// <summary>
      /// The message being filled. Setters write straight into its private fields, which is
      /// possible because Builder is nested inside FileEx.
      /// </summary>
      private FileEx result = new FileEx();
      /// <summary>
      /// Hands over the instance without checking required fields and then nulls the reference, so
      /// one builder yields one message. A second call throws, and any later setter or Has* call
      /// dereferences null unless Clear is called first.
      /// </summary>
      public override FileEx BuildPartial() {
        if (result == null) {
          throw new global::System.InvalidOperationException("build() has already been called on this Builder");
        }
        FileEx returnMe = result;
        result = null;
        return returnMe;
      }
      
      /// <summary>
      /// Dispatches to the typed merge when the other message is a FileEx. Otherwise it falls back
      /// to the base class merge.
      /// </summary>
      public override Builder MergeFrom(pb::IMessage other) {
        if (other is FileEx) {
          return MergeFrom((FileEx) other);
        } else {
          base.MergeFrom(other);
          return this;
        }
      }

      /// <summary>
      /// Replaces the detached or partly built instance with a fresh empty one, which also makes
      /// the builder usable again after BuildPartial.
      /// </summary>
      public override FileEx.Builder Clear() {
        result = new FileEx();
        return this;
      }
      
      /// <summary>
      /// Copies the current state into a new builder through MergeFrom, so the clone and the
      /// original never share the instance being built.
      /// </summary>
      public override FileEx.Builder Clone() {
        return new FileEx.Builder().MergeFrom(result);
      }
      
      public override global::Google.ProtocolBuffers.Descriptors.MessageDescriptor DescriptorForType {
        get { return global::Data.Model.FileEx.Descriptor; }
      }
      
      public override FileEx DefaultInstanceForType {
        get { return global::Data.Model.FileEx.DefaultInstance; }
      }
      
      protected override FileEx MessageBeingBuilt {
        get { return result; }
      }

      /// <summary>
      /// Fields set in other overwrite this builder's values, except Info, which is merged
      /// recursively. Fields unset in other are left alone. For example, if this has Path "a" and
      /// other has Path "b" but no Domain, Path becomes "b" and Domain is unchanged.
      /// </summary>
      public override Builder MergeFrom(FileEx other) {
        if (other == global::Data.Model.FileEx.DefaultInstance) return this;
        if (other.HasFileName) {
          FileName = other.FileName;
        }
        if (other.HasDomain) {
          Domain = other.Domain;
        }
        if (other.HasPath) {
          Path = other.Path;
        }
        if (other.HasAltFileName) {
          AltFileName = other.AltFileName;
        }
        if (other.HasFileSize) {
          FileSize = other.FileSize;
        }
        if (other.HasInfo) {
          MergeInfo(other.Info);
        }
        if (other.HasDate) {
          Date = other.Date;
        }
        if (other.HasBoolVal) {
          BoolVal = other.BoolVal;
        }
        MergeUnknownFields(other.UnknownFields);
        return this;
      }
      
      public override Builder MergeFrom(pb::CodedInputStream input) {
        return MergeFrom(input, pb::ExtensionRegistry.Empty);
      }
      
      /// <summary>
      /// Reads tags until it meets 0 or an end-group tag. Each tag is the field number times eight
      /// plus the wire type: 10 is field 1 length-delimited (1*8+2), 40 is field 5 varint (5*8+0),
      /// 50 is field 6 length-delimited, and 72 is field 9 varint.
      /// </summary>
      public override Builder MergeFrom(pb::CodedInputStream input, pb::ExtensionRegistry extensionRegistry) {
        // Created lazily, only when an unrecognized tag appears. It is seeded with the existing
        // unknown fields, so earlier ones are kept.
        pb::UnknownFieldSet.Builder unknownFields = null;
        while (true) {
          uint tag = input.ReadTag();
          switch (tag) {
            // Tag 0 means the input is exhausted. Any collected unknown fields are committed
            // before returning.
            case 0: {
              if (unknownFields != null) {
                this.UnknownFields = unknownFields.Build();
              }
              return this;
            }
            
            case 10: {
              FileName = input.ReadBytes();
              continue;
            }
            case 18: {
              Domain = input.ReadString();
              continue;
            }
            case 26: {
              Path = input.ReadString();
              continue;
            }
            case 34: {
              AltFileName = input.ReadBytes();
              continue;
            }
            case 40: {
              FileSize = input.ReadInt64();
              continue;
            }
            case 50: {
              // A repeated Info occurrence on the wire merges into the Info already held instead
              // of replacing it, matching the merge rule for embedded messages.
              global::Data.Model.FileInfoEx.Builder subBuilder = global::Data.Model.FileInfoEx.CreateBuilder();
              if (HasInfo) {
                subBuilder.MergeFrom(Info);
              }
              input.ReadMessage(subBuilder, extensionRegistry);
              Info = subBuilder.BuildPartial();
              continue;
            }
            case 56: {
              Date = input.ReadInt64();
              continue;
            }
            case 72: {
              BoolVal = input.ReadBool();
              continue;
            }
          }
          
          // An end-group tag ends this message when it is being read as a group. The tag is not
          // stored as a field.
          if (pb::WireFormat.IsEndGroupTag(tag)) {
            if (unknownFields != null) {
              this.UnknownFields = unknownFields.Build();
            }
            return this;
          }
          
          // Any other tag is stored as an unknown field and later written back by WriteTo. This
          // includes a known field number arriving with a different wire type, for example tag 11,
          // which is field 1 with wire type 3.
          if (unknownFields == null) {
            unknownFields = pb::UnknownFieldSet.CreateBuilder(this.UnknownFields);
          }
          ParseUnknownField(input, unknownFields, extensionRegistry, tag);
        }
      }

      #region Properties
      public bool HasFileName {
        get { return result.hasFileName; }
      }
      public global::Google.ProtocolBuffers.ByteString FileName {
        get { return result.FileName; }
        set { SetFileName(value); }
      }
      /// <summary>
      /// Setters reject a null value and set the has-flag. A set but empty ByteString therefore
      /// still counts as present and is still written.
      /// </summary>
      public Builder SetFileName(global::Google.ProtocolBuffers.ByteString value) {
        pb::ThrowHelper.ThrowIfNull(value, "value");
        result.hasFileName = true;
        result.fileName_ = value;
        return this;
      }
      /// <summary>
      /// Clearing resets both the flag and the value to its default, so Has* and the getter agree.
      /// </summary>
      public Builder ClearFileName() {
        result.hasFileName = false;
        result.fileName_ = global::Google.ProtocolBuffers.ByteString.Empty;
        return this;
      }

      
      public bool HasDomain {
        get { return result.hasDomain; }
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

      
      public bool HasPath {
        get { return result.hasPath; }
      }
      public string Path {
        get { return result.Path; }
        set { SetPath(value); }
      }
      public Builder SetPath(string value) {
        pb::ThrowHelper.ThrowIfNull(value, "value");
        result.hasPath = true;
        result.path_ = value;
        return this;
      }
      public Builder ClearPath() {
        result.hasPath = false;
        result.path_ = "";
        return this;
      }

      
      public bool HasAltFileName {
        get { return result.hasAltFileName; }
      }
      public global::Google.ProtocolBuffers.ByteString AltFileName {
        get { return result.AltFileName; }
        set { SetAltFileName(value); }
      }
      public Builder SetAltFileName(global::Google.ProtocolBuffers.ByteString value) {
        pb::ThrowHelper.ThrowIfNull(value, "value");
        result.hasAltFileName = true;
        result.altFileName_ = value;
        return this;
      }

      
      public bool HasFileSize {
        get { return result.hasFileSize; }
      }
      public long FileSize {
        get { return result.FileSize; }
        set { SetFileSize(value); }
      }
      /// <summary>
      /// Scalar setters have no null check. Zero is a valid set value and is still serialized,
      /// because presence comes from the flag.
      /// </summary>
      public Builder SetFileSize(long value) {
        result.hasFileSize = true;
        result.fileSize_ = value;
        return this;
      }
      public Builder ClearFileSize() {
        result.hasFileSize = false;
        result.fileSize_ = 0L;
        return this;
      }

      
      public bool HasInfo {
        get { return result.hasInfo; }
      }
      public global::Data.Model.FileInfoEx Info {
        get { return result.Info; }
        set { SetInfo(value); }
      }
      public Builder SetInfo(global::Data.Model.FileInfoEx value) {
        pb::ThrowHelper.ThrowIfNull(value, "value");
        result.hasInfo = true;
        result.info_ = value;
        return this;
      }
      public Builder SetInfo(global::Data.Model.FileInfoEx.Builder builderForValue) {
        pb::ThrowHelper.ThrowIfNull(builderForValue, "builderForValue");
        result.hasInfo = true;
        result.info_ = builderForValue.Build();
        return this;
      }
      /// <summary>
      /// Merges only when an Info is already present and is not the shared default. Otherwise it
      /// stores the value directly. For example, with no Info yet, MergeInfo(x) stores x itself.
      /// </summary>
      public Builder MergeInfo(global::Data.Model.FileInfoEx value) {
        pb::ThrowHelper.ThrowIfNull(value, "value");
        if (result.HasInfo &&
            result.info_ != global::Data.Model.FileInfoEx.DefaultInstance) {
          // Copies the existing Info into a new sub-builder, overlays the value, and builds
          // without required-field checks, so a partial Info is accepted during parsing.
          result.info_ = global::Data.Model.FileInfoEx.CreateBuilder(result.info_).MergeFrom(value).BuildPartial();
        } else {
          result.info_ = value;
        }
        result.hasInfo = true;
        return this;
      }
      public Builder ClearInfo() {
        result.hasInfo = false;
        // Restores the shared default instead of null, keeping Info non-null.
        result.info_ = global::Data.Model.FileInfoEx.DefaultInstance;
        return this;
      }

      
      public bool HasDate {
        get { return result.hasDate; }
      }
      public long Date {
        get { return result.Date; }
        set { SetDate(value); }
      }
      public Builder SetDate(long value) {
        result.hasDate = true;
        result.date_ = value;
        return this;
      }
      public Builder ClearDate() {
        result.hasDate = false;
        result.date_ = 0L;
        return this;
      }

      
      public bool HasBoolVal {
        get { return result.hasBoolVal; }
      }
      public bool BoolVal {
        get { return result.BoolVal; }
        set { SetBoolVal(value); }
      }
      public Builder SetBoolVal(bool value) {
        result.hasBoolVal = true;
        result.boolVal_ = value;
        return this;
      }

      public Builder ClearBoolVal() {
        result.hasBoolVal = false;
        result.boolVal_ = false;
        return this;
      }
      #endregion
  	/// <summary>
  	/// Counterpart to SetAltFileName. It resets the value to empty bytes and clears the flag, so
  	/// AltFileName is omitted on write and ignored by MergeFrom.
  	/// </summary>
  	public Builder ClearAltFileName() {
        result.hasAltFileName = false;
        result.altFileName_ = global::Google.ProtocolBuffers.ByteString.Empty;
        return this;
      }
    }
    #endregion
  }
}
