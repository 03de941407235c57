// Stand-in for the app's web server and its payment gateway.
// Usage: Server [port=8888] [ca-file=$TMPDIR/zalvazo-ca.pem] [seed-file=seed.json]
using System;
using System.IO;
using System.Threading;
using WalletServer;

int port = args.Length > 0 ? int.Parse(args[0]) : 8888;
string caFile = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "zalvazo-ca.pem");
string seedFile = args.Length > 2 ? args[2] : Path.Combine(AppContext.BaseDirectory, "seed.json");

using var proxy = new Proxy(port, caFile, new Wallet(seedFile));
Console.WriteLine($"wallet server stand-in: proxy on 127.0.0.1:{port}, CA in {caFile}");
Thread.Sleep(Timeout.Infinite);
