/*
 * Adds a Razor view search pattern that finds this module's views in a folder named after the
 * controller with "Views" appended.
 */
using Microsoft.AspNetCore.Mvc.Razor;
using System.Collections.Generic;
using System.Linq;

namespace MasterLanguageSwitcher
{
    public class ModuleLocationExpander : IViewLocationExpander
    {
        public IEnumerable<string> ExpandViewLocations(ViewLocationExpanderContext context, IEnumerable<string> viewLocations)
        {
            // {0} is the view name and {1} the controller name. Controller MasterLanguageSwitcher
            // with view Index resolves to /MasterLanguageSwitcherViews/Views/Index.cshtml.
            IEnumerable<string> locations = new[]
           {
                "/{1}Views/Views/{0}.cshtml"
            };

            // Union puts this pattern ahead of the default locations and drops duplicates.
            return locations.Union(viewLocations);
        }

        public void PopulateValues(ViewLocationExpanderContext context)
        {
            // ignored
        }
    }
}
