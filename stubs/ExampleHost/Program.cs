// Stand-in for the host program: does the host's part only. It finds each plug-in's settings module,
// sets a setting by name as the host's settings dialog would, and runs the plug-ins' jobs.
namespace ExampleHost
{
    using System;
    using System.Linq;

    using CyneRex.ArticleForge;
    using CyneRex.InterfacesLibrary.Spintax;
    using CyneRex.Spintax.WordAi;

    public static class Program
    {
        public static int Main(string[] args)
        {
            var modules = new[] { typeof(ArticleForge).Assembly, typeof(Spintaxer).Assembly }
                .Select(plugin => plugin.GetTypes().Single(t => typeof(IConfigurableSpintaxModule).IsAssignableFrom(t)))
                .Select(type => (IConfigurableSpintaxModule)Activator.CreateInstance(type))
                .ToList();
            var command = args.FirstOrDefault();
            if (command == null)
            {
                foreach (var module in modules)
                {
                    Console.WriteLine("{0}: auth {1}, account {2}, icon {3}x{4}", module.ServiceName, module.AuthType, module.CreateAccauntLink, module.Icon.Width, module.Icon.Height);
                }
            }
            else if (command == "set" && args.Length == 4)
            {
                var module = modules.Single(m => m.ServiceName == args[1]);
                var property = module.GetType().GetProperty(args[2]);
                property.SetValue(module, Convert.ChangeType(args[3], property.PropertyType));
                Console.WriteLine("{0} {1} = {2}", args[1], args[2], args[3]);
            }
            else if (command == "spin" && args.Length >= 3)
            {
                ICommonSpintaxModuleInterface spintaxer = new Spintaxer();
                Console.WriteLine(spintaxer.SpinTheArticle(args[2], int.Parse(args[1]), args.ElementAtOrDefault(3)));
            }
            else if (command == "article" && args.Length >= 2)
            {
                var forge = new ArticleForge();
                var article = forge.CreateArticle(args[1], additionalParameters: args.ElementAtOrDefault(2));
                Console.WriteLine(forge.IsError ? "IsError: " + forge.ErrorMessage + Environment.NewLine + article : article);
            }
            else
            {
                Console.Error.WriteLine("usage: ExampleHost [set SERVICE SETTING VALUE | spin ENGINE TEXT [PARAMS] | article KEYWORD [PARAMS]]");
                return 1;
            }

            return 0;
        }
    }
}
