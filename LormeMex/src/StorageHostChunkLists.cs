/*
 * Holds a protocol buffer message with two repeated sub-message fields: storage host chunk lists
 * as field 1 and chunk errors as field 2, plus the Builder that assembles it. Every static
 * ParseFrom and ParseDelimitedFrom overload creates a fresh Builder, merges the input into it tag
 * by tag, and finishes with BuildParsed. The Builder edits a private result instance in place and
 * hands that same instance out from BuildPartial, after freezing both lists and dropping its own
 * reference. It therefore yields one message until Clear gives it a new one. WriteTo relies on
 * SerializedSize being computed and cached before any bytes go out.
 */
using System;
using System.Collections.Generic;
using System.IO;

public sealed class StorageHostChunkLists : Google.ProtocolBuffers.GeneratedMessage<StorageHostChunkLists, StorageHostChunkLists.Builder> {
  /// <summary>
  /// Field numbers match the tags decoded in Builder.MergeFrom: field 1 with wire type 2 gives tag
  /// 10, and field 2 gives tag 18.
  /// </summary>
  public const int ChunkErrorFieldNumber = 2;
  /// <summary>
  /// Empty message shared by DefaultInstance and DefaultInstanceForType; Builder.MergeFrom compares
  /// against it by reference to skip work.
  /// </summary>
  private static readonly StorageHostChunkLists defaultInstance;
  public const int StorageHostChunkListFieldNumber = 1;
  static StorageHostChunkLists() {
    // Built through BuildPartial, so the default instance has two empty lists that are already
    // read-only.
    defaultInstance = ((Google.ProtocolBuffers.AbstractBuilder<StorageHostChunkLists, StorageHostChunkLists.Builder>) new StorageHostChunkLists.Builder()).BuildPartial();
    // The value is discarded; reading the property makes sure Protocol's static setup has run,
    // which Descriptor and InternalFieldAccessors depend on.
    _ = Protocol.Descriptor;
  }

  public static StorageHostChunkLists.Builder CreateBuilder() {
    return new StorageHostChunkLists.Builder();
  }

  public static StorageHostChunkLists.Builder CreateBuilder(StorageHostChunkLists prototype) {
    // The new builder starts from its own fresh result and appends the prototype's elements and
    // unknown fields to it, so later edits through the builder leave the prototype's lists
    // untouched.
    return ((Google.ProtocolBuffers.AbstractBuilder<StorageHostChunkLists, StorageHostChunkLists.Builder>) new StorageHostChunkLists.Builder()).MergeFrom(prototype);
  }

  public override StorageHostChunkLists.Builder CreateBuilderForType() {
    return new StorageHostChunkLists.Builder();
  }

  /// <summary>
  /// An index outside 0..ChunkErrorCount-1 fails in the list's indexer; no range check is made
  /// here.
  /// </summary>
  public ChunkError GetChunkError(int index) {
    return this.chunkError_[index];
  }

  public StorageHostChunkList GetStorageHostChunkList(int index) {
    return this.storageHostChunkList_[index];
  }

  /// <summary>
  /// The delimited form reads a length prefix before the message body, so several messages can be
  /// read one after another from the same stream.
  /// </summary>
  public static StorageHostChunkLists ParseDelimitedFrom(Stream input) {
    return ((Google.ProtocolBuffers.AbstractBuilder<StorageHostChunkLists, StorageHostChunkLists.Builder>) StorageHostChunkLists.CreateBuilder()).MergeDelimitedFrom(input).BuildParsed();
  }

  public static StorageHostChunkLists ParseDelimitedFrom(Stream input, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
    return ((Google.ProtocolBuffers.AbstractBuilder<StorageHostChunkLists, StorageHostChunkLists.Builder>) StorageHostChunkLists.CreateBuilder()).MergeDelimitedFrom(input, extensionRegistry).BuildParsed();
  }

  /// <summary>
  /// All ParseFrom overloads follow the same path and differ only in input type; BuildParsed
  /// rejects the result when IsInitialized is false.
  /// </summary>
  public static StorageHostChunkLists ParseFrom(Google.ProtocolBuffers.ByteString data) {
    return ((Google.ProtocolBuffers.AbstractBuilder<StorageHostChunkLists, StorageHostChunkLists.Builder>) StorageHostChunkLists.CreateBuilder()).MergeFrom(data).BuildParsed();
  }

  public static StorageHostChunkLists ParseFrom(byte[] data) {
    return ((Google.ProtocolBuffers.AbstractBuilder<StorageHostChunkLists, StorageHostChunkLists.Builder>) StorageHostChunkLists.CreateBuilder()).MergeFrom(data).BuildParsed();
  }

