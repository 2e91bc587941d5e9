/*
 * End-to-end xUnit tests that drive the web application through a Browser helper, covering signed
 * diary records, stamp uploads, sharing a diary with other users and its signed PDF export.
 * Helpers build PKCS#12 certificates on the fly and click WebForms calendar days by posting back a
 * day number. They also follow links scraped from the page HTML, and strip the session token from
 * links to show that a tokenless request changes nothing. Each test signs up its own users and
 * creates its own diaries through DiaryTests. The export tests pass the downloaded PDF to the
 * external pdftotext and pdfsig tools.
 */
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Xunit;

namespace Stavebni_Denik.Tests;

/// <summary>Signed records, stamps, sharing a diary and its signed export (diary-record, diary-stamps, diary-views, diary-views-add, views, export-diary).</summary>
public class RecordTests
{
    /// <summary>
    /// Password for every .pfx that Pfx exports, and the default password that AddRecord and Export
    /// send; a step that sends another password exercises the load-failure message.
    /// </summary>
    const string Pass = "tajne-heslo";
    /// <summary>
    /// Read once when the class is first used, so every day offset in a run is counted from the
    /// same base date.
    /// </summary>
    static readonly DateTime Today = DateTime.Today;

    /// <summary>A .pfx (password Pass) with a self-signed RSA certificate valid from..to days from now; without the key when withKey is false.</summary>
    static byte[] Pfx(string name, int from = -1, int to = 365, bool withKey = true, RSA rsa = null)
    {
        // A fresh 2048-bit key is used unless the caller passes one, which lets a test compare the
        // page's public modulus with its own key.
        var request = new CertificateRequest("CN=" + name, rsa ?? RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Bounds are relative to now: the defaults give a certificate valid since yesterday for a
        // year, from: 1 gives one not yet valid, and to: -1 gives an expired one.
        var cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(from), DateTimeOffset.Now.AddDays(to));
        // Loading the certificate again from RawData keeps only its public part, so the exported
        // .pfx carries no private key.
        var saved = withKey ? cert : X509CertificateLoader.LoadCertificate(cert.RawData);
        return saved.Export(X509ContentType.Pfx, Pass);
    }

    /// <summary>Clicks a day on the calendar of the current page (its links post back the days since 1 Jan 2000).</summary>
    static void PickDay(Browser b, string calendar, DateTime day)
    {
        // Captures the first __doPostBack target whose control name ends in '$' plus the calendar
        // id; with no match the target is an empty string.
        string target = Regex.Match(b.Html, @"__doPostBack\('([^']*\$" + calendar + ")'").Groups[1].Value;
        // The argument is the day count since 1 Jan 2000, e.g. 11 Jan 2000 gives (day -
        // epoch).Days = 10, so "10" is posted.
        b.Post(null, target: target, argument: (day - new DateTime(2000, 1, 1)).Days.ToString());
    }

    /// <summary>Fills the record form: text, the day (if any), the certificate (if any) and its password.</summary>
    static void AddRecord(Browser b, int diary, string text, DateTime? day, byte[] pfx, string pass = Pass)
    {
        // The form is loaded first so that the later posts carry this page's state.
        b.Get($"/dashboard/diary-record.aspx?id={diary}");
        // A null day leaves the date unpicked, which the validation steps use to get the
        // missing-date message.
        if (day != null) PickDay(b, "DiaryDate", day.Value);
        // With a null pfx no file part is sent; the file goes under the upload control's inner
        // input name.
        b.Post("SubmitDiaryRecord", new() { ["DiaryRecord"] = text, ["DiaryCertificatePass"] = pass },
            pfx == null ? null : new() { ["DiaryCertificate$InputFile"] = ("podpis.pfx", "application/x-pkcs12", pfx) });
    }

    /// <summary>
    /// Returns the first href containing the pattern, HTML-decoded so that &amp;amp; becomes &amp;;
    /// with no match it returns an empty string.
    /// </summary>
    static string Href(Browser b, string hrefPattern) =>
        WebUtility.HtmlDecode(Regex.Match(b.Html, "href=\"([^\"]*" + hrefPattern + "[^\"]*)\"").Groups[1].Value);

    static void Follow(Browser b, string hrefPattern) => b.Get(Href(b, hrefPattern));

    /// <summary>The link as someone else could make it: without the token of the owner's session.</summary>
    static string WithoutToken(string link) => Regex.Replace(link, "&token=[^&]*", "");

