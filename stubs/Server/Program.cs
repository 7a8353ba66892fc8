// Stand-in of the app's back-end server (and SMS gateway / staff side) for local runs and tests.
using Prirovo.Server;

int port = int.Parse(args[0]);
var app = ServerStandIn.Start(port, Console.Out);
Console.WriteLine($"server stand-in listening on 127.0.0.1:{port}");
app.WaitForShutdown();
