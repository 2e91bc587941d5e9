/*
 * Completes registration by checking the email and token from the query string against the users
 * table. If the account is still unconfirmed and the token matches, it marks the account
 * confirmed. ConfirmEmail reads on one connection, then updates on a second one, and returns Czech
 * HTML paragraphs describing the outcome.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Configuration;

namespace Stavebni_Denik
{
    public partial class confirm_email : Page
    {
        protected Stavebni_Denik.Controls.Message Message;

        // načtení připojovacího řetětce do db ze souboru web.config kvůli možnosti snadné editace při nasazení aplikace na server
        private readonly string connectionString = ConfigurationManager.ConnectionStrings["SQLServer"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The returned HTML is never empty: each row read either adds a message or sets ok, no
        /// rows adds the not-found message, and ok adds the success message. If several rows share
        /// one address, messages from different rows can appear together.
        /// </summary>
        public string ConfirmEmail()
        {
            // QueryString has already URL-decoded both values, so they compare against the stored
            // values in plain form. A missing address finds no account.
            string token = HttpContext.Current.Request.QueryString["token"];
            string email = HttpContext.Current.Request.QueryString["email"] ?? string.Empty;

            bool ok = false;
            StringBuilder msg = new StringBuilder();

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("SELECT email, email_confirmed, email_token FROM users WHERE email = @email", connection))
                {
                    cmd.Parameters.AddWithValue("@email", email);

                    connection.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                if ((bool)reader["email_confirmed"] == false)
                                {
                                    // Both values are compared with C#'s ordinal, case-sensitive
                                    // equality, so the address must match its stored spelling
                                    // exactly even where the database matched it under a looser
                                    // collation; a missing token is null and never equals the
                                    // stored token's string.
                                    if (reader["email"].ToString() == email && reader["email_token"].ToString() == token)
                                    {
                                        ok = true;
                                    }
                                    else
                                    {
                                        msg.Append("<p>Nepodařilo se ověřit emailovou adresu.</p>");
                                    }
                                }
                                else
                                {
                                    msg.Append("<p>Emailová adresa je již ověřena.</p>");
                                }
                            }
                        }
                        else
                        {
                            msg.Append("<p>Účet nebyl nalezen.</p>");
                        }
                    }
                }
            }

            // Runs only after the reader and its connection are disposed; the update sets the flag
            // on every row with this address.
            if (ok)
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("UPDATE [users] SET [email_confirmed] = @email_confirmed WHERE [email] = @email", connection))
                    {
                        cmd.Parameters.AddWithValue("@email_confirmed", true);
                        cmd.Parameters.AddWithValue("@email", email);

                        connection.Open();
                        cmd.ExecuteNonQuery();
                    }
                }
                msg.Append("<p>Vaše emailová adresa je ověřena a registace dokončena. Můžete se <a href=\"/logon.aspx\">přihlásit</a>.</p>");
            }

            return msg.ToString();
        }
    }
}
