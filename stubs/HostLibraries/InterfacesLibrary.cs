// Stand-in for the host's library CyneRex.InterfacesLibrary: only the members the plug-ins use.
namespace CyneRex.InterfacesLibrary.Spintax
{
    using CyneRex.InterfacesLibrary.Spintax.Enums;

    /// <summary>
    /// A spintax service module whose settings the host's settings dialog shows and edits.
    /// </summary>
    public interface IConfigurableSpintaxModule
    {
        System.Drawing.Image Icon { get; }

        SpintaxServiceAuthType AuthType { get; }

        string CreateAccauntLink { get; }

        string ServiceName { get; }

        string Login { get; set; }

        string Password { get; set; }

        string SecretKey { get; set; }

        string AdditionalParameters { get; set; }

        string AdditionalParametersHint { get; }

        int ConnectionTimeout { get; set; }

        string DefaultAnswer { get; set; }
    }

    /// <summary>
    /// A module that spins a text.
    /// </summary>
    public interface ICommonSpintaxModuleInterface
    {
        string SpinTheArticle(string text, int engineType, string additionalParameters);
    }
}

namespace CyneRex.InterfacesLibrary.Spintax.Enums
{
    public enum SpintaxServiceAuthType
    {
        LoginAndPassword,
        SecretKey
    }
}

namespace CyneRex.InterfacesLibrary.Enums.Http
{
    public enum ResponceType
    {
        BodyOnly
    }
}
