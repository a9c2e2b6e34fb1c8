using System.IO;

namespace LormeMex.Parsers.iTunesDB
{
    /// <summary>
    /// 按记录类型读出一个 mhod
    /// </summary>
    internal static class MHODFactory
    {
        /// <summary>
        /// 文字记录的类型：媒体的标题、路径、专辑、艺术家、流派、文件类型、均衡器、注释、类别、作曲、分组、描述等 (1-14)，
        /// 播客地址、排序用文字等 (15-31)，专辑项 (200-204) 与艺术家项 (300) 的文字
        /// </summary>
        private static bool IsString(int type)
        {
            return (type >= 1 && type <= 14) || (type >= 18 && type <= 31) || (type >= 200 && type <= 204) || type == 300;
        }

        internal static BaseMHODElement ReadMHOD(IPod iPod, BinaryReader reader)
        {
            char[] identifier = reader.ReadChars(4);
            int headerSize = reader.ReadInt32();
            int sectionSize = reader.ReadInt32();
            int type = reader.ReadInt32();
            BaseMHODElement element;
            if (!IsString(type))
            {
                element = new UnknownMHOD();
            }
            else if (type >= 200)
            {
                element = new UnicodeMHOD();
            }
            else
            {
                element = new NewMHOD();
            }
            element.ReadHeader(identifier, headerSize, sectionSize, type, reader);
            element.Read(iPod, reader);
            return element;
        }
    }
}
