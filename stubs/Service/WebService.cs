// Stand-in for the app's SOAP web service: SOAP 1.1 over HTTP on 127.0.0.1, the operations of the
// app's ISoapService, each answering one JSON string, {"Data":[...]} or {"Error":"..."}. Categories,
// types and delivery points come from data.json; reporters and occurrences live in memory.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Linq;

namespace CydeTroService;

public record TypeWS(int ID, string Name, int? ParentID, string ParentName);

public record DeliveryPoint(int ID, string Name, string QrCode, string Address);

public record Reporter(int ID, string Name, string Email, string PhoneNumber, string Device);

public class Issue
{
    public int ID { get; set; }
    public int ReportedBy { get; set; }
    public string Subject { get; set; }
    public string Message { get; set; }
    public int CategoryID { get; set; }
    public string ParentName { get; set; }
    public int TypeID { get; set; }
    public string TypeName { get; set; }
    public decimal Quantity { get; set; }
    public string Latitude { get; set; }
    public string Longitude { get; set; }
    public string StateName { get; set; } = "Novo";
    public bool Delivered { get; set; }
    public string PhotoThumbnailUrl { get; set; }
    [JsonIgnore] public byte[] Photo { get; set; }
    [JsonIgnore] public string DeliveryPointCode { get; set; }
}

class ServiceError(string message) : Exception(message);

public class WebService
{
    const string Tns = "http://tempuri.org/";
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

    readonly List<TypeWS> types;
    readonly List<DeliveryPoint> deliveryPoints;
    readonly HttpListener listener = new();
    readonly string baseUrl;

    public Dictionary<int, Reporter> Reporters { get; } = new();
    public Dictionary<int, Issue> Issues { get; } = new();

    public WebService(string dataFile, int port)
    {
        var data = JsonDocument.Parse(File.ReadAllText(dataFile)).RootElement;
        types = data.GetProperty("Types").Deserialize<List<TypeWS>>();
        deliveryPoints = data.GetProperty("DeliveryPoints").Deserialize<List<DeliveryPoint>>();
        baseUrl = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(baseUrl);
        listener.Prefixes.Add($"http://localhost:{port}/");
    }

