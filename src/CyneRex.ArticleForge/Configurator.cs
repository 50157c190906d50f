/*
 * Supplies the article service's settings from a configuration resolved for this assembly, passing
 * along an embedded XML document with server, secret key, connection timeout and default answer
 * entries. Typed properties read values through GetSettingsOrDefault, which falls back to a
 * built-in default and writes that default back. Setters and that write-back both go through
 * ChangeParameter, which edits the configuration file on disk. Login, password and
 * additional-parameter members are unsupported and throw, since AuthType reports the secret key as
 * the only credential.
 */
namespace CyneRex.ArticleForge
{
    using System;
    using System.Configuration;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Xml;

    using CyneRex.Configurator;
    using CyneRex.InterfacesLibrary.Spintax;

    internal class Configurator : IConfigurableSpintaxModule
    {
        /// <summary>
        /// Source for reads; its FilePath is also the file that ChangeParameter rewrites.
        /// </summary>
        private readonly Configuration _cfgManager;

        public Configurator()
        {
            // The keys in this XML match the names that the properties below read and write.
            _cfgManager = ConfigResolver.Instance.Resolve(
                Assembly.GetExecutingAssembly(),
                "<?xml version=\"1.0\"?>\r\n<configuration>\r\n<appSettings>\r\n<!--host name-->\r\n<add key=\"server\" value=\"https://af.articleforge.com/api/\"/>\r\n<!--secretkey-->\r\n<add key=\"secretkey\" value=\"\"/>\r\n<!--connection timeout (seconds)-->\r\n<add key=\"connection_timeout\" value=\"600000\"/>\r\n<!--default answer-->\r\n<add key=\"wordai_default_answer\" value=\"sorry\"/>\r\n</appSettings>\r\n</configuration>");
        }

        public System.Drawing.Image Icon
        {
            get
            {
              return AfResource.afLogo2;
            }
        }

        /// <summary>
        /// Tells the caller that the secret key is the only credential, which matches the throwing
        /// Login and Password members.
        /// </summary>
        public CyneRex.InterfacesLibrary.Spintax.Enums.SpintaxServiceAuthType AuthType
        {
            get
            {
                return CyneRex.InterfacesLibrary.Spintax.Enums.SpintaxServiceAuthType.SecretKey;
            }
        }

        public string CreateAccauntLink
        {
            get
            {
                return "http://www.articleforge.com/?ref=REFERRAL_ID";
            }
        }

        public string ServiceName
        {
            get
            {
                return "ArticleForge";
            }
        }

        public string Login
        {
            get
            {
                throw new NotSupportedException();
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        public string Password
        {
            get
            {
                throw new NotSupportedException();
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        public string SecretKey
        {
            get
            {
                return GetSettingsOrDefault("secretkey");
            }

            set
            {
                ChangeParameter("secretkey", value);
            }
        }

        public string AdditionalParameters
        {
            get
            {
                throw new NotSupportedException();
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        public string AdditionalParametersHint
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public int ConnectionTimeout
        {
            get
            {
                int timeout;
                // A missing or non-numeric value falls back to 600000; for example, "abc" yields
                // 600000 rather than an exception.
                if (!int.TryParse(GetSettingsOrDefault("connection_timeout", "600000"), out timeout))
                {
                    timeout = 600000;
                }

                return timeout;
            }

            set
            {
                ChangeParameter("connection_timeout", value.ToString(CultureInfo.InvariantCulture));
            }
        }

        public string Server
        {
            get
            {
                return GetSettingsOrDefault("server", "https://af.articleforge.com/api/");
            }

            set
            {
                ChangeParameter("server", value);
            }
        }

        public string DefaultAnswer
        {
            get
            {
                return GetSettingsOrDefault("wordai_default_answer", "sorry");
            }

            set
            {
                ChangeParameter("wordai_default_answer", value);
            }
        }

        /// <summary>
        /// Missing and empty entries both count as unset: the default is written back to the file
        /// and then returned. Any exception, including one from that write, also yields the
        /// default.
        /// </summary>
        private string GetSettingsOrDefault(string name, string defaultValue = "")
        {
            try
            {
                var element = _cfgManager.AppSettings.Settings[name];
                if (element == null || string.IsNullOrEmpty(element.Value))
                {
                    ChangeParameter(name, defaultValue);
                    return defaultValue;
                }

                return element.Value;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Reloads the file from disk and edits it directly. Only existing add entries with a
        /// matching key are changed, and a key with no entry is not added. A missing file or root
        /// element leaves everything untouched.
        /// </summary>
        private void ChangeParameter(string key, string value)
        {
            var cfgFile = new FileInfo(_cfgManager.FilePath);
            if (!cfgFile.Exists)
            {
                return;
            }

            var doc = new XmlDocument();
            doc.Load(cfgFile.FullName);
            if (doc.DocumentElement == null)
            {
                return;
            }

            var nodeList = doc.DocumentElement.SelectNodes("appSettings/add");
            if (nodeList == null)
            {
                return;
            }

            foreach (XmlNode node in nodeList)
            {
                // Every entry with this key is updated, so duplicate entries all receive the
                // value.
                if (node.Attributes != null && node.Attributes.GetNamedItem("key").Value == key)
                {
                    node.Attributes.GetNamedItem("value").Value = value;
                }
            }

            // The file is saved even when no entry matched.
            doc.Save(cfgFile.FullName);
        }
    }
}
