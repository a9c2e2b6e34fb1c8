using System.Collections.Generic;

namespace LormeMex.Parsers.Information.Interface
{
    /// <summary>
    /// 设备上的联系人与分组（同步服务）
    /// </summary>
    public interface IServiceContact
    {
        IPod devicePod { get; set; }

        /// <summary>
        /// true：联系人已与 iCloud 同步
        /// </summary>
        bool CheckIsIcloudOpen();

        /// <summary>
        /// 读取联系人，同时读取分组到 GroupList；同步服务打不开时为 null
        /// </summary>
        List<ContactEntity> QueryContacts();

        List<GroupInfo> GroupList { get; }

        List<GroupInfo> InsertGroup(List<GroupInfo> groups);

        bool UpdateGroup(List<GroupInfo> groups);

        bool DeleteGroup(List<GroupInfo> groups);

        object getContactObject();

        List<ContactEntity> InsertContacts(List<ContactEntity> contacts);

        bool ModifyContacts(List<ContactEntity> contacts);

        bool DeleteContacts(List<ContactEntity> contacts);
    }
}
