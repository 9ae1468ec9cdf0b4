// Stand-in of the CMS shell: client resource paths and scripts, protected modules, the admin menu API, and the host wiring that serves them with a setting-based sign-in.
using System.Security.Claims;
using System.Text.Encodings.Web;
using EPiServer.Shell.Modules;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Html;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace EPiServer.Shell
{
    public static class Paths
    {
        /// <summary>URL of a file in the client resources of the named module.</summary>
        public static string ToClientResource(string moduleName, string path) => $"/EPiServer/{moduleName}/{path}";

        /// <summary>URL of a file in the client resources of the module that holds the type.</summary>
        public static string ToClientResource(Type moduleType, string path) =>
            ToClientResource(moduleType.Assembly.GetName().Name!, path);
    }
}

namespace EPiServer.Shell.Modules
{
    public class ProtectedModuleOptions
    {
        /// <summary>
        /// Only Items is kept here; the CMS options also carry settings such as RootPath, while the
        /// paths in this stub stay fixed under /EPiServer/.
        /// </summary>
        public List<ModuleDetails> Items { get; } = [];
    }

    public class ModuleDetails
    {
        public string Name { get; set; } = "";
    }
}

namespace EPiServer.Shell.Navigation
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MenuProviderAttribute : Attribute { }

    public interface IMenuProvider
    {
        IEnumerable<MenuItem> GetMenuItems();
    }

    public abstract class MenuItem(string text, string path, string url)
    {
        public string Text { get; } = text;
        public string Path { get; } = path;
        public string Url { get; } = url;
        public int SortIndex { get; set; }
        public string? AuthorizationPolicy { get; set; }
    }

    public class UrlMenuItem(string text, string path, string url) : MenuItem(text, path, url);
}

namespace EPiServer.Framework.Web.Resources
{
    public static class ClientResources
    {
        /// <summary>A script tag for the shell's named resource, or nothing when the shell has none.</summary>
        public static IHtmlContent RenderResources(string name) =>
            typeof(ClientResources).Assembly.GetManifestResourceInfo($"EPiServer.ClientResources.{name}.js") == null
                ? HtmlString.Empty
                : new HtmlString($"<script src=\"{Shell.Paths.ToClientResource("Shell", $"ClientResources/{name}.js")}\"></script>");
    }
}

namespace EPiServer.Framework.Routing
{
    public static class CmsStandIn
    {
        public const string SignInScheme = "SignIn";

        /// <summary>The CMS services the add-on calls, and the sign-in from the "SignIn" setting.</summary>
        public static IServiceCollection AddCmsStandIn(this IServiceCollection services)
        {
            services.AddSingleton<ContentLoader>();
            services.AddSingleton<IContentLoader>(sp => sp.GetRequiredService<ContentLoader>());
            services.AddSingleton<IContentCacheRemover>(sp => sp.GetRequiredService<ContentLoader>());
            services.AddSingleton<DataAbstraction.ILanguageBranchRepository, DataAbstraction.LanguageBranchRepository>();
            services.AddAuthentication(SignInScheme).AddScheme<AuthenticationSchemeOptions, SignInHandler>(SignInScheme, null);
            return services;
        }

        /// <summary>Serves the shell's and each protected module's client resources, and the content tree.</summary>
        public static WebApplication UseCmsStandIn(this WebApplication app)
        {
            var modules = app.Services.GetRequiredService<IOptions<ProtectedModuleOptions>>().Value.Items;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            app.UseStaticFiles(new StaticFileOptions
            {
                RequestPath = "/EPiServer/Shell",
                FileProvider = new EmbeddedFileProvider(typeof(CmsStandIn).Assembly, "EPiServer")
            });
            foreach (var module in modules)
            {
                var assembly = assemblies.FirstOrDefault(a => a.GetName().Name == module.Name);
                if (assembly != null)
                    app.UseStaticFiles(new StaticFileOptions
                    {
                        RequestPath = "/EPiServer/" + module.Name,
                        FileProvider = new EmbeddedFileProvider(assembly)
                    });
            }
            app.MapGet("/EPiServer/Shell/ContentTree", (IConfiguration config) =>
                CmsDatabase.Rows(config,
                    @"SELECT c.pkID, c.fkParentID, l.Name FROM tblContent c
                      LEFT JOIN tblContentLanguage l ON l.fkContentID = c.pkID AND l.fkLanguageBranchID = c.fkMasterLanguageBranchID
                      WHERE c.ContentType = @type ORDER BY c.pkID", ("@type", 0))
                    .Select(r => new { id = r[0], parentId = r[1], name = r[2] }));
            return app;
        }
    }

    /// <summary>Signs every request in as the user that the "SignIn:Name" and "SignIn:Roles" settings name.</summary>
    internal class SignInHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, IConfiguration config)
        : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
    {
        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            var claims = new List<Claim> { new(ClaimTypes.Name, config["SignIn:Name"] ?? "admin") };
            foreach (var role in (config["SignIn:Roles"] ?? "Administrators").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                claims.Add(new Claim(ClaimTypes.Role, role));
            var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, Scheme.Name));
            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(principal, Scheme.Name)));
        }
    }
}
