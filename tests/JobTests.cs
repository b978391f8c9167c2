/*
 * Each test starts a Phone, types a user's lines into the host through Run, then checks the screen
 * text and the records the service kept. Phone.After cuts that text at the last echo of a command.
 * Tests that need stored occurrences first call ReportTwo, which is its own start of the host. The
 * later Run reuses the same settings folder, so the reporter saved there is still known and the
 * service still holds both reports.
 */
namespace JaldatraCydeTro.Tests;

/// <summary>One test a job of the app, each from the home page as a user would go.</summary>
public class JobTests
{
    [Fact]
    public void StartShowsTheHomePageWithItsThreeButtons()
    {
        using var phone = new Phone();
        // Only "quit" is typed, so the screen checked is what the host printed on start.
        string screen = phone.Run("quit");
        Assert.Contains("=== MainPage ===", screen);
        Assert.Contains("[ReportButton] Reportar", screen);
        Assert.Contains("[MyIssuesButton] As minhas ocorrências", screen);
        Assert.Contains("[DeliveriesButton] Entregas", screen);
    }

    [Fact]
    public void ReportSendsTheOccurrenceAtTheTappedPointAndSavesTheReporter()
    {
        using var phone = new Phone();
        string[] report = phone.Report(true);
        // The map tap is spliced in just before "tap Selecionar ponto" and after the GPS line
        // "38.7 -9.1" that Report types, so the point the service must store is 38.71 -9.15, not
        // the fix.
        int select = Array.IndexOf(report, "tap Selecionar ponto");
        string screen = phone.Run([.. report[..select], "map 38.71 -9.15", .. report[select..], "tap As minhas ocorrências"]);

        Assert.Contains("pins: 38.71 -9.15", Phone.After(screen, "map 38.71 -9.15"));
        Assert.Contains("! Informação: Registo efetuado com sucesso", Phone.After(screen, "tap Enviar"));
        var issue = Assert.Single(phone.Service.Issues.Values);
        // Pick 1 in both pickers is expected to give Plásticos and Garrafas; the typed "5" arrives
        // as 5m and the coordinates are compared as text.
        Assert.Equal(("38.71", "-9.15", "Plásticos", "Garrafas", 5m, "Novo"),
                     (issue.Latitude, issue.Longitude, issue.ParentName, issue.TypeName, issue.Quantity, issue.StateName));
        // The photo sent must match, byte for byte, the seven-byte file that Phone wrote.
        Assert.Equal(File.ReadAllBytes(phone.Photo), issue.Photo);
        Assert.Equal(("Boa Esperança", "mar@exemplo.pt"), (phone.Service.Reporters[issue.ReportedBy].Name, phone.Service.Reporters[issue.ReportedBy].Email));
        Assert.Contains("list: 1 rows", Phone.After(screen, "tap As minhas ocorrências"));
    }

    [Fact]
    public void MyOccurrencesListsThemAndOpensOneReadOnlyWithItsLocation()
    {
        using var phone = new Phone();
        phone.ReportTwo();
        // IssuesListView@2 is the second report: Redes of Artes de pesca at 39.1 -9.4 with 12 Kg.
        string screen = phone.Run("tap As minhas ocorrências", "tap IssuesListView@2", "tap Ver localização");

        string list = Phone.After(screen, "tap As minhas ocorrências");
        Assert.Contains("list: 2 rows", list);
        // Only the start of the image address is checked, as each Phone takes a free port.
        Assert.Contains("2: image: http://127.0.0.1:", list);
        Assert.Contains("| Artes de pesca | Redes | 12 Kg | Novo | [DeleteButton@2] Apagar", list);
        string form = Phone.After(screen, "tap IssuesListView@2");
        Assert.Contains("[categoriesPicker] picker: Artes de pesca (read-only)", form);
        Assert.Contains("[typesPicker] picker: Redes (read-only)", form);
        Assert.Contains("[QuantityEntry] entry: \"12\" (read-only)", form);
        // The read-only form must offer no next step in the text before its first "---".
        Assert.DoesNotContain("Seguinte", form.Split("---")[0]);
        Assert.Contains("[IssueMap] map: centre 39.1 -9.4; pins: 39.1 -9.4", Phone.After(screen, "tap Ver localização"));
    }

    [Fact]
    public void DeleteRemovesTheOccurrenceReloadsAndClosesAfterTheLast()
    {
        using var phone = new Phone();
        phone.ReportTwo();
        // After the first delete the list is reloaded, so the second DeleteButton@1 hits the row
        // that used to be second.
        string screen = phone.Run("tap As minhas ocorrências", "tap DeleteButton@1", "tap DeleteButton@1");

        // Element 1 of the split is the screen between the two deletes.
        string first = screen.Split("> tap DeleteButton@1\n")[1];
        Assert.Contains("list: 1 rows", first);
        Assert.Contains("Artes de pesca | Redes", first);
        Assert.Contains("=== MainPage ===", Phone.After(screen, "tap DeleteButton@1"));
        Assert.Empty(phone.Service.Issues);
    }

    [Fact]
    public void DeliverByTypedCodeSendsTheMarkedOccurrencesWithTheirQuantities()
    {
        using var phone = new Phone();
        phone.ReportTwo();
        // Both rows come up marked; QuantityEntry@1 is changed from the reported 5 to 7 before
        // delivering.
        string screen = phone.Run("tap Entregas", "y", "type DeliveryPointCodeEntry PENICHE-01", "tap Validar",
                                  "type QuantityEntry@1 7", "tap Entregar");

        string page = Phone.After(screen, "tap Validar");
        Assert.Contains("=== NonDeliveryIssuesPage: Entregas ===", page);
        Assert.Contains("Lota de Peniche", page);
        Assert.Contains("[SelectAllCheckBox] [x] Selecionar todas", page);
        Assert.Contains("2: [MarkCheckBox@2] [x] Redes | Artes de pesca | [QuantityEntry@2] entry: \"12\"", page);
        string delivered = Phone.After(screen, "tap Entregar");
        Assert.Contains("! Informação: As ocorrências foram entregues com sucesso.", delivered);
        Assert.Contains("=== MainPage ===", delivered);
        Assert.All(phone.Service.Issues.Values, i => Assert.Equal((true, "Entregue", "PENICHE-01"), (i.Delivered, i.StateName, i.DeliveryPointCode)));
        // Ordered by ID, the first occurrence keeps the typed 7 and the second its reported 12.
        Assert.Equal(new[] { 7m, 12m }, phone.Service.Issues.Values.OrderBy(i => i.ID).Select(i => i.Quantity));
    }
}
