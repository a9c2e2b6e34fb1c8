using pb = global::Google.ProtocolBuffers;
using pbd = global::Google.ProtocolBuffers.Descriptors;
/// <summary>
/// Holder of the descriptors of the global-namespace messages (chunk references and lists, checksum
/// authorizations, storage hosts, errors, device info and UDIDs), one per message type, and the
/// accessor tables that tie each type to its descriptor.
/// </summary>
public static partial class Protocol {
    internal static pbd::MessageDescriptor internal__static_ChunkReference__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::ChunkReference, global::ChunkReference.Builder> internal__static_ChunkReference__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_FileChecksumAuthorization__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::FileChecksumAuthorization, global::FileChecksumAuthorization.Builder> internal__static_FileChecksumAuthorization__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_FileChecksumAuthorizationList__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::FileChecksumAuthorizationList, global::FileChecksumAuthorizationList.Builder> internal__static_FileChecksumAuthorizationList__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_FileChecksumChunkReferences__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::FileChecksumChunkReferences, global::FileChecksumChunkReferences.Builder> internal__static_FileChecksumChunkReferences__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_ChunkInfo__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::ChunkInfo, global::ChunkInfo.Builder> internal__static_ChunkInfo__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_FileChunkList__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::FileChunkList, global::FileChunkList.Builder> internal__static_FileChunkList__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_FileChunkLists__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::FileChunkLists, global::FileChunkLists.Builder> internal__static_FileChunkLists__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_HostInfo__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::HostInfo, global::HostInfo.Builder> internal__static_HostInfo__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_StorageContainerChunkList__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::StorageContainerChunkList, global::StorageContainerChunkList.Builder> internal__static_StorageContainerChunkList__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_StorageHostChunkList__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::StorageHostChunkList, global::StorageHostChunkList.Builder> internal__static_StorageHostChunkList__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_ErrorResponse__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::ErrorResponse, global::ErrorResponse.Builder> internal__static_ErrorResponse__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_FileError__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::FileError, global::FileError.Builder> internal__static_FileError__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_ChunkError__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::ChunkError, global::ChunkError.Builder> internal__static_ChunkError__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_StorageHostChunkLists__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::StorageHostChunkLists, global::StorageHostChunkLists.Builder> internal__static_StorageHostChunkLists__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_DeviceInfo__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::DeviceInfo, global::DeviceInfo.Builder> internal__static_DeviceInfo__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_DeviceUdids__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::DeviceUdids, global::DeviceUdids.Builder> internal__static_DeviceUdids__FieldAccessorTable;

    private static pbd::FileDescriptor descriptor;
    public static pbd::FileDescriptor Descriptor {
        get { return descriptor; }
    }

