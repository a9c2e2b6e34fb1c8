using System;
using System.Collections.Generic;
using System.Text;
using BriviTec.Plist;
using Xunit;

namespace MacIosService.Tests
{
    public class PListReadWriteTests
    {
        private const string AgentPlist = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<!DOCTYPE plist PUBLIC ""-//Apple//DTD PLIST 1.0//EN"" ""http://www.apple.com/DTDs/PropertyList-1.0.dtd"">
<plist version=""1.0""><dict>
<key>Command</key><string>GetUFilelist</string>
<key>PathList</key><array><string>/a</string><integer>7</integer></array>
<key>Size</key><integer>9876543210</integer>
<key>Ratio</key><real>1.5</real>
<key>isEncrypt</key><true/>
<key>When</key><date>2020-01-02T03:04:05Z</date>
<key>Blob</key><data>AQID</data>
</dict></plist>";

        [Fact]
        public void ReadsTheAgentsPlistIntoDictionariesAndLists()
        {
            var dic = (Dictionary<string, object>)PListReadWrite.readPlist(Encoding.UTF8.GetBytes(AgentPlist));
            Assert.Equal("GetUFilelist", dic["Command"]);
            Assert.Equal(new List<object> { "/a", 7L }, (List<object>)dic["PathList"]);
            Assert.Equal(9876543210L, dic["Size"]);
            Assert.Equal(1.5, dic["Ratio"]);
            Assert.Equal(true, dic["isEncrypt"]);
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), ((DateTime)dic["When"]).ToUniversalTime());
            Assert.Equal(new byte[] { 1, 2, 3 }, dic["Blob"]);
        }

        [Fact]
        public void WritesXmlAndBinaryThatReadBackTheSame()
        {
            var source = new Dictionary<string, object>
            {
                { "Command", "ok" },
                { "List", new List<object> { 1, "two", false } },
                { "Inner", new Dictionary<object, object> { { "n", 2.25 } } },
            };
            foreach (object back in new[] {
                PListReadWrite.readPlist(Encoding.UTF8.GetBytes(PListReadWrite.writeXml(source))),
                PListReadWrite.readPlist(PListReadWrite.writeBinary(source)) })
            {
                var dic = (Dictionary<string, object>)back;
                Assert.Equal("ok", dic["Command"]);
                Assert.Equal(new List<object> { 1L, "two", false }, (List<object>)dic["List"]);
                Assert.Equal(2.25, ((Dictionary<string, object>)dic["Inner"])["n"]);
            }
        }

        [Fact]
        public void EmptyOrMissingInputGivesNull()
        {
            Assert.Null(PListReadWrite.readPlist(new byte[0]));
            Assert.Null(PListReadWrite.readPlist("/nonexistent/file.plist"));
        }
    }
}
