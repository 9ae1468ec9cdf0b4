// Stand-in of SQL Server, started from the command line: <database file> [port, default 1433] [seed .sql file for a new database].
using SqlServer;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: SqlServer <database file> [port] [seed.sql]");
    return 1;
}
if (!File.Exists(args[0]))
    TdsServer.CreateDatabase(args[0], args.Length > 2 ? File.ReadAllText(args[2]) : "");
using var server = new TdsServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 1433);
Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{server.Port}, database {args[0]}");
await Task.Delay(Timeout.Infinite);
return 0;
