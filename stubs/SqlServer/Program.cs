// Stand-in for SQL Server (DorneDex): a small server that speaks TDS 7.4, the protocol of SQL Server,
// to the app's System.Data.SqlClient and hands every call to MariaDB through MySqlConnector.
//   dotnet run --project stubs/SqlServer -- [port] [MariaDB connection string]
// or the environment: SQLSTANDIN_PORT (default 14330), SQLSTANDIN_MYSQL.
using System.Net;
using System.Net.Sockets;
using SqlServerStandIn;

const string DefaultMySql = "Server=127.0.0.1;Port=13306;User ID=root;Database=DorneDex;AllowUserVariables=true;AllowPublicKeyRetrieval=true;SslMode=None";
static string Setting(string[] args, int index, string env) =>
    args.Length > index && args[index].Length > 0 ? args[index] : Environment.GetEnvironmentVariable(env) is { Length: > 0 } v ? v : null;

int port = int.Parse(Setting(args, 0, "SQLSTANDIN_PORT") ?? "14330");
string mysql = Setting(args, 1, "SQLSTANDIN_MYSQL") ?? DefaultMySql;

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in (TDS 7.4 -> MariaDB) listening on 127.0.0.1:{port}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new Session(client, mysql).RunAsync());
}
