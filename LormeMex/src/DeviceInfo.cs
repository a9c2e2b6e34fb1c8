/*
 * Defines an immutable protocol-buffer message of six required string fields (numbered 1 to 6)
 * plus any unknown fields, together with its mutable Builder. Each ParseFrom overload creates a
 * Builder, merges the input into it and calls BuildParsed. Each merge reads tagged values from the
 * wire into the Builder's private result instance; anything unrecognised goes into an
 * UnknownFieldSet. BuildPartial then hands that instance over and detaches it from the Builder.
 * WriteTo and SerializedSize walk the same fields in field-number order, so the written bytes and
 * the cached size stay consistent.
 */
using System;
using System.IO;
using Google.ProtocolBuffers;
using Google.ProtocolBuffers.Descriptors;
using pb = global::Google.ProtocolBuffers;
using pbd = global::Google.ProtocolBuffers.Descriptors;
using pbc = global::Google.ProtocolBuffers.Collections;

public sealed class DeviceInfo : pb::GeneratedMessage<DeviceInfo, DeviceInfo.Builder> {
  public DeviceInfo() { }
  /// <summary>
  /// Shared empty message that has no field set; MergeFrom recognises it by reference and skips it.
  /// </summary>
  private static readonly DeviceInfo defaultInstance;
  /// <summary>
  /// A value of -1 means the size has not been computed yet; any other value is the cached byte
  /// count.
  /// </summary>
  private int memoizedSerializedSize = -1;

  /// <summary>
  /// Uses BuildPartial rather than Build because an empty message fails IsInitialized, which
  /// requires all six fields.
  /// </summary>
  static DeviceInfo() {
    defaultInstance = new DeviceInfo.Builder().BuildPartial();
    // Reads Protocol.Descriptor only so that Protocol's static initialisation runs before
    // Descriptor and InternalFieldAccessors are used; the comparison result is thrown away.
    object.ReferenceEquals(Protocol.Descriptor, null);
  }

  public static Builder CreateBuilder() {
    return new DeviceInfo.Builder();
  }

  /// <summary>
  /// Copies only the fields the prototype has set, and its unknown fields, into a fresh Builder.
  /// </summary>
  public static Builder CreateBuilder(DeviceInfo prototype) {
    return new Builder().MergeFrom(prototype);
  }

  public override Builder CreateBuilderForType() {
    return new DeviceInfo.Builder();
  }

  /// <summary>
  /// Reads a length-prefixed message, so several messages can follow one another in the same
  /// stream.
  /// </summary>
  public static DeviceInfo ParseDelimitedFrom(global::System.IO.Stream input) {
    return CreateBuilder().MergeDelimitedFrom(input).BuildParsed();
  }
  public static DeviceInfo ParseDelimitedFrom(global::System.IO.Stream input, pb::ExtensionRegistry extensionRegistry) {
    return CreateBuilder().MergeDelimitedFrom(input, extensionRegistry).BuildParsed();
  }
  
#region Parsing

  /// <summary>
  /// Every overload ends in BuildParsed, which rejects a message that is missing any of the six
  /// required fields.
  /// </summary>
  public static DeviceInfo ParseFrom(pb::ByteString data) {
    return DeviceInfo.CreateBuilder().MergeFrom(data).BuildParsed();
  }
  public static DeviceInfo ParseFrom(byte[] data) {
    return DeviceInfo.CreateBuilder().MergeFrom(data).BuildParsed();
  }
  public static DeviceInfo ParseFrom(pb::CodedInputStream input) {
    return DeviceInfo.CreateBuilder().MergeFrom(input).BuildParsed();
  }
  public static DeviceInfo ParseFrom(global::System.IO.Stream input) {
    return DeviceInfo.CreateBuilder().MergeFrom(input).BuildParsed();
  }

  public static DeviceInfo ParseFrom(pb::ByteString data, pb::ExtensionRegistry extensionRegistry) {
    return DeviceInfo.CreateBuilder().MergeFrom(data, extensionRegistry).BuildParsed();
  }
  public static DeviceInfo ParseFrom(byte[] data, pb::ExtensionRegistry extensionRegistry) {
    return DeviceInfo.CreateBuilder().MergeFrom(data, extensionRegistry).BuildParsed();
  }
  public static DeviceInfo ParseFrom(pb::CodedInputStream input, pb::ExtensionRegistry extensionRegistry) {
    return DeviceInfo.CreateBuilder().MergeFrom(input, extensionRegistry).BuildParsed();
  }
  public static DeviceInfo ParseFrom(global::System.IO.Stream input, pb::ExtensionRegistry extensionRegistry) {
    return CreateBuilder().MergeFrom(input, extensionRegistry).BuildParsed();
  }
#endregion

