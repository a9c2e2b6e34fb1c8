using System.IO;
using System.Linq;
using Data.Model;
using Google.ProtocolBuffers;
using Xunit;

namespace MacIosService.Tests
{
    public class ProtobufMessageTests
    {
        private static ByteString B(params byte[] bytes)
        {
            return ByteString.CopyFrom(bytes);
        }

        [Fact]
        public void ChunkReferencesReadBackEqual()
        {
            FileChecksumChunkReferences msg = FileChecksumChunkReferences.CreateBuilder()
                .SetFileChecksum(B(1, 2, 3))
                .AddChunkReferences(ChunkReference.CreateBuilder().SetPackageIndex(B(0)).SetPackageChecksum(B(9, 9)).SetDataChecksum(B(7)))
                .AddChunkReferences(ChunkReference.CreateBuilder().SetDataChecksum(B(8)))
                .Build();
            byte[] bytes = msg.ToByteArray();

            FileChecksumChunkReferences back = FileChecksumChunkReferences.ParseFrom(bytes);
            Assert.Equal(bytes, back.ToByteArray());
            Assert.Equal(new byte[] { 1, 2, 3 }, back.FileChecksum.ToByteArray());
            Assert.Equal(2, back.ChunkReferencesCount);
            Assert.Equal(new byte[] { 0 }, back.GetChunkReferences(0).PackageIndex.ToByteArray());
            Assert.Equal(new byte[] { 9, 9 }, back.GetChunkReferences(0).PackageChecksum.ToByteArray());
            Assert.Equal(new byte[] { 7 }, back.GetChunkReferences(0).DataChecksum.ToByteArray());
            Assert.False(back.GetChunkReferences(1).HasPackageIndex);
            Assert.Equal(new byte[] { 8 }, back.GetChunkReferences(1).DataChecksum.ToByteArray());
        }

        [Fact]
        public void ChecksumAuthorizationListReadsBackEqual()
        {
            FileChecksumAuthorizationList msg = FileChecksumAuthorizationList.CreateBuilder()
                .AddFileChecksumAuthorizationData(FileChecksumAuthorization.CreateBuilder().SetRebasePath("a/b.txt").SetPackageIndex(B(4)).SetPackageChecksum(B(5, 6)))
                .AddFileChecksumAuthorizationData(FileChecksumAuthorization.CreateBuilder().SetRebasePath(""))
                .Build();

            FileChecksumAuthorizationList back = FileChecksumAuthorizationList.ParseFrom(ByteString.CopyFrom(msg.ToByteArray()));
            Assert.Equal(2, back.FileChecksumAuthorizationDataCount);
            FileChecksumAuthorization first = back.GetFileChecksumAuthorizationData(0);
            Assert.Equal("a/b.txt", first.RebasePath);
            Assert.Equal(new byte[] { 4 }, first.PackageIndex.ToByteArray());
            Assert.Equal(new byte[] { 5, 6 }, first.PackageChecksum.ToByteArray());
            FileChecksumAuthorization second = back.GetFileChecksumAuthorizationData(1);
            Assert.True(second.HasRebasePath);
            Assert.False(second.HasPackageIndex);
        }

        [Fact]
        public void FileChunkListsReadBackEqual()
        {
            FileChunkLists msg = FileChunkLists.CreateBuilder()
                .AddFileChunkList(FileChunkList.CreateBuilder()
                    .SetFileChecksum(B(1))
                    .SetAuthorization("token")
                    .AddChunkInfo(ChunkInfo.CreateBuilder().SetChunkChecksum(B(2)).SetChunkEncryptionKey(B(3, 3)).SetChunkLength(300))
                    .AddChunkInfo(ChunkInfo.CreateBuilder().SetChunkChecksum(B(4)).SetChunkLength(0)))
                .Build();
            byte[] bytes = msg.ToByteArray();

            FileChunkLists back = FileChunkLists.ParseFrom(bytes);
            Assert.Equal(bytes, back.ToByteArray());
            FileChunkList list = back.GetFileChunkList(0);
            Assert.Equal(new byte[] { 1 }, list.FileChecksum.ToByteArray());
            Assert.Equal("token", list.Authorization);
            Assert.Equal(2, list.ChunkInfoCount);
            Assert.Equal(new byte[] { 3, 3 }, list.GetChunkInfo(0).ChunkEncryptionKey.ToByteArray());
            Assert.Equal(300u, list.GetChunkInfo(0).ChunkLength);
            Assert.False(list.GetChunkInfo(1).HasChunkEncryptionKey);
            Assert.True(list.GetChunkInfo(1).HasChunkLength);
            Assert.Equal(new byte[] { 4 }, list.GetChunkInfo(1).ChunkChecksum.ToByteArray());
        }

