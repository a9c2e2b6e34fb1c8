/*
 * Holds a repeated list of FileChunkList messages as protocol buffer field 1 and converts it to
 * and from the wire format. Built instances do not change: a nested Builder gathers elements by
 * adding, merging or parsing, and BuildPartial hands its message over, freezing the list and
 * detaching the builder. Every ParseFrom and ParseDelimitedFrom overload creates a builder, merges
 * the input into it and builds. SerializedSize caches its result, and WriteTo reads it before
 * writing each element as a length-delimited entry followed by any retained unknown fields.
 */
using pb = global::Google.ProtocolBuffers;
using pbc = global::Google.ProtocolBuffers.Collections;
using pbd = global::Google.ProtocolBuffers.Descriptors;
using scg = global::System.Collections.Generic;
public sealed class FileChunkLists : pb::GeneratedMessage<FileChunkLists, FileChunkLists.Builder> {
  public FileChunkLists() { }
  /// <summary>
  /// Shared empty message used as the default; it is made through a builder, so its empty list is
  /// already read-only.
  /// </summary>
  private static readonly FileChunkLists defaultInstance = new Builder().BuildPartial();
  public static FileChunkLists DefaultInstance {
    get { return defaultInstance; }
  }
  
  public override FileChunkLists DefaultInstanceForType {
    get { return defaultInstance; }
  }
  
  protected override FileChunkLists ThisMessage {
    get { return this; }
  }
  
  public static pbd::MessageDescriptor Descriptor {
    get { return global::Protocol.internal__static_FileChunkLists__Descriptor; }
  }
  
  protected override pb::FieldAccess.FieldAccessorTable<FileChunkLists, FileChunkLists.Builder> InternalFieldAccessors {
    get { return global::Protocol.internal__static_FileChunkLists__FieldAccessorTable; }
  }
  
  /// <summary>
  /// Field 1 is repeated and length-delimited, so on the wire each element carries tag (1 &lt;&lt;
  /// 3) | 2 = 10, the value matched in the builder's parse loop.
  /// </summary>
  public const int FileChunkListFieldNumber = 1;
  /// <summary>
  /// Mutable only while a builder owns the message; BuildPartial calls MakeReadOnly on it, and
  /// after that the list returned by FileChunkListList cannot be changed.
  /// </summary>
  private pbc::PopsicleList<global::FileChunkList> fileChunkList_ = new pbc::PopsicleList<global::FileChunkList>();
  public scg::IList<global::FileChunkList> FileChunkListList {
    get { return fileChunkList_; }
  }
  public int FileChunkListCount {
    get { return fileChunkList_.Count; }
  }
  public global::FileChunkList GetFileChunkList(int index) {
    return fileChunkList_[index];
  }
  
  /// <summary>
  /// An empty list counts as initialized; otherwise one element that lacks its own required fields
  /// makes the whole message uninitialized.
  /// </summary>
  public override bool IsInitialized {
    get {
      foreach (FileChunkList element in FileChunkListList) {
        if (!element.IsInitialized) return false;
      }
      return true;
    }
  }
  
  public override void WriteTo(pb::CodedOutputStream output) {
    // Computing the total first also caches each element's size, which WriteMessage needs for the
    // length prefix it writes before every element.
    int size = SerializedSize;
    foreach (global::FileChunkList element in FileChunkListList) {
      output.WriteMessage(1, element);
    }
    UnknownFields.WriteTo(output);
  }
  
  /// <summary>
  /// -1 marks the size as not yet computed; a real size is never negative, so the marker cannot
  /// clash with one.
  /// </summary>
  private int memoizedSerializedSize = -1;
  public override int SerializedSize {
    get {
      int size = memoizedSerializedSize;
      if (size != -1) return size;
      
      size = 0;
      foreach (global::FileChunkList element in FileChunkListList) {
        // Each element costs a one-byte tag, a length varint and its body, so an element of 5
        // bytes adds 1 + 1 + 5 = 7.
        size += pb::CodedOutputStream.ComputeMessageSize(1, element);
      }
      size += UnknownFields.SerializedSize;
      memoizedSerializedSize = size;
      return size;
    }
  }
  
