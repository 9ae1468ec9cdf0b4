// Starts the SQL Server stand-in on a free port over a temporary database filled with the test's rows, and the example host on it.
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using SqlServer;

public sealed class TestHost : WebApplicationFactory<Program>
{
    // Languages en (1), sv (2), de (3); the start page 1 in en and sv.
    public const string Languages = @"
        INSERT INTO tblLanguageBranch (pkID, LanguageID, Name, Enabled) VALUES (1, 'en', 'English', 1), (2, 'sv', 'Svenska', 1), (3, 'de', 'Deutsch', 1), (4, 'fi', 'Suomi', 0);";

    private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
    private readonly TdsServer _server;
    private readonly string _roles;

    public TestHost(string seedSql, string roles = "Administrators")
    {
        TdsServer.CreateDatabase(_file, Languages + seedSql);
        _server = new TdsServer(_file, 0);
        _roles = roles;
    }

    protected override void ConfigureWebHost(Microsoft.AspNetCore.Hosting.IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:EPiServerDB", $"Server=127.0.0.1,{_server.Port};User ID=t;Password=t;Encrypt=false");
        builder.UseSetting("SignIn:Roles", _roles);
    }

    /// <summary>Inserts a content item with its master language version.</summary>
    public static string Content(int id, int? parent, int type = 0, int master = 1) =>
        $"INSERT INTO tblContent VALUES ({id}, {parent?.ToString() ?? "NULL"}, 'g{id}', {type}, {master});" +
        $"INSERT INTO tblContentLanguage VALUES ({id}, {master}, 'c{id}');" +
        $"INSERT INTO tblContentProperty VALUES ({id}, {master}, 'v{id}');" +
        $"INSERT INTO tblWorkContent (fkContentID, fkLanguageBranchID) VALUES ({id}, {master});";

    public Task<HttpResponseMessage> Switch(string json) =>
        CreateClient().PostAsync("/MasterLanguageSwitcher/Switch", new StringContent(json, System.Text.Encoding.UTF8, "application/json"));

    public long Scalar(string sql)
    {
        using var cn = new SqliteConnection($"Data Source={_file}");
        cn.Open();
        using var cmd = cn.CreateCommand();
        cmd.CommandText = sql;
        return (long)cmd.ExecuteScalar()!;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        _server.Dispose();
        SqliteConnection.ClearAllPools();
        File.Delete(_file);
    }
}
