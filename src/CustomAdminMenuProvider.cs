/*
 * Adds one admin menu entry, "Master Language Switcher", under the admin tools path; it opens the
 * /MasterLanguageSwitcher/Index action and is shown only to users who pass the "master:language"
 * policy.
 */
using EPiServer.Shell.Navigation;
using MasterLanguageSwitcher.Models;
using System.Collections.Generic;

namespace MasterLanguageSwitcher
{
    [MenuProvider]
    public class CustomAdminMenuProvider : IMenuProvider
    {
        public IEnumerable<MenuItem> GetMenuItems()
        {
            var menuItem = new UrlMenuItem("Master Language Switcher", "/global/cms/admin/tools/masterlanguageswitcher", "/MasterLanguageSwitcher/Index")
            {
                SortIndex = -100,
                AuthorizationPolicy = Constants.PolicyName
            };

            var menuItems = new List<MenuItem>
            {
                menuItem
            };

            return menuItems;
        }
    }
}
