// Needs the API stand-in running with its defaults: python3 stubs/api_stub.py
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    using CyneRex.ArticleForge;
    using CyneRex.InterfacesLibrary.Spintax;
    using Xunit;

    /// <summary>
    /// Every test here and in WordAiTests writes the same per-assembly settings file and then reads
    /// it back through new instances, which is why the assembly attribute above turns off parallel
    /// test runs.
    /// </summary>
    public class ArticleForgeTests
    {
        private const string Server = "https://localhost:8443/api/";

        // As the host does: the plug-in's type that implements the interface.
        internal static IConfigurableSpintaxModule CreateModule(Assembly plugin)
        {
            // Single throws if the plug-in assembly has no type, or more than one type,
            // implementing the interface.
            var type = plugin.GetTypes().Single(t => typeof(IConfigurableSpintaxModule).IsAssignableFrom(t));
            return (IConfigurableSpintaxModule)Activator.CreateInstance(type);
        }

        /// <summary>
        /// The settings go onto a throwaway instance. An ArticleForge created afterwards still sees
        /// them because the setters write through to the settings file, as the first test checks.
        /// </summary>
        private static void Configure(string server, string key)
        {
            var module = CreateModule(typeof(ArticleForge).Assembly);
            // Server is not on the interface, so it is set by name. If the property were renamed,
            // GetProperty would return null and SetValue would throw.
            module.GetType().GetProperty("Server").SetValue(module, server);
            module.SecretKey = key;
            // This is the text the error tests expect CreateArticle to return when it fails.
            module.DefaultAnswer = "no article";
        }

        [Fact]
        public void ConfiguratorSavesSettingsInItsAssemblyFile()
        {
            var module = CreateModule(typeof(ArticleForge).Assembly);
            // The Guid makes the value new on each run, so the assertion cannot pass on a value
            // left in the file by an earlier run.
            var answer = "answer " + Guid.NewGuid();
            module.DefaultAnswer = answer;
            module.ConnectionTimeout = 30000;

            // The file is read directly to prove that the setter alone wrote to disk, with no save
            // call.
            var file = File.ReadAllText(typeof(ArticleForge).Assembly.Location + ".config");
            Assert.Contains(answer, file);
            var again = CreateModule(typeof(ArticleForge).Assembly);
            Assert.Equal(answer, again.DefaultAnswer);
            Assert.Equal(30000, again.ConnectionTimeout);
            Assert.Equal("ArticleForge", again.ServiceName);
            // The 48 is the width of the module's icon, read back from a fresh instance.
            Assert.Equal(48, again.Icon.Width);
        }

        [Fact]
        public void CreatesArticleWithItsOptions()
        {
            Configure(Server, "af-test-key");
            var forge = new ArticleForge();

            var article = forge.CreateArticle(
                "dog food",
                "cats,fish",
                title: true,
                image: 0.5f,
                autoLinks: "http://a.example/x" + Environment.NewLine + "http://b.example/y",
                rewriteSentence: true);

            Assert.False(forge.IsError, forge.ErrorMessage);
            Assert.Equal(
                "Dog Food\nAn article about dog food, covering cats and fish.\nimage: 0.50\nrewrite_sentence: 1\n" +
                "See also: http://a.example/x\nSee also: http://b.example/y",
                article);
        }

        [Fact]
        public void AdditionalParametersWinOverArguments()
        {
            Configure(Server, "af-test-key");

            // keyword=cat+toys overrides the keyword argument, and the + is read as a space, so
            // the article is about cat toys.
            Assert.Equal("An article about cat toys.", new ArticleForge().CreateArticle("dog food", additionalParameters: "keyword=cat+toys"));
        }

        [Fact]
        public void WrongKeyGivesServersErrorAndDefaultAnswer()
        {
            Configure(Server, "wrong-key");
            var forge = new ArticleForge();

            // On a server error the call returns DefaultAnswer, and the server's message, prefixed
            // with the service name, is kept in ErrorMessage.
            Assert.Equal("no article", forge.CreateArticle("dog food"));
            Assert.True(forge.IsError);
            Assert.Equal("ArticleForge Invalid secret key", forge.ErrorMessage);
        }

        [Fact]
        public void NoServerGivesErrorAndDefaultAnswer()
        {
            // Nothing listens on port 1, so the request fails and the message names the URL that
            // was tried.
            Configure("https://localhost:1/api/", "af-test-key");
            var forge = new ArticleForge();

            Assert.Equal("no article", forge.CreateArticle("dog food"));
            Assert.True(forge.IsError);
            Assert.Equal("Невозможно получить ответ с https://localhost:1/api/", forge.ErrorMessage);
        }

        [Fact]
        public void ParsesJsonObjectsAndArrays()
        {
            // ParseJson returns a list of dictionaries: one for an object, one per element for an
            // array. A key path that does not exist gives null.
            var single = JsonHelper.ParseJson("{\"a\":{\"b\":\"c\"}}");
            Assert.Equal("c", JsonHelper.GetParamFromDictionary(single[0], "a", "b"));
            Assert.Null(JsonHelper.GetParamFromDictionary(single[0], "a", "x"));

            var array = JsonHelper.ParseJson("[{\"n\":1},{\"n\":2}]");
            Assert.Equal(new object[] { 1, 2 }, array.Select(d => d["n"]));

            // Text that is not JSON gives null instead of throwing.
            Assert.Null(JsonHelper.ParseJson("not json"));
        }
    }
}