    /// <summary>
    /// Appends 8 random lowercase letters, e.g. "Dvořák" plus "qkxjbmwa", so that a name search
    /// matches only the user this test signed up.
    /// </summary>
    static string Unique(string name) => name + string.Concat(Enumerable.Range(0, 8).Select(_ => (char)('a' + Random.Shared.Next(26))));

    /// <summary>The owner searches the name on the add-view page and clicks "Přidat"; returns the user's id.</summary>
    static int AddView(Browser owner, int diary, string name)
    {
        owner.Get($"/dashboard/diary-views-add.aspx?id={diary}");
        owner.Post("SearchSubmit", new() { ["SearchQuery"] = name });
        // Accepts both a raw and an HTML-encoded ampersand before user=; int.Parse throws if the
        // search shows no add link.
        int user = int.Parse(Regex.Match(owner.Html, @"diary-views-add\.aspx\?id=\d+&(?:amp;)?user=(\d+)").Groups[1].Value);
        // The trailing "&" anchors the id, so user 12 cannot match a link for user 123.
        Follow(owner, "user=" + user + "&");
        return user;
    }

    [Fact]
    public void SignedRecordShowsOnTheDiaryPageWithItsSignature()
    {
        var b = new Browser();
        b.SignUp();
        int diary = DiaryTests.CreateDiary(b, "Rodinný dům Lipová");
        using var rsa = RSA.Create(2048);
        // The public modulus in base64, the form it takes inside an RSA XML key, which the diary
        // page is expected to show for the signer.
        var modulus = Convert.ToBase64String(rsa.ExportParameters(false).Modulus);

        AddRecord(b, diary, "Betonáž základových pasů, počasí jasno.", Today, Pfx("Ing. Petr Svoboda", rsa: rsa));
        Assert.Contains("Záznam do stavebního deníku byl vložen.", b.Text);

        b.Get($"/dashboard/diary.aspx?id={diary}");
        Assert.Contains("Betonáž základových pasů, počasí jasno.", b.Text);
        Assert.Contains("Podepsal Ing. Petr Svoboda", b.Text);
        Assert.Contains("Digitální podpis je v pořádku", b.Text);
        Assert.Contains("<Modulus>" + modulus + "</Modulus>", b.Text);
    }

    [Fact]
    public void EachRecordRuleAnswersItsMessageAndStoresNothing()
    {
        var b = new Browser();
        b.SignUp();
        int diary = DiaryTests.CreateDiary(b, "Garáž u domu");
        var good = Pfx("Jan Novák");
        // Steps run in order against one diary: every error step before the first successful entry
        // must store nothing, and the final step needs that stored record to test a date earlier
        // than an existing entry.
        var steps = new (string text, DateTime? day, byte[] pfx, string pass, string message)[]
        {
            (" ", Today, good, Pass, "Nevyplněn záznam o stavbě."),
            ("Výkop", null, good, Pass, "Nevybráno datum."),
            ("Výkop", Today, null, Pass, "Nevybrán certifikát k digitálnímu podpisu."),
            ("Výkop", Today, good, "", "Nezadáno heslo k privátnímu klíči."),
            ("Výkop", Today.AddDays(1), good, Pass, "Nelze vložit záznam s budoucím datem."),
            ("Výkop", Today, good, "spatne-heslo", "Nepodařilo se načíst váš certifikát."),
            ("Výkop", Today, Pfx("Jan Novák", withKey: false), Pass, "Certifikát neobsahuje soukromý klíč."),
            ("Výkop", Today, Pfx("Jan Novák", from: 1, to: 30), Pass, "Cerfitikát je platný od"),
            ("Výkop", Today, Pfx("Jan Novák", from: -30, to: -1), Pass, "Certifikát je platný do"),
            ("Zásyp", Today, good, Pass, "Záznam do stavebního deníku byl vložen."),
            ("Výkop", Today.AddDays(-1), good, Pass, "Nelze vložit záznam před existující záznam."),
        };
        foreach (var (text, day, pfx, pass, message) in steps)
        {
            AddRecord(b, diary, text, day, pfx, pass);
            Assert.Contains(message, b.Text);
        }

        b.Get($"/dashboard/diary.aspx?id={diary}");
        // Exactly one timeline item proves that only the one successful step stored a record.
        Assert.Single(Regex.Matches(b.Html, "class=\"timeline-item\""));
        Assert.DoesNotContain("Výkop", b.Text);
    }

