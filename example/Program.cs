// Does the Delphi host's part: connects the proxy to the app server (args: host:port service), logs in,
// creates a table, adds two rows, reads them back and asks for the server's date.
using System;
using AppServerBridge;

AppServerProxy proxy = new AppServerProxy();
// Takes the server as host:port and the service name; with fewer than two arguments the args
// indexing throws.
proxy.Set_Appserver(args[0], args[1]);

int login = proxy.ProgramLogin(new object[] { "demo", "secret" }, out object session, out string error);
Console.WriteLine("ProgramLogin: " + login + " " + string.Join(", ", (object[])session) + error);

int sql = proxy.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS clientes (id INTEGER, nombre TEXT)" }, out object _, out error);
Console.WriteLine("EjecutarSQL: " + sql + " " + error);

object ownerData = null;
// ownerData goes by ref, and the same variable is handed on to AS_GetRecords. MaxErrors -1 sends
// every row.
object applied = proxy.AS_ApplyUpdates("clientes", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, -1, out int errorCount, ref ownerData);
// With no failed rows the proxy gives DBNull, so only an error list is joined.
Console.WriteLine("AS_ApplyUpdates: ErrorCount " + errorCount + (applied is DBNull ? "" : " " + string.Join(", ", (object[])applied)));

object parameters = DBNull.Value;
object rows = proxy.AS_GetRecords("clientes", -1, out int recsOut, 0, "", ref parameters, ref ownerData);
Console.WriteLine("AS_GetRecords: " + recsOut + " rows");
foreach (object[] row in (object[])rows)
    Console.WriteLine("  " + string.Join(" | ", row));

Console.WriteLine("BuscarFechaServidor: " + proxy.BuscarFechaServidor());
proxy.Dispose();