  /// <summary>
  /// Returns an independent Builder, so changing it leaves this message untouched.
  /// </summary>
  public override Builder ToBuilder() { return CreateBuilder(this); }
  
  /// <summary>
  /// Fields are written in ascending field-number order (1 to 6), not in the order the properties
  /// are declared, and unset fields are skipped entirely.
  /// </summary>
  public override void WriteTo(pb::CodedOutputStream output) {
    // Reading SerializedSize fills the cached size before any bytes are written.
    int size = SerializedSize;
    if (HasDeviceClass) {
      output.WriteString(1, DeviceClass);
    }
    if (HasProductType) {
      output.WriteString(2, ProductType);
    }
    if (HasSerialNumber) {
      output.WriteString(3, SerialNumber);
    }
    if (HasDeviceColor) {
      output.WriteString(4, DeviceColor);
    }
    if (HasHardwareModel) {
      output.WriteString(5, HardwareModel);
    }
    if (HasMarketingName) {
      output.WriteString(6, MarketingName);
    }
    // Unknown fields read during parsing are written back after the known ones, so they survive a
    // parse and write round trip.
    UnknownFields.WriteTo(output);
  }

  public static DeviceInfo DefaultInstance {
    get { return defaultInstance; }
  }

  public override DeviceInfo DefaultInstanceForType {
    get { return defaultInstance; }
  }

  protected override DeviceInfo ThisMessage {
    get { return this; }
  }

  public static pbd::MessageDescriptor Descriptor {
    get { return Protocol.internal__static_DeviceInfo__Descriptor; }
  }

  /// <summary>
  /// The wire number for each field; the parse tags are built from these numbers as (number
  /// &lt;&lt; 3) | 2.
  /// </summary>
  public const int DeviceClassFieldNumber = 1;
  private bool hasDeviceClass;
  /// <summary>
  /// An unset field reads as an empty string; use HasDeviceClass to tell an unset field from one
  /// explicitly set to "".
  /// </summary>
  private string deviceClass_ = "";
  public string DeviceClass {
    get { return deviceClass_; }
  }

  public const int ProductTypeFieldNumber = 2;
  private bool hasProductType;
  private string productType_ = "";
  public string ProductType {
    get { return productType_; }
  }

  public const int HardwareModelFieldNumber = 5;
  private bool hasHardwareModel;
  private string hardwareModel_ = "";
  public string HardwareModel {
    get { return hardwareModel_; }
  }

  public const int MarketingNameFieldNumber = 6;
  private bool hasMarketingName;
  private string marketingName_ = "";
  public string MarketingName {
    get { return marketingName_; }
  }

  public const int SerialNumberFieldNumber = 3;
  private bool hasSerialNumber;
  private string serialNumber_ = "";
  public string SerialNumber {
    get { return serialNumber_; }
  }

  public const int DeviceColorFieldNumber = 4;
  private bool hasDeviceColor;
  private string deviceColor_ = "";
  public string DeviceColor {
    get { return deviceColor_; }
  }

  public bool HasDeviceClass {
    get { return hasDeviceClass; }
  }
  public bool HasDeviceColor {
    get { return hasDeviceColor; }
  }
  public bool HasHardwareModel {
    get { return hasHardwareModel; }
  }
  public bool HasMarketingName {
    get { return hasMarketingName; }
  }
  public bool HasProductType {
    get { return hasProductType; }
  }
  public bool HasSerialNumber {
    get { return hasSerialNumber; }
  }

  /// <summary>
  /// All six fields are required, so a message missing any one of them is not initialised and
  /// BuildParsed will not accept it.
  /// </summary>
  public override bool IsInitialized {
    get {
      if (!hasDeviceClass) return false;
      if (!hasProductType) return false;
      if (!hasSerialNumber) return false;
      if (!hasDeviceColor) return false;
      if (!hasHardwareModel) return false;
      if (!hasMarketingName) return false;
      return true;
    }
  }

  protected override pb::FieldAccess.FieldAccessorTable<DeviceInfo, DeviceInfo.Builder> InternalFieldAccessors {
    get { return Protocol.internal__static_DeviceInfo__FieldAccessorTable; }
  }

