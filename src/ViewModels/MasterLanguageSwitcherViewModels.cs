/*
 * Carries the language branch choices rendered as options in the target language select.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;

namespace MasterLanguageSwitcher.ViewModels
{
    public class MasterLanguageSwitcherViewModels
    {
        public List<SelectListItem> LanguageBranches { get; set; }
    }
}
