/*
 * Each test drives the host past one check or failure and compares Phone.Alerts with an exact
 * list, so an alert that is missing, extra or out of order fails it. The service's records then
 * show what got through. Failures come from denied prompts, an empty GPS line, a service stopped
 * between runs, or the Phone.ServiceFails line, after which the port drops every connection.
 * Delivery tests work on the two occurrences from ReportTwo.
 */
namespace JaldatraCydeTro.Tests;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests
{
    /// <summary>
    /// Alert lines as Phone.Alerts returns them, with the "! " prefix and title.
    /// </summary>
    const string Offline = "! Atenção: Para utilizar esta funcionalidade terá de ter uma ligação ativa à Internet. Por favor, verifique a sua ligação.";
    const string Sent = "! Informação: Registo efetuado com sucesso";
    const string Delivered = "! Informação: As ocorrências foram entregues com sucesso.";

    [Fact]
    public void ReportRefusesMissingCategoryTypeQuantityBoatAndEmail()
    {
        using var phone = new Phone();
        // Each step leaves one field wrong: Seguinte with nothing picked, then with only category
        // 3, then with the quantity empty, "0", blank and "abc". "2" finally passes. Enviar is
        // then tried without the boat name and again without the e-mail, one alert per failed
        // step.
        string screen = phone.Run("tap Reportar", "tap Tirar foto", "y", phone.Photo, "y", "38.7 -9.1", "tap Selecionar ponto",
            "tap Seguinte", "pick categoriesPicker 3", "tap Seguinte", "pick typesPicker 1", "tap Seguinte",
            "type QuantityEntry 0", "tap Seguinte", "type QuantityEntry  ", "tap Seguinte", "type QuantityEntry abc", "tap Seguinte",
            "type QuantityEntry 2", "tap Seguinte",
            "tap Enviar", "type NameEntry Boa Esperança", "tap Enviar");

        // The untouched quantity is titled Informação, while blank and non-numeric text are titled
        // Atenção, and "0" has its own message.
        Assert.Equal(new[]
        {
            "! Informação: Selecione uma Categoria", "! Informação: Selecione um Tipo", "! Informação: Introduza a quantidade",
            "! Atenção: A quantidade tem de ser superior a zero.", "! Atenção: Introduza a quantidade", "! Atenção: Introduza a quantidade",
            "! Atenção: Introduza o nome do barco.", "! Atenção: Introduza o seu e-mail.",
        }, Phone.Alerts(screen));
        // Picking category 3 leaves the type picker with no selection and Latas as its choice 1.
        Assert.Contains("[typesPicker] picker:  <1 Latas>", Phone.After(screen, "pick categoriesPicker 3"));
        Assert.Empty(phone.Service.Issues);
    }

    [Fact]
    public void ReportWithoutLocationPermissionOrFixStillReachesTheService()
    {
        using var phone = new Phone();
        // The same tail finishes both reports; type 2 of category 1 is expected to be Sacos.
        string[] rest = ["tap Selecionar ponto", "pick categoriesPicker 1", "pick typesPicker 2", "type QuantityEntry 3", "tap Seguinte",
                         "type NameEntry Boa Esperança", "type EmailEntry mar@exemplo.pt", "tap Enviar"];
        // The first report takes the photo from the gallery and answers "n" to location; the
        // second allows location but sends an empty line as the fix. Each must warn and still
        // send.
        string screen = phone.Run(["tap Reportar", "tap Galeria", "y", phone.Photo, "n", .. rest,
                                   "tap Reportar", "tap Tirar foto", "y", phone.Photo, "y", "", .. rest]);

        Assert.Equal(new[]
        {
            "! Atenção: Não foram concedidas as permissões para obter a localização geográfica, por isso o registo da ocorrência vai ser feita sem localização.",
            Sent, "! Atenção: Não foi possível obter a localização geográfica.", Sent,
        }, Phone.Alerts(screen));
        Assert.Contains("[IssueMap] map: centre none; pins: none", screen);
        // Both records carry the seven-byte photo and null coordinates.
        Assert.Equal(2, phone.Service.Issues.Values.Count(i => i.TypeName == "Sacos" && i.Photo.Length == 7 && i.Latitude == null && i.Longitude == null));
    }

