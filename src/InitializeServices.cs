/*
 * Sets up the switcher when the container is built, after EPiServer's web initialization module.
 * It registers the switcher service, adds the module to the protected modules list and adds a view
 * location expander. It also defines the "master:language" policy that guards the admin menu
 * entry. Before adding the module entry or the expander, each Configure callback checks whether it
 * is already there, so neither is added twice.
 */
using System;
using System.Linq;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Modules;
using MasterLanguageSwitcher.Helpers;
using MasterLanguageSwitcher.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;

namespace MasterLanguageSwitcher
{
    [ModuleDependency(typeof(EPiServer.Web.InitializationModule))]
    [InitializableModule]
    public class InitializeServices : IConfigurableModule
    {
        
        /// <summary>
        /// Scoped lifetime means one MasterLanguageSwitcherService instance per request scope.
        /// </summary>
        void IConfigurableModule.ConfigureContainer(ServiceConfigurationContext context)
        {
            context.Services.AddScoped<IMasterLanguageSwitcherService, MasterLanguageSwitcherService>();

            context.Services.Configure<ProtectedModuleOptions>(pm =>
            {
                // The name match ignores case, so an existing entry spelled
                // "masterlanguageswitcher" also counts as present.
                if (!pm.Items.Any(i => i.Name.Equals(Constants.ModuleName, StringComparison.OrdinalIgnoreCase)))
                {
                    pm.Items.Add(new ModuleDetails { Name = Constants.ModuleName });
                }
            });

            // Add view location support for multiple customized views
            context.Services.Configure<Microsoft.AspNetCore.Mvc.Razor.RazorViewEngineOptions>(ro =>
            {
                // do not add duplicate view locations
                if (ro.ViewLocationExpanders.Any(v => v.GetType() == typeof(ModuleLocationExpander)))
                    return;

                ro.ViewLocationExpanders.Add(new ModuleLocationExpander());
            });

            context.Services.AddAuthorization(options =>
            {
                // This policy name must match the AuthorizationPolicy string on the menu item, or
                // the entry's check refers to a policy that does not exist.
                options.AddPolicy(Constants.PolicyName, DefaultPolicy);
            });
        }

        /// <summary>
        /// RequireRole with several roles is met by membership in any one of them.
        /// </summary>
        private static readonly System.Action<AuthorizationPolicyBuilder> DefaultPolicy =
            p => p.RequireRole(
                "Administrators",
                "WebAdmins",
                "CmsAdmins"
            );

       
        void IInitializableModule.Initialize(InitializationEngine context)
        {
        
        }
       
        void IInitializableModule.Uninitialize(InitializationEngine context)
        {            
        }
    }
}
