/*
 * Declares the contract the controller calls: one switch run, streamed as successive progress
 * results.
 */
namespace MasterLanguageSwitcher.Helpers
{
    public interface IMasterLanguageSwitcherService
    {
        IAsyncEnumerable<Models.SwitchOperationResult> SwitchAsync(Models.MasterLanguageSwitcher.Models.MasterLanguageSwitcherOptions options, CancellationToken ct = default);
    }
}
