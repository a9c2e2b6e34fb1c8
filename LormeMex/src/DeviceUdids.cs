/*
 * Defines an immutable protocol-buffer message with a required string (field 1), a repeated
 * byte-string list (field 2) and an optional boolean (field 3), together with its Builder. Parsing
 * and merging go through the Builder, which fills its private result instance, freezes the list
 * and then hands the instance over. WriteTo and SerializedSize both skip unset scalars and emit
 * one entry per list element, so the size they compute matches what is written. The list is the
 * only field that accumulates; the scalar fields are replaced when set again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Google.ProtocolBuffers;
using Google.ProtocolBuffers.Descriptors;
using pb = global::Google.ProtocolBuffers;
using pbd = global::Google.ProtocolBuffers.Descriptors;
using pbc = global::Google.ProtocolBuffers.Collections;
using scg = global::System.Collections.Generic;

public sealed class DeviceUdids : pb::GeneratedMessage<DeviceUdids, DeviceUdids.Builder> {
  public DeviceUdids() { }
  private static readonly DeviceUdids defaultInstance;
  private int memoizedSerializedSize = -1;

  /// <summary>
  /// The empty default instance is built with BuildPartial because it lacks the required Psid.
  /// </summary>
  static DeviceUdids() {
    defaultInstance = new DeviceUdids.Builder().BuildPartial();
    // Evaluated only to run Protocol's static initialisation; the result is discarded.
    object.ReferenceEquals(Protocol.Descriptor, null);
  }

  public static Builder CreateBuilder() {
    return new DeviceUdids.Builder();
  }

  public static Builder CreateBuilder(DeviceUdids prototype) {
    return new Builder().MergeFrom(prototype);
  }

  public override Builder CreateBuilderForType() {
    return new DeviceUdids.Builder();
  }

  public static DeviceUdids ParseDelimitedFrom(global::System.IO.Stream input) {
    return CreateBuilder().MergeDelimitedFrom(input).BuildParsed();
  }
  public static DeviceUdids ParseDelimitedFrom(global::System.IO.Stream input, pb::ExtensionRegistry extensionRegistry) {
    return CreateBuilder().MergeDelimitedFrom(input, extensionRegistry).BuildParsed();
  }
  
#region Parsing

  public static DeviceUdids ParseFrom(pb::ByteString data) {
    return DeviceUdids.CreateBuilder().MergeFrom(data).BuildParsed();
  }
  public static DeviceUdids ParseFrom(byte[] data) {
    return DeviceUdids.CreateBuilder().MergeFrom(data).BuildParsed();
  }
  public static DeviceUdids ParseFrom(pb::CodedInputStream input) {
    return DeviceUdids.CreateBuilder().MergeFrom(input).BuildParsed();
  }
  public static DeviceUdids ParseFrom(global::System.IO.Stream input) {
    return DeviceUdids.CreateBuilder().MergeFrom(input).BuildParsed();
  }

  public static DeviceUdids ParseFrom(pb::ByteString data, pb::ExtensionRegistry extensionRegistry) {
    return DeviceUdids.CreateBuilder().MergeFrom(data, extensionRegistry).BuildParsed();
  }
  public static DeviceUdids ParseFrom(byte[] data, pb::ExtensionRegistry extensionRegistry) {
    return DeviceUdids.CreateBuilder().MergeFrom(data, extensionRegistry).BuildParsed();
  }
  public static DeviceUdids ParseFrom(pb::CodedInputStream input, pb::ExtensionRegistry extensionRegistry) {
    return DeviceUdids.CreateBuilder().MergeFrom(input, extensionRegistry).BuildParsed();
  }
  public static DeviceUdids ParseFrom(global::System.IO.Stream input, pb::ExtensionRegistry extensionRegistry) {
    return CreateBuilder().MergeFrom(input, extensionRegistry).BuildParsed();
  }
#endregion

  public override Builder ToBuilder() { return CreateBuilder(this); }
  
  /// <summary>
  /// Writes fields in ascending field-number order: Psid, then every Udids element, then
  /// UsuallyFalse.
  /// </summary>
  public override void WriteTo(pb::CodedOutputStream output) {
    int size = SerializedSize;
    if (HasPsid) {
      output.WriteString(1, Psid);
    }
    // Each element is written as its own field-2 entry, in list order; an empty list writes
    // nothing.
    if (udids_.Count > 0) {
      foreach (pb::ByteString element in udids_) {
        output.WriteBytes(2, element);
      }
    }
    // Only written if the flag is set, so an explicitly set false is kept on the wire while an
    // unset value is left out.
    if (HasUsuallyFalse) {
      output.WriteBool(3, UsuallyFalse);
    }
    UnknownFields.WriteTo(output);
  }

  public static DeviceUdids DefaultInstance {
    get { return defaultInstance; }
  }

  public override DeviceUdids DefaultInstanceForType {
    get { return defaultInstance; }
  }

  protected override DeviceUdids ThisMessage {
    get { return this; }
  }

  public static pbd::MessageDescriptor Descriptor {
    get { return Protocol.internal__static_DeviceUdids__Descriptor; }
  }

  public const int PsidFieldNumber = 1;
  private bool hasPsid;
  private string psid_ = "";
  public string Psid {
    get { return psid_; }
  }

  public const int UdidsFieldNumber = 2;
  /// <summary>
  /// Stays mutable in the Builder until BuildPartial calls MakeReadOnly on it.
  /// </summary>
  private pbc::PopsicleList<pb::ByteString> udids_ = new pbc::PopsicleList<pb::ByteString>();
  public int UdidsCount {
    get { return udids_.Count; }
  }
  public scg::IList<pb::ByteString> UdidsList {
    // Callers get a read-only view, so the list cannot be changed through a built message.
    get { return pbc::Lists.AsReadOnly(udids_); }
  }
  /// <summary>
  /// Throws if the index is outside 0 to UdidsCount - 1.
  /// </summary>
  public pb::ByteString GetUdids(int index) {
    return udids_[index];
  }

  public const int UsuallyFalseFieldNumber = 3;
  private bool hasUsuallyFalse;
  /// <summary>
  /// Reads as false when unset; HasUsuallyFalse tells unset apart from an explicit false.
  /// </summary>
  private bool usuallyFalse_;
  public bool UsuallyFalse {
    get { return usuallyFalse_; }
  }
  
  public bool HasPsid {
    get { return hasPsid; }
  }
  public bool HasUsuallyFalse {
    get { return hasUsuallyFalse; }
  }

  /// <summary>
  /// Only Psid is required; an empty Udids list and an unset UsuallyFalse still count as
  /// initialised.
  /// </summary>
  public override bool IsInitialized {
    get {
      if (!hasPsid) return false;
      return true;
    }
  }

  protected override pb::FieldAccess.FieldAccessorTable<DeviceUdids, DeviceUdids.Builder> InternalFieldAccessors {
    get { return Protocol.internal__static_DeviceUdids__FieldAccessorTable; }
  }

  /// <summary>
  /// Cached in memoizedSerializedSize after the first call, using -1 to mean not yet computed.
  /// </summary>
  public override int SerializedSize {
    get {
      int size = memoizedSerializedSize;
      if (size != -1) return size;

      size = 0;
      if (HasPsid) {
        size += pb::CodedOutputStream.ComputeStringSize(1, Psid);
      }
      {
        // The bytes of each element plus its varint length prefix, with the tags added separately.
        int dataSize = 0;
        foreach (pb::ByteString element in UdidsList) {
          dataSize += pb::CodedOutputStream.ComputeBytesSizeNoTag(element);
        }
        size += dataSize;
        // Tag 18 fits in one byte, so each element adds exactly one tag byte; for example,
        // elements of 20 and 16 bytes give (1 + 20) + (1 + 16) + 2 = 40.
        size += 1 * udids_.Count;
      }
      if (HasUsuallyFalse) {
        // One tag byte plus one value byte, so 2 bytes whenever the flag is set.
        size += pb::CodedOutputStream.ComputeBoolSize(3, UsuallyFalse);
      }
      size += UnknownFields.SerializedSize;
      memoizedSerializedSize = size;
      return size;
    }
  }
  
  public sealed class Builder : pb::GeneratedBuilder<DeviceUdids, Builder> {
    private DeviceUdids result = new DeviceUdids();

    protected override Builder ThisBuilder {
      get { return this; }
    }
    
    public override DeviceUdids BuildPartial() {
      if (result == null) {
        throw new global::System.InvalidOperationException("build() has already been called on this Builder");
      }
      // Freezes the list so that the returned message cannot be changed through the Builder's
      // UdidsList.
      result.udids_.MakeReadOnly();
      DeviceUdids returnMe = result;
      result = null;
      return returnMe;
    }

    public override Builder Clear() {
      result = new DeviceUdids();
      return this;
    }

    public override Builder Clone() {
      return new Builder().MergeFrom(result);
    }

    public override pbd::MessageDescriptor DescriptorForType {
      get { return DeviceUdids.Descriptor; }
    }

    public override DeviceUdids DefaultInstanceForType {
      get { return DeviceUdids.DefaultInstance; }
    }

    protected override DeviceUdids MessageBeingBuilt {
      get { return result; }
    }
    
    public override Builder MergeFrom(pb::IMessage other) {
      if (other is DeviceUdids) {
        return MergeFrom((DeviceUdids) other);
      } else {
        base.MergeFrom(other);
        return this;
      }
    }

    public override Builder MergeFrom(DeviceUdids other) {
      // The default instance has no fields set, so merging it is skipped.
      if ((object) other == (object) DeviceUdids.DefaultInstance) return this;
      if (other.HasPsid) {
        Psid = other.Psid;
      }
      // Elements from other are appended after the existing ones rather than replacing them.
      if (other.udids_.Count != 0) {
        base.AddRange(other.udids_, result.udids_);
      }
      if (other.HasUsuallyFalse) {
        UsuallyFalse = other.UsuallyFalse;
      }
      this.MergeUnknownFields(other.UnknownFields);
      return this;
    }

    public override Builder MergeFrom(pb::CodedInputStream input) {
      return MergeFrom(input, pb::ExtensionRegistry.Empty);
    }

    /// <summary>
    /// A repeated field-1 or field-3 tag overwrites the earlier value, while every field-2 tag
    /// appends a new element.
    /// </summary>
    public override Builder MergeFrom(pb::CodedInputStream input, pb::ExtensionRegistry extensionRegistry) {
      pb::UnknownFieldSet.Builder unknownFields = null;
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch (tag) {
          case 10: {
            Psid = input.ReadString();
            continue;
          }
          case 18: {
            // Tag 18 is field 2 with wire type 2 (length-delimited); each occurrence adds one
            // element in the order read.
            AddUdids(input.ReadBytes());
            continue;
          }
          // Tag 24 is field 3 with wire type 0 (varint), so (3 << 3) | 0 = 24.
          case 24: {
            UsuallyFalse = input.ReadBool();
            continue;
          }
        }
        
        // Stops at an end-group tag so that an enclosing group message can go on reading.
        if (pb::WireFormat.IsEndGroupTag(tag)) {
          if (unknownFields != null) {
            this.UnknownFields = unknownFields.Build();
          }
          return this;
        }

        // Created lazily and seeded from the existing unknown fields, so earlier ones are not
        // lost.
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

    public bool HasPsid {
      get { return result.HasPsid; }
    }
    public string Psid {
      get { return result.Psid; }
      set { SetPsid(value); }
    }
    public Builder SetPsid(string value) {
      pb::ThrowHelper.ThrowIfNull(value, "value");
      result.hasPsid = true;
      result.psid_ = value;
      return this;
    }
    public Builder ClearPsid() {
      result.hasPsid = false;
      result.psid_ = "";
      return this;
    }
    
    /// <summary>
    /// Returns the live list of the instance under construction, not a copy; changes made through
    /// it end up in the built message.
    /// </summary>
    public pbc::IPopsicleList<pb::ByteString> UdidsList {
      get { return result.udids_; }
    }
    public int UdidsCount {
      get { return result.UdidsCount; }
    }
    public pb::ByteString GetUdids(int index) {
      return result.GetUdids(index);
    }
    /// <summary>
    /// Replaces an existing element; the index must name one that is already present, and null is
    /// rejected.
    /// </summary>
    public Builder SetUdids(int index, pb::ByteString value) {
      pb::ThrowHelper.ThrowIfNull(value, "value");
      result.udids_[index] = value;
      return this;
    }
    /// <summary>
    /// Rejects null, so the list never holds a null element.
    /// </summary>
    public Builder AddUdids(pb::ByteString value) {
      pb::ThrowHelper.ThrowIfNull(value, "value");
      result.udids_.Add(value);
      return this;
    }
    /// <summary>
    /// Appends through the base helper into the same list that AddUdids uses.
    /// </summary>
    public Builder AddRangeUdids(scg::IEnumerable<pb::ByteString> values) {
      base.AddRange(values, result.udids_);
      return this;
    }
    /// <summary>
    /// Empties the list; the other fields keep their values.
    /// </summary>
    public Builder ClearUdids() {
      result.udids_.Clear();
      return this;
    }
    
    public bool HasUsuallyFalse {
      get { return result.HasUsuallyFalse; }
    }
    public bool UsuallyFalse {
      get { return result.UsuallyFalse; }
      set { SetUsuallyFalse(value); }
    }
    /// <summary>
    /// Sets the presence flag as well, so a value of false is still written out.
    /// </summary>
    public Builder SetUsuallyFalse(bool value) {
      result.hasUsuallyFalse = true;
      result.usuallyFalse_ = value;
      return this;
    }
    /// <summary>
    /// Clears the flag so the field is left out of WriteTo and SerializedSize.
    /// </summary>
    public Builder ClearUsuallyFalse() {
      result.hasUsuallyFalse = false;
      result.usuallyFalse_ = false;
      return this;
    }
  }
}