    public void Start()
    {
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(context));
            }
        });
    }

    public void Stop() => listener.Close();

    void Serve(HttpListenerContext context)
    {
        using var response = context.Response;
        byte[] body;
        if (context.Request.HttpMethod == "GET" && context.Request.Url.AbsolutePath.StartsWith("/photos/"))
        {
            lock (Issues)
            {
                int.TryParse(Path.GetFileNameWithoutExtension(context.Request.Url.AbsolutePath), out int id);
                body = Issues.TryGetValue(id, out var issue) ? issue.Photo : null;
            }
            if (body == null)
            {
                response.StatusCode = 404;
                return;
            }
            response.ContentType = "image/jpeg";
        }
        else
        {
            string operation = "";
            string json;
            try
            {
                var call = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
                operation = call.Name.LocalName;
                var parameters = call.Elements().ToDictionary(e => e.Name.LocalName,
                    e => (string)e.Attribute(Xsi + "nil") == "true" ? null : e.Value);
                lock (Issues)
                {
                    json = JsonSerializer.Serialize(new { Data = Run(operation, parameters) });
                }
            }
            catch (Exception e) when (e is ServiceError or FormatException or KeyNotFoundException or System.Xml.XmlException)
            {
                json = JsonSerializer.Serialize(new { Error = e.Message });
            }
            var reply = new XDocument(new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", Soap),
                new XElement(Soap + "Body",
                    new XElement(XName.Get(operation + "Response", Tns),
                        new XElement(XName.Get(operation + "Result", Tns), json)))));
            body = new UTF8Encoding(false).GetBytes(reply.ToString(SaveOptions.DisableFormatting));
            response.ContentType = "text/xml; charset=utf-8";
        }
        response.OutputStream.Write(body);
    }

    object[] Run(string operation, Dictionary<string, string> p)
    {
        switch (operation)
        {
            case "GetTypesAndSubTypes":
                return types.ToArray();
            case "ReportIssueAndRegisterUser":
                return [Report(p)];
            case "GetMyIssues":
                return IssuesOf(p, delivered: null);
            case "GetNonDeliveredIssues":
                return IssuesOf(p, delivered: false);
            case "DeleteIssue":
                var deleted = OwnIssue(ReporterOf(p["ReporterID"]), Int(p["IssueID"]));
                Issues.Remove(deleted.ID);
                return [deleted];
            case "ListDeliveryPoints":
                return deliveryPoints.ToArray();
            case "ListDeliveryPoint":
                return [PointOf(p["qrCode"])];
            case "SetDelivered":
                var point = PointOf(p["qrCode"]);
                if (!Issues.TryGetValue(Int(p["issueID"]), out var issue))
                    throw new ServiceError("Ocorrência desconhecida.");
                if (issue.Delivered)
                    throw new ServiceError("A ocorrência já foi entregue.");
                issue.Quantity = Dec(p["quantity"]);
                issue.Delivered = true;
                issue.StateName = "Entregue";
                issue.DeliveryPointCode = point.QrCode;
                return [issue];
            default:
                throw new ServiceError("Operação desconhecida: " + operation);
        }
    }

    Issue Report(Dictionary<string, string> p)
    {
        var category = types.FirstOrDefault(t => t.ID == Int(p["CategoryID"] ?? "0") && t.ParentID == null)
            ?? throw new ServiceError("Categoria desconhecida.");
        var type = types.FirstOrDefault(t => t.ID == Int(p["TypeID"] ?? "0") && t.ParentID == category.ID)
            ?? throw new ServiceError("Tipo desconhecido.");
        int reporterID = p["ReporterID"] == null ? Reporters.Count + 1 : ReporterOf(p["ReporterID"]).ID;
        Reporters[reporterID] = new Reporter(reporterID, p["Name"], p["Email"], p["PhoneNumber"], p["Device"]);

        int id = Issues.Count == 0 ? 1 : Issues.Keys.Max() + 1;
        var issue = new Issue
        {
            ID = id,
            ReportedBy = reporterID,
            Subject = p["Subject"],
            Message = p["Message"],
            CategoryID = category.ID,
            ParentName = category.Name,
            TypeID = type.ID,
            TypeName = type.Name,
            Quantity = Dec(p["Quantity"]),
            Latitude = p["Latitude"] == null ? null : Dec(p["Latitude"]).ToString(CultureInfo.InvariantCulture),
            Longitude = p["Longitude"] == null ? null : Dec(p["Longitude"]).ToString(CultureInfo.InvariantCulture),
            Photo = p["File"] == null ? null : Convert.FromBase64String(p["File"]),
        };
        if (issue.Photo != null)
            issue.PhotoThumbnailUrl = $"{baseUrl}photos/{id}.jpg";
        Issues[id] = issue;
        return issue;
    }

    object[] IssuesOf(Dictionary<string, string> p, bool? delivered)
    {
        var reporter = ReporterOf(p["ReporterID"]);
        int? typeID = p.GetValueOrDefault("TypeID") is string t ? Int(t) : null;
        return Issues.Values.Where(i => i.ReportedBy == reporter.ID && (typeID == null || i.TypeID == typeID)
                                        && (delivered == null || i.Delivered == delivered)).ToArray();
    }

    Reporter ReporterOf(string id) =>
        Reporters.GetValueOrDefault(Int(id ?? "0")) ?? throw new ServiceError("Utilizador desconhecido.");

    Issue OwnIssue(Reporter reporter, int issueID)
    {
        if (!Issues.TryGetValue(issueID, out var issue))
            throw new ServiceError("Ocorrência desconhecida.");
        if (issue.ReportedBy != reporter.ID)
            throw new ServiceError("A ocorrência não pertence a este utilizador.");
        return issue;
    }

    DeliveryPoint PointOf(string qrCode) =>
        deliveryPoints.FirstOrDefault(d => d.QrCode == qrCode) ?? throw new ServiceError("Ponto de entrega desconhecido.");

    static int Int(string value) => int.Parse(value, CultureInfo.InvariantCulture);

    static decimal Dec(string value) => decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
}
