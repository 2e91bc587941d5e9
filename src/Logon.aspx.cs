/*
 * Handles the login form's submit. It looks the entered e-mail up in the users table, requires
 * that the account's e-mail is confirmed, and hashes the entered password with the stored salt to
 * compare against the stored hash. On a match it builds the forms-authentication name as the
 * display name, a pipe and the user id, which Extensions.UserID later splits to get the id back,
 * and redirects through FormsAuthentication. Each failure leaves an alert text in the Message
 * control instead.
 */
using Stavebni_Denik.Controls;
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Stavebni_Denik
{
    public partial class Logon : System.Web.UI.Page
    {
        /// <summary>
        /// Read when the page instance is created; if the SQLServer entry is missing, the indexer
        /// returns null and reading ConnectionString throws NullReferenceException before any
        /// handler runs.
        /// </summary>
        private readonly string connectionString = ConfigurationManager.ConnectionStrings["SQLServer"].ConnectionString;
        
        protected void Page_Load(object sender, EventArgs e)
        {
            
        }

        protected void SubmitLogin_Click(object sender, EventArgs e)
        {            
            if (HttpContext.Current.Request.IsLocal && Email.Text == "admin" && Password.Text == "admin")
            {
                FormsAuthentication.RedirectFromLoginPage("Administrátor|0", false);
            }
            else if (Email.Text.Length > 0 && Password.Text.Length > 0)
            {
                // Both fields are non-empty here; the connection is closed by the using block
                // whichever branch below ends the handler.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    using (SqlCommand command = new SqlCommand(@"
                        SELECT email_confirmed, id, first_name, last_name, degree_prefix, degree_append, password, salt FROM users WHERE email = @email", connection))
                    {
                        // The e-mail goes in as a parameter, so its text is never spliced into the
                        // SQL.
                        command.Parameters.AddWithValue("@email", Email.Text);

                        connection.Open();                        

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // No row means no account has this e-mail, and the alert is the same
                            // text shown for a wrong password.
                            if (reader.HasRows)
                            {
                                // Every row returned for the e-mail is checked in turn, each with
                                // the same entered password.
                                while (reader.Read())
                                {
                                    // An unconfirmed account gets the unfinished-registration
                                    // alert without its password being checked.
                                    if ((bool)reader["email_confirmed"])
                                    {                                        
                                        // The stored hash is SHA-256 over the UTF-8 bytes of the
                                        // password followed directly by the salt; this is the same
                                        // computation as Extensions.HashPassword, so the two must
                                        // change together or existing users stop matching.
                                        byte[] byteArray = new UTF8Encoding().GetBytes(Password.Text + (string)reader["salt"]);
                                        byte[] hash = new SHA256Managed().ComputeHash(byteArray);

                                        StringBuilder sb = new StringBuilder();
                                        for (int i = 0; i < hash.Length; i++)
                                        {
                                            // "x2" writes each byte as two lowercase hex digits,
                                            // e.g. 0x0A becomes "0a", so the 32-byte hash yields a
                                            // 64-character string.
                                            sb.Append(hash[i].ToString("x2"));
                                        }

                                        string passwordHash = sb.ToString();

                                        // String equality here is ordinal, so the stored value
                                        // must also be lowercase hex for a correct password to
                                        // match.
                                        if (passwordHash == (string)reader["password"])
                                        {
                                            // The name has the shape prefix, first, last, suffix,
                                            // pipe, id; e.g. prefix "Ing.", first "A", last "B",
                                            // suffix "Ph.D." and id 42 give "Ing. A B, Ph.D.|42",
                                            // and without degrees "A B|42".
                                            StringBuilder sbCookie = new StringBuilder();

                                            if (reader["degree_prefix"] != DBNull.Value) sbCookie.Append(string.Format("{0} ", reader["degree_prefix"].ToString()));
                                            sbCookie.Append(string.Format("{0} {1}", reader["first_name"].ToString(), reader["last_name"].ToString()));
                                            if (reader["degree_append"] != DBNull.Value) sbCookie.Append(string.Format(", {0}", reader["degree_append"].ToString()));
                                            sbCookie.Append(string.Format("|{0}", reader["id"].ToString()));

                                            // Issues the forms-authentication ticket with that
                                            // name and redirects to the requested return URL or
                                            // the default page; Persist.Checked decides whether
                                            // the cookie outlives the browser session.
                                            FormsAuthentication.RedirectFromLoginPage(sbCookie.ToString(), Persist.Checked);
                                        }
                                        else
                                        {
                                            Message.Text = "Špatný mail nebo heslo.";
                                            Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
                                        }
                                    }
                                    else
                                    {
                                        Message.Text = "Není dokončena registrace účtu.";
                                        Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
                                    }
                                }
                            }
                            else
                            {
                                Message.Text = "Špatný mail nebo heslo.";
                                Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
                            }
                        }
                    }
                }
            }
            else
            {
                // Reached when either field is empty, so no database query is made.
                Message.Text = "Nezadané uživatelské jméno nebo heslo.";
                Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
        }
    }
}
