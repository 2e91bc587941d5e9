/*
 * Lets the signed-in user edit their name and degrees, and change their password; each change
 * needs the current password typed again. Every query uses the id from Extensions.UserID() and
 * opens its own connection. Page_LoadComplete runs after the click handlers, so after either
 * handler the form shows what is stored in the database. Message shows either the first check that
 * failed or a success note.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Stavebni_Denik.dashboard
{
    public partial class user : System.Web.UI.Page
    {
        /// <summary>
        /// Read when the page object is created, so a missing SQLServer entry throws there, before
        /// any handler runs.
        /// </summary>
        private readonly string connectionString = ConfigurationManager.ConnectionStrings["SQLServer"].ConnectionString;

        /// <summary>
        /// LoadComplete follows postback events, so this reload overwrites whatever the user typed,
        /// including values just rejected by validation, and shows the freshly saved values after
        /// an update. NULL degree columns become empty strings through ToString.
        /// </summary>
        protected void Page_LoadComplete(object sender, EventArgs e)
        {
            using(SqlConnection conn = new SqlConnection(connectionString))
            {
                using(SqlCommand comm = new SqlCommand(@"
                SELECT [first_name], [last_name], [degree_prefix], [degree_append]
                FROM [Users]
                WHERE [id] = @id", conn))
                {
                    comm.Parameters.AddWithValue("@id", Extensions.UserID());

                    conn.Open();
                    using(SqlDataReader reader = comm.ExecuteReader())
                    {
                        if(reader.HasRows)
                        {
                            // If more than one row matches, the last one wins; if none match, the
                            // boxes keep their current text.
                            while(reader.Read())
                            {
                                FirstName.Text = reader["first_name"].ToString();
                                LastName.Text = reader["last_name"].ToString();
                                DegreePrefix.Text = reader["degree_prefix"].ToString();
                                DegreeAppend.Text = reader["degree_append"].ToString();
                            }
                        }
                    }
                }
            }
        }

        protected void SubmitUser_Click(object sender, EventArgs e)
        {
            // Checks run in this order and stop at the first failure, so only one alert appears.
            // Lengths are measured after trimming, so "  Jan  " counts as 3 characters. A
            // 50-character name wrapped in spaces passes. Degrees have only an upper limit and may
            // be left empty.
            if(FirstName.Text.Trim() == string.Empty)
            {
                Message.Text = "Nevyplněno jméno.";
                Message.Type = global::Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else if(FirstName.Text.Trim().Length > 50)
            {
                Message.Text = "Jméno je moc dlouhé.";
                Message.Type = global::Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else if(LastName.Text.Trim() == string.Empty)
            {
                Message.Text = "Nevyplněno příjmění.";
                Message.Type = global::Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else if(LastName.Text.Trim().Length > 50)
            {
                Message.Text = "Příjmění je moc dlouhé.";
                Message.Type = global::Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else if(DegreePrefix.Text.Trim().Length > 50)
            {
                Message.Text = "Tituly před jménem jsou moc dlouhé.";
                Message.Type = global::Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else if(DegreeAppend.Text.Trim().Length > 50)
            {
                Message.Text = "Tituly za jménem jsou moc dlouhé.";
                Message.Type = global::Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else
            {
                // Kontrola hesla
                bool passwordValid = false;
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    using (SqlCommand comm = new SqlCommand("SELECT password, salt FROM users WHERE id = @id", conn))
                    {
                        comm.Parameters.AddWithValue("@id", Extensions.UserID());

                        conn.Open();
                        using (SqlDataReader reader = comm.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // Hashes the entered current password with the stored salt and
                                    // compares the result to the stored hash as strings. A
                                    // mismatch sets an alert and leaves the method before any
                                    // update.
                                    if (Extensions.HashPassword(Password_user.Text, reader["salt"].ToString()) == reader["password"].ToString())
                                    {
                                        passwordValid = true;
                                    }
                                    else
                                    {
                                        Message.Text = "Špatné současné heslo.";
                                        Message.Type = global::Stavebni_Denik.Controls.Message.TypeOption.Alert;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }

                // Pokud je vyplneno spravne heslo, prenastaveni udaju
                if(passwordValid)
                {
                    // Reached only after a matching row. If the id finds no row, passwordValid
                    // stays false and the method ends with no update and no message.
                    using(SqlConnection conn = new SqlConnection(connectionString))
                    {
                        using (SqlCommand comm = new SqlCommand(@"
                    UPDATE [Users]
                    SET [first_name] = @first_name
                       ,[last_name] = @last_name
                       ,[degree_prefix] = @degree_prefix
                       ,[degree_append] = @degree_append
                    WHERE [id] = @id", conn))
                        {
                            comm.Parameters.AddWithValue("@first_name", FirstName.Text.Trim());
                            comm.Parameters.AddWithValue("@last_name", LastName.Text.Trim());
                            // A degree box that is empty or holds only spaces is stored as NULL
                            // rather than an empty string. Names are always stored trimmed.
                            comm.Parameters.AddWithValue("@degree_prefix", string.IsNullOrWhiteSpace(DegreePrefix.Text.Trim()) ? (object)DBNull.Value : DegreePrefix.Text.Trim());
                            comm.Parameters.AddWithValue("@degree_append", string.IsNullOrWhiteSpace(DegreeAppend.Text.Trim()) ? (object)DBNull.Value : DegreeAppend.Text.Trim());
                            comm.Parameters.AddWithValue("@id", Extensions.UserID());

                            conn.Open();
                            comm.ExecuteNonQuery();
                        }
                    }

                    // Set after the update runs; the following LoadComplete then refills the
                    // fields from the row just written.
                    Message.Text = "Osobní údaje byly upraveny.";
                    Message.Type = global::Stavebni_Denik.Controls.Message.TypeOption.OK;
                }
            }
        }

        protected void SubmitPassword_Click(object sender, EventArgs e)
        {
            // The new password is checked untrimmed, so spaces count: "ab cd" has length 5 and
            // passes, while "abcd" fails as too short. The length must be 5 to 50 and both boxes
            // must match.
            if(Password_new1.Text == String.Empty)
            {
                Message.Text = "Nezadáno heslo.";
                Message.Type = global::Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else if(Password_new1.Text.Length < 5)
            {
                Message.Text = "Heslo je příliš krátké.";
                Message.Type = global::Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else if(Password_new1.Text.Length > 50)
            {
                Message.Text = "Heslo je příliš dlouhé.";
                Message.Type = global::Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else if(Password_new1.Text != Password_new2.Text)
            {
                Message.Text = "Hesla nejsou shodná.";
                Message.Type = global::Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else
            {
                // Kontrola hesla
                bool passwordValid = false;
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    using (SqlCommand comm = new SqlCommand("SELECT password, salt FROM users WHERE id = @id", conn))
                    {
                        comm.Parameters.AddWithValue("@id", Extensions.UserID());

                        conn.Open();
                        using (SqlDataReader reader = comm.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // Same current-password check as in SubmitUser_Click, but
                                    // against the Password_password box.
                                    if (Extensions.HashPassword(Password_password.Text, reader["salt"].ToString()) == reader["password"].ToString())
                                    {
                                        passwordValid = true;
                                    }
                                    else
                                    {
                                        Message.Text = "Špatné současné heslo.";
                                        Message.Type = global::Stavebni_Denik.Controls.Message.TypeOption.Alert;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }

                // Získat salt
                string salt = string.Empty;
                // Reads the salt again in its own query. The new password is hashed with this same
                // stored salt, so the salt itself does not change.
                using(SqlConnection conn = new SqlConnection(connectionString))
                {
                    using(SqlCommand comm = new SqlCommand(@"
                SELECT [salt]
                FROM [Users]
                WHERE [id] = @id", conn))
                    {
                        comm.Parameters.AddWithValue("@id", Extensions.UserID());

                        conn.Open();
                        using(SqlDataReader reader = comm.ExecuteReader())
                        {
                            if(reader.HasRows)
                            {
                                while(reader.Read())
                                {
                                    salt = reader["salt"].ToString();
                                }
                            }
                        }
                    }
                }

                // Pokud je vyplneno spravne heslo, prenastaveni udaju
                if (!string.IsNullOrEmpty(salt) && passwordValid)
                {
                    // Both conditions are needed. A missing row leaves salt empty and
                    // passwordValid false, and either one skips the update with no message.
                    using (SqlConnection conn = new SqlConnection(connectionString))
                    {
                        using (SqlCommand comm = new SqlCommand(@"
                    UPDATE [Users]
                    SET [password] = @password
                    WHERE [id] = @id", conn))
                        {
                            // The stored value is whatever Extensions.HashPassword returns for the
                            // new text and salt, the same form the checks above compare against.
                            comm.Parameters.AddWithValue("@password", Extensions.HashPassword(Password_new1.Text, salt));
                            comm.Parameters.AddWithValue("@id", Extensions.UserID());

                            conn.Open();
                            comm.ExecuteNonQuery();
                        }
                    }

                    Message.Text = "Heslo bylo změněno.";
                    Message.Type = global::Stavebni_Denik.Controls.Message.TypeOption.OK;
                }
            }
        }
    }
}
