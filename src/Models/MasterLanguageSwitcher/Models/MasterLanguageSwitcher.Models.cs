/*
 * Mutable settings object with no logic of its own; all three properties are settable.
 */
namespace MasterLanguageSwitcher.Models.MasterLanguageSwitcher.Models
{
    public class MasterLanguageSwitcherOptions
    {
        public string TargetCulture { get; set; }
        /// <summary>
        /// Nullable, so null means no starting page was given.
        /// </summary>
        public int? RootContentId { get; set; }
        /// <summary>
        /// Defaults to false, so pages below are left out unless set.
        /// </summary>
        public bool ProcessChildren { get; set; } = false;
    }
}
