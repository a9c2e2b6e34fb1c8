/*
 * Carries an error result for one file: a checksum as bytes in field 1 and an ErrorResponse
 * message in field 2, and IsInitialized requires both. Each field keeps a separate has-flag,
 * because its default value (empty bytes or ErrorResponse's shared default) cannot show whether
 * the field was set. A nested Builder sets, clears, merges or parses fields into one mutable
 * message, and BuildPartial hands it over and detaches the builder. Serialization writes only
 * fields whose flag is set and caches the total size.
 */
using pb = global::Google.ProtocolBuffers;
using pbc = global::Google.ProtocolBuffers.Collections;
using pbd = global::Google.ProtocolBuffers.Descriptors;
using scg = global::System.Collections.Generic;
public sealed class FileError : pb::GeneratedMessage<FileError, FileError.Builder> {
  public FileError() { }
  private static readonly FileError defaultInstance = new Builder().BuildPartial();
  public static FileError DefaultInstance {
    get { return defaultInstance; }
  }
  
  public override FileError DefaultInstanceForType {
    get { return defaultInstance; }
  }
  
  protected override FileError ThisMessage {
    get { return this; }
  }
  
  public static pbd::MessageDescriptor Descriptor {
    get { return global::Protocol.internal__static_FileError__Descriptor; }
  }
  
  protected override pb::FieldAccess.FieldAccessorTable<FileError, FileError.Builder> InternalFieldAccessors {
    get { return global::Protocol.internal__static_FileError__FieldAccessorTable; }
  }
  
  /// <summary>
  /// Only the builder changes this: SetFileChecksum and parsing set it, and ClearFileChecksum
  /// clears it.
  /// </summary>
  private bool hasFileChecksum;
  public const int FileChecksumFieldNumber = 1;
  private pb::ByteString fileChecksum_ = pb::ByteString.Empty;
  public bool HasFileChecksum {
    get { return hasFileChecksum; }
  }
  public pb::ByteString FileChecksum {
    get { return fileChecksum_; }
  }
  
  private bool hasErrorResponse;
  public const int ErrorResponseFieldNumber = 2;
  /// <summary>
  /// Starts as ErrorResponse's shared default; MergeErrorResponse checks for that instance to
  /// decide between replacing and merging.
  /// </summary>
  private global::ErrorResponse errorResponse_ = global::ErrorResponse.DefaultInstance;
  public bool HasErrorResponse {
    get { return hasErrorResponse; }
  }
  public global::ErrorResponse ErrorResponse {
    get { return errorResponse_; }
  }
  
  /// <summary>
  /// Both fields must be present and the nested ErrorResponse must itself be initialized, so a
  /// message holding only a checksum fails here.
  /// </summary>
  public override bool IsInitialized {
    get {
      if (!hasFileChecksum) return false;
      if (!hasErrorResponse) return false;
      if (!ErrorResponse.IsInitialized) return false;
      return true;
    }
  }
  
  public override void WriteTo(pb::CodedOutputStream output) {
    // Computing the total first also caches the nested ErrorResponse's size, which WriteMessage
    // uses for the length prefix of field 2.
    int size = SerializedSize;
    if (HasFileChecksum) {
      output.WriteBytes(1, FileChecksum);
    }
    if (HasErrorResponse) {
      output.WriteMessage(2, ErrorResponse);
    }
    UnknownFields.WriteTo(output);
  }
  
  /// <summary>
  /// -1 marks the size as not yet computed; a real size is never negative.
  /// </summary>
  private int memoizedSerializedSize = -1;
  public override int SerializedSize {
    get {
      int size = memoizedSerializedSize;
      if (size != -1) return size;
      
      size = 0;
      if (HasFileChecksum) {
        // A 32-byte checksum costs 1 tag byte, 1 length byte and the 32 bytes, 34 in all.
        size += pb::CodedOutputStream.ComputeBytesSize(1, FileChecksum);
      }
      if (HasErrorResponse) {
        size += pb::CodedOutputStream.ComputeMessageSize(2, ErrorResponse);
      }
      size += UnknownFields.SerializedSize;
      memoizedSerializedSize = size;
      return size;
    }
  }
  
