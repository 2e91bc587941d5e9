/*
 * Drives registration, e-mail confirmation, login and the My Account page of the running site
 * through Browser, and reads the sent mail through Mail. Each test starts from a fresh address
 * from Browser.NewEmail, so accounts and mail left by earlier runs do not affect it. Tests that
 * need a confirmed, signed-in account call SignUp, which registers Jan Novák with heslo123,
 * follows the confirmation link and logs in.
 */
using Xunit;

namespace Stavebni_Denik.Tests;

public class AccountTests
{
    [Theory]
    [InlineData("PrivacyCheckBox", null, "Není souhlas se zpracováním osobních údajů.")]
    [InlineData("FirstName", " ", "Nevyplněno jméno.")]
    [InlineData("FirstName", "J", "Jméno je moc dlouhé.")]
    [InlineData("LastName", "", "Nevyplněno příjmění.")]
    [InlineData("LastName", "N", "Příjmění je moc dlouhé.")]
    [InlineData("DegreePrefix", "I", "Tituly před jménem jsou moc dlouhé.")]
    [InlineData("DegreeAppend", "P", "Tituly za jménem jsou moc dlouhé.")]
    [InlineData("Email", "jan.novak", "Špatný email.")]
    [InlineData("Email", "@example.cz", "Email je moc dlouhý.")]
    [InlineData("Password1", "", "Nezadáno heslo.")]
    [InlineData("Password1", "abcd", "Heslo je příliš krátké.")]
    [InlineData("Password1", "h", "Heslo je příliš dlouhé.")]
    [InlineData("Password2", "jine-heslo", "Hesla nejsou shodná.")]
    public void RegistrationRefusesABadField(string field, string value, string message)
    {
        // a one-letter value stands for one just over the 50 characters allowed
        if (value?.Length == 1 && value != " ") value = value.PadRight(51, 'x');
        // Forty x's plus the 11 characters of "@example.cz" give 51 characters, one over the
        // limit.
        if (value == "@example.cz") value = new string('x', 40) + value;
        // A new address per case means any message found for it afterwards could only come from
        // this attempt.
        string email = Browser.NewEmail();
        var browser = new Browser();
        // Register sends the password as both Password1 and Password2, so a bad Password1 trips
        // only its own rule and not the mismatch rule. For the Password2 case the pair becomes
        // heslo123 and jine-heslo.
        string password = field == "Password1" ? value : "heslo123";
        // A null value, as for PrivacyCheckBox, makes Post drop the control entirely, which is how
        // an unchecked box is sent.
        browser.Register(email, password, new() { [field] = value });
        Assert.Contains(message, browser.Text);
        // A refused registration must not send a confirmation mail.
        Assert.Empty(Mail.To(email));
    }

    [Fact]
    public void RegistrationStoresTheAccountAndSendsTheConfirmationLink()
    {
        string email = Browser.NewEmail();
        var browser = new Browser();
        browser.Register(email);
        Assert.Contains("Byl zaslán potvrzovací email na zadanou emailovou adresu.", browser.Text);
        // ConfirmationLink asserts that exactly one message went to the address and returns only
        // its path and query.
        string link = Mail.ConfirmationLink(email);
        Assert.Matches("^/confirm-email.aspx\\?token=.+&email=", link);

        // A second registration with the same address is refused, and Assert.Single shows that it
        // sent no second mail.
        browser.Register(email);
        Assert.Contains("Email je již zaregistrován.", browser.Text);
        Assert.Single(Mail.To(email));
    }

    [Fact]
    public void ConfirmationLinkConfirmsOnceAndRefusesWrongTokenOrAddress()
    {
        string email = Browser.NewEmail();
        var browser = new Browser();
        browser.Register(email);
        string link = Mail.ConfirmationLink(email);

        // Prefixing x to the token keeps the address valid, so the account is found but
        // verification fails.
        browser.Get(link.Replace("token=", "token=x"));
        Assert.Contains("Nepodařilo se ověřit emailovou adresu.", browser.Text);
        // Prefixing x to the address means no account matches, whatever the token.
        browser.Get(link.Replace("email=", "email=x"));
        Assert.Contains("Účet nebyl nalezen.", browser.Text);
        browser.Get(link);
        Assert.Contains("Vaše emailová adresa je ověřena a registace dokončena.", browser.Text);
        // The same link works only once; a repeat reports that the address is already confirmed.
        browser.Get(link);
        Assert.Contains("Emailová adresa je již ověřena.", browser.Text);

        // an address with a plus sign comes encoded in the link and is confirmed too
        string plus = Browser.NewEmail().Replace("@", "+stavba@");
        browser.Register(plus);
        browser.Get(Mail.ConfirmationLink(plus));
        Assert.Contains("Vaše emailová adresa je ověřena a registace dokončena.", browser.Text);
    }

