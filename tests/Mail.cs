using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Stavebni_Denik.Tests;

/// <summary>Reads the messages that the mail stand-in keeps in its Maildir (MAILDIR).</summary>
public static class Mail
{
    static readonly string Maildir = Environment.GetEnvironmentVariable("MAILDIR") ?? "../.run/smtp/maildir";

    /// <summary>The decoded bodies of the messages sent to the address.</summary>
    public static List<string> To(string email)
    {
        var bodies = new List<string>();
        foreach (var file in Directory.GetFiles(Path.Combine(Maildir, "new")))
        {
            string message = File.ReadAllText(file).Replace("\r\n", "\n");
            int split = message.IndexOf("\n\n");
            string headers = message[..split], body = message[(split + 2)..];
            if (!Regex.IsMatch(headers, "^To: .*" + Regex.Escape(email), RegexOptions.Multiline | RegexOptions.IgnoreCase)) continue;
            if (headers.Contains("Content-Transfer-Encoding: base64"))
                body = Encoding.UTF8.GetString(Convert.FromBase64String(body.Replace("\n", "")));
            else if (headers.Contains("Content-Transfer-Encoding: quoted-printable"))
                body = Encoding.UTF8.GetString(Regex.Replace(body.Replace("=\n", ""), "=([0-9A-F]{2})|.", m => m.Groups[1].Success ? ((char)Convert.ToByte(m.Groups[1].Value, 16)).ToString() : m.Value, RegexOptions.Singleline).Select(c => (byte)c).ToArray());
            bodies.Add(body);
        }
        return bodies;
    }

    /// <summary>The path and query of the confirmation link in the one e-mail sent to the address.</summary>
    public static string ConfirmationLink(string email)
    {
        string link = WebUtility.HtmlDecode(Regex.Match(Assert.Single(To(email)), "href=\"([^\"]+)\"").Groups[1].Value);
        return new Uri(link).PathAndQuery;
    }
}