  public static FileError ParseFrom(pb::ByteString data) {
    return ((Builder) CreateBuilder().MergeFrom(data)).BuildParsed();
  }
  public static FileError ParseFrom(byte[] data) {
    return ((Builder) CreateBuilder().MergeFrom(data)).BuildParsed();
  }
  public static FileError ParseFrom(pb::CodedInputStream input) {
    return ((Builder) CreateBuilder().MergeFrom(input)).BuildParsed();
  }
  public static FileError ParseFrom(global::System.IO.Stream input) {
    return ((Builder) CreateBuilder().MergeFrom(input)).BuildParsed();
  }
  public static FileError ParseDelimitedFrom(global::System.IO.Stream input) {
    return ((Builder) CreateBuilder().MergeDelimitedFrom(input)).BuildParsed();
  }
  public static FileError ParseDelimitedFrom(global::System.IO.Stream input, pb::ExtensionRegistry extensionRegistry) {
    return ((Builder) CreateBuilder().MergeDelimitedFrom(input, extensionRegistry)).BuildParsed();
  }
  public static FileError ParseFrom(pb::ByteString data, pb::ExtensionRegistry extensionRegistry) {
    return ((Builder) CreateBuilder().MergeFrom(data, extensionRegistry)).BuildParsed();
  }
  public static FileError ParseFrom(byte[] data, pb::ExtensionRegistry extensionRegistry) {
    return ((Builder) CreateBuilder().MergeFrom(data, extensionRegistry)).BuildParsed();
  }
  public static FileError ParseFrom(pb::CodedInputStream input, pb::ExtensionRegistry extensionRegistry) {
    return ((Builder) CreateBuilder().MergeFrom(input, extensionRegistry)).BuildParsed();
  }
  public static FileError ParseFrom(global::System.IO.Stream input, pb::ExtensionRegistry extensionRegistry) {
    return ((Builder) CreateBuilder().MergeFrom(input, extensionRegistry)).BuildParsed();
  }
  public static Builder CreateBuilder() { return new Builder(); }
  public override Builder CreateBuilderForType() { return new Builder(); }
  public static Builder CreateBuilder(FileError prototype) {
    return new Builder().MergeFrom(prototype);
  }
  
  public override Builder ToBuilder() { return CreateBuilder(this); }

  public sealed class Builder : pb::GeneratedBuilder<FileError, Builder> {
    private FileError result = new FileError();
    
    protected override Builder ThisBuilder {
      get { return this; }
    }
    
    protected override FileError MessageBeingBuilt {
      get { return result; }
    }
    
    public override Builder Clear() {
      result = new FileError();
      return this;
    }
    
    public override Builder Clone() {
      return new Builder().MergeFrom(result);
    }
    
    public override pbd::MessageDescriptor DescriptorForType {
      get { return global::FileError.Descriptor; }
    }
    
    public override global::FileError DefaultInstanceForType {
      get { return global::FileError.DefaultInstance; }
    }
    
    /// <summary>
    /// Nulling result keeps this builder from changing the message once it is handed out, and a
    /// second call throws.
    /// </summary>
    public override FileError BuildPartial() {
      if (result == null) {
        throw new global::System.InvalidOperationException("build() has already been called on this Builder");
      }
      FileError returnMe = result;
      result = null;
      return returnMe;
    }
    
    public override Builder MergeFrom(pb::IMessage other) {
      if (other is FileError) {
        return MergeFrom((FileError) other);
      } else {
        base.MergeFrom(other);
        return this;
      }
    }
    
    public override Builder MergeFrom(FileError other) {
      // Merging the shared default adds nothing, so a reference comparison skips it.
      if (other == global::FileError.DefaultInstance) return this;
      if (other.HasFileChecksum) {
        // The checksum is a single value, so the other message's checksum replaces this one.
        FileChecksum = other.FileChecksum;
      }
      if (other.HasErrorResponse) {
        // The nested message is merged field by field rather than replaced.
        MergeErrorResponse(other.ErrorResponse);
      }
      this.MergeUnknownFields(other.UnknownFields);
      return this;
    }
    
