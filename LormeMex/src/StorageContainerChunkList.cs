/*
 * Defines a Protocol Buffers message with four fields: a storage container key, a nested HostInfo
 * message, a repeated list of chunk checksums and an authorization token string. The message class
 * is read-only from outside, and all changes go through the nested Builder, which writes straight
 * into a single result instance. BuildPartial hands that instance over and detaches it from the
 * builder. The static ParseFrom methods create a builder, merge wire data in through the
 * tag-driven MergeFrom loop and finish with BuildParsed. WriteTo emits the present fields in
 * field-number order, and SerializedSize computes the byte count once and caches it.
 */
using pb = global::Google.ProtocolBuffers;
using pbc = global::Google.ProtocolBuffers.Collections;
using pbd = global::Google.ProtocolBuffers.Descriptors;
using scg = global::System.Collections.Generic;
#region Designer generated code

[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
public sealed class StorageContainerChunkList : pb::GeneratedMessage<StorageContainerChunkList, StorageContainerChunkList.Builder> {
  /// <summary>
  /// Shared empty message built in the static constructor; Builder.MergeFrom compares against it by
  /// reference to skip merging it.
  /// </summary>
  private static readonly StorageContainerChunkList defaultInstance;
  /// <summary>
  /// Presence flags are kept apart from the values because a set field can hold the same value as
  /// an unset one, such as an empty ByteString; the repeated checksum field has no flag and its
  /// presence is its Count.
  /// </summary>
  private bool hasHostInfo;
  private bool hasStorageContainerAuthorizationToken;
  private bool hasStorageContainerKey;
  /// <summary>
  /// Wire tags are (field number &lt;&lt; 3) | 2 for these length-delimited fields, giving 1→10,
  /// 2→18, 3→26 and 4→34, the case labels in the parsing switch.
  /// </summary>
  public const int HostInfoFieldNumber = 2;
  public const int StorageContainerAuthorizationTokenFieldNumber = 4;
  public const int StorageContainerKeyFieldNumber = 1;
  public const int ChunkChecksumFieldNumber = 3;
  /// <summary>
  /// Starts as the HostInfo default instance rather than null; MergeHostInfo and ClearHostInfo rely
  /// on that reference.
  /// </summary>
  private HostInfo hostInfo_ = global::HostInfo.DefaultInstance;

  /// <summary>
  /// Mutable while the builder owns it; BuildPartial calls MakeReadOnly so the list of a built
  /// message can no longer change.
  /// </summary>
  private pbc::PopsicleList<pb::ByteString> chunkChecksum_ = new pbc::PopsicleList<pb::ByteString>();
  /// <summary>
  /// -1 marks "not computed yet"; a real size is never negative.
  /// </summary>
  private int memoizedSerializedSize = -1;
  private string storageContainerAuthorizationToken_ = "";
  private pb::ByteString storageContainerKey_ = pb::ByteString.Empty;

  /// <summary>
  /// The key, host info and token must all be set, and host info must itself be initialized; zero
  /// chunk checksums is allowed, and an unset HostInfo returns false before its own check runs.
  /// </summary>
  public override bool IsInitialized {
    get {
      if (!hasStorageContainerKey) return false;
      if (!hasHostInfo) return false;
      if (!hasStorageContainerAuthorizationToken) return false;
      if (!HostInfo.IsInitialized) return false;
      return true;
    }
  }
  
  public override void WriteTo(pb::CodedOutputStream output) {
    // Reading SerializedSize here computes and stores memoizedSerializedSize before any bytes are
    // written.
    int size = SerializedSize;
    if (HasStorageContainerKey) {
      output.WriteBytes(1, StorageContainerKey);
    }
    if (HasHostInfo) {
      output.WriteMessage(2, HostInfo);
    }
    // Each checksum is written as its own tagged bytes field, not packed; an empty list writes
    // nothing.
    if (chunkChecksum_.Count > 0) {
      foreach (pb::ByteString element in ChunkChecksumList) {
        output.WriteBytes(3, element);
      }
    }
    if (HasStorageContainerAuthorizationToken) {
      output.WriteString(4, StorageContainerAuthorizationToken);
    }
    UnknownFields.WriteTo(output);
  }
  public override int SerializedSize {
    get {
      int size = memoizedSerializedSize;
      if (size != -1) return size;
      
      size = 0;
      if (HasStorageContainerKey) {
        // Example: a 16-byte key costs 1 tag byte + 1 length byte + 16 = 18 bytes.
        size += pb::CodedOutputStream.ComputeBytesSize(1, StorageContainerKey);
      }
      if (HasHostInfo) {
        size += pb::CodedOutputStream.ComputeMessageSize(2, HostInfo);
      }
      {
        // ComputeBytesSizeNoTag counts the length prefix plus data, and one tag byte per element
        // is added after the loop because tag 26 fits in a single varint byte; two 20-byte
        // checksums give 21 + 21 + 2 = 44.
        int dataSize = 0;
        foreach (pb::ByteString element in ChunkChecksumList) {
          dataSize += pb::CodedOutputStream.ComputeBytesSizeNoTag(element);
        }
        size += dataSize;
        size += 1 * chunkChecksum_.Count;
      }
      if (HasStorageContainerAuthorizationToken) {
        size += pb::CodedOutputStream.ComputeStringSize(4, StorageContainerAuthorizationToken);
      }
      size += UnknownFields.SerializedSize;
      // The cache is never cleared, so the size stays correct only while the message's fields no
      // longer change.
      memoizedSerializedSize = size;
      return size;
    }
  }
  
  /// <summary>
  /// Every ParseFrom overload follows the same pattern: a fresh builder, a merge of the input, then
  /// BuildParsed.
  /// </summary>
  public static StorageContainerChunkList ParseFrom(pb::ByteString data) {
    return ((Builder) CreateBuilder().MergeFrom(data)).BuildParsed();
  }
  public static StorageContainerChunkList ParseFrom(pb::ByteString data, pb::ExtensionRegistry extensionRegistry) {
    return ((Builder) CreateBuilder().MergeFrom(data, extensionRegistry)).BuildParsed();
  }
  public static StorageContainerChunkList ParseFrom(byte[] data) {
    return ((Builder) CreateBuilder().MergeFrom(data)).BuildParsed();
  }
  public static StorageContainerChunkList ParseFrom(byte[] data, pb::ExtensionRegistry extensionRegistry) {
    return ((Builder) CreateBuilder().MergeFrom(data, extensionRegistry)).BuildParsed();
  }
  public static StorageContainerChunkList ParseFrom(global::System.IO.Stream input) {
    return ((Builder) CreateBuilder().MergeFrom(input)).BuildParsed();
  }
  public static StorageContainerChunkList ParseFrom(global::System.IO.Stream input, pb::ExtensionRegistry extensionRegistry) {
    return ((Builder) CreateBuilder().MergeFrom(input, extensionRegistry)).BuildParsed();
  }
  /// <summary>
  /// Delimited parsing first reads a varint length prefix and consumes only that many bytes, so
  /// several messages can follow one another in one stream.
  /// </summary>
  public static StorageContainerChunkList ParseDelimitedFrom(global::System.IO.Stream input) {
    return CreateBuilder().MergeDelimitedFrom(input).BuildParsed();
  }
  public static StorageContainerChunkList ParseDelimitedFrom(global::System.IO.Stream input, pb::ExtensionRegistry extensionRegistry) {
    return CreateBuilder().MergeDelimitedFrom(input, extensionRegistry).BuildParsed();
  }
  public static StorageContainerChunkList ParseFrom(pb::CodedInputStream input) {
    return ((Builder) CreateBuilder().MergeFrom(input)).BuildParsed();
  }
  public static StorageContainerChunkList ParseFrom(pb::CodedInputStream input, pb::ExtensionRegistry extensionRegistry) {
    return ((Builder) CreateBuilder().MergeFrom(input, extensionRegistry)).BuildParsed();
  }
  
  public static Builder CreateBuilder() { return new Builder(); }
  /// <summary>
  /// Copies this message's fields into a new builder through MergeFrom; this instance is left
  /// unchanged.
  /// </summary>
  public override Builder ToBuilder() { return CreateBuilder(this); }
  public override Builder CreateBuilderForType() { return new Builder(); }
  public static Builder CreateBuilder(StorageContainerChunkList prototype) {
    return new Builder().MergeFrom(prototype);
  }

  static StorageContainerChunkList() {
    // The default instance is an empty builder's result, with no fields set and an empty, frozen
    // checksum list.
    defaultInstance = new Builder().BuildPartial();
    // The comparison result is discarded; reading Protocol.Descriptor runs that class's static
    // initialization, so the descriptors used by Descriptor and InternalFieldAccessors exist.
    object.ReferenceEquals(global::Protocol.Descriptor, null);
  }
  
  public bool HasStorageContainerKey {
    get { return hasStorageContainerKey; }
  }
  public pb::ByteString StorageContainerKey {
    get { return storageContainerKey_; }
  }
  
  public bool HasHostInfo {
    get { return hasHostInfo; }
  }
  public HostInfo HostInfo {
    get { return hostInfo_; }
  }
  
  public int ChunkChecksumCount {
    get { return chunkChecksum_.Count; }
  }
  public scg::IList<pb::ByteString> ChunkChecksumList {
    // Wraps the list read-only so callers cannot change a built message; the Builder's
    // ChunkChecksumList instead exposes the live list.
    get { return pbc::Lists.AsReadOnly(chunkChecksum_); }
  }
  public pb::ByteString GetChunkChecksum(int index) {
    return chunkChecksum_[index];
  }
  
  public bool HasStorageContainerAuthorizationToken {
    get { return hasStorageContainerAuthorizationToken; }
  }
  public string StorageContainerAuthorizationToken {
    get { return storageContainerAuthorizationToken_; }
  }
  
  public static StorageContainerChunkList DefaultInstance {
    get { return defaultInstance; }
  }
  
  public override StorageContainerChunkList DefaultInstanceForType {
    get { return DefaultInstance; }
  }
  
  protected override StorageContainerChunkList ThisMessage {
    get { return this; }
  }
  
  public static pbd::MessageDescriptor Descriptor {
    get { return global::Protocol.internal__static_StorageContainerChunkList__Descriptor; }
  }
  
  protected override pb::FieldAccess.FieldAccessorTable<StorageContainerChunkList, StorageContainerChunkList.Builder> InternalFieldAccessors {
    get { return global::Protocol.internal__static_StorageContainerChunkList__FieldAccessorTable; }
  }
  
  public sealed class Builder : pb::GeneratedBuilder<StorageContainerChunkList, Builder> {
    /// <summary>
    /// All setters write into this one instance, and BuildPartial sets it to null, so any setter or
    /// getter called after building hits a null reference until Clear is called.
    /// </summary>
    private StorageContainerChunkList result = new StorageContainerChunkList();
    
    protected override Builder ThisBuilder {
      get { return this; }
    }
    public override Builder Clear() {
      // Replacing the instance also makes a builder usable again after BuildPartial.
      result = new StorageContainerChunkList();
      return this;
    }
    
    public override Builder Clone() {
      // Copies through MergeFrom so the clone gets its own checksum list instead of sharing this
      // builder's list.
      return new Builder().MergeFrom(result);
    }
    
    protected override StorageContainerChunkList MessageBeingBuilt {
      get { return result; }
    }
    
    public override pbd::MessageDescriptor DescriptorForType {
      get { return global::StorageContainerChunkList.Descriptor; }
    }
    
    public override StorageContainerChunkList DefaultInstanceForType {
      get { return global::StorageContainerChunkList.DefaultInstance; }
    }
    
    /// <summary>
    /// Does not check IsInitialized; it freezes the checksum list and hands over ownership, and a
    /// second call throws.
    /// </summary>
    public override StorageContainerChunkList BuildPartial() {
      if (result == null) {
        throw new global::System.InvalidOperationException("build() has already been called on this Builder");
      }
      result.chunkChecksum_.MakeReadOnly();
      StorageContainerChunkList returnMe = result;
      result = null;
      return returnMe;
    }
    
    public override Builder MergeFrom(pb::IMessage other) {
      if (other is StorageContainerChunkList) {
        return MergeFrom((StorageContainerChunkList) other);
      } else {
        base.MergeFrom(other);
        return this;
      }
    }
    
    public override Builder MergeFrom(StorageContainerChunkList other) {
      // Only the exact default instance is skipped; a different but empty message still runs
      // through the merge and changes nothing.
      if (other == global::StorageContainerChunkList.DefaultInstance) return this;
      // Scalar fields set in other overwrite, HostInfo merges recursively and checksums are
      // appended, so merging the same message twice duplicates its checksums.
      if (other.HasStorageContainerKey) {
        StorageContainerKey = other.StorageContainerKey;
      }
      if (other.HasHostInfo) {
        MergeHostInfo(other.HostInfo);
      }
      if (other.chunkChecksum_.Count != 0) {
        base.AddRange(other.chunkChecksum_, result.chunkChecksum_);
      }
      if (other.HasStorageContainerAuthorizationToken) {
        StorageContainerAuthorizationToken = other.StorageContainerAuthorizationToken;
      }
      this.MergeUnknownFields(other.UnknownFields);
      return this;
    }
    
    public override Builder MergeFrom(pb::CodedInputStream input) {
      return MergeFrom(input, pb::ExtensionRegistry.Empty);
    }
    
    public override Builder MergeFrom(pb::CodedInputStream input, pb::ExtensionRegistry extensionRegistry) {
      // Created only when the first unknown tag appears, seeded with the existing unknown fields
      // so earlier ones are kept.
      pb::UnknownFieldSet.Builder unknownFields = null;
      uint tag;
      while (true) {
       // Tag 0 means the input has ended; an end-group tag ends the loop when this message is read
       // as a group inside another.
       tag = input.ReadTag();
       switch(tag) {
          case 0: {
            if (unknownFields != null) {
              this.UnknownFields = unknownFields.Build();
            }
            return this;
          }
          // Any other tag lands here, including a known field number with an unexpected wire type,
          // e.g. 8 (field 1, varint), which is stored as unknown instead of setting the key.
          default: {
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
            break;
          }
          case 10: {
            StorageContainerKey = input.ReadBytes();
            break;
          }
          case 18: {
            global::HostInfo.Builder subBuilder = global::HostInfo.CreateBuilder();
            // A repeated occurrence of field 2 merges into the HostInfo already read instead of
            // replacing it.
            if (HasHostInfo) {
              subBuilder.MergeFrom(HostInfo);
            }
            input.ReadMessage(subBuilder, extensionRegistry);
            // BuildPartial lets an incomplete HostInfo be stored without an initialization check
            // during parsing.
            HostInfo = subBuilder.BuildPartial();
            break;
          }
          case 26: {
            // Each occurrence of field 3 appends one checksum in wire order.
            AddChunkChecksum(input.ReadBytes());
            break;
          }
          case 34: {
            StorageContainerAuthorizationToken = input.ReadString();
            break;
          }
        }
      }
    }
    
    
    public bool HasStorageContainerKey {
      get { return result.HasStorageContainerKey; }
    }
    public pb::ByteString StorageContainerKey {
      get { return result.StorageContainerKey; }
      set { SetStorageContainerKey(value); }
    }
    public Builder SetStorageContainerKey(pb::ByteString value) {
      // Null is rejected; an empty ByteString is accepted and still marks the field present.
      pb::ThrowHelper.ThrowIfNull(value, "value");
      result.hasStorageContainerKey = true;
      result.storageContainerKey_ = value;
      return this;
    }
    public Builder ClearStorageContainerKey() {
      // The key goes back to empty and the flag is cleared, so WriteTo and SerializedSize leave
      // the field out.
      result.hasStorageContainerKey = false;
      result.storageContainerKey_ = pb::ByteString.Empty;
      return this;
    }
    
    public bool HasHostInfo {
      get { return result.HasHostInfo; }
    }
    public HostInfo HostInfo {
      get { return result.HostInfo; }
      set { SetHostInfo(value); }
    }
    public Builder SetHostInfo(HostInfo value) {
      pb::ThrowHelper.ThrowIfNull(value, "value");
      result.hasHostInfo = true;
      result.hostInfo_ = value;
      return this;
    }
    public Builder SetHostInfo(global::HostInfo.Builder builderForValue) {
      pb::ThrowHelper.ThrowIfNull(builderForValue, "builderForValue");
      result.hasHostInfo = true;
      // Stores the message built from the given builder rather than the builder itself.
      result.hostInfo_ = builderForValue.Build();
      return this;
    }
    public Builder MergeHostInfo(HostInfo value) {
      pb::ThrowHelper.ThrowIfNull(value, "value");
      // A field-by-field merge happens only when a non-default HostInfo is already present;
      // otherwise the given instance is stored as is.
      if (result.HasHostInfo &&
          result.hostInfo_ != global::HostInfo.DefaultInstance) {
            result.hostInfo_ = global::HostInfo.CreateBuilder(result.hostInfo_).MergeFrom(value).BuildPartial();
      } else {
        result.hostInfo_ = value;
      }
      result.hasHostInfo = true;
      return this;
    }
    public Builder ClearHostInfo() {
      result.hasHostInfo = false;
      result.hostInfo_ = global::HostInfo.DefaultInstance;
      return this;
    }
    
    public int ChunkChecksumCount {
      get { return result.ChunkChecksumCount; }
    }
    public pbc::IPopsicleList<pb::ByteString> ChunkChecksumList {
      // Changes made through this list go straight into the message being built, without the null
      // checks in AddChunkChecksum.
      get { return result.chunkChecksum_; }
    }
    public pb::ByteString GetChunkChecksum(int index) {
      return result.GetChunkChecksum(index);
    }
    /// <summary>
    /// Replaces an existing entry, so the index must already be within the list.
    /// </summary>
    public Builder SetChunkChecksum(int index, pb::ByteString value) {
      pb::ThrowHelper.ThrowIfNull(value, "value");
      result.chunkChecksum_[index] = value;
      return this;
    }
    public Builder AddChunkChecksum(pb::ByteString value) {
      pb::ThrowHelper.ThrowIfNull(value, "value");
      result.chunkChecksum_.Add(value);
      return this;
    }
    /// <summary>
    /// Appends after any existing checksums and does not clear them first.
    /// </summary>
    public Builder AddRangeChunkChecksum(scg::IEnumerable<pb::ByteString> values) {
      base.AddRange(values, result.chunkChecksum_);
      return this;
    }
    public Builder ClearChunkChecksum() {
      result.chunkChecksum_.Clear();
      return this;
    }
    
    public bool HasStorageContainerAuthorizationToken {
       get { return result.HasStorageContainerAuthorizationToken; }
    }
    public string StorageContainerAuthorizationToken {
      get { return result.StorageContainerAuthorizationToken; }
      set { SetStorageContainerAuthorizationToken(value); }
    }
    public Builder SetStorageContainerAuthorizationToken(string value) {
      pb::ThrowHelper.ThrowIfNull(value, "value");
      result.hasStorageContainerAuthorizationToken = true;
      result.storageContainerAuthorizationToken_ = value;
      return this;
    }
    public Builder ClearStorageContainerAuthorizationToken() {
      // The token goes back to an empty string and the flag is cleared, which makes IsInitialized
      // false until it is set again.
      result.hasStorageContainerAuthorizationToken = false;
      result.storageContainerAuthorizationToken_ = "";
      return this;
    }
  }
}

#endregion