    [Fact]
    public void CalendarDayShowsOnlyThatDaysRecordsAndResetShowsTheLatest()
    {
        var b = new Browser();
        b.SignUp();
        int diary = DiaryTests.CreateDiary(b, "Přístavba dílny");
        var pfx = Pfx("Jan Novák");
        // Records on two consecutive days, so that picking one day shows only that day's record.
        AddRecord(b, diary, "Vytyčení stavby", Today.AddDays(-1), pfx);
        AddRecord(b, diary, "Bednění stropu", Today, pfx);

        b.Get($"/dashboard/diary.aspx?id={diary}");
        PickDay(b, "DiaryCalendar", Today.AddDays(-1));
        Assert.Contains("Vytyčení stavby", b.Text);
        Assert.DoesNotContain("Bednění stropu", b.Text);

        // No record exists for tomorrow, so the page shows its empty-day message instead of any
        // record.
        PickDay(b, "DiaryCalendar", Today.AddDays(1));
        Assert.Contains("Vybranému datu neodpovídají žádné záznamy.", b.Text);
        Assert.DoesNotContain("Vytyčení stavby", b.Text);

        // Resetting clears the day filter and lists the records of both days again.
        b.Post("ResetCalendar");
        Assert.Contains("Vytyčení stavby", b.Text);
        Assert.Contains("Bednění stropu", b.Text);
    }

    /// <summary>
    /// Image bytes used as a valid upload and, under another name and type, as a refused one.
    /// </summary>
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

    [Fact]
    public void StampIsUploadedListedAndDeleted()
    {
        var b = new Browser();
        b.SignUp();
        int diary = DiaryTests.CreateDiary(b, "Kancelářská budova");
        b.Get($"/dashboard/diary-stamps.aspx?id={diary}");
        Assert.Contains("Žádné nahrané soubory.", b.Text);

        b.Post("SubmitFile", files: new() { ["UploadFile$InputFile"] = ("razitko.png", "image/png", Png) });
        Assert.Contains("Soubor byl nahrán.", b.Text);
        Assert.Contains("razitko.png", b.Text);
        Assert.Contains($"<img src=\"data:image/png;base64,{Convert.ToBase64String(Png)}\" alt=\"razitko.png\" />", b.Html);

        // The delete link carries the owner's session token.
        string delete = Href(b, "delete=");
        // Requested without the token, the delete is ignored, as the reload below still lists the
        // file.
        b.Get(WithoutToken(delete));
        b.Get($"/dashboard/diary-stamps.aspx?id={diary}");
        Assert.Contains("razitko.png", b.Text);
        // With the token the file is deleted and the browser is redirected back to the stamp list.
        b.Get(delete);
        Assert.Equal($"/dashboard/diary-stamps.aspx?id={diary}", b.Url.PathAndQuery);
        Assert.Contains("Žádné nahrané soubory.", b.Text);
    }

    [Fact]
    public void StampThatIsNotAnImageOrOneMegabyteIsRefused()
    {
        var b = new Browser();
        b.SignUp();
        int diary = DiaryTests.CreateDiary(b, "Rekonstrukce školy");
        b.Get($"/dashboard/diary-stamps.aspx?id={diary}");

        // The same bytes sent with a GIF name and content type are refused.
        b.Post("SubmitFile", files: new() { ["UploadFile$InputFile"] = ("razitko.gif", "image/gif", Png) });
        Assert.Contains("Je vyžadován obrázek JPEG, PNG nebo BMP.", b.Text);
        // 1,000,000 zero bytes labelled as PNG are refused for size.
        b.Post("SubmitFile", files: new() { ["UploadFile$InputFile"] = ("velke.png", "image/png", new byte[1_000_000]) });
        Assert.Contains("Soubor je příliš velký.", b.Text);
        // Neither refused upload was stored.
        Assert.Contains("Žádné nahrané soubory.", b.Text);
    }