  /// <summary>
  /// Computed once, then served from memoizedSerializedSize; this only stays correct because a
  /// built message is not changed afterwards.
  /// </summary>
  public override int SerializedSize {
    get {
      int size = memoizedSerializedSize;
      if (size != -1) return size;

      size = 0;
      if (HasDeviceClass) {
        // Each string costs one tag byte, a varint length and the UTF-8 bytes; for example "abc"
        // in field 1 costs 1 + 1 + 3 = 5 bytes.
        size += pb::CodedOutputStream.ComputeStringSize(1, DeviceClass);
      }
      if (HasProductType) {
        size += pb::CodedOutputStream.ComputeStringSize(2, ProductType);
      }
      if (HasSerialNumber) {
        size += pb::CodedOutputStream.ComputeStringSize(3, SerialNumber);
      }
      if (HasDeviceColor) {
        size += pb::CodedOutputStream.ComputeStringSize(4, DeviceColor);
      }
      if (HasHardwareModel) {
        size += pb::CodedOutputStream.ComputeStringSize(5, HardwareModel);
      }
      if (HasMarketingName) {
        size += pb::CodedOutputStream.ComputeStringSize(6, MarketingName);
      }
      size += UnknownFields.SerializedSize;
      memoizedSerializedSize = size;
      return size;
    }
  }
  
  /// <summary>
  /// Mutable builder that writes directly into the private fields of one DeviceInfo instance until
  /// it is built.
  /// </summary>
  public sealed class Builder : pb::GeneratedBuilder<DeviceInfo, Builder> {
    /// <summary>
    /// The message under construction; it becomes null once BuildPartial has handed it out.
    /// </summary>
    private DeviceInfo result = new DeviceInfo();

    protected override Builder ThisBuilder {
      get { return this; }
    }
    
    /// <summary>
    /// Does not check IsInitialized, so it can return a message with required fields unset.
    /// </summary>
    public override DeviceInfo BuildPartial() {
      if (result == null) {
        throw new global::System.InvalidOperationException("build() has already been called on this Builder");
      }
      DeviceInfo returnMe = result;
      // Detaches the instance so later setter calls cannot change the message that was returned;
      // any further build throws until Clear is called.
      result = null;
      return returnMe;
    }

    /// <summary>
    /// Replaces the instance with a new empty one, which also makes the Builder usable again after
    /// a build.
    /// </summary>
    public override Builder Clear() {
      result = new DeviceInfo();
      return this;
    }

    /// <summary>
    /// Copies the current state into a new Builder by merging, so the two builders do not share an
    /// instance.
    /// </summary>
    public override Builder Clone() {
      return new Builder().MergeFrom(result);
    }

    public override pbd::MessageDescriptor DescriptorForType {
      get { return DeviceInfo.Descriptor; }
    }

    public override DeviceInfo DefaultInstanceForType {
      get { return DeviceInfo.DefaultInstance; }
    }

    protected override DeviceInfo MessageBeingBuilt {
      get { return result; }
    }
    
    /// <summary>
    /// Takes the typed fast path for DeviceInfo; any other message type is merged by the base
    /// class.
    /// </summary>
    public override Builder MergeFrom(pb::IMessage other) {
      if (other is DeviceInfo) {
        return MergeFrom((DeviceInfo) other);
      } else {
        base.MergeFrom(other);
        return this;
      }
    }

    /// <summary>
    /// Fields set in other overwrite the ones here; fields unset in other leave the current values
    /// alone.
    /// </summary>
    public override Builder MergeFrom(DeviceInfo other) {
      // The default instance has nothing set, so merging it would change nothing.
      if ((object) other == (object) DeviceInfo.DefaultInstance) return this;
      if (other.HasDeviceClass) {
        DeviceClass = other.DeviceClass;
      }
      if (other.HasProductType) {
        ProductType = other.ProductType;
      }
      if (other.HasSerialNumber) {
        SerialNumber = other.SerialNumber;
      }
      if (other.HasDeviceColor) {
        DeviceColor = other.DeviceColor;
      }
      if (other.HasHardwareModel) {
        HardwareModel = other.HardwareModel;
      }
      if (other.HasMarketingName) {
        MarketingName = other.MarketingName;
      }
      // Unknown fields are combined with any already held rather than replacing them.
      this.MergeUnknownFields(other.UnknownFields);
      return this;
    }

    public override Builder MergeFrom(pb::CodedInputStream input) {
      return MergeFrom(input, pb::ExtensionRegistry.Empty);
    }

