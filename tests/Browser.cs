using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;

namespace Stavebni_Denik.Tests;

/// <summary>
/// Uses the running site as a browser does: keeps cookies, follows redirects, and posts a page's
/// form back with its hidden fields (__VIEWSTATE, __EVENTVALIDATION, ...) and the clicked button.
/// Controls are named by their ID; the helper finds the full name (ctl00$BodyPlaceHolder$ID).
/// </summary>
public class Browser
{
    public static readonly string Site = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080";

    public readonly CookieContainer Cookies = new();
    readonly HttpClient http;
    public string Html = "";
    public Uri Url;
    public HttpResponseMessage Response;

    public Browser(bool followRedirects = true)
    {
        http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = followRedirects });
    }

    /// <summary>The page as text a person reads: no tags, entities decoded, spaces collapsed.</summary>
    public string Text => Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(Html, "<script.*?</script>|<[^>]+>", " ", RegexOptions.Singleline)), @"\s+", " ");

    public string Get(string path) => Send(new HttpRequestMessage(HttpMethod.Get, new Uri(new Uri(Site), path)));

    /// <summary>Posts the form as the button (or, with target, a __doPostBack call) would.</summary>
    public string Post(string button, Dictionary<string, string> values = null, Dictionary<string, (string name, string type, byte[] data)> files = null, string target = null, string argument = "")
    {
        var fields = FormFields();
        // a null value leaves the control out, as an unchecked box is
        foreach (var (id, value) in values ?? new())
            if (value == null) fields.Remove(FullName(id)); else fields[FullName(id)] = value;
        string action = WebUtility.HtmlDecode(Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
        if (button != null)
        {
            string name = FullName(button);
            var tag = Regex.Match(Html, "<input[^>]*name=\"" + Regex.Escape(name) + "\"[^>]*>").Value;
            fields[name] = WebUtility.HtmlDecode(Regex.Match(tag, "value=\"([^\"]*)\"").Groups[1].Value);
            // a button with PostBackUrl sends the form to that page (cross-page posting)
            var crossPage = Regex.Match(WebUtility.HtmlDecode(tag), "WebForm_DoPostback\\(\"[^\"]*\",\"[^\"]*\",\"([^\"]+)\"");
            if (crossPage.Success) action = crossPage.Groups[1].Value;
        }
        if (target != null)
        {
            fields["__EVENTTARGET"] = FullName(target);
            fields["__EVENTARGUMENT"] = argument;
        }
        HttpContent content;
        if (files == null)
            content = new FormUrlEncodedContent(fields);
        else
        {
            var multipart = new MultipartFormDataContent();
            foreach (var (name, value) in fields) multipart.Add(new StringContent(value), name);
            foreach (var (id, file) in files)
            {
                var part = new ByteArrayContent(file.data);
                part.Headers.ContentType = new MediaTypeHeaderValue(file.type);
                multipart.Add(part, FullName(id), file.name);
            }
            content = multipart;
        }
        return Send(new HttpRequestMessage(HttpMethod.Post, new Uri(Url, action)) { Content = content });
    }

    string Send(HttpRequestMessage request)
    {
        Response = http.Send(request);
        Url = Response.RequestMessage.RequestUri;
        Html = Encoding.UTF8.GetString(Response.Content.ReadAsByteArrayAsync().Result);
        return Html;
    }

    /// <summary>The full name of the control whose ID (or the end of its name) is given.</summary>
    public string FullName(string id)
    {
        foreach (Match m in Regex.Matches(Html, "name=\"([^\"]+)\""))
        {
            string name = WebUtility.HtmlDecode(m.Groups[1].Value);
            if (name == id || name.EndsWith("$" + id)) return name;
        }
        return id;
    }

    /// <summary>What the form sends as it stands: text, hidden and password inputs, checked boxes, text areas, selected options.</summary>
    public Dictionary<string, string> FormFields()
    {
        var fields = new Dictionary<string, string>();
        string Attr(string tag, string attr) => WebUtility.HtmlDecode(Regex.Match(tag, attr + "=\"([^\"]*)\"").Groups[1].Value);
        foreach (Match m in Regex.Matches(Html, "<input[^>]*>"))
        {
            string type = Attr(m.Value, "type"), name = Attr(m.Value, "name");
            if (name == "" || type is "submit" or "file" or "image" || (type is "checkbox" or "radio" && !m.Value.Contains("checked"))) continue;
            fields[name] = type is "checkbox" && Attr(m.Value, "value") == "" ? "on" : Attr(m.Value, "value");
        }
        foreach (Match m in Regex.Matches(Html, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
            fields[WebUtility.HtmlDecode(m.Groups[1].Value)] = WebUtility.HtmlDecode(m.Groups[2].Value.TrimStart('\r', '\n'));
        foreach (Match m in Regex.Matches(Html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
        {
            var option = Regex.Match(m.Groups[2].Value, "<option[^>]*selected=\"selected\"[^>]*value=\"([^\"]*)\"");
            if (!option.Success) option = Regex.Match(m.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"");
            fields[WebUtility.HtmlDecode(m.Groups[1].Value)] = WebUtility.HtmlDecode(option.Groups[1].Value);
        }
        return fields;
    }

    /// <summary>An e-mail address that no account has yet.</summary>
    public static string NewEmail() => $"ucet{Guid.NewGuid():N}"[..20] + "@example.cz";

    /// <summary>Fills in and sends the registration form; the fields not given get good values.</summary>
    public string Register(string email, string password = "heslo123", Dictionary<string, string> values = null)
    {
        Get("/Registration.aspx");
        var form = new Dictionary<string, string> { ["FirstName"] = "Jan", ["LastName"] = "Novák", ["Email"] = email, ["Password1"] = password, ["Password2"] = password, ["PrivacyCheckBox"] = "on" };
        foreach (var (id, value) in values ?? new()) form[id] = value;
        return Post("SubmitRegistration", form);
    }

    /// <summary>Registers a new account, confirms it from its e-mail and signs in; returns its e-mail.</summary>
    public string SignUp(string firstName = "Jan", string lastName = "Novák", string password = "heslo123")
    {
        string email = NewEmail();
        Register(email, password, new() { ["FirstName"] = firstName, ["LastName"] = lastName });
        Get(Mail.ConfirmationLink(email));
        LogIn(email, password);
        return email;
    }

    /// <summary>Signs in on the login page with the given e-mail (or admin) and password.</summary>
    public string LogIn(string email, string password)
    {
        Get("/logon.aspx");
        return Post("SubmitLogin", new() { ["Email"] = email, ["Password"] = password });
    }
}