    [Fact]
    public void OwnerFindsAUserGivesTheViewAndRemovesIt()
    {
        string last = Unique("Dvořák");
        // The user to be found is signed up in a separate browser that is never used again.
        new Browser().SignUp("Eva", last);
        var owner = new Browser();
        owner.SignUp();
        int diary = DiaryTests.CreateDiary(owner, "Sklad nářadí");

        owner.Get($"/dashboard/diary-views.aspx?id={diary}");
        Assert.Contains("Žádné náhledy do deníku.", owner.Text);
        Follow(owner, "diary-views-add.aspx");
        owner.Post("SearchSubmit", new() { ["SearchQuery"] = "Eva " + last });
        Assert.Contains($"Eva {last} Přidat", owner.Text);

        // The only user= link on the results page is the add link for the searched user.
        string add = Href(owner, "user=");
        // Without the token the owner is sent to the diary list, and the view is not added.
        owner.Get(WithoutToken(add));
        Assert.Equal("/dashboard/diaries.aspx", owner.Url.AbsolutePath);
        owner.Get(add);
        Assert.Equal("/dashboard/diary-views.aspx", owner.Url.AbsolutePath);
        Assert.Contains($"Eva {last} Odebrat", owner.Text);

        // After adding, the first user= link is the remove link on the views page.
        string remove = Href(owner, "user=");
        owner.Get(WithoutToken(remove));
        owner.Get($"/dashboard/diary-views.aspx?id={diary}");
        Assert.Contains($"Eva {last} Odebrat", owner.Text);
        owner.Get(remove);
        Assert.Contains("Žádné náhledy do deníku.", owner.Text);
        Assert.DoesNotContain(last, owner.Text);
    }

    [Fact]
    public void OwnerAndUnknownUserCannotBeGivenTheView()
    {
        string ownerLast = Unique("Veselý");
        var owner = new Browser();
        owner.SignUp("Karel", ownerLast);
        int diary = DiaryTests.CreateDiary(owner, "Chodník");
        var other = new Browser();
        other.SignUp();
        // Another user adds the owner to its own diary, only to learn the owner's id from the add
        // link.
        int ownerId = AddView(other, DiaryTests.CreateDiary(other, "Plot"), ownerLast);

        owner.Get($"/dashboard/diary-views-add.aspx?id={diary}");
        owner.Post("SearchSubmit", new() { ["SearchQuery"] = ownerLast });
        // Owners never appear in the search for their own diary.
        Assert.Contains("Nic nanelezeno.", owner.Text);
        owner.Post("SearchSubmit", new() { ["SearchQuery"] = "Novák" });
        // Any search result page supplies a session token for the crafted links below.
        string token = Regex.Match(owner.Html, "token=(\\w+)").Groups[1].Value;
        Assert.NotEmpty(token);
        // Both the owner's own id and an id that matches no user redirect to the diary list
        // without adding a view.
        foreach (int user in new[] { ownerId, int.MaxValue })
        {
            owner.Get($"/dashboard/diary-views-add.aspx?id={diary}&user={user}&token={token}");
            Assert.Equal("/dashboard/diaries.aspx", owner.Url.AbsolutePath);
        }
        owner.Get($"/dashboard/diary-views.aspx?id={diary}");
        Assert.Contains("Žádné náhledy do deníku.", owner.Text);
    }

    [Fact]
    public void ViewersOpenTheSharedDiaryReadOnlyUntilItIsClosed()
    {
        string[] names = { Unique("Horák"), Unique("Marek") };
        var viewers = names.Select(n => { var v = new Browser(); v.SignUp("Ota", n); return v; }).ToArray();
        var stranger = new Browser();
        stranger.SignUp();
        var owner = new Browser();
        owner.SignUp();
        string diaryName = Unique("Bytový dům ");
        int diary = DiaryTests.CreateDiary(owner, diaryName);
        foreach (var n in names) AddView(owner, diary, n);

        // Link fragments of editing actions: the owner's page must match at least one, a viewer's
        // page none.
        const string editing = "edit_diary|add-document|add-participant|diary-record|diary-stamps|diary-views|close-diary|delete=";
        owner.Get($"/dashboard/diary.aspx?id={diary}");
        Assert.Matches(editing, owner.Html);
        foreach (var viewer in viewers)   // the second viewer too (it used to be sent away)
        {
            viewer.Get("/dashboard/views.aspx");
            Assert.Contains(diaryName, viewer.Text);
            // The lookahead stops at the closing quote, so id=5 cannot match a link to id=50.
            Follow(viewer, $"diary\\.aspx\\?id={diary}(?=\")");
            Assert.Equal($"/dashboard/diary.aspx?id={diary}", viewer.Url.PathAndQuery);
            Assert.Contains(diaryName, viewer.Text);
            Assert.DoesNotMatch(editing, viewer.Html);
        }

        // A user without a view is redirected to the diary list.
        stranger.Get($"/dashboard/diary.aspx?id={diary}");
        Assert.Equal("/dashboard/diaries.aspx", stranger.Url.AbsolutePath);

        owner.Get($"/dashboard/close-diary.aspx?id={diary}");
        // Once the diary is closed, it no longer appears in a viewer's list.
        owner.Post("CloseDiarySubmit", new() { ["CloseDiaryPassword"] = "heslo123" });
        viewers[0].Get("/dashboard/views.aspx");
        Assert.DoesNotContain(diaryName, viewers[0].Text);
    }

