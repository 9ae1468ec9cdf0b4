/*
 * Outcome for one page, block or media item, shown as one result table row.
 */
namespace MasterLanguageSwitcher.Models
{
    public class ContentChangeResult
    {
        public string ContentId { get; set; }
        public ContentChangeAction Action { get; set; }
        public string Message { get; set; }
    }
}