        [Fact]
        public void StorageHostChunkListsReadBackEqual()
        {
            HostInfo host = HostInfo.CreateBuilder().SetHostname("h.example").SetPort(443).SetMethod("GET").SetUri("/c/1").Build();
            StorageHostChunkLists msg = StorageHostChunkLists.CreateBuilder()
                .AddStorageHostChunkList(StorageHostChunkList.CreateBuilder()
                    .SetHostInfo(host)
                    .AddChunkInfo(ChunkInfo.CreateBuilder().SetChunkChecksum(B(6)).SetChunkLength(70000))
                    .SetStorageContainerKey("key")
                    .SetStorageContainerAuthorizationToken("auth"))
                .AddChunkError(ChunkError.CreateBuilder()
                    .SetChunkChecksum(B(8))
                    .SetErrorResponse(ErrorResponse.CreateBuilder().SetDomain("d").SetErrorCode(404).SetErrorDescription("gone")))
                .Build();
            byte[] bytes = msg.ToByteArray();

            StorageHostChunkLists back = StorageHostChunkLists.ParseFrom(bytes);
            Assert.Equal(bytes, back.ToByteArray());
            StorageHostChunkList list = back.GetStorageHostChunkList(0);
            Assert.Equal("h.example", list.HostInfo.Hostname);
            Assert.Equal(443u, list.HostInfo.Port);
            Assert.Equal("GET", list.HostInfo.Method);
            Assert.Equal("/c/1", list.HostInfo.Uri);
            Assert.Equal(70000u, list.GetChunkInfo(0).ChunkLength);
            Assert.Equal("key", list.StorageContainerKey);
            Assert.Equal("auth", list.StorageContainerAuthorizationToken);
            ChunkError error = back.GetChunkError(0);
            Assert.Equal(new byte[] { 8 }, error.ChunkChecksum.ToByteArray());
            Assert.Equal("d", error.ErrorResponse.Domain);
            Assert.Equal(404u, error.ErrorResponse.ErrorCode);
            Assert.Equal("gone", error.ErrorResponse.ErrorDescription);
        }

        [Fact]
        public void StorageContainerChunkListReadsBackEqualFromAStream()
        {
            StorageContainerChunkList msg = StorageContainerChunkList.CreateBuilder()
                .SetStorageContainerKey(B(1, 1))
                .SetHostInfo(HostInfo.CreateBuilder().SetHostname("h").SetPort(80).SetMethod("PUT").SetUri("/u"))
                .AddChunkChecksum(B(2))
                .AddChunkChecksum(B(2))
                .SetStorageContainerAuthorizationToken("t")
                .Build();

            StorageContainerChunkList back = StorageContainerChunkList.ParseFrom(new MemoryStream(msg.ToByteArray()));
            Assert.Equal(new byte[] { 1, 1 }, back.StorageContainerKey.ToByteArray());
            Assert.Equal("PUT", back.HostInfo.Method);
            Assert.Equal(80u, back.HostInfo.Port);
            Assert.Equal(2, back.ChunkChecksumCount);
            Assert.Equal(new byte[] { 2 }, back.GetChunkChecksum(1).ToByteArray());
            Assert.Equal("t", back.StorageContainerAuthorizationToken);
        }

        [Fact]
        public void FileErrorReadsBackEqual()
        {
            FileError msg = FileError.CreateBuilder()
                .SetFileChecksum(B(0xFF, 0))
                .SetErrorResponse(ErrorResponse.CreateBuilder().SetDomain("CKErrorDomain").SetErrorCode(7))
                .Build();

            FileError back = FileError.ParseFrom(msg.ToByteArray());
            Assert.Equal(new byte[] { 0xFF, 0 }, back.FileChecksum.ToByteArray());
            Assert.Equal("CKErrorDomain", back.ErrorResponse.Domain);
            Assert.Equal(7u, back.ErrorResponse.ErrorCode);
            Assert.False(back.ErrorResponse.HasErrorDescription);
        }

        [Fact]
        public void DeviceInfoAndUdidsReadBackEqual()
        {
            DeviceInfo info = DeviceInfo.CreateBuilder()
                .SetDeviceClass("iPhone").SetProductType("iPhone9,1").SetSerialNumber("F2LXX")
                .SetDeviceColor("Rosé").SetHardwareModel("D10AP").SetMarketingName("iPhone 7")
                .Build();
            DeviceUdids udids = DeviceUdids.CreateBuilder()
                .SetPsid("p1").AddUdids(B(1, 2)).AddUdids(B(3)).SetUsuallyFalse(false)
                .Build();

            DeviceInfo infoBack = DeviceInfo.ParseFrom(info.ToByteArray());
            Assert.Equal("iPhone", infoBack.DeviceClass);
            Assert.Equal("iPhone9,1", infoBack.ProductType);
            Assert.Equal("F2LXX", infoBack.SerialNumber);
            Assert.Equal("Rosé", infoBack.DeviceColor);
            Assert.Equal("D10AP", infoBack.HardwareModel);
            Assert.Equal("iPhone 7", infoBack.MarketingName);
            DeviceUdids udidsBack = DeviceUdids.ParseFrom(udids.ToByteArray());
            Assert.Equal("p1", udidsBack.Psid);
            Assert.Equal(new[] { new byte[] { 1, 2 }, new byte[] { 3 } }, udidsBack.UdidsList.Select(u => u.ToByteArray()));
            Assert.True(udidsBack.HasUsuallyFalse);
            Assert.False(udidsBack.UsuallyFalse);
        }

