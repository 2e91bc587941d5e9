/*
 * Sends the registration-confirmation email. The HTML template, with its stylesheet inlined in
 * place of [stylesheet], is loaded once. Each call fills in the recipient address and link and
 * sends the message over SSL SMTP, taking server, port and credentials from appSettings.
 */
using System;
using System.Web;
using System.Net;
using System.Net.Mail;
using System.Configuration;
using System.IO;

namespace Stavebni_Denik
{
    public static class EmailSender
    {
        /// <summary>
        /// Static initializers run on first use of the class and call HttpContext.Current, so the
        /// class must first be touched during a request; after that both files are read only once.
        /// </summary>
        private static string css = File.ReadAllText(HttpContext.Current.Server.MapPath("~/App_Data/EmailTemplates/style.css"));
        private static string confirmEmail = File.ReadAllText(HttpContext.Current.Server.MapPath("~/App_Data/EmailTemplates/confirm-email.html")).Replace("[stylesheet]", css);

        // odeslání emailu pro ověření nového emailu
        public static void SendConfirmEmail(string email, string link)
        {
            using (SmtpClient smtpClient = new SmtpClient(ConfigurationManager.AppSettings["EmailSmtp"]))
            {
                NetworkCredential networkCredential = new NetworkCredential(ConfigurationManager.AppSettings["EmailUsername"], ConfigurationManager.AppSettings["EmailPassword"]);

                // int.Parse throws if EmailPort is missing or not a whole number, before anything
                // is sent.
                smtpClient.Port = int.Parse(ConfigurationManager.AppSettings["EmailPort"]);
                smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtpClient.UseDefaultCredentials = false;
                smtpClient.EnableSsl = true;
                smtpClient.Credentials = networkCredential;

                // The sender address is the same EmailUsername setting used for SMTP login.
                using (MailMessage mailMessage = new MailMessage(ConfigurationManager.AppSettings["EmailUsername"], email))
                {
                    mailMessage.IsBodyHtml = true;
                    mailMessage.Subject = "Stavební Deník - dokončení registrace";
                    mailMessage.Body = confirmEmail.Replace("[email]", email).Replace("[link]", link);

                    smtpClient.Send(mailMessage);
                }
            }
        }
    }
}