  public static StorageHostChunkLists ParseFrom(Google.ProtocolBuffers.CodedInputStream input) {
    return ((Google.ProtocolBuffers.AbstractBuilder<StorageHostChunkLists, StorageHostChunkLists.Builder>) StorageHostChunkLists.CreateBuilder()).MergeFrom(input).BuildParsed();
  }

  public static StorageHostChunkLists ParseFrom(Stream input) {
    return ((Google.ProtocolBuffers.AbstractBuilder<StorageHostChunkLists, StorageHostChunkLists.Builder>) StorageHostChunkLists.CreateBuilder()).MergeFrom(input).BuildParsed();
  }

  /// <summary>
  /// The extension registry is passed on to every nested ReadMessage call in Builder.MergeFrom.
  /// </summary>
  public static StorageHostChunkLists ParseFrom(Google.ProtocolBuffers.ByteString data, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
    return ((Google.ProtocolBuffers.AbstractBuilder<StorageHostChunkLists, StorageHostChunkLists.Builder>) StorageHostChunkLists.CreateBuilder()).MergeFrom(data, extensionRegistry).BuildParsed();
  }

  public static StorageHostChunkLists ParseFrom(byte[] data, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
    return ((Google.ProtocolBuffers.AbstractBuilder<StorageHostChunkLists, StorageHostChunkLists.Builder>) StorageHostChunkLists.CreateBuilder()).MergeFrom(data, extensionRegistry).BuildParsed();
  }

  public static StorageHostChunkLists ParseFrom(Google.ProtocolBuffers.CodedInputStream input, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
    return ((Google.ProtocolBuffers.AbstractBuilder<StorageHostChunkLists, StorageHostChunkLists.Builder>) StorageHostChunkLists.CreateBuilder()).MergeFrom(input, extensionRegistry).BuildParsed();
  }

  public static StorageHostChunkLists ParseFrom(Stream input, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
    return ((Google.ProtocolBuffers.AbstractBuilder<StorageHostChunkLists, StorageHostChunkLists.Builder>) StorageHostChunkLists.CreateBuilder()).MergeFrom(input, extensionRegistry).BuildParsed();
  }

  /// <summary>
  /// Returns a new builder preloaded with this message's contents; this message itself is not
  /// modified by edits to that builder.
  /// </summary>
  public override StorageHostChunkLists.Builder ToBuilder() {
    return StorageHostChunkLists.CreateBuilder(this);
  }

  public override void WriteTo(Google.ProtocolBuffers.CodedOutputStream output) {
    // Reading SerializedSize first caches the size of this message and, through
    // ComputeMessageSize, of each element before the length-prefixed nested writes begin.
    _ = this.SerializedSize;
    // All field 1 elements are written, in list order, before any field 2 element, so the output
    // is ordered by field number, with unknown fields last.
    using (IEnumerator<StorageHostChunkList> enumerator = this.StorageHostChunkListList.GetEnumerator())
      while (enumerator.MoveNext())
      {
        StorageHostChunkList current = enumerator.Current;
        output.WriteMessage(1, (Google.ProtocolBuffers.IMessage) current);
      }
    using (IEnumerator<ChunkError> enumerator = this.ChunkErrorList.GetEnumerator())
      while (enumerator.MoveNext())
      {
        ChunkError current = enumerator.Current;
        output.WriteMessage(2, (Google.ProtocolBuffers.IMessage) current);
      }
    // Unknown fields collected during parsing are written back out, so a read and write round trip
    // keeps them.
    this.UnknownFields.WriteTo(output);
  }

  public int ChunkErrorCount {
    get {
      return this.chunkError_.Count;
    }
  }

  /// <summary>
  /// Returns the backing list itself; on a built message it has been made read-only by
  /// BuildPartial.
  /// </summary>
  public IList<ChunkError> ChunkErrorList {
    get {
      return this.chunkError_;
    }
  }

  public static StorageHostChunkLists DefaultInstance {
    get {
      return StorageHostChunkLists.defaultInstance;
    }
  }

  public override StorageHostChunkLists DefaultInstanceForType {
    get {
      return StorageHostChunkLists.defaultInstance;
    }
  }

  public static Google.ProtocolBuffers.Descriptors.MessageDescriptor Descriptor {
    get {
      return Protocol.internal__static_StorageHostChunkLists__Descriptor;
    }
  }