    /// <summary>Sends the export page's form with the .pfx and its password.</summary>
    static void Export(Browser b, byte[] pfx, string pass = Pass) =>
        b.Post(null, new() { ["password"] = pass }, new() { ["certificate"] = ("podpis.pfx", "application/x-pkcs12", pfx) });

    static string Run(string program, string arguments)
    {
        // Only standard output is redirected; the tool writes it to the pipe read below.
        using var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(program, arguments) { RedirectStandardOutput = true });
        // Output is read to the end before waiting, so a full pipe cannot stall the child process.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    [Fact]
    public void ClosedDiaryExportsAsAPdfSignedWithTheOwnersCertificate()
    {
        var b = new Browser();
        b.SignUp();
        int diary = DiaryTests.CreateDiary(b, "Bytový dům Vinohrady");
        AddRecord(b, diary, "Výkop stavební jámy, odvoz zeminy.", Today, Pfx("Jan Novák"));
        // The diary is closed first; the last export test shows that an open diary is refused.
        DiaryTests.Close(b, diary);

        b.Get($"/dashboard/export-diary.aspx?id={diary}");
        Export(b, Pfx("Ing. Karel Dvořák"));
        // A successful export answers with the PDF itself, not with an HTML page.
        Assert.Equal("application/pdf", b.Response.Content.Headers.ContentType.MediaType);
        string file = Path.GetTempFileName();
        File.WriteAllBytes(file, b.Response.Content.ReadAsByteArrayAsync().Result);
        // With "-" as its output file, pdftotext writes the text to standard output.
        string text = Run("pdftotext", file + " -"), signature = Run("pdfsig", file);
        Assert.Contains("Bytový dům Vinohrady", text);
        Assert.Contains("Stavby Brno s.r.o.", text);
        Assert.Contains("Výkop stavební jámy, odvoz zeminy.", text);
        // pdfsig must find a valid signature made with the certificate sent to the export form,
        // not the one that signed the record.
        Assert.Contains("Signature is Valid.", signature);
        Assert.Contains("Common Name: Ing. Karel Dvořák", signature);
    }

    [Fact]
    public void ExportRefusesABadCertificateWithThePagesMessageAndAnOpenDiary()
    {
        var b = new Browser();
        b.SignUp();
        int open = DiaryTests.CreateDiary(b, "Hala Hostivař");
        int closed = DiaryTests.CreateDiary(b, "Sklad Hostivař");
        DiaryTests.Close(b, closed);
        b.Get($"/dashboard/export-diary.aspx?id={closed}");
        // The export page uses its own wording for a certificate that is not yet valid or has
        // expired.
        var steps = new (byte[] pfx, string pass, string message)[]
        {
            (Pfx("Jan Novák"), "spatne-heslo", "Nepodařilo se načíst váš certifikát."),
            (Pfx("Jan Novák", withKey: false), Pass, "Certifikát neobsahuje soukromý klíč."),
            (Pfx("Jan Novák", from: 1, to: 30), Pass, "Certifikát zatím není platný."),
            (Pfx("Jan Novák", from: -30, to: -1), Pass, "Překročena platnost certifikátu."),
        };
        foreach (var (pfx, pass, message) in steps)
        {
            Export(b, pfx, pass);
            // Each refusal keeps the user on the export page with its message.
            Assert.Equal("/dashboard/export-diary.aspx", b.Url.AbsolutePath);
            Assert.Contains(message, b.Text);
        }

        // the same form sent for a diary that is still open
        b.Html = b.Html.Replace($"export-diary.ashx?id={closed}", $"export-diary.ashx?id={open}");
        Export(b, Pfx("Jan Novák"));
        // Exporting an open diary redirects to the diary list.
        Assert.Equal("/dashboard/diaries.aspx", b.Url.AbsolutePath);
    }
}