    [Fact]
    public void LogInWaitsForConfirmationAndChecksThePassword()
    {
        string email = Browser.NewEmail();
        var browser = new Browser();
        // The titles are given so that the greeting checked at the end shows them around the name.
        browser.Register(email, "heslo123", new() { ["DegreePrefix"] = "Ing.", ["DegreeAppend"] = "Ph.D." });
        browser.LogIn(email, "heslo123");
        // The correct password is still refused until the address is confirmed.
        Assert.Contains("Není dokončena registrace účtu.", browser.Text);

        browser.Get(Mail.ConfirmationLink(email));
        browser.LogIn(email, "spatne-heslo");
        Assert.Contains("Špatný mail nebo heslo.", browser.Text);
        // An unknown address gets the same message as a wrong password.
        browser.LogIn("nikdo@example.cz", "heslo123");
        Assert.Contains("Špatný mail nebo heslo.", browser.Text);

        browser.LogIn(email, "heslo123");
        // The successful post redirects, and the browser follows it to the diary list.
        Assert.Equal("/dashboard/diaries.aspx", browser.Url.AbsolutePath);
        Assert.Contains("Ing. Jan Novák, Ph.D. odhlásit se", browser.Text);
    }

    [Fact]
    public void MyAccountChangesNameAndTitlesOnlyWithTheCurrentPassword()
    {
        var browser = new Browser();
        browser.SignUp();
        browser.Get("/dashboard/user.aspx");
        // Every change on this form needs the current password, so a wrong one rejects the whole
        // post.
        browser.Post("SubmitUser", new() { ["FirstName"] = "Karel", ["DegreePrefix"] = "Bc.", ["Password_user"] = "spatne" });
        Assert.Contains("Špatné současné heslo.", browser.Text);
        browser.Get("/dashboard/user.aspx");
        // Reloading the page shows that the refused post changed nothing; FullName maps the
        // control ID to the name the page renders.
        Assert.Equal("Jan", browser.FormFields()[browser.FullName("FirstName")]);

        // The empty name is rejected even though the password is right.
        browser.Post("SubmitUser", new() { ["FirstName"] = "", ["Password_user"] = "heslo123" });
        Assert.Contains("Nevyplněno jméno.", browser.Text);

        browser.Post("SubmitUser", new() { ["FirstName"] = "Karel", ["DegreePrefix"] = "Bc.", ["DegreeAppend"] = "DiS.", ["Password_user"] = "heslo123" });
        Assert.Contains("Osobní údaje byly upraveny.", browser.Text);
        browser.Get("/dashboard/user.aspx");
        var fields = browser.FormFields();
        Assert.Equal(("Bc.", "Karel", "DiS."), (fields[browser.FullName("DegreePrefix")], fields[browser.FullName("FirstName")], fields[browser.FullName("DegreeAppend")]));
    }

    [Fact]
    public void MyAccountChangesThePassword()
    {
        var browser = new Browser();
        string email = browser.SignUp();
        browser.Get("/dashboard/user.aspx");
        // The cases run in order on the page that each post returns. Only the last one changes the
        // password, so every earlier case still uses heslo123 as the current one.
        foreach (var (current, new1, new2, message) in new[] {
            ("heslo123", "", "", "Nezadáno heslo."),
            ("heslo123", "abc", "abc", "Heslo je příliš krátké."),
            ("heslo123", new string('h', 51), new string('h', 51), "Heslo je příliš dlouhé."),
            ("heslo123", "nove-heslo", "jine-heslo", "Hesla nejsou shodná."),
            ("spatne", "nove-heslo", "nove-heslo", "Špatné současné heslo."),
            ("heslo123", "nove-heslo", "nove-heslo", "Heslo bylo změněno.") })
        {
            browser.Post("SubmitPassword", new() { ["Password_password"] = current, ["Password_new1"] = new1, ["Password_new2"] = new2 });
            Assert.Contains(message, browser.Text);
        }

        // A second Browser has its own cookies, so its login checks the stored password rather
        // than the existing session.
        var other = new Browser();
        other.LogIn(email, "heslo123");
        Assert.Contains("Špatný mail nebo heslo.", other.Text);
        other.LogIn(email, "nove-heslo");
        Assert.Equal("/dashboard/diaries.aspx", other.Url.AbsolutePath);
    }
}
