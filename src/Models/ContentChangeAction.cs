/*
 * Possible per-item outcomes: switched, converted, skipped as already master, or failed.
 */
using EPiServer.Core;

namespace MasterLanguageSwitcher.Models
{
    public enum ContentChangeAction { Switched, Converted, SkippedAlreadyMaster, Failed}
}
