/*
 * Pairs one page's result with the results of the blocks processed for that page.
 */
using System.Collections.Generic;

namespace MasterLanguageSwitcher.Models
{
    public class PageWithBlocksResult
    {
        public ContentChangeResult Page { get; set; }
        public List<ContentChangeResult> Blocks { get; set; } = new();
    }
}
