/*
 * Sends text to a remote spinning service over HTTPS and returns the service's raw reply, with
 * settings kept in a per-assembly configuration file. Configurator resolves that configuration
 * from an embedded XML template and exposes the server, login, password, timeout and fallback
 * answer; its setters rewrite the file on disk. Spintaxer builds a fresh Configurator on each
 * SpinTheArticle call and picks an endpoint by engine type. SendRequest then merges
 * caller-supplied form fields with the configured text, credentials and a fixed reftype pair with
 * its MD5 key before posting.
 */
namespace CyneRex.Spintax.WordAi
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Reflection;
	using System.Security.Cryptography;
	using System.Text;
	using System.Web;
	using System.Xml;

	using CyneRex.InterfacesLibrary.Spintax;
	using CyneRex.InterfacesLibrary.Spintax.Enums;

	/// <summary>
	/// Maps the module settings interface onto the resolved configuration, which each instance
	/// resolves once, in its constructor.
	/// </summary>
	internal class Configurator : IConfigurableSpintaxModule
	{
		#region Fields

		private readonly System.Configuration.Configuration _cfgManager;

		#endregion

		#region Constructors

		public Configurator()
		{
			// The appSettings keys in this template must match the keys the properties below
			// index, or the matching getter finds no entry.
			this._cfgManager = global::CyneRex.Configurator.ConfigResolver.Instance.Resolve(
				Assembly.GetExecutingAssembly(),
				"<?xml version=\"1.0\"?>\r\n<configuration>\r\n  <appSettings>\r\n    <!--host name-->\r\n    <add key=\"server\" value=\"WordAi.com\"/>\r\n    <!--WordAi.com login-->\r\n    <add key=\"login\" value=\"\"/>\r\n    <!--WordAi.com password-->\r\n    <add key=\"password\" value=\"\"/>\r\n    <!--connection timeout (seconds)-->\r\n    <add key=\"connection_timeout\" value=\"540\"/>\r\n    <!--default answer-->\r\n    <add key=\"wordai_default_answer\" value=\"sorry\"/>\r\n  </appSettings>\r\n  <startup>\r\n    <supportedRuntime version=\"v4.0\" sku=\".NETFramework,Version=v4.0\"/>\r\n  </startup>\r\n</configuration>\r\n");
		}

		#endregion

		#region Properties

		public System.Drawing.Image Icon
		{
			get
			{
				return global::CyneRex.Spintax.WordAi.WordAiResource.wordaiLogo2;
			}
		}

		public SpintaxServiceAuthType AuthType
		{
			get
			{
				return SpintaxServiceAuthType.LoginAndPassword;
			}
		}

		public string CreateAccauntLink
		{
			get
			{
				return "http://wordai.com/?ref=8b496";
			}
		}

		public string ServiceName
		{
			get
			{
				return "WordAi";
			}
		}

		public string Login
		{
			get
			{
				return this._cfgManager.AppSettings.Settings["login"].Value;
			}

			set
			{
				this.ChangeParameter("login", value);
			}
		}

		public string Password
		{
			get
			{
				return this._cfgManager.AppSettings.Settings["password"].Value;
			}

			set
			{
				this.ChangeParameter("password", value);
			}
		}

		public string SecretKey
		{
			get
			{
				throw new NotImplementedException();
			}

			set
			{
				throw new NotImplementedException();
			}
		}

		public string AdditionalParameters
		{
			get
			{
				throw new NotImplementedException();
			}

			set
			{
				throw new NotImplementedException();
			}
		}

		public string AdditionalParametersHint
		{
			get
			{
				throw new NotImplementedException();
			}
		}

		public int ConnectionTimeout
		{
			get
			{
				// The value is stored as seconds, and Convert.ToInt32 throws on non-numeric text.
				// SendRequest multiplies it by 1000, so the default 540 becomes a 540000 ms
				// request timeout.
				return Convert.ToInt32(this._cfgManager.AppSettings.Settings["connection_timeout"].Value);
			}

			set
			{
				// Invariant formatting keeps the stored number in a form the getter can parse
				// back.
				this.ChangeParameter("connection_timeout", value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
		}

		public string Server
		{
			get
			{
				return this._cfgManager.AppSettings.Settings["server"].Value;
			}

			set
			{
				this.ChangeParameter("server", value);
			}
		}

		public string DefaultAnswer
		{
			get
			{
				return this._cfgManager.AppSettings.Settings["wordai_default_answer"].Value;
			}

			set
			{
				this.ChangeParameter("wordai_default_answer", value);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Edits the file on disk, not _cfgManager, so this instance's getters keep returning what
		/// was loaded; a new Configurator, as SpinTheArticle makes on every call, sees the change.
		/// Returns silently when the file, root element or appSettings/add nodes are absent, and
		/// never adds a key that does not exist.
		/// </summary>
		private void ChangeParameter(string key, string value)
		{
			FileInfo configFile = new FileInfo(this._cfgManager.FilePath);
			if (!configFile.Exists)
			{
				return;
			}

			XmlDocument doc = new XmlDocument();
			doc.Load(configFile.FullName);
			if (doc.DocumentElement == null)
			{
				return;
			}

			XmlNodeList nodeList = doc.DocumentElement.SelectNodes("appSettings/add");
			if (nodeList == null)
			{
				return;
			}

			foreach (XmlNode node in nodeList)
			{
				// Every add node whose key matches is updated, so duplicate keys all receive the
				// new value.
				if (node.Attributes != null && node.Attributes.GetNamedItem("key").Value == key)
				{
					node.Attributes.GetNamedItem("value").Value = value;
				}
			}

			doc.Save(configFile.FullName);
		}

		#endregion
	}

	/// <summary>
	/// Provide connection to Wordai.
	/// </summary>
	public class Spintaxer : ICommonSpintaxModuleInterface
	{
		#region Methods

		/// <summary>
		/// Implements spintax.
		/// </summary>
		/// <param name="text">An initial text.</param>
		/// <param name="engineType">An engine type. 0 - regular, 1 - turing.</param>
		/// <param name="additionalParameters">Additional parameters.</param>
		/// <returns>A result text.</returns>
		public string SpinTheArticle(string text, int engineType, string additionalParameters)
		{
			Configurator cfg = new Configurator();
			// Any engine type other than 0 or 1 skips the network and returns the configured
			// fallback text.
			switch (engineType)
			{
				// Regular.
				case 0:
					return this.SendRequest(string.Format("https://{0}/users/regular-api.php", cfg.Server), cfg, text, additionalParameters);

				// Turing.
				case 1:
					return this.SendRequest(string.Format("https://{0}/users/turing-api.php", cfg.Server), cfg, text, additionalParameters);

				default:
					return cfg.DefaultAnswer;
			}
		}
		#endregion

		#region Private

		/// <summary>
		/// Posts a form-encoded body to the given endpoint and returns the response body as text.
		/// It does not interpret the reply, so service-side errors come back as ordinary strings.
		/// </summary>
		private string SendRequest(string url, Configurator cfg, string textToSpin, string additionalParameters)
		{
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			request.Timeout = cfg.ConnectionTimeout * 1000;
			string escapedTextToSpin = HttpUtility.UrlEncode(textToSpin);
			List<string> parameterNames = new List<string>();
			var fullParameters = new List<string>();
			// Caller fields are split on '&' and kept verbatim, without re-encoding. Each name up
			// to '=' is lowercased, so a caller-supplied s, email or pass replaces the configured
			// value below.
			if (! string.IsNullOrWhiteSpace(additionalParameters))
			{
				string[] parameters = additionalParameters.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
				fullParameters.AddRange(parameters);
				// Caller reftype and zkey fields are dropped because a fixed pair is appended
				// later; the match is a case-sensitive prefix test. Example:
				// "quality=Readable&reftype=x" keeps only quality=Readable, and the body becomes
				// quality=Readable&s=…&email=…&pass=…&reftype=…&zkey=….
				fullParameters.RemoveAll(s => s.StartsWith("reftype") || s.StartsWith("zkey"));
				parameterNames.AddRange(parameters.Select(s => s.Substring(0, s.IndexOf('=')).ToLower()));
			}

			if (! parameterNames.Contains("s"))
			{
				fullParameters.Add(string.Format("s={0}", escapedTextToSpin));
			}

			if (! parameterNames.Contains("email"))
			{
				fullParameters.Add(string.Format("email={0}", HttpUtility.UrlEncode(cfg.Login)));
			}

			if (! parameterNames.Contains("pass"))
			{
				fullParameters.Add(string.Format("pass={0}", HttpUtility.UrlEncode(cfg.Password)));
			}

			// Always reftype=zenno and md5(reftype + email) key.
			fullParameters.Add(string.Format("reftype=zenno&zkey={0}", GetMD5Hash("zenno" + cfg.Login)));

			// Encoding.ASCII turns any non-ASCII character into '?'. Values added here are
			// URL-encoded first, so only verbatim caller fields can be affected.
			byte[] postBytes = Encoding.ASCII.GetBytes(string.Join("&", fullParameters));
			request.ContentLength = postBytes.Length;
			request.GetRequestStream().Write(postBytes, 0, postBytes.Length);

			// The reply is decoded as UTF-8 and read to the end. Non-success HTTP statuses surface
			// as a WebException from GetResponse.
			using (StreamReader st = new StreamReader(request.GetResponse().GetResponseStream(), Encoding.UTF8))
			{
				return st.ReadToEnd();
			}
		}
		#endregion

		#region statics

		/// <summary>
		/// Hashes the ASCII bytes of the source and renders each of the 16 digest bytes as two
		/// lowercase hex digits, giving a 32-character string.
		/// </summary>
		public static string GetMD5Hash(string source)
		{
			var md5 = new MD5CryptoServiceProvider();
			byte[] hashBytes = Encoding.ASCII.GetBytes(source);
			hashBytes = md5.ComputeHash(hashBytes);
			string result = string.Empty;
			for (int i = 0; i < hashBytes.Length; i++)
			{
				result += hashBytes[i].ToString("x2").ToLower();
			}

			return result;
		}

		#endregion
	}
}