    public override Builder MergeFrom(pb::CodedInputStream input) {
      return MergeFrom(input, pb::ExtensionRegistry.Empty);
    }
    
    public override Builder MergeFrom(pb::CodedInputStream input, pb::ExtensionRegistry extensionRegistry) {
      pb::UnknownFieldSet.Builder unknownFields = null;
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch (tag) {
          case 0: {
            if (unknownFields != null) {  
              this.UnknownFields = unknownFields.Build();
            }
            return this;
          }
          // Tag 10 is field 1 with wire type 2, (1 << 3) | 2; a later occurrence overwrites the
          // earlier checksum.
          case 10: {
            FileChecksum = input.ReadBytes();
            continue;
          }
          case 18: {
            // Tag 18 is field 2 with wire type 2, (2 << 3) | 2. If the field was already read, the
            // new bytes are merged over the earlier value, so two occurrences combine into one
            // message.
            global::ErrorResponse.Builder subBuilder = global::ErrorResponse.CreateBuilder();
            if (HasErrorResponse) {
              subBuilder.MergeFrom(ErrorResponse);
            }
            input.ReadMessage(subBuilder, extensionRegistry);
            ErrorResponse = subBuilder.BuildPartial();
            continue;
          }
        }
        
        // An end-group tag means this message was embedded as a group, so parsing stops and the
        // enclosing reader handles the tag.
        if (pb::WireFormat.IsEndGroupTag(tag)) {
          if (unknownFields != null) {  
            this.UnknownFields = unknownFields.Build();
          }
          return this;
        }
        // Created lazily and seeded from the unknown fields already kept, so earlier ones survive.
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
    /// <summary>
    /// Null is rejected; an empty ByteString is accepted and still counts as present.
    /// </summary>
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
    
    public bool HasErrorResponse {
      get { return result.HasErrorResponse; }
    }
    public global::ErrorResponse ErrorResponse {
      get { return result.ErrorResponse; }
      set { SetErrorResponse(value); }
    }
    public Builder SetErrorResponse(global::ErrorResponse value) {
      pb::ThrowHelper.ThrowIfNull(value, "value");
      result.hasErrorResponse = true;
      result.errorResponse_ = value;
      return this;
    }
    /// <summary>
    /// Build is used rather than BuildPartial, so the nested builder's required-field check runs
    /// before the value is stored.
    /// </summary>
    public Builder SetErrorResponse(global::ErrorResponse.Builder builderForValue) {
      pb::ThrowHelper.ThrowIfNull(builderForValue, "builderForValue");
      result.hasErrorResponse = true;
      result.errorResponse_ = builderForValue.Build();
      return this;
    }
    public Builder MergeErrorResponse(global::ErrorResponse value) {
      pb::ThrowHelper.ThrowIfNull(value, "value");
      // A merge is needed only when a non-default value is already held; otherwise the incoming
      // value is stored as is, which also covers the first assignment.
      if (result.HasErrorResponse &&
          result.errorResponse_ != global::ErrorResponse.DefaultInstance) {
        // Copies the existing value into a builder, overlays value on it and rebuilds it without a
        // required-field check.
        result.errorResponse_ = global::ErrorResponse.CreateBuilder(result.errorResponse_).MergeFrom(value).BuildPartial();
      } else {
        result.errorResponse_ = value;
      }
      // Set in both branches, so after any merge the field counts as present.
      result.hasErrorResponse = true;
      return this;
    }
    /// <summary>
    /// Resetting to the shared default makes a later MergeErrorResponse store its value rather than
    /// combine with the old one.
    /// </summary>
    public Builder ClearErrorResponse() {
      result.hasErrorResponse = false;
      result.errorResponse_ = global::ErrorResponse.DefaultInstance;
      return this;
    }
  }
  /// <summary>
  /// Reading Protocol.Descriptor runs Protocol's static initialization first, so the descriptor and
  /// accessor table read by this type exist.
  /// </summary>
  static FileError() {
    object o = global::Protocol.Descriptor;
  }
}
