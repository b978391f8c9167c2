// Stand-in for the app's web service: starts it on 127.0.0.1 at the port given (default 5080).
using CydeTroService;

int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
var service = new WebService(Path.Combine(AppContext.BaseDirectory, "data.json"), port);
service.Start();
Console.WriteLine($"web service on http://127.0.0.1:{port}/Service.asmx");
Thread.Sleep(Timeout.Infinite);