    [Fact]
    public void HomeAlertsBeforeAnyReportAndWithoutConnection()
    {
        using var phone = new Phone();
        // My occurrences is tapped before any report, when no reporter is saved yet; the report
        // that follows saves one.
        string first = phone.Run(["tap As minhas ocorrências", .. phone.Report(true)]);
        // With the service stopped before the second start, both home buttons show the offline
        // alert and the app stays on the home page.
        phone.Service.Stop();
        string offline = phone.Run("tap As minhas ocorrências", "tap Entregas", "y");

        Assert.Equal(new[] { "! Atenção: Os seus dados ainda não estão gravados. Reporte uma ocorrência primeiro!", Sent }, Phone.Alerts(first));
        Assert.Equal(new[] { Offline, Offline }, Phone.Alerts(offline));
        Assert.Contains("=== MainPage ===", Phone.After(offline, "tap Entregas"));
    }

    [Fact]
    public void WhenTheServiceFailsDeliveryAndReportShowTheirErrorsAndTheAppGoesOn()
    {
        using var phone = new Phone();
        // Phone.ServiceFails comes after the point is validated. Run waits for its echo, then
        // stops the service and leaves the port dropping connections, so Entregar and the later
        // report both fail.
        string screen = phone.Run([.. phone.Report(true), "tap Entregas", "y", "type DeliveryPointCodeEntry PENICHE-01", "tap Validar",
                                   Phone.ServiceFails, "tap Entregar", "tap SelectAllCheckBox", "tap SelectAllCheckBox", "tap BackButton",
                                   .. phone.Report(false)]);

        Assert.Equal(new[]
        {
            Sent, "! Atenção: Ocorreu um erro ao tentar efetuar o registo de entrega. Tente outra vez por favor.",
            "! Erro: Não foi possível reportar a questão. Por favor tente mais tarde",
        }, Phone.Alerts(screen));
        // After the failed delivery the select-all box still toggles and reads checked, while the
        // list shows no rows.
        Assert.Contains("[SelectAllCheckBox] [x] Selecionar todas\n  [IssuesListView] list: 0 rows", Phone.After(screen, "tap SelectAllCheckBox"));
        // A failed send keeps the user on MyDataPage with no popup left open.
        string sent = Phone.After(screen, "tap Enviar");
        Assert.Contains("=== MyDataPage ===", sent);
        Assert.DoesNotContain("(popup open)", sent);
        Assert.False(Assert.Single(phone.Service.Issues.Values).Delivered);
    }

    [Fact]
    public void DeliveryPointCodeMustBeTypedKnownAndHaveOccurrencesToDeliver()
    {
        using var phone = new Phone();
        // Validar is tried with an empty code, then an unknown one, then a known code while this
        // fresh start holds no occurrences. The second "tap Entregas" has no "y" after it.
        string screen = phone.Run("tap Entregas", "y", "tap Validar", "type DeliveryPointCodeEntry NOPE", "tap Validar",
                                  "tap Entregas", "type DeliveryPointCodeEntry PENICHE-01", "tap Validar");

        Assert.Equal(new[]
        {
            "! Atenção: O campo do código do ponto de entrega não pdoe estar vazio.",
            "! Atenção: Ocorreu um erro ao tentar validar o ponto de entrega. Tente outra vez por favor.",
            "! Atenção: Não existem ocorrências para entregar.",
        }, Phone.Alerts(screen));
    }

