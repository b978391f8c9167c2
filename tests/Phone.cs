using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CydeTroService;

namespace JaldatraCydeTro.Tests;

/// <summary>
/// The web service stand-in on a free port and a fresh settings folder; Run starts the app in the
/// host stand-in, types the lines as a user would and returns what the screen showed.
/// </summary>
public sealed class Phone : IDisposable
{
    readonly string folder = Directory.CreateTempSubdirectory("cydetro-test").FullName;
    readonly int port;

    public WebService Service { get; }
    public string Photo { get; }

    /// <summary>A line of Run: from there on the service's port takes connections and closes them unanswered.</summary>
    public const string ServiceFails = "# the service fails";
    TcpListener failing;

    public Phone()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Service = new WebService(Path.Combine(AppContext.BaseDirectory, "data.json"), port);
        Service.Start();
        Photo = Path.Combine(folder, "foto.jpg");
        File.WriteAllBytes(Photo, [0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9]);
    }

    public string Run(params string[] lines)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.Environment["CYDETRO_SERVICE_URL"] = $"http://localhost:{port}/Service.asmx";
        start.Environment["XDG_DATA_HOME"] = folder;
        using var host = Process.Start(start);
        var output = new StringBuilder();
        var reading = Task.Run(() => { for (int c; (c = host.StandardOutput.Read()) >= 0;) lock (output) output.Append((char)c); });
        foreach (string line in lines)
        {
            host.StandardInput.Write(line + "\n");
            if (line != ServiceFails)
                continue;
            Assert.True(SpinWait.SpinUntil(() => { lock (output) return output.ToString().Contains("> " + line); }, 60000));
            Service.Stop();
            failing = new TcpListener(IPAddress.Loopback, port);
            failing.Start();
            Task.Run(() => { try { while (true) failing.AcceptSocket().Close(); } catch (Exception) { } });
        }
        host.StandardInput.Close();
        Assert.True(host.WaitForExit(90000), "the host did not end");
        reading.Wait();
        Assert.DoesNotContain("exception", output.ToString());
        return output.ToString();
    }

    /// <summary>A whole report; the first one of a start also answers the permission requests.</summary>
    public string[] Report(bool first, string gps = "38.7 -9.1", int category = 1, int type = 1, string quantity = "5") =>
        [
            "tap Reportar", "tap Tirar foto", .. first ? new[] { "y" } : [], Photo, .. first ? new[] { "y" } : [], gps,
            "tap Selecionar ponto", $"pick categoriesPicker {category}", $"pick typesPicker {type}",
            $"type QuantityEntry {quantity}", "tap Seguinte", "type NameEntry Boa Esperança", "type EmailEntry mar@exemplo.pt", "tap Enviar",
        ];

    /// <summary>Two reports, the second of Redes (Artes de pesca) at 39.1 -9.4, 12 Kg.</summary>
    public void ReportTwo() =>
        Run([.. Report(true), .. Report(false, "39.1 -9.4", 2, 1, "12")]);

    /// <summary>What was shown from the last time the user typed this command on.</summary>
    public static string After(string output, string command) =>
        output.Substring(output.LastIndexOf("> " + command + "\n", StringComparison.Ordinal));

    /// <summary>The alerts shown, in order.</summary>
    public static string[] Alerts(string output) =>
        output.Split('\n').Where(line => line.StartsWith("! ")).ToArray();

    public void Dispose()
    {
        Service.Stop();
        failing?.Stop();
        Directory.Delete(folder, true);
    }
}
