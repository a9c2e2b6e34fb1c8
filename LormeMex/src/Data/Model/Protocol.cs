using pb = global::Google.ProtocolBuffers;
using pbd = global::Google.ProtocolBuffers.Descriptors;
namespace Data.Model
{
    /// <summary>
    /// Holder of the descriptors of the Data.Model messages (FileEx, FileInfoEx, FileAttribute) and the
    /// accessor tables that tie each type to its descriptor.
    /// </summary>
    public static partial class Protocol {
        internal static pbd::MessageDescriptor internal__static_FileEx__Descriptor;
        internal static pb::FieldAccess.FieldAccessorTable<global::Data.Model.FileEx, global::Data.Model.FileEx.Builder> internal__static_FileEx__FieldAccessorTable;
        internal static pbd::MessageDescriptor internal__static_FileInfoEx__Descriptor;
        internal static pb::FieldAccess.FieldAccessorTable<global::Data.Model.FileInfoEx, global::Data.Model.FileInfoEx.Builder> internal__static_FileInfoEx__FieldAccessorTable;
        internal static pbd::MessageDescriptor internal__static_FileAttribute__Descriptor;
        internal static pb::FieldAccess.FieldAccessorTable<global::Data.Model.FileAttribute, global::Data.Model.FileAttribute.Builder> internal__static_FileAttribute__FieldAccessorTable;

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
                "FileEx",
                "FileInfoEx",
                "FileAttribute");
            internal__static_FileEx__Descriptor = Descriptor.MessageTypes[0];
            internal__static_FileEx__FieldAccessorTable = new pb::FieldAccess.FieldAccessorTable<global::Data.Model.FileEx, global::Data.Model.FileEx.Builder>(internal__static_FileEx__Descriptor);
            internal__static_FileInfoEx__Descriptor = Descriptor.MessageTypes[1];
            internal__static_FileInfoEx__FieldAccessorTable = new pb::FieldAccess.FieldAccessorTable<global::Data.Model.FileInfoEx, global::Data.Model.FileInfoEx.Builder>(internal__static_FileInfoEx__Descriptor);
            internal__static_FileAttribute__Descriptor = Descriptor.MessageTypes[2];
            internal__static_FileAttribute__FieldAccessorTable = new pb::FieldAccess.FieldAccessorTable<global::Data.Model.FileAttribute, global::Data.Model.FileAttribute.Builder>(internal__static_FileAttribute__Descriptor);
        }
    }
}
