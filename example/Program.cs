// The short host: does the CMS site's part for the add-on, on the stand-ins of stubs/: runs the
// [InitializableModule]s, registers the CMS services and sign-in, and serves MVC and the client resources.
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Framework.Routing;
using EPiServer.ServiceLocation;

var builder = WebApplication.CreateBuilder(args);
var addOn = typeof(MasterLanguageSwitcher.InitializeServices).Assembly;
var modules = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
    .Where(t => t.IsDefined(typeof(InitializableModuleAttribute), false) && typeof(IInitializableModule).IsAssignableFrom(t))
    .Select(t => (IInitializableModule)Activator.CreateInstance(t)!)
    .ToList();
foreach (var module in modules.OfType<IConfigurableModule>())
    module.ConfigureContainer(new ServiceConfigurationContext(builder.Services));
builder.Services.AddCmsStandIn();
builder.Services.AddControllersWithViews().AddApplicationPart(addOn);

var app = builder.Build();
foreach (var module in modules)
    module.Initialize(new InitializationEngine());
app.UseAuthentication();
app.UseAuthorization();
app.UseCmsStandIn();
app.MapControllers();
app.Run();

public partial class Program { }
