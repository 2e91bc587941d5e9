/*
 * Drives the construction-diary pages of a signed-in account through Browser: it builds a valid
 * new-diary form, creates diaries, finds their ids on the list, edits and adds items, and closes
 * them. Helpers read ids and edit links straight out of the returned HTML with regular
 * expressions, so they depend on the table rows and link formats the pages render. Each test signs
 * up its own account, so the open and closed lists hold only that test's diaries. The helpers
 * leave the browser on whatever page they fetched last, so tests call Get again before posting
 * elsewhere.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Stavebni_Denik.Tests;

public class DiaryTests
{
    /// <summary>A valid new-diary form: place, one contractor, the site manager with scope, documentation, one document.</summary>
    static Dictionary<string, string> DiaryFields(string name) => new()
    {
        ["DiaryName"] = name, ["DiaryRegion"] = "Jihomoravský kraj", ["DiaryVillage"] = "Brno", ["DiaryCadastral"] = "Žabovřesky",
        ["Contractor_0"] = "Stavby Brno s.r.o.", ["Participant_0_value"] = "Petr Svoboda",
        ["Participant_0_value_extended"] = "Řízení celé stavby", ["Participant_0_phone"] = "777 123 456",
        ["ProjectDocumentation"] = "Projekt pro provedení stavby", ["Document_0"] = "Stavební povolení",
    };

    /// <summary>Creates a diary through the new-diary form and returns its id (from the link on the list).</summary>
    public static int CreateDiary(Browser b, string name)
    {
        b.Get("/dashboard/new_diary.aspx");
        b.Post("SubmitNewDiary", DiaryFields(name));
        Assert.Contains("Nový stavební deník byl úspěšně vytvořen.", b.Text);
        // DiaryId loads the list, so the browser ends on diaries.aspx rather than on the success
        // page.
        return DiaryId(b, name);
    }

    /// <summary>The id of the diary listed under the name on the signed-in user's list (0 if not there).</summary>
    static int DiaryId(Browser b, string name)
    {
        b.Get("/dashboard/diaries.aspx");
        // Each list row is HTML-decoded and must contain the name as a whole element text between
        // ">" and "<", so one diary name that contains another does not match. The id comes from
        // that row's first diary.aspx?id= link.
        foreach (Match row in Regex.Matches(b.Html, "<tr>(.*?)</tr>", RegexOptions.Singleline))
            if (WebUtility.HtmlDecode(row.Value).Contains(">" + name + "<"))
                return int.Parse(Regex.Match(row.Value, @"diary\.aspx\?id=(\d+)").Groups[1].Value);
        // A diary that is not listed yields 0.
        return 0;
    }

    /// <summary>Clicks a new-diary button that posts to its PostBackUrl (Mono renders it as WebForm_DoPostback).</summary>
    static void AddRow(Browser b, string buttonText, Dictionary<string, string> values) =>
        b.Post(Regex.Match(WebUtility.HtmlDecode(b.Html), "name=\"([^\"]+)\" value=\"" + buttonText + "\"").Groups[1].Value, values);

    /// <summary>The "Změnit" link in the row of the diary page that holds the text.</summary>
    static string EditLink(Browser b, string rowText)
    {
        // Rows may carry attributes, unlike on the list. The first row containing the text wins,
        // and its edit link is decoded so that &amp; in the query becomes &.
        foreach (Match row in Regex.Matches(b.Html, "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline))
            if (WebUtility.HtmlDecode(row.Value).Contains(rowText))
                return WebUtility.HtmlDecode(Regex.Match(row.Value, "/dashboard/edit_diary\\.aspx[^\"]*").Value);
        // Null is returned when no row holds the text.
        return null;
    }

    internal static void Close(Browser b, int id)
    {
        // The close page needs the account password; heslo123 matches only accounts created with
        // SignUp's default password.
        b.Get("/dashboard/close-diary.aspx?id=" + id);
        b.Post("CloseDiarySubmit", new() { ["CloseDiaryPassword"] = "heslo123" });
    }

    /// <summary>The open diaries' part of the list.</summary>
    static string OpenList(Browser b) { b.Get("/dashboard/diaries.aspx"); return b.Text[..b.Text.IndexOf("Uzavřené")]; }

    [Fact]
    public void NewDiaryWithExtraRowsIsCreatedAndListedAmongOpenOnes()
    {
        var b = new Browser();
        b.SignUp();
        b.Get("/dashboard/new_diary.aspx");
        var fields = DiaryFields("Bytový dům Lesná");
        fields["Contractor_0"] = "Firma A s.r.o.";
        // The add-row button posts the whole form to new_diary.aspx with addedContractors=1 in the
        // query. The values entered so far come back filled in, as the next two asserts check.
        AddRow(b, "Přidat dalšího zhotovitele", fields);
        Assert.Contains("addedContractors=1", b.Url.Query);
        Assert.Equal("Bytový dům Lesná", b.FormFields()[b.FullName("DiaryName")]);
        Assert.Equal("Firma A s.r.o.", b.FormFields()[b.FullName("Contractor_0")].Trim());
        // Later clicks send only the new field, because Post starts from the fields the returned
        // page already holds.
        AddRow(b, "Přidat dalšího poddodavatele", new() { ["Contractor_1"] = "Firma B a.s." });
        // Subcontractor_1 exists only after the subcontractor button was pressed, so it is filled
        // in on this later post.
        AddRow(b, "Přidat dalšího dokument nebo doklad", new() { ["Subcontractor_1"] = "Elektro C" });
        // Trim allows for whitespace the page puts around the value.
        Assert.Equal("Firma B a.s.", b.FormFields()[b.FullName("Contractor_1")].Trim());
        // Document_1 is the row added by the previous click.
        b.Post("SubmitNewDiary", new() { ["Document_1"] = "Kolaudační souhlas" });
        Assert.Contains("Nový stavební deník byl úspěšně vytvořen.", b.Text);

        // On the open list a row reads name, region, village and cadastral area in that order.
        Assert.Contains("Bytový dům Lesná Jihomoravský kraj Brno Žabovřesky", OpenList(b));
        b.Get("/dashboard/diary.aspx?id=" + DiaryId(b, "Bytový dům Lesná"));
        foreach (var text in new[] { "Zhotovitel Firma A s.r.o.", "Zhotovitel Firma B a.s.", "Poddodavatel Elektro C", "Stavební povolení", "Kolaudační souhlas" })
            Assert.Contains(text, b.Text);
    }

    [Fact]
    public void DiaryPageShowsWhatWasEnteredAndItsCalendar()
    {
        var b = new Browser();
        b.SignUp();
        int id = CreateDiary(b, "Rodinný dům Bystrc");
        b.Get("/dashboard/diary.aspx?id=" + id);
        foreach (var text in new[] { "Rodinný dům Bystrc Brno, k. ú. Žabovřesky, Jihomoravský kraj", "Zhotovitel Stavby Brno s.r.o. Změnit",
            "Stavbyvedoucí Petr Svoboda Řízení celé stavby 777 123 456 Změnit", "Žádné změny či doplňky.", "Projekt pro provedení stavby Změnit",
            "Žádné změny.", "Stavební povolení", "Žádný doplněný dokument či doklad.", "Ve stavebním deníku nejsou žádné záznamy." })
            Assert.Contains(text, b.Text);
        // The calendar heading is today's month name and year in Czech.
        Assert.Contains(DateTime.Today.ToString("MMMM yyyy", new System.Globalization.CultureInfo("cs-CZ")), b.Text);
        // Each link must end with the id and a closing quote, so an id that is a prefix of a
        // longer one does not count.
        foreach (var page in new[] { "diary-record", "diary-stamps", "diary-views", "close-diary", "add-participant", "add-document" })
            Assert.Contains($"/dashboard/{page}.aspx?id={id}\"", b.Html);
        // No export link is shown while the diary is open.
        Assert.DoesNotContain("export-diary.aspx", b.Html);

        // the calendar has no input, so its full name comes from its day links
        b.Post(null, target: Regex.Match(b.Html, @"__doPostBack\('([^']*DiaryCalendar)'").Groups[1].Value, argument: (DateTime.Today - new DateTime(2000, 1, 1)).Days.ToString());
        // A new diary has no records for today, so the filtered view is empty.
        Assert.Contains("Vybranému datu neodpovídají žádné záznamy.", b.Text);
        // Resetting leaves the selected day and shows the whole diary again.
        b.Post("ResetCalendar");
        Assert.Contains("Ve stavebním deníku nejsou žádné záznamy.", b.Text);
    }

    [Theory]
    [InlineData("DiaryName", "Nezadaný název stavby.")]
    [InlineData("DiaryRegion", "Nezadaný kraj.")]
    [InlineData("DiaryVillage", "Nezadaná obec.")]
    [InlineData("DiaryCadastral", "Nezadané katastrální území.")]
    [InlineData("Participant_0_value_extended", "Není vyplněn rozsah oprávnění a odpovědnosti.")]
    [InlineData("ProjectDocumentation", "Nejsou vyplněny údaje o projektové a ostatní technické dokumentaci stavby.")]
    [InlineData("Document_0", "Není vyplněn žádný dokument či doklad ke stavbě.")]
    public void NewDiaryWithAMissingFieldIsRefused(string field, string message)
    {
        var b = new Browser();
        b.SignUp();
        b.Get("/dashboard/new_diary.aspx");
        var fields = DiaryFields("Odmítnutá stavba");
        // A single space rather than an empty string checks that whitespace alone counts as
        // missing.
        fields[field] = " ";
        b.Post("SubmitNewDiary", fields);
        Assert.Contains(message, b.Text);
        // The account's open list is still empty, so the refused form created nothing.
        Assert.Contains("Otevřené stavební deníky Žádné stavební deníky.", OpenList(b));
    }

    [Fact]
    public void ChangedItemIsMarkedAndListedWithOldAndNewValue()
    {
        var b = new Browser();
        b.SignUp();
        int id = CreateDiary(b, "Hala Slatina");
        b.Get("/dashboard/diary.aspx?id=" + id);
        // All three edit links are read before any edit, while the rows still show the original
        // texts.
        string contractor = EditLink(b, "Stavby Brno s.r.o."), manager = EditLink(b, "Petr Svoboda"), documentation = EditLink(b, "Projekt pro");

        b.Get(contractor);
        // A blank item is refused, and the browser stays on the edit form for the next post.
        b.Post("SubmitEditDiary", new() { ["Item_0"] = " " });
        Assert.Contains("Nejsou vyplněny požadované položky.", b.Text);
        b.Post("SubmitEditDiary", new() { ["Item_0"] = "Stavby Morava a.s." });
        // A successful edit redirects to the diary page at the anchor of the changes section for
        // parties; the fragment is read from the final URL.
        Assert.Equal($"/dashboard/diary.aspx?id={id}#changes-participants", b.Url.PathAndQuery + b.Url.Fragment);
        Assert.Contains("Zhotovitel Stavby Brno s.r.o. změněno", b.Text);
        // The changes section lists the field label with both the old and the new value.
        Assert.Contains("Zhotovitel Obchodní firma, místo podnikání nebo sídlo Stavby Brno s.r.o. Obchodní firma, místo podnikání nebo sídlo Stavby Morava a.s. Změnit", b.Text);

        b.Get(manager);
        // The site manager has several items, and a blank second one refuses the whole edit.
        b.Post("SubmitEditDiary", new() { ["Item_0"] = "Jan Dvořák", ["Item_1"] = " " });
        Assert.Contains("Nejsou vyplněny požadované položky.", b.Text);

        b.Get(documentation);
        b.Post("SubmitEditDiary", new() { ["Item_0"] = "Projekt, 2. vydání" });
        Assert.Equal($"/dashboard/diary.aspx?id={id}#changes-documentation", b.Url.PathAndQuery + b.Url.Fragment);
        Assert.Contains("Projekt pro provedení stavby změněno", b.Text);
        // The search starts at the changed-data section, so the new value is not matched in the
        // original entry.
        Assert.Contains("Projekt, 2. vydání Změnit", b.Text[b.Text.IndexOf("Změněné údaje")..]);

        b.Get(contractor);
        // Once its item has been changed, the same edit link no longer opens the form and leads
        // back to the list.
        Assert.Equal("/dashboard/diaries.aspx", b.Url.AbsolutePath);
        // Without an item in the query the edit page reports an unspecified item.
        b.Get("/dashboard/edit_diary.aspx?id=" + id);
        Assert.Contains("Nespecifikována položka!", b.Text);
    }

    [Fact]
    public void AddedPartyPersonAndDocumentAppearInTheDiary()
    {
        var b = new Browser();
        b.SignUp();
        int id = CreateDiary(b, "Most Komárov");
        b.Get("/dashboard/add-participant.aspx?id=" + id);
        // A blank first item refuses the addition, as on the edit form.
        b.Post("AddParticipant", new() { ["Item_0"] = " " });
        Assert.Contains("Nejsou vyplněny požadované položky.", b.Text);
        b.Post("AddParticipant", new() { ["Item_0"] = "Druhá firma s.r.o." });
        Assert.Contains("Osoba přidána do deníku.", b.Text);
        // The party-type select posts back through __doPostBack in its onchange.
        Assert.Matches("<select[^>]*onchange=\"[^\"]*__doPostBack", b.Html);
        // This mimics that postback: no button, List set to the new type, and __EVENTTARGET naming
        // the select.
        b.Post(null, new() { ["List"] = "Stavební dozor" }, target: "List");
        // After that postback the form gains the scope field that a supervisor needs.
        Assert.Contains("placeholder=\"Rozsah", b.Html);
        // With the scope present, leaving it blank refuses the person.
        b.Post("AddParticipant", new() { ["Item_0"] = "Eva Malá", ["Item_1"] = " " });
        Assert.Contains("Nejsou vyplněny požadované položky.", b.Text);
        b.Post("AddParticipant", new() { ["Item_0"] = "Eva Malá", ["Item_1"] = "Kontrola kvality", ["Item_2"] = "608 111 222" });
        Assert.Contains("Osoba přidána do deníku.", b.Text);

        b.Get("/dashboard/add-document.aspx?id=" + id);
        b.Post("AddDocument", new() { ["Document"] = " " });
        Assert.Contains("Dokument není vyplněn.", b.Text);
        b.Post("AddDocument", new() { ["Document"] = "Územní rozhodnutí" });
        Assert.Contains("Dokument přidán do deníku.", b.Text);

        b.Get("/dashboard/diary.aspx?id=" + id);
        Assert.Contains("Zhotovitel Obchodní firma, místo podnikání nebo sídlo Druhá firma s.r.o. Změnit", b.Text);
        Assert.Contains("Stavební dozor Jméno a příjmení Eva Malá Rozsah oprávnění a odpovědnosti Kontrola kvality Telefon 608 111 222 Změnit", b.Text);
        // Only the part from the additions heading is searched, so the new document must be listed
        // there.
        Assert.Contains("Územní rozhodnutí", b.Text[b.Text.IndexOf("Doplňky")..]);
    }

    [Fact]
    public void ClosedDiaryIsListedAsClosedAndReadOnly()
    {
        var b = new Browser();
        b.SignUp();
        int id = CreateDiary(b, "Sklad Modřice");
        b.Get("/dashboard/diary.aspx?id=" + id);
        // The edit link is taken while the diary is open, so it can be requested after closing.
        string edit = EditLink(b, "Stavby Brno s.r.o.");

        b.Get("/dashboard/close-diary.aspx?id=" + id);
        // Closing without a password is refused.
        b.Post("CloseDiarySubmit");
        Assert.Contains("Nezadáno heslo.", b.Text);
        b.Post("CloseDiarySubmit", new() { ["CloseDiaryPassword"] = "heslo321" });
        Assert.Contains("Špatné heslo.", b.Text);
        // The two refused attempts left the diary on the open list.
        Assert.Contains("Sklad Modřice", OpenList(b));
        Close(b, id);
        Assert.Contains("Stavební deník byl uzavřen.", b.Text);

        Assert.DoesNotContain("Sklad Modřice", OpenList(b));
        // After closing, the name appears only after the heading of the closed list.
        Assert.Contains("Sklad Modřice", b.Text[b.Text.IndexOf("Uzavřené")..]);
        b.Get("/dashboard/diary.aspx?id=" + id);
        Assert.Contains("Stavby Brno s.r.o.", b.Text);
        // Only a closed diary gets the export link.
        Assert.Contains($"/dashboard/export-diary.aspx?id={id}\"", b.Html);
        // None of the editing or closing links remain in the page.
        foreach (var link in new[] { "edit_diary", "add-participant", "add-document", "diary-record", "close-diary" })
            Assert.DoesNotContain(link, b.Html);
        foreach (var page in new[] { edit, "/dashboard/add-participant.aspx?id=" + id, "/dashboard/add-document.aspx?id=" + id, "/dashboard/close-diary.aspx?id=" + id })
        {
            // Requesting those pages directly still sends the browser back to the list.
            b.Get(page);
            Assert.Equal("/dashboard/diaries.aspx", b.Url.AbsolutePath);
        }
    }

    [Fact]
    public void ExportPageOpensOnlyForTheOwnerOfAClosedDiary()
    {
        var b = new Browser();
        b.SignUp();
        int id = CreateDiary(b, "Garáže Líšeň");
        // Export is refused while the diary is open.
        b.Get("/dashboard/export-diary.aspx?id=" + id);
        Assert.Equal("/dashboard/diaries.aspx", b.Url.AbsolutePath);
        Close(b, id);

        b.Get("/dashboard/export-diary.aspx?id=" + id);
        // Once the diary is closed, the owner stays on the export page.
        Assert.Equal("/dashboard/export-diary.aspx", b.Url.AbsolutePath);
        Assert.Contains("Garáže Líšeň", b.Text);
        string[] messages = { "Nepodařilo se načíst váš certifikát.", "Certifikát neobsahuje soukromý klíč.", "Certifikát zatím není platný.",
            "Překročena platnost certifikátu.", "Nejedná se o uzavřený stavební deník." };
        // The error query values 1 to 5 select the messages in array order; code 3, for example,
        // gives messages[2], the not-yet-valid certificate text.
        for (int code = 1; code <= 5; code++)
        {
            b.Get($"/dashboard/export-diary.aspx?id={id}&error={code}");
            Assert.Contains(messages[code - 1], b.Text);
        }

        var other = new Browser();
        other.SignUp();
        // Another account is sent back to its own list instead of seeing the export.
        other.Get("/dashboard/export-diary.aspx?id=" + id);
        Assert.Equal("/dashboard/diaries.aspx", other.Url.AbsolutePath);
    }
}
