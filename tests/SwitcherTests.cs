/*
 * Drives the add-on end to end through TestHost: each test seeds the database with SQL, calls the
 * admin page or the switch endpoint over HTTP, and then checks the JSON reply and the table rows
 * through host.Scalar. Switch options are sent as raw JSON strings, so the tests also cover how a
 * null body, a blank culture or a zero id is bound and refused. Every test builds and disposes its
 * own host.
 */
using System.Net;
using System.Security.Claims;
using System.Text.Json;
using MasterLanguageSwitcher;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;

public class SwitcherTests
{
    /// <summary>
    /// Reads the whole body and parses it. A body that is not JSON throws JsonException, so
    /// InvalidOptionsAreRefused calls this only when it expects a message.
    /// </summary>
    private static async Task<JsonElement> Json(HttpResponseMessage response) =>
        JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    [Fact]
    public async Task AdminPageShowsMenuAndSortedEnabledLanguages()
    {
        // An empty seed is enough here: the page needs no content rows, and the language options
        // it lists are not added by the seed.
        using var host = new TestHost("");
        var html = await host.CreateClient().GetStringAsync("/MasterLanguageSwitcher/Index");

        Assert.Contains("<a href=\"/MasterLanguageSwitcher/Index\">Master Language Switcher</a>", html);
        // IndexOf gives -1 for a missing option. Since de > 0 and de < en < sv, all three must be
        // present and ordered by code; by display name the order would be English, German,
        // Swedish.
        int de = html.IndexOf("<option value=\"de\">German (de)</option>"), en = html.IndexOf("<option value=\"en\">English (en)</option>"), sv = html.IndexOf("<option value=\"sv\">Swedish (sv)</option>");
        Assert.True(de > 0 && de < en && en < sv);
        Assert.DoesNotContain("value=\"fi\"", html);
    }

