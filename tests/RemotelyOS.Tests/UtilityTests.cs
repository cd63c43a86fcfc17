using System.ComponentModel;
using System.IO;
using System.Linq;
using MessagePack;
using MessagePack.Resolvers;
using RemotelyOS.Basic.Utils;
using RemotelyOS.Shared;
using RemotelyOS7.Core;
using RemotelyOS7.Core.Utils;
using Xunit;

namespace RemotelyOS.Tests
{
    public enum Described
    {
        [Description("described text")]
        WithText,
        Plain,
    }

    public class Holder
    {
        public object Value { get; set; }
    }

    public class UtilityTests
    {
        [Fact]
        public void CompressThenDecompressGivesTheDataBack()
        {
            var data = Enumerable.Range(0, 10_000).Select(i => (byte)(i % 13)).ToArray();

            Assert.Equal(data, CompressTool.Decompress(CompressTool.Compress(data)));
            // Five bytes that Compress did not produce decompress to null rather than throwing.
            Assert.Null(CompressTool.Decompress(new byte[] { 1, 2, 3, 4, 5 }));
        }

        [Fact]
        public void DeserializeBuildsNoTypeThatTheDataNames()
        {
            // The typeless resolver writes the runtime type of Value into the data. Deserialize
            // must refuse it with MessagePackSerializationException.
            var named = MessagePackSerializer.Serialize(new Holder { Value = new Pair { A = 1 } }, TypelessContractlessStandardResolver.Options);

            Assert.Throws<MessagePackSerializationException>(() => named.Deserialize<Holder>());
        }

        [Fact]
        public void ContainsChineseFindsOnlyChineseCharacters()
        {
            Assert.True(ChineseHelper.ContainsChinese("abc 订阅 def"));
            Assert.False(ChineseHelper.ContainsChinese("plain latin"));
            // An empty string has no Chinese characters.
            Assert.False(ChineseHelper.ContainsChinese(""));
        }

        [Fact]
        public void EnumHelperReadsDescriptionOrFallsBackToName()
        {
            Assert.Equal("described text", Described.WithText.GetDescription());
            // Without a Description attribute, GetDescription falls back to the member name.
            Assert.Equal("Plain", Described.Plain.GetDescription());
            Assert.True(Described.WithText.HasAttribute<DescriptionAttribute>());
            Assert.False(Described.Plain.HasAttribute<DescriptionAttribute>());
        }

        [Fact]
        public void ExecutablePathExists()
        {
            Assert.True(File.Exists(ProcessHelper.GetExecutablePath()));
        }

        [Fact]
        public void Md5IsTheUpperCaseDigest()
        {
            // The upper-case hex MD5 digest of "abc".
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", CommonUtils.Md5("abc"));
        }
    }
}