    /// <summary>
    /// Reads tag and value pairs until the end of input; when a known tag repeats, the last value
    /// read wins.
    /// </summary>
    public override Builder MergeFrom(pb::CodedInputStream input, pb::ExtensionRegistry extensionRegistry) {
      pb::UnknownFieldSet.Builder unknownFields = null;
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        switch (tag) {
          // The tags 10, 18, 26, 34, 42 and 50 are field numbers 1 to 6 with wire type 2
          // (length-delimited); for example 3 << 3 | 2 = 26 is SerialNumber.
          case 10: {
            DeviceClass = input.ReadString();
            continue;
          }
          case 18: {
            ProductType = input.ReadString();
            continue;
          }
          case 26: {
            SerialNumber = input.ReadString();
            continue;
          }
          case 34: {
            DeviceColor = input.ReadString();
            continue;
          }
          case 42: {
            HardwareModel = input.ReadString();
            continue;
          }
          case 50: {
            MarketingName = input.ReadString();
            continue;
          }
        }
        
        // An end-group tag means this message was embedded as a group, so reading stops here and
        // the caller carries on with the input that follows.
        if (pb::WireFormat.IsEndGroupTag(tag)) {
          if (unknownFields != null) {
            this.UnknownFields = unknownFields.Build();
          }
          return this;
        }

        // The unknown-field builder is created only when the first unrecognised tag appears, and
        // it is seeded with the existing unknown fields so they are kept.
        if (unknownFields == null) {
          unknownFields = pb::UnknownFieldSet.CreateBuilder(this.UnknownFields);
        }
        // The value for an unrecognised tag is consumed and recorded, so parsing continues past
        // fields this code does not know.
        ParseUnknownField(input, unknownFields, extensionRegistry, tag);
      }
      
      // Saves collected unknown fields; if none were found, the existing set is left as is.
      if (unknownFields != null) {
        this.UnknownFields = unknownFields.Build();
      }
      return this;
    }

    public bool HasDeviceClass {
      get { return result.HasDeviceClass; }
    }
    public string DeviceClass {
      get { return result.DeviceClass; }
      set { SetDeviceClass(value); }
    }
    /// <summary>
    /// Rejects null and marks the field present, even for an empty string.
    /// </summary>
    public Builder SetDeviceClass(string value) {
      pb::ThrowHelper.ThrowIfNull(value, "value");
      result.hasDeviceClass = true;
      result.deviceClass_ = value;
      return this;
    }
    /// <summary>
    /// Returns the field to its unset state, with the flag cleared and the value reset to "".
    /// </summary>
    public Builder ClearDeviceClass() {
      result.hasDeviceClass = false;
      result.deviceClass_ = "";
      return this;
    }
    
    public bool HasProductType {
      get { return result.HasProductType; }
    }
    public string ProductType {
      get { return result.ProductType; }
      set { SetProductType(value); }
    }
    public Builder SetProductType(string value) {
      pb::ThrowHelper.ThrowIfNull(value, "value");
      result.hasProductType = true;
      result.productType_ = value;
      return this;
    }
    public Builder ClearProductType() {
      result.hasProductType = false;
      result.productType_ = "";
      return this;
    }
    
    public bool HasHardwareModel {
      get { return result.HasHardwareModel; }
    }
    public string HardwareModel {
      get { return result.HardwareModel; }
      set { SetHardwareModel(value); }
    }
    public Builder SetHardwareModel(string value) {
      pb::ThrowHelper.ThrowIfNull(value, "value");
      result.hasHardwareModel = true;
      result.hardwareModel_ = value;
      return this;
    }
    public Builder ClearHardwareModel() {
      result.hasHardwareModel = false;
      result.hardwareModel_ = "";
      return this;
    }
    
    public bool HasMarketingName {
      get { return result.HasMarketingName; }
    }
    public string MarketingName {
      get { return result.MarketingName; }
      set { SetMarketingName(value); }
    }
    public Builder SetMarketingName(string value) {
      pb::ThrowHelper.ThrowIfNull(value, "value");
      result.hasMarketingName = true;
      result.marketingName_ = value;
      return this;
    }
    public Builder ClearMarketingName() {
      result.hasMarketingName = false;
      result.marketingName_ = "";
      return this;
    }
    
    public bool HasSerialNumber {
      get { return result.HasSerialNumber; }
    }
    public string SerialNumber {
      get { return result.SerialNumber; }
      set { SetSerialNumber(value); }
    }
    public Builder SetSerialNumber(string value) {
      pb::ThrowHelper.ThrowIfNull(value, "value");
      result.hasSerialNumber = true;
      result.serialNumber_ = value;
      return this;
    }
    public Builder ClearSerialNumber() {
      result.hasSerialNumber = false;
      result.serialNumber_ = "";
      return this;
    }
    
    public bool HasDeviceColor {
      get { return result.HasDeviceColor; }
    }
    public string DeviceColor {
      get { return result.DeviceColor; }
      set { SetDeviceColor(value); }
    }
    /// <summary>
    /// An empty value still counts as set: SetDeviceColor("") makes HasDeviceColor true, and the
    /// field is written as 2 bytes (tag 34 and length 0).
    /// </summary>
    public Builder SetDeviceColor(string value) {
      pb::ThrowHelper.ThrowIfNull(value, "value");
      result.hasDeviceColor = true;
      result.deviceColor_ = value;
      return this;
    }
    public Builder ClearDeviceColor() {
      result.hasDeviceColor = false;
      result.deviceColor_ = "";
      return this;
    }
  }
}