    [Fact]
    public void DeliveryRefusesNothingMarkedAndAMarkedOccurrenceWithoutQuantity()
    {
        using var phone = new Phone();
        phone.ReportTwo();
        // Unchecking all, then Entregar, gives the nothing-marked alert. Checking all with "abc"
        // in row 2, and marking only row 2 with "0", each give the no-quantity alert.
        string screen = phone.Run("tap Entregas", "y", "type DeliveryPointCodeEntry PENICHE-01", "tap Validar",
                                  "tap SelectAllCheckBox", "tap Entregar", "tap SelectAllCheckBox", "type QuantityEntry@2 abc", "tap Entregar",
                                  "tap MarkCheckBox@2", "tap MarkCheckBox@1", "tap MarkCheckBox@2", "type QuantityEntry@2 0", "tap Entregar");

        Assert.Equal(new[]
        {
            "! Atenção: Tem de marcar ocorrências para poder entregar.",
            "! Atenção: Para fazer a entrega, não pode haver ocorrências sem quantidade.",
            "! Atenção: Para fazer a entrega, não pode haver ocorrências sem quantidade.",
        }, Phone.Alerts(screen));
        // Between the first two select-all taps, row 1 shows unmarked.
        Assert.Contains("1: [MarkCheckBox@1] [ ]", screen.Split("> tap SelectAllCheckBox\n")[1]);
        // Typing in row 2 leaves row 1 marked.
        Assert.Contains("1: [MarkCheckBox@1] [x]", Phone.After(screen, "type QuantityEntry@2 abc"));
        // Unmarking row 2 and then row 1 leaves nothing marked and select-all clear.
        string single = Phone.After(screen, "tap MarkCheckBox@1");
        Assert.Contains("[SelectAllCheckBox] [ ] Selecionar todas", single);
        Assert.Contains("1: [MarkCheckBox@1] [ ]", single);
        Assert.Contains("2: [MarkCheckBox@2] [ ]", single);
        // Marking row 2 alone does not check select-all while row 1 stays unmarked.
        Assert.Contains("[SelectAllCheckBox] [ ] Selecionar todas", Phone.After(screen, "tap MarkCheckBox@2"));
        Assert.DoesNotContain(phone.Service.Issues.Values, i => i.Delivered);
    }

    [Fact]
    public void DeliveryPointPickedFromTheListOrScanned()
    {
        using var phone = new Phone();
        phone.ReportTwo();
        // Point 2 is picked from the list and then left with BackButton. The second visit scans
        // PENICHE-01, unmarks all and marks only row 1, so only occurrence 1 is delivered, at that
        // code.
        string screen = phone.Run("tap Entregas", "y", "tap Ver pontos de entrega", "tap DeliveryPointsListView@2", "tap BackButton",
                                  "tap Entregas", "scan PENICHE-01", "tap SelectAllCheckBox", "tap MarkCheckBox@1", "tap Entregar");

        Assert.Contains("2: Porto de Sesimbra | Porto de Abrigo, Sesimbra", Phone.After(screen, "tap Ver pontos de entrega"));
        Assert.Contains("Porto de Sesimbra\n  [SelectAllCheckBox] [x]", Phone.After(screen, "tap DeliveryPointsListView@2"));
        Assert.Contains("scanner: on", Phone.After(screen, "tap Entregas"));
        Assert.Contains("Lota de Peniche", Phone.After(screen, "scan PENICHE-01"));
        Assert.Equal(new[] { Delivered }, Phone.Alerts(screen));
        Assert.Equal(new[] { (1, "PENICHE-01") }, phone.Service.Issues.Values.Where(i => i.Delivered).Select(i => (i.ID, i.DeliveryPointCode)));
    }

    [Fact]
    public void AfterAPartialDeliveryTheRestIsListedMarkedAndDeliveredNext()
    {
        using var phone = new Phone();
        phone.ReportTwo();
        // Unmarking row 2 makes the first Entregar deliver only row 1; the second delivers what is
        // left.
        string screen = phone.Run("tap Entregas", "y", "type DeliveryPointCodeEntry PENICHE-01", "tap Validar",
                                  "tap MarkCheckBox@2", "tap Entregar", "tap Entregar");

        // Between the two Entregar taps the undelivered Redes is renumbered as row 1 and comes up
        // marked.
        string rest = screen.Split("> tap Entregar\n")[1];
        Assert.Contains("list: 1 rows\n    1: [MarkCheckBox@1] [x] Redes", rest);
        Assert.Contains("[SelectAllCheckBox] [x]", rest);
        Assert.Equal(new[] { Delivered, Delivered }, Phone.Alerts(screen));
        // The second delivery returns to the home page with every occurrence delivered.
        Assert.Contains("=== MainPage ===", Phone.After(screen, "tap Entregar"));
        Assert.All(phone.Service.Issues.Values, i => Assert.True(i.Delivered));
    }
}