        private static FileEx MakeFile(string path, long size)
        {
            return FileEx.CreateBuilder()
                .SetFileName(B(0xAB)).SetDomain("HomeDomain").SetPath(path).SetFileSize(size).SetDate(-1)
                .SetInfo(FileInfoEx.CreateBuilder()
                    .SetInodeNumber(12345678901).SetMode(0x81A4).SetUser(501).SetGroup(501)
                    .SetMtime(1).SetAtime(2).SetCtime(3).SetProtectionClass(4)
                    .AddAttributes(FileAttribute.CreateBuilder().SetName("com.apple.x").SetValue(B(1))))
                .Build();
        }

        [Fact]
        public void DelimitedFilesReadBackOneAfterAnother()
        {
            MemoryStream stream = new MemoryStream();
            MakeFile("Library/a.db", 5000000000).WriteDelimitedTo(stream);
            MakeFile("Library/b.db", 0).WriteDelimitedTo(stream);
            stream.Position = 0;

            FileEx first = FileEx.ParseDelimitedFrom(stream);
            FileEx second = FileEx.ParseDelimitedFrom(stream);
            Assert.Equal("Library/a.db", first.Path);
            Assert.Equal(5000000000, first.FileSize);
            Assert.Equal(-1, first.Date);
            Assert.Equal(12345678901, first.Info.InodeNumber);
            Assert.Equal(0x81A4, first.Info.Mode);
            Assert.Equal("com.apple.x", first.Info.GetAttributes(0).Name);
            Assert.Equal(new byte[] { 1 }, first.Info.GetAttributes(0).Value.ToByteArray());
            Assert.Equal("Library/b.db", second.Path);
            Assert.Equal(stream.Length, stream.Position);
        }

        [Fact]
        public void TruncatedInputIsRejected()
        {
            byte[] bytes = FileError.CreateBuilder()
                .SetFileChecksum(B(1))
                .SetErrorResponse(ErrorResponse.CreateBuilder().SetDomain("d").SetErrorCode(1))
                .Build().ToByteArray();
            byte[] cut = bytes.Take(bytes.Length - 1).ToArray();
            Assert.Throws<InvalidProtocolBufferException>(() => FileError.ParseFrom(cut));

            MemoryStream stream = new MemoryStream();
            MakeFile("p", 1).WriteDelimitedTo(stream);
            MemoryStream cutStream = new MemoryStream(stream.ToArray().Take((int)stream.Length - 3).ToArray());
            Assert.Throws<InvalidProtocolBufferException>(() => FileEx.ParseDelimitedFrom(cutStream));
            Assert.Throws<InvalidProtocolBufferException>(() => FileEx.ParseDelimitedFrom(new MemoryStream()));
        }

        [Fact]
        public void MissingRequiredFieldsAreRejected()
        {
            ChunkReference partial = ChunkReference.CreateBuilder().SetPackageIndex(B(1)).BuildPartial();
            byte[] bytes = FileChecksumChunkReferences.CreateBuilder()
                .SetFileChecksum(B(2))
                .AddChunkReferences(partial)
                .BuildPartial().ToByteArray();

            Assert.Throws<InvalidProtocolBufferException>(() => FileChecksumChunkReferences.ParseFrom(bytes));
            Assert.Throws<UninitializedMessageException>(() => DeviceUdids.CreateBuilder().AddUdids(B(1)).Build());
        }

        [Fact]
        public void UnknownFieldsAreKeptAndWrittenBack()
        {
            byte[] known = DeviceUdids.CreateBuilder().SetPsid("p").Build().ToByteArray();
            // Field 7 as a string, field 9 as a varint: fields a newer peer may send.
            byte[] bytes = known.Concat(new byte[] { 58, 2, (byte)'h', (byte)'i', 72, 0x96, 0x01 }).ToArray();

            DeviceUdids back = DeviceUdids.ParseFrom(bytes);
            Assert.Equal("p", back.Psid);
            Assert.Equal(bytes, back.ToByteArray());
            Assert.Equal(bytes, DeviceUdids.CreateBuilder(back).Build().ToByteArray());
        }
    }
}
