/*
 * Serves an admin page listing enabled language branches, and a JSON endpoint that runs the
 * master-language switch for a page. Index builds select items sorted by language ID for the view.
 * Switch validates the posted options and drains the switcher's async progress stream, keeping
 * only the last result. It then clears the content cache, on the success path and on the error
 * path alike.
 */
using EPiServer.DataAbstraction;
using EPiServer;
using MasterLanguageSwitcher.Helpers;
using MasterLanguageSwitcher.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.Text.Json;
using MasterLanguageSwitcher.ViewModels;

namespace MasterLanguageSwitcher.Controllers
{
    [Authorize(Policy = Constants.PolicyName)]
    [ApiController]
    [Route("[controller]")]
    [IgnoreAntiforgeryToken]
    public class MasterLanguageSwitcherController(
        IMasterLanguageSwitcherService switcher,
        ILanguageBranchRepository languageBranchRepo,
        IContentCacheRemover contentCacheRemover,
        ILogger<MasterLanguageSwitcherController> logger) : Controller
    {
        private readonly IMasterLanguageSwitcherService _switcher = switcher;
        private readonly ILanguageBranchRepository _languageBranchRepo = languageBranchRepo;
        private readonly IContentCacheRemover _contentCacheRemover = contentCacheRemover;
        private readonly ILogger<MasterLanguageSwitcherController> _logger = logger;

        [HttpGet("Index")]
        [ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
        public IActionResult Index()
        {
            var langs = _languageBranchRepo.ListEnabled()
                .OrderBy(l => l.LanguageID)
                .Select(l =>
                {
                    var code = l.LanguageID;
                    string display;
                    // GetCultureInfo throws for a code .NET does not recognise, so such a branch
                    // is listed by its bare code instead of a display name.
                    try { display = CultureInfo.GetCultureInfo(code).DisplayName + " (" + code + ")"; } catch { display = code; }
                    return new SelectListItem { Value = code, Text = display };
                })
                .ToList();

            var vm = new MasterLanguageSwitcherViewModels { LanguageBranches = langs };
            return View(vm);
        }

        [Produces("application/json")]
        [HttpPost("Switch")]
        public async Task<IActionResult> Switch(
            [FromBody] Models.MasterLanguageSwitcher.Models.MasterLanguageSwitcherOptions options,
            CancellationToken ct)
        {
            if (options == null)
                return BadRequest(new { ok = false, message = "No options provided." });

            // The ID is nullable, so null, zero and negative values are all rejected before the
            // switcher runs.
            if (options.RootContentId == null || options.RootContentId <= 0)
                return BadRequest(new { ok = false, message = "Please select a valid page to process." });

            if (string.IsNullOrWhiteSpace(options.TargetCulture))
                return BadRequest(new { ok = false, message = "Target culture is required." });

            try
            {
                SwitchOperationResult? final = null;
                // Each yielded item is a progress snapshot that overwrites the previous one, so
                // only the final state reaches the response.
                await foreach (var progress in _switcher.SwitchAsync(options, ct))
                {
                    final = progress;
                }
                _contentCacheRemover.Clear();
                // If the stream yields nothing, final stays null, and the response carries ok
                // false with a null result.
                return Ok(new
                {
                    ok = final?.Ok ?? false,
                    result = final
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Master language switch failed. Root {Root}, Target {Target}, Children {Children}",
                    options.RootContentId, options.TargetCulture, options.ProcessChildren);

                // The run may have changed some content before failing, so the cache is cleared
                // here as well.
                _contentCacheRemover.Clear();

                // The exception message is returned to the client unchanged.
                return StatusCode(
                    StatusCodes.Status500InternalServerError,
                    new { ok = false, message = ex.Message });
            }

        }
    }
}
