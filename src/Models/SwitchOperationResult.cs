/*
 * Holds the totals for one switch run by action, plus results per page with its blocks and per
 * media item. The admin page builds its table and summary from these.
 */
using System.Collections.Generic;

namespace MasterLanguageSwitcher.Models
{
    public class SwitchOperationResult
    {
        /// <summary>
        /// Computed, not stored: Failed=0 gives true, while Failed=1 gives false, whatever the
        /// other counts are.
        /// </summary>
        public bool Ok => Failed == 0; // final state OK only if no failures
        public int RootContentId { get; set; }
        public string TargetCulture { get; set; } = "";
        public bool Recursive { get; set; }
        public int Switched { get; set; }
        public int Converted { get; set; }
        public int Skipped { get; set; }
        public int Failed { get; set; }
        public bool IsFinal { get; set; }            // mark last batch
        public int? BatchStart { get; set; }         // optional
        public int? BatchEnd { get; set; }           // optional

        /// <summary>
        /// Both lists start empty, so results can be added without null checks.
        /// </summary>
        public List<PageWithBlocksResult> Pages { get; set; } = new();
        public List<ContentChangeResult> Media { get; set; } = new();
    }
}