  protected override Google.ProtocolBuffers.FieldAccess.FieldAccessorTable<StorageHostChunkLists, StorageHostChunkLists.Builder> InternalFieldAccessors {
    get {
      return Protocol.internal__static_StorageHostChunkLists__FieldAccessorTable;
    }
  }

  /// <summary>
  /// With no fields of its own to check, the result depends only on the elements: both lists empty
  /// gives true, and the first element of either list reporting false gives false.
  /// </summary>
  public override bool IsInitialized {
    get {
      using (IEnumerator<StorageHostChunkList> enumerator = this.StorageHostChunkListList.GetEnumerator())
        while (enumerator.MoveNext())
        {
          StorageHostChunkList current = enumerator.Current;
          if (!current.IsInitialized)
            return false;
        }
      using (IEnumerator<ChunkError> enumerator = this.ChunkErrorList.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          ChunkError current = enumerator.Current;
          if (!current.IsInitialized)
            return false;
        }
      }
      return true;
    }
  }

  public override int SerializedSize {
    get {
      // -1 means not yet computed; once built, the lists are frozen, so the cached value stays
      // valid. Example: one chunk list element of 5 bytes adds 1 tag byte, 1 length byte and 5
      // bytes, giving 7.
      int serializedSize = this.memoizedSerializedSize;
      if (serializedSize == -1)
      {
        serializedSize = 0;
        using (IEnumerator<StorageHostChunkList> enumerator = this.StorageHostChunkListList.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            StorageHostChunkList current = enumerator.Current;
            serializedSize += Google.ProtocolBuffers.CodedOutputStream.ComputeMessageSize(1, (Google.ProtocolBuffers.IMessage) current);
          }
        }
        using (IEnumerator<ChunkError> enumerator = this.ChunkErrorList.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            ChunkError current = enumerator.Current;
            serializedSize += Google.ProtocolBuffers.CodedOutputStream.ComputeMessageSize(2, (Google.ProtocolBuffers.IMessage) current);
          }
        }
        // Unknown fields count toward the size because WriteTo emits them too.
        serializedSize += this.UnknownFields.SerializedSize;
        this.memoizedSerializedSize = serializedSize;
      }
      return serializedSize;
    }
  }

  public int StorageHostChunkListCount {
    get {
      return this.storageHostChunkList_.Count;
    }
  }

  public IList<StorageHostChunkList> StorageHostChunkListList {
    get {
      return this.storageHostChunkList_;
    }
  }

  protected override StorageHostChunkLists ThisMessage {
    get {
      return this;
    }
  }

  /// <summary>
  /// PopsicleList stays editable until MakeReadOnly is called in BuildPartial.
  /// </summary>
  private Google.ProtocolBuffers.Collections.PopsicleList<ChunkError> chunkError_ = new Google.ProtocolBuffers.Collections.PopsicleList<ChunkError>();
  /// <summary>
  /// Sentinel value meaning the serialized size has not been cached yet.
  /// </summary>
  private int memoizedSerializedSize = -1;
  private Google.ProtocolBuffers.Collections.PopsicleList<StorageHostChunkList> storageHostChunkList_ = new Google.ProtocolBuffers.Collections.PopsicleList<StorageHostChunkList>();

  /// <summary>
  /// Every mutator edits the result message directly and returns this builder, so calls can be
  /// chained.
  /// </summary>
  public sealed class Builder : Google.ProtocolBuffers.GeneratedBuilder<StorageHostChunkLists, StorageHostChunkLists.Builder> {
    public StorageHostChunkLists.Builder AddChunkError(ChunkError value) {
      // A null element is rejected before it can reach the list.
      Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object) value, "value");
      this.result.chunkError_.Add(value);
      return this;
    }

    public StorageHostChunkLists.Builder AddChunkError(ChunkError.Builder builderForValue) {
      Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object) builderForValue, "builderForValue");
      // Stores the message built from builderForValue, not the builder, and uses Build rather than
      // BuildPartial, so the element goes through the builder's initialization check.
      result.chunkError_.Add(((Google.ProtocolBuffers.AbstractBuilder<ChunkError, ChunkError.Builder>) builderForValue).Build());
      return this;
    }

    public StorageHostChunkLists.Builder AddRangeChunkError(IEnumerable<ChunkError> values) {
      // Appends each value after the existing elements in enumeration order; nothing already in
      // the list is replaced.
      base.AddRange<ChunkError>(values, (IList<ChunkError>) this.result.chunkError_);
      return this;
    }

    public StorageHostChunkLists.Builder AddRangeStorageHostChunkList(IEnumerable<StorageHostChunkList> values) {
      base.AddRange<StorageHostChunkList>(values, (IList<StorageHostChunkList>) this.result.storageHostChunkList_);
      return this;
    }

    public StorageHostChunkLists.Builder AddStorageHostChunkList(StorageHostChunkList value) {
      Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object) value, "value");
      this.result.storageHostChunkList_.Add(value);
      return this;
    }

    public StorageHostChunkLists.Builder AddStorageHostChunkList(StorageHostChunkList.Builder builderForValue) {
      Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object) builderForValue, "builderForValue");
      result.storageHostChunkList_.Add(((Google.ProtocolBuffers.AbstractBuilder<StorageHostChunkList, StorageHostChunkList.Builder>) builderForValue).Build());
      return this;
    }

    public override StorageHostChunkLists BuildPartial() {
      // A null result means BuildPartial has already handed the message out; only Clear makes the
      // builder usable again.
      if (this.result == null)
        throw new InvalidOperationException("build() has already been called on this Builder");
      // Freezing before the handoff keeps the returned message from being altered through list
      // references this builder gave out earlier, such as ChunkErrorList.
      this.result.storageHostChunkList_.MakeReadOnly();
      this.result.chunkError_.MakeReadOnly();
      StorageHostChunkLists result = this.result;
      // Dropping the reference makes this builder give up the message instead of keeping a path to
      // edit it.
      this.result = (StorageHostChunkLists) null;
      return result;
    }

    public override StorageHostChunkLists.Builder Clear() {
      // Replacing result with a fresh empty message both empties the builder and revives it after
      // BuildPartial.
      this.result = new StorageHostChunkLists();
      return this;
    }

    public StorageHostChunkLists.Builder ClearChunkError() {
      this.result.chunkError_.Clear();
      return this;
    }

    public StorageHostChunkLists.Builder ClearStorageHostChunkList() {
      this.result.storageHostChunkList_.Clear();
      return this;
    }

    public override StorageHostChunkLists.Builder Clone() {
      // The clone gets its own result, filled by appending the current result's elements and
      // unknown fields.
      return ((Google.ProtocolBuffers.AbstractBuilder<StorageHostChunkLists, StorageHostChunkLists.Builder>) new StorageHostChunkLists.Builder()).MergeFrom(this.result);
    }

    public ChunkError GetChunkError(int index) {
      return this.result.GetChunkError(index);
    }

    public StorageHostChunkList GetStorageHostChunkList(int index) {
      return this.result.GetStorageHostChunkList(index);
    }

    public override StorageHostChunkLists.Builder MergeFrom(Google.ProtocolBuffers.CodedInputStream input) {
      return this.MergeFrom(input, Google.ProtocolBuffers.ExtensionRegistry.Empty);
    }

    public override StorageHostChunkLists.Builder MergeFrom(Google.ProtocolBuffers.IMessage other) {
      // Messages of this exact type take the typed overload below; any other message goes to the
      // base class's merge.
      if (other is StorageHostChunkLists)
        return this.MergeFrom((StorageHostChunkLists) other);
      base.MergeFrom(other);
      return this;
    }

    public override StorageHostChunkLists.Builder MergeFrom(StorageHostChunkLists other) {
      // Merging the default instance is skipped by reference. Otherwise elements are appended, not
      // replaced: a builder holding 2 chunk errors merged with a message holding 3 ends up with 5.
      if (other != StorageHostChunkLists.DefaultInstance)
      {
        if (other.storageHostChunkList_.Count != 0)
          base.AddRange<StorageHostChunkList>((IEnumerable<StorageHostChunkList>) other.storageHostChunkList_, (IList<StorageHostChunkList>) this.result.storageHostChunkList_);
        if (other.chunkError_.Count != 0)
          base.AddRange<ChunkError>((IEnumerable<ChunkError>) other.chunkError_, (IList<ChunkError>) this.result.chunkError_);
        this.MergeUnknownFields(other.UnknownFields);
      }
      return this;
    }

    /// <summary>
    /// Reads tags until 0, meaning the end of input, or an end-group tag, which ends the message
    /// when it is nested as a group.
    /// </summary>
    public override StorageHostChunkLists.Builder MergeFrom(Google.ProtocolBuffers.CodedInputStream input, Google.ProtocolBuffers.ExtensionRegistry extensionRegistry) {
      Google.ProtocolBuffers.UnknownFieldSet.Builder builder = (Google.ProtocolBuffers.UnknownFieldSet.Builder) null;
      while (true)
      {
        uint num = input.ReadTag();
        if (num == 0U || Google.ProtocolBuffers.WireFormat.IsEndGroupTag(num))
          break;
        switch (num)
        {
          // Tag 10 is field 1 shifted left by 3, combined with wire type 2 for a length-delimited
          // message.
          case 10:
            StorageHostChunkList.Builder builder2 = StorageHostChunkList.CreateBuilder();
            input.ReadMessage((Google.ProtocolBuffers.IBuilder) builder2, extensionRegistry);
            // Elements are finished with BuildPartial, so an element missing required fields does
            // not stop the parse; the outer IsInitialized check in BuildParsed catches it later.
            this.AddStorageHostChunkList(((Google.ProtocolBuffers.AbstractBuilder<StorageHostChunkList, StorageHostChunkList.Builder>) builder2).BuildPartial());
            break;
          // Tag 18 is field 2 shifted left by 3, combined with wire type 2.
          case 18:
            ChunkError.Builder builder1 = ChunkError.CreateBuilder();
            input.ReadMessage((Google.ProtocolBuffers.IBuilder) builder1, extensionRegistry);
            this.AddChunkError(((Google.ProtocolBuffers.AbstractBuilder<ChunkError, ChunkError.Builder>) builder1).BuildPartial());
            break;
          // Any other tag, including field 1 or 2 arriving with a different wire type, is kept as
          // an unknown field rather than dropped.
          default:
            // Created lazily and seeded with the current unknown fields, so earlier ones survive,
            // and UnknownFields is only replaced when at least one unknown tag appears.
            if (builder == null)
              builder = Google.ProtocolBuffers.UnknownFieldSet.CreateBuilder(this.UnknownFields);
            this.ParseUnknownField(input, builder, extensionRegistry, num);
            break;
        }
      }
      if (builder != null)
        this.UnknownFields = builder.Build();
      return this;
    }

    public StorageHostChunkLists.Builder SetChunkError(int index, ChunkError value) {
      Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object) value, "value");
      // Replaces an existing element and never grows the list; index must be within
      // 0..ChunkErrorCount-1.
      this.result.chunkError_[index] = value;
      return this;
    }

    public StorageHostChunkLists.Builder SetChunkError(int index, ChunkError.Builder builderForValue) {
      Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object) builderForValue, "builderForValue");
      result.chunkError_[index] = ((Google.ProtocolBuffers.AbstractBuilder<ChunkError, ChunkError.Builder>) builderForValue).Build();
      return this;
    }

    public StorageHostChunkLists.Builder SetStorageHostChunkList(int index, StorageHostChunkList value) {
      Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object) value, "value");
      this.result.storageHostChunkList_[index] = value;
      return this;
    }

    public StorageHostChunkLists.Builder SetStorageHostChunkList(int index, StorageHostChunkList.Builder builderForValue) {
      Google.ProtocolBuffers.ThrowHelper.ThrowIfNull((object) builderForValue, "builderForValue");
      result.storageHostChunkList_[index] = ((Google.ProtocolBuffers.AbstractBuilder<StorageHostChunkList, StorageHostChunkList.Builder>) builderForValue).Build();
      return this;
    }

    public int ChunkErrorCount {
      get {
        return this.result.ChunkErrorCount;
      }
    }

    /// <summary>
    /// Returns the live list, so edits through it change the message under construction directly.
    /// </summary>
    public Google.ProtocolBuffers.Collections.IPopsicleList<ChunkError> ChunkErrorList {
      get {
        return this.result.chunkError_;
      }
    }

    public override StorageHostChunkLists DefaultInstanceForType {
      get {
        return StorageHostChunkLists.DefaultInstance;
      }
    }

    public override Google.ProtocolBuffers.Descriptors.MessageDescriptor DescriptorForType {
      get {
        return StorageHostChunkLists.Descriptor;
      }
    }

    /// <summary>
    /// Gives the base class access to the message under construction for its shared operations.
    /// </summary>
    protected override StorageHostChunkLists MessageBeingBuilt {
      get {
        return this.result;
      }
    }

    public int StorageHostChunkListCount {
      get {
        return this.result.StorageHostChunkListCount;
      }
    }

    public Google.ProtocolBuffers.Collections.IPopsicleList<StorageHostChunkList> StorageHostChunkListList {
      get {
        return this.result.storageHostChunkList_;
      }
    }

    protected override StorageHostChunkLists.Builder ThisBuilder {
      get {
        return this;
      }
    }

    /// <summary>
    /// The message being assembled; set to null by BuildPartial and recreated by Clear.
    /// </summary>
    private StorageHostChunkLists result = new StorageHostChunkLists();
  }
}