    /// <summary>
    /// Fills every descriptor and accessor table before any message type reads them; the messages'
    /// static constructors touch Descriptor to make this run first.
    /// </summary>
    static Protocol() {
        descriptor = new pbd::FileDescriptor(
            "ChunkReference",
            "FileChecksumAuthorization",
            "FileChecksumAuthorizationList",
            "FileChecksumChunkReferences",
            "ChunkInfo",
            "FileChunkList",
            "FileChunkLists",
            "HostInfo",
            "StorageContainerChunkList",
            "StorageHostChunkList",
            "ErrorResponse",
            "FileError",
            "ChunkError",
            "StorageHostChunkLists",
            "DeviceInfo",
            "DeviceUdids");
        internal__static_ChunkReference__Descriptor = Descriptor.MessageTypes[0];
        internal__static_ChunkReference__FieldAccessorTable = new pb::FieldAccess.FieldAccessorTable<global::ChunkReference, global::ChunkReference.Builder>(internal__static_ChunkReference__Descriptor);
        internal__static_FileChecksumAuthorization__Descriptor = Descriptor.MessageTypes[1];
        internal__static_FileChecksumAuthorization__FieldAccessorTable = new pb::FieldAccess.FieldAccessorTable<global::FileChecksumAuthorization, global::FileChecksumAuthorization.Builder>(internal__static_FileChecksumAuthorization__Descriptor);
        internal__static_FileChecksumAuthorizationList__Descriptor = Descriptor.MessageTypes[2];
        internal__static_FileChecksumAuthorizationList__FieldAccessorTable = new pb::FieldAccess.FieldAccessorTable<global::FileChecksumAuthorizationList, global::FileChecksumAuthorizationList.Builder>(internal__static_FileChecksumAuthorizationList__Descriptor);
        internal__static_FileChecksumChunkReferences__Descriptor = Descriptor.MessageTypes[3];
        internal__static_FileChecksumChunkReferences__FieldAccessorTable = new pb::FieldAccess.FieldAccessorTable<global::FileChecksumChunkReferences, global::FileChecksumChunkReferences.Builder>(internal__static_FileChecksumChunkReferences__Descriptor);
        internal__static_ChunkInfo__Descriptor = Descriptor.MessageTypes[4];
        internal__static_ChunkInfo__FieldAccessorTable = new pb::FieldAccess.FieldAccessorTable<global::ChunkInfo, global::ChunkInfo.Builder>(internal__static_ChunkInfo__Descriptor);
        internal__static_FileChunkList__Descriptor = Descriptor.MessageTypes[5];
        internal__static_FileChunkList__FieldAccessorTable = new pb::FieldAccess.FieldAccessorTable<global::FileChunkList, global::FileChunkList.Builder>(internal__static_FileChunkList__Descriptor);
        internal__static_FileChunkLists__Descriptor = Descriptor.MessageTypes[6];
        internal__static_FileChunkLists__FieldAccessorTable = new pb::FieldAccess.FieldAccessorTable<global::FileChunkLists, global::FileChunkLists.Builder>(internal__static_FileChunkLists__Descriptor);
        internal__static_HostInfo__Descriptor = Descriptor.MessageTypes[7];
        internal__static_HostInfo__FieldAccessorTable = new pb::FieldAccess.FieldAccessorTable<global::HostInfo, global::HostInfo.Builder>(internal__static_HostInfo__Descriptor);
        internal__static_StorageContainerChunkList__Descriptor = Descriptor.MessageTypes[8];
        internal__static_StorageContainerChunkList__FieldAccessorTable = new pb::FieldAccess.FieldAccessorTable<global::StorageContainerChunkList, global::StorageContainerChunkList.Builder>(internal__static_StorageContainerChunkList__Descriptor);
        internal__static_StorageHostChunkList__Descriptor = Descriptor.MessageTypes[9];
        internal__static_StorageHostChunkList__FieldAccessorTable = new pb::FieldAccess.FieldAccessorTable<global::StorageHostChunkList, global::StorageHostChunkList.Builder>(internal__static_StorageHostChunkList__Descriptor);
        internal__static_ErrorResponse__Descriptor = Descriptor.MessageTypes[10];
        internal__static_ErrorResponse__FieldAccessorTable = new pb::FieldAccess.FieldAccessorTable<global::ErrorResponse, global::ErrorResponse.Builder>(internal__static_ErrorResponse__Descriptor);
        internal__static_FileError__Descriptor = Descriptor.MessageTypes[11];
        internal__static_FileError__FieldAccessorTable = new pb::FieldAccess.FieldAccessorTable<global::FileError, global::FileError.Builder>(internal__static_FileError__Descriptor);
        internal__static_ChunkError__Descriptor = Descriptor.MessageTypes[12];
        internal__static_ChunkError__FieldAccessorTable = new pb::FieldAccess.FieldAccessorTable<global::ChunkError, global::ChunkError.Builder>(internal__static_ChunkError__Descriptor);
        internal__static_StorageHostChunkLists__Descriptor = Descriptor.MessageTypes[13];
        internal__static_StorageHostChunkLists__FieldAccessorTable = new pb::FieldAccess.FieldAccessorTable<global::StorageHostChunkLists, global::StorageHostChunkLists.Builder>(internal__static_StorageHostChunkLists__Descriptor);
        internal__static_DeviceInfo__Descriptor = Descriptor.MessageTypes[14];
        internal__static_DeviceInfo__FieldAccessorTable = new pb::FieldAccess.FieldAccessorTable<global::DeviceInfo, global::DeviceInfo.Builder>(internal__static_DeviceInfo__Descriptor);
        internal__static_DeviceUdids__Descriptor = Descriptor.MessageTypes[15];
        internal__static_DeviceUdids__FieldAccessorTable = new pb::FieldAccess.FieldAccessorTable<global::DeviceUdids, global::DeviceUdids.Builder>(internal__static_DeviceUdids__Descriptor);
    }
}
