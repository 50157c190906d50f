// Stand-in for the host's library CyneRex.Configurator: gives each plug-in assembly its own settings file.
namespace CyneRex.Configurator
{
    using System.Configuration;
    using System.IO;
    using System.Reflection;

    public class ConfigResolver
    {
        public static readonly ConfigResolver Instance = new ConfigResolver();

        /// <summary>
        /// Opens the settings file of the assembly ("assembly file.config" beside it),
        /// written from <paramref name="defaultXml"/> when it does not exist yet.
        /// </summary>
        public Configuration Resolve(Assembly assembly, string defaultXml)
        {
            var path = assembly.Location + ".config";
            if (!File.Exists(path))
            {
                File.WriteAllText(path, defaultXml);
            }

            var map = new ExeConfigurationFileMap { ExeConfigFilename = path };
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }
    }
}