  public static FileChunkLists ParseFrom(pb::ByteString data) {
    return ((Builder) CreateBuilder().MergeFrom(data)).BuildParsed();
  }
  public static FileChunkLists ParseFrom(byte[] data) {
    return ((Builder) CreateBuilder().MergeFrom(data)).BuildParsed();
  }
  public static FileChunkLists ParseFrom(pb::CodedInputStream input) {
    return ((Builder) CreateBuilder().MergeFrom(input)).BuildParsed();
  }
  public static FileChunkLists ParseFrom(global::System.IO.Stream input) {
    return ((Builder) CreateBuilder().MergeFrom(input)).BuildParsed();
  }
  public static FileChunkLists ParseDelimitedFrom(global::System.IO.Stream input) {
    return ((Builder) CreateBuilder().MergeDelimitedFrom(input)).BuildParsed();
  }
  public static FileChunkLists ParseDelimitedFrom(global::System.IO.Stream input, pb::ExtensionRegistry extensionRegistry) {
    return ((Builder) CreateBuilder().MergeDelimitedFrom(input, extensionRegistry)).BuildParsed();
  }
  public static FileChunkLists ParseFrom(pb::ByteString data, pb::ExtensionRegistry extensionRegistry) {
    return ((Builder) CreateBuilder().MergeFrom(data, extensionRegistry)).BuildParsed();
  }
  public static FileChunkLists ParseFrom(byte[] data, pb::ExtensionRegistry extensionRegistry) {
    return ((Builder) CreateBuilder().MergeFrom(data, extensionRegistry)).BuildParsed();
  }
  public static FileChunkLists ParseFrom(pb::CodedInputStream input, pb::ExtensionRegistry extensionRegistry) {
    return ((Builder) CreateBuilder().MergeFrom(input, extensionRegistry)).BuildParsed();
  }
  public static FileChunkLists ParseFrom(global::System.IO.Stream input, pb::ExtensionRegistry extensionRegistry) {
    return ((Builder) CreateBuilder().MergeFrom(input, extensionRegistry)).BuildParsed();
  }
  public static Builder CreateBuilder() { return new Builder(); }
  public override Builder CreateBuilderForType() { return new Builder(); }
  /// <summary>
  /// Appends the prototype's elements and unknown fields into a new builder; the prototype itself
  /// is not changed.
  /// </summary>
  public static Builder CreateBuilder(FileChunkLists prototype) {
    return new Builder().MergeFrom(prototype);
  }
  
  public override Builder ToBuilder() { return CreateBuilder(this); }

  public sealed class Builder : pb::GeneratedBuilder<FileChunkLists, Builder> {
    /// <summary>
    /// The message under construction; BuildPartial sets it to null, so a builder yields one
    /// message unless Clear gives it a fresh one.
    /// </summary>
    private FileChunkLists result = new FileChunkLists();
    
    protected override Builder ThisBuilder {
      get { return this; }
    }
    
    protected override FileChunkLists MessageBeingBuilt {
      get { return result; }
    }
    
    public override Builder Clear() {
      result = new FileChunkLists();
      return this;
    }
    
    /// <summary>
    /// Merges the current elements into a new builder, so later additions to either builder do not
    /// show in the other.
    /// </summary>
    public override Builder Clone() {
      return new Builder().MergeFrom(result);
    }
    
    public override pbd::MessageDescriptor DescriptorForType {
      get { return global::FileChunkLists.Descriptor; }
    }
    
    public override global::FileChunkLists DefaultInstanceForType {
      get { return global::FileChunkLists.DefaultInstance; }
    }
    
