/*
 * Checks the pages and handlers open to an anonymous visitor, the local admin login and logout,
 * the sample PDF, and the redirect of anonymous dashboard requests to the login page. Each test
 * uses a fresh Browser, so no cookies are carried over from other tests.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Stavebni_Denik.Tests;

public class PublicTests
{
    [Theory]
    [InlineData("/", "Úvod - Stavební Deník")]
    [InlineData("/About.aspx", "O aplikaci - Stavební Deník")]
    public void PageOpensThroughTheMasterWithMenuAndSignInLink(string path, string title)
    {
        var browser = new Browser();
        browser.Get(path);
        Assert.Contains(title, browser.Text);
        // The menu item marked active must link to the path that was opened.
        Assert.Contains("<li class=\"active\"><a href=\"" + path + "\"", browser.Html);
        Assert.Contains("<a href=\"/logon.aspx\">", browser.Html);
        // every link of the page opens (file names keep their case on this host)
        foreach (Match link in Regex.Matches(browser.Html, "href=\"(/[^\"]*)\""))
        {
            var other = new Browser();
            other.Get(link.Groups[1].Value);
            // The path is passed as the assertion message, so a failing link is named.
            Assert.True(other.Response.IsSuccessStatusCode, link.Groups[1].Value);
        }
    }

    [Fact]
    public void LogInWithEmptyFieldsIsRefused()
    {
        var browser = new Browser();
        browser.LogIn("", "");
        // Empty fields are refused before any account lookup.
        Assert.Contains("Nezadané uživatelské jméno nebo heslo.", browser.Text);
    }

    [Fact]
    public void LocalAdminLogsInSeesNoDiariesAndSignsOut()
    {
        var browser = new Browser();
        browser.LogIn("admin", "admin");
        Assert.Equal("/dashboard/diaries.aspx", browser.Url.AbsolutePath);
        // Exactly one forms-authentication cookie must be set after the login.
        Assert.Single(browser.Cookies.GetCookies(new Uri(Browser.Site)), c => c.Name == ".MONOAUTH");
        // both lists come from the page's own queries through SqlClient and the SQL Server stand-in
        Assert.Equal(2, Regex.Matches(browser.Text, "Žádné stavební deníky\\.").Count);
        browser.Get("/");
        Assert.Contains("Administrátor", browser.Text);
        Assert.Contains("href=\"/signout.ashx\"", browser.Html);

        // Signing out redirects to the home page and removes the authentication cookie.
        browser.Get("/signout.ashx");
        Assert.Equal("/", browser.Url.AbsolutePath);
        Assert.DoesNotContain(browser.Cookies.GetCookies(new Uri(Browser.Site)), c => c.Name == ".MONOAUTH");
        Assert.Contains("přihlásit se", browser.Text);
    }

    [Fact]
    public void SamplePdfHoldsTheDiaryName()
    {
        var browser = new Browser();
        browser.Get("/Pdf_test.ashx");
        Assert.Equal("application/pdf", browser.Response.Content.Headers.ContentType.MediaType);
        // Html holds the response bytes decoded as UTF-8, so the PDF header and the diary name can
        // be found as text.
        Assert.StartsWith("%PDF", browser.Html);
        Assert.Contains("Novostavba", browser.Html);
    }

    [Fact]
    public void AnonymousDashboardRequestGoesToTheLoginPage()
    {
        var browser = new Browser();
        browser.Get("/dashboard/diaries.aspx");
        Assert.Equal("/logon.aspx", browser.Url.AbsolutePath);
        // ReturnUrl carries the requested path, URL-encoded with lowercase hex digits.
        Assert.Contains("ReturnUrl=%2fdashboard%2fdiaries.aspx", browser.Url.Query);
    }
}