    [Fact]
    public async Task UserWithoutPolicyGetsNoMenuItemPageOrSwitch()
    {
        // The HTTP client of this host carries only the Editors role, passed through the roles
        // argument.
        using var host = new TestHost(TestHost.Content(1, null), roles: "Editors");
        // Built by hand with the same role, so the menu item's policy can be checked without HTTP.
        var editor = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Role, "Editors")], "test"));
        var item = new CustomAdminMenuProvider().GetMenuItems().Single();

        // Uses the policy named on the menu item itself, so the check follows whatever policy
        // CustomAdminMenuProvider declares.
        Assert.False((await host.Services.GetRequiredService<IAuthorizationService>().AuthorizeAsync(editor, item.AuthorizationPolicy!)).Succeeded);
        Assert.Equal(HttpStatusCode.Forbidden, (await host.CreateClient().GetAsync("/MasterLanguageSwitcher/Index")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await host.Switch("{\"rootContentId\":1,\"targetCulture\":\"sv\"}")).StatusCode);
        // The master is still branch 1 after the refused switch, so the refusal comes before any
        // write.
        Assert.Equal(1, host.Scalar("SELECT fkMasterLanguageBranchID FROM tblContent WHERE pkID = 1"));
    }

    [Fact]
    public async Task SwitchConvertsMissingTargetAndSwitchesExistingOne()
    {
        using var host = new TestHost(TestHost.Content(1, null) + TestHost.Content(2, 1) + TestHost.Content(3, 1) +
            "INSERT INTO tblContentLanguage VALUES (2, 2, 'sv2'); INSERT INTO tblContentProperty VALUES (2, 2, 'sv');" +
            "CREATE TRIGGER WorkContentLocked BEFORE UPDATE ON tblWorkContent WHEN OLD.fkContentID = 3 BEGIN SELECT RAISE(ABORT, 'locked'); END;");

        // Each call omits processChildren, so only its root is handled. Content 1 has no sv
        // version and is converted, 2 has one and is switched, and 3 hits the trigger and fails.
        var converted = await Json(await host.Switch("{\"rootContentId\":1,\"targetCulture\":\"sv\"}"));
        var switched = await Json(await host.Switch("{\"rootContentId\":2,\"targetCulture\":\"sv\"}"));
        var failed = await Json(await host.Switch("{\"rootContentId\":3,\"targetCulture\":\"sv\"}"));

        Assert.True(converted.GetProperty("ok").GetBoolean());
        Assert.Equal(1, converted.GetProperty("result").GetProperty("converted").GetInt32());
        Assert.Equal(1, switched.GetProperty("result").GetProperty("switched").GetInt32());
        Assert.Equal(1, failed.GetProperty("result").GetProperty("failed").GetInt32());
        // Every row except the failed 3 now has master branch 2.
        Assert.Equal(0, host.Scalar("SELECT COUNT(*) FROM tblContent WHERE fkMasterLanguageBranchID <> 2 AND pkID <> 3"));
        // The failed item keeps master branch 1.
        Assert.Equal(1, host.Scalar("SELECT fkMasterLanguageBranchID FROM tblContent WHERE pkID = 3"));
        foreach (var table in new[] { "tblContentLanguage", "tblContentProperty", "tblWorkContent" })
        {
            // Content 1 keeps no branch-1 rows in any of the three tables, so its old master
            // language was moved, not copied.
            Assert.Equal(0, host.Scalar($"SELECT COUNT(*) FROM {table} WHERE fkContentID = 1 AND fkLanguageBranchID = 1"));
            // Content 3 is left with no branch-2 rows, so the failed conversion leaves nothing
            // partial behind.
            Assert.Equal(0, host.Scalar($"SELECT COUNT(*) FROM {table} WHERE fkContentID = 3 AND fkLanguageBranchID = 2"));
        }
        // By contrast, the switched item 2 keeps its branch-1 language row.
        Assert.Equal(1, host.Scalar("SELECT COUNT(*) FROM tblContentLanguage WHERE fkContentID = 2 AND fkLanguageBranchID = 1"));
    }

    [Theory]
    [InlineData("null", null)]
    [InlineData("{\"rootContentId\":0,\"targetCulture\":\"sv\"}", "Please select a valid page to process.")]
    [InlineData("{\"rootContentId\":1,\"targetCulture\":\" \"}", "Target culture is required.")]
    public async Task InvalidOptionsAreRefused(string body, string? message)
    {
        // An empty seed suffices because every case is refused before any content is read.
        using var host = new TestHost("");
        var response = await host.Switch(body);

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // The JSON null body gets a 400 whose body is not checked.
        if (message != null)
            Assert.Equal(message, (await Json(response)).GetProperty("message").GetString());
    }

    [Fact]
    public async Task AlreadyMasterIsSkipped()
    {
        // Content 1 is seeded with branch 2 as its master.
        using var host = new TestHost(TestHost.Content(1, null, master: 2));
        var result = (await Json(await host.Switch("{\"rootContentId\":1,\"targetCulture\":\"sv\"}"))).GetProperty("result");

        Assert.Equal(1, result.GetProperty("skipped").GetInt32());
        // Exactly one branch-2 language row remains, so skipping adds no duplicate.
        Assert.Equal(1, host.Scalar("SELECT COUNT(*) FROM tblContentLanguage WHERE fkLanguageBranchID = 2"));
    }

    [Fact]
    public async Task ChildrenTakeDescendantsNestedBlocksAndMedia()
    {
        // Pages form the tree 1, 2, 3 plus 40 under 1. Blocks 10 and 11 have no parent and block
        // 12 sits under 1. Media 20 sits under 1, and page 30 stands apart. Softlinks run from 2,
        // 10 and 40.
        using var host = new TestHost(TestHost.Content(1, null) + TestHost.Content(2, 1) + TestHost.Content(3, 2) +
            TestHost.Content(10, null, type: 1) + TestHost.Content(11, null, type: 1) + TestHost.Content(20, 1, type: 2) + TestHost.Content(30, null) +
            TestHost.Content(12, 1, type: 1) + TestHost.Content(40, 1) + "INSERT INTO tblContentSoftlink VALUES (2, 'g10'), (10, 'g11'), (40, 'g12');");
        var result = (await Json(await host.Switch("{\"rootContentId\":1,\"targetCulture\":\"de\",\"processChildren\":true}"))).GetProperty("result");

        // 8 = pages 1, 2, 3 and 40, blocks 10 and 11 (11 reached only through 10's softlink),
        // block 12 and media 20. Page 30 is not counted.
        Assert.Equal(8, result.GetProperty("converted").GetInt32());
        // The ids are taken from the "name (id)" strings, so "c12 (12)" splits into "c12 ", "12"
        // and "". Page 3, under 2, comes before 40, which is under 1.
        Assert.Equal(["1", "2", "3", "40"], result.GetProperty("pages").EnumerateArray().Select(p => p.GetProperty("page").GetProperty("contentId").GetString()!.Split('(', ')')[1]));
        // Content 2 lists both 10 and the nested 11.
        Assert.Equal(2, result.GetProperty("pages")[1].GetProperty("blocks").GetArrayLength());
        Assert.Equal("c12 (12)", result.GetProperty("pages")[3].GetProperty("blocks")[0].GetProperty("contentId").GetString());
        Assert.Equal("c20 (20)", result.GetProperty("media")[0].GetProperty("contentId").GetString());
        // Page 30 is outside the tree and keeps master branch 1.
        Assert.Equal(1, host.Scalar("SELECT fkMasterLanguageBranchID FROM tblContent WHERE pkID = 30"));
    }

    [Fact]
    public async Task LanguageMissingFromBranchTableFails()
    {
        // The only language in the request, nl, was not among the options on the admin page.
        using var host = new TestHost(TestHost.Content(1, null));
        var response = await host.Switch("{\"rootContentId\":1,\"targetCulture\":\"nl\"}");

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Equal("Language 'nl' is not enabled (tblLanguageBranch).", (await Json(response)).GetProperty("message").GetString());
    }

    [Fact]
    public async Task MoreThanTwentyItemsAreTotalledOverBatches()
    {
        // Range(2, 24) yields ids 2 to 25, all under 1, which with the root gives 25 items.
        using var host = new TestHost(TestHost.Content(1, null) + string.Concat(Enumerable.Range(2, 24).Select(id => TestHost.Content(id, 1))));
        var result = (await Json(await host.Switch("{\"rootContentId\":1,\"targetCulture\":\"sv\",\"processChildren\":true}"))).GetProperty("result");

        // All 25 are counted, more than the twenty in the test name, so the totals must sum every
        // part.
        Assert.Equal(25, result.GetProperty("converted").GetInt32());
        Assert.Equal(25, result.GetProperty("pages").GetArrayLength());
        Assert.Equal(0, host.Scalar("SELECT COUNT(*) FROM tblContent WHERE fkMasterLanguageBranchID = 1"));
    }
}
