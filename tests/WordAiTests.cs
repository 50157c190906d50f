namespace Backend.Tests
{
    using System;
    using System.IO;

    using CyneRex.InterfacesLibrary.Spintax;
    using CyneRex.Spintax.WordAi;
    using Xunit;

    public class WordAiTests
    {
        private static void Configure(string password)
        {
            var module = ArticleForgeTests.CreateModule(typeof(Spintaxer).Assembly);
            // WordAi's Server is a bare host and port, unlike ArticleForge's full URL.
            module.GetType().GetProperty("Server").SetValue(module, "localhost:8443");
            module.Login = "user@example.com";
            module.Password = password;
            module.DefaultAnswer = "no spin";
        }

        [Fact]
        public void ConfiguratorSavesSettingsInItsAssemblyFile()
        {
            var module = ArticleForgeTests.CreateModule(typeof(Spintaxer).Assembly);
            var login = Guid.NewGuid() + "@example.com";
            module.Login = login;

            Assert.Contains(login, File.ReadAllText(typeof(Spintaxer).Assembly.Location + ".config"));
            var again = ArticleForgeTests.CreateModule(typeof(Spintaxer).Assembly);
            Assert.Equal(login, again.Login);
            Assert.Equal("WordAi", again.ServiceName);
            Assert.Equal(48, again.Icon.Width);
        }

        /// <summary>
        /// Engine 0 gives uppercase alternatives and engine 1 reversed words. Engine 2 returns the
        /// DefaultAnswer set in Configure.
        /// </summary>
        [Theory]
        [InlineData(0, "{hello|HELLO} {big|BIG} {world|WORLD}")]
        [InlineData(1, "{hello|olleh} {big|gib} {world|dlrow}")]
        [InlineData(2, "no spin")]
        public void SpinsWithEachEngine(int engine, string expected)
        {
            Configure("secret");
            ICommonSpintaxModuleInterface spintaxer = new Spintaxer();

            Assert.Equal(expected, spintaxer.SpinTheArticle("hello big world", engine, null));
        }

        [Fact]
        public void SpunTextKeepsNonAsciiCharacters()
        {
            Configure("secret");

            Assert.Equal("{café|CAFÉ} {«мир»|«МИР»}", new Spintaxer().SpinTheArticle("café «мир»", 0, null));
        }

        [Fact]
        public void WrongPasswordGivesServersError()
        {
            Configure("wrong");

            // Unlike the engine-2 case, the server's error text is returned as the result, not
            // DefaultAnswer.
            Assert.Equal("Error: login, password or zkey is wrong", new Spintaxer().SpinTheArticle("hello", 0, null));
        }

        [Fact]
        public void AdditionalTextWinsAndRefKeysAreComputed()
        {
            Configure("secret");

            // s=other replaces the text to spin. The reftype and zkey given here are overridden,
            // since a bad zkey would otherwise give the wrong-key error.
            Assert.Equal("{other|OTHER}", new Spintaxer().SpinTheArticle("hello", 0, "s=other&reftype=mine&zkey=bad"));
        }

        [Fact]
        public void Md5HashIsLowerHex()
        {
            // The hash is the 32-character lowercase hex form of the MD5 of hello.
            Assert.Equal("5d41402abc4b2a76b9719d911017c592", Spintaxer.GetMD5Hash("hello"));
        }
    }
}