    public override FileChunkLists BuildPartial() {
      if (result == null) {
        throw new global::System.InvalidOperationException("build() has already been called on this Builder");
      }
      // Freezing the list before handing the message out keeps the built message from changing,
      // and nulling result stops this builder from touching it afterwards.
      result.fileChunkList_.MakeReadOnly();
      FileChunkLists returnMe = result;
      result = null;
      return returnMe;
    }
    
    public override Builder MergeFrom(pb::IMessage other) {
      if (other is FileChunkLists) {
        return MergeFrom((FileChunkLists) other);
      } else {
        base.MergeFrom(other);
        return this;
      }
    }
    
    public override Builder MergeFrom(FileChunkLists other) {
      // Merging the shared default adds nothing, so a reference comparison skips it.
      if (other == global::FileChunkLists.DefaultInstance) return this;
      if (other.fileChunkList_.Count != 0) {
        // Repeated fields merge by appending: merging a two-element list into a builder holding
        // one element leaves three, with the existing one first.
        base.AddRange(other.fileChunkList_, result.fileChunkList_);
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
      // ReadTag returns 0 at the end of input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        switch (tag) {
          case 0: {
            if (unknownFields != null) {  
              this.UnknownFields = unknownFields.Build();
            }
            return this;
          }
          case 10: {
            // Each occurrence of tag 10 appends a new element rather than merging into an earlier
            // one.
            global::FileChunkList.Builder subBuilder = global::FileChunkList.CreateBuilder();
            input.ReadMessage(subBuilder, extensionRegistry);
            AddFileChunkList(subBuilder.BuildPartial());
            continue;
          }
        }
        
        // An end-group tag means this message was embedded as a group, so parsing stops here and
        // the enclosing reader handles the tag.
        if (pb::WireFormat.IsEndGroupTag(tag)) {
          if (unknownFields != null) {  
            this.UnknownFields = unknownFields.Build();
          }
          return this;
        }
        // The unknown-field builder is created lazily and seeded from the fields already kept, so
        // earlier unknown fields survive and input without any allocates nothing.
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
    
    
    /// <summary>
    /// Returns the live list of the message being built, so a change made through it changes the
    /// result directly.
    /// </summary>
    public pbc::IPopsicleList<global::FileChunkList> FileChunkListList {
      get { return result.fileChunkList_; }
    }
    public int FileChunkListCount {
      get { return result.FileChunkListCount; }
    }
    public global::FileChunkList GetFileChunkList(int index) {
      return result.GetFileChunkList(index);
    }
    public Builder SetFileChunkList(int index, global::FileChunkList value) {
      pb::ThrowHelper.ThrowIfNull(value, "value");
      result.fileChunkList_[index] = value;
      return this;
    }
    /// <summary>
    /// Build is used rather than BuildPartial, so the nested builder's required-field check runs
    /// before the element is stored.
    /// </summary>
    public Builder SetFileChunkList(int index, global::FileChunkList.Builder builderForValue) {
      pb::ThrowHelper.ThrowIfNull(builderForValue, "builderForValue");
      result.fileChunkList_[index] = builderForValue.Build();
      return this;
    }
    public Builder AddFileChunkList(global::FileChunkList value) {
      pb::ThrowHelper.ThrowIfNull(value, "value");
      result.fileChunkList_.Add(value);
      return this;
    }
    public Builder AddFileChunkList(global::FileChunkList.Builder builderForValue) {
      pb::ThrowHelper.ThrowIfNull(builderForValue, "builderForValue");
      result.fileChunkList_.Add(builderForValue.Build());
      return this;
    }
    public Builder AddRangeFileChunkList(scg::IEnumerable<global::FileChunkList> values) {
      base.AddRange(values, result.fileChunkList_);
      return this;
    }
    public Builder ClearFileChunkList() {
      result.fileChunkList_.Clear();
      return this;
    }
  }
  /// <summary>
  /// Reading Protocol.Descriptor runs Protocol's static initialization first, so the descriptor and
  /// accessor table read by this type exist.
  /// </summary>
  static FileChunkLists() {
    object o = global::Protocol.Descriptor;
  }
}
