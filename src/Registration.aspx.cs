/*
 * Handles the sign-up form. The button handler walks a fixed chain of field checks, and the first
 * check that fails writes its alert into the Message control and stops. When every field passes,
 * it queries the users table for the entered email, then builds a random salt and a confirmation
 * token and hashes the password. It then sends the confirmation mail with a link carrying the
 * token and email, and inserts the new unconfirmed user row. Each outcome is reported only through
 * Message.Text and Message.Type; the page does not redirect.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;
using System.ComponentModel.DataAnnotations;
using System.Web.UI.WebControls;

namespace Stavebni_Denik
{
    public class Registration : System.Web.UI.Page
    {
        protected Stavebni_Denik.Controls.Message Message;
        protected TextBox FirstName;
        protected TextBox LastName;
        protected TextBox DegreePrefix;
        protected TextBox DegreeAppend;
        protected TextBox Email;
        protected TextBox Password1;
        protected TextBox Password2;
        protected CheckBox PrivacyCheckBox;
        protected Button SubmitRegistration;

        /// <summary>
        /// Read when the page object is constructed, so a missing "SQLServer" connection string
        /// breaks every request to this page, not just submissions.
        /// </summary>
        readonly string connectionString = ConfigurationManager.ConnectionStrings["SQLServer"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {

        }
        protected void SubmitRegistration_Click(object sender, EventArgs e)
        {
            // The checks run in this order and only the first failure is shown; an unticked
            // privacy box with an empty first name reports just the privacy alert. Name and degree
            // lengths are measured after Trim, so "  abc  " counts as 3 characters.
            if (!PrivacyCheckBox.Checked)
            {
                Message.Text = "Není souhlas se zpracováním osobních údajů.";
                Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else if(FirstName.Text.Trim() == String.Empty)
            {
                Message.Text = "Nevyplněno jméno.";
                Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else if (FirstName.Text.Trim().Length > 50)
            {
                Message.Text = "Jméno je moc dlouhé.";
                Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else if (LastName.Text.Trim() == String.Empty)
            {
                Message.Text = "Nevyplněno příjmění.";
                Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else if (LastName.Text.Trim().Length > 50)
            {
                Message.Text = "Příjmění je moc dlouhé.";
                Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else if (DegreePrefix.Text.Trim().Length > 50)
            {
                Message.Text = "Tituly před jménem jsou moc dlouhé.";
                Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else if (DegreeAppend.Text.Trim().Length > 50)
            {
                Message.Text = "Tituly za jménem jsou moc dlouhé.";
                Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else if(!new EmailAddressAttribute().IsValid(Email.Text))
            {
                Message.Text = "Špatný email.";
                Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else if (Email.Text.Length > 50)
            {
                Message.Text = "Email je moc dlouhý.";
                Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else if(Password1.Text == String.Empty)
            {
                Message.Text = "Nezadáno heslo.";
                Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else if (Password1.Text.Length < 5)
            {
                Message.Text = "Heslo je příliš krátké.";
                Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else if(Password1.Text.Length > 50)
            {
                Message.Text = "Heslo je příliš dlouhé.";
                Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else if(Password1.Text != Password2.Text)
            {
                Message.Text = "Hesla nejsou shodná.";
                Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else
            {
                bool isUnique = false;

                // Any existing row with the same email stops registration before any random values
                // are made or mail is sent. This query runs outside the try below, so a database
                // error here is not turned into the generic failure message.
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    using(SqlCommand command = new SqlCommand(@"
                SELECT email FROM users WHERE email = @email
                ", conn))
                    {
                        command.Parameters.AddWithValue("@email", Email.Text);

                        conn.Open();

                        using(SqlDataReader reader = command.ExecuteReader())
                        {
                            // Only the presence of a row matters; its contents are not read.
                            if (reader.HasRows)
                            {
                                Message.Text = "Email je již zaregistrován.";
                                Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
                                return;
                            }
                            else
                                isUnique = true;
                        }
                    }
                }

                if(isUnique)
                {
                    try
                    {
                        StringBuilder passwordSecured = new StringBuilder();

                        //Gets 128 byte random Salt String (in base64) used for password hashing.
                        RNGCryptoServiceProvider randomness = new RNGCryptoServiceProvider();
                        // 128 non-zero bytes encode to a 172-character Base64 salt (43 groups of 4
                        // characters). That string, not the raw bytes, is what is appended to the
                        // password and stored.
                        byte[] saltBytes = new byte[128];
                        randomness.GetNonZeroBytes(saltBytes);
                        string salt = Convert.ToBase64String(saltBytes);

                        //Gets 32 byte random Token String (in base64) used for confirmation email.
                        byte[] tokenBytes = new byte[32];
                        // 32 bytes encode to a 44-character token ending in one '=' pad, since the
                        // last group holds only 2 bytes.
                        randomness.GetNonZeroBytes(tokenBytes);
                        string emailToken = Convert.ToBase64String(tokenBytes).Replace('+',' '); //Base64 usually uses + character, which is somewhat troublesome when manipulating with URLs.

                        //Hashes password with salt
                        byte[] password = new UTF8Encoding().GetBytes(Password1.Text + salt);
                        // SHA-256 runs over the UTF-8 bytes of the password followed by the salt
                        // text. The 32-byte digest is then written as 64 lowercase hex characters,
                        // two per byte, so byte 10 becomes "0a".
                        byte[] hashPassword = new SHA256Managed().ComputeHash(password);

                        foreach (byte hashByte in hashPassword)
                        {
                            passwordSecured.Append(hashByte.ToString("x2"));
                        }

                        // This hex string is what goes into [password]. close-diary compares
                        // Extensions.HashPassword(password, salt) against it as text, so both must
                        // yield the same format.
                        string passwordHash = passwordSecured.ToString();

                        // Server.UrlEncode writes the spaces put into the token as '+', and
                        // query-string decoding turns those back into spaces, so the decoded token
                        // equals the stored one.
                        string url = String.Format("http://diary-site.example/confirm-email.aspx?token={0}&email={1}", Server.UrlEncode(emailToken), Server.UrlEncode(Email.Text.Trim()));
                        string email = Email.Text.Trim();

                        //Email confirm, before the account is stored, so that a failed e-mail leaves no account behind
                        EmailSender.SendConfirmEmail(email, url);

                        //SQL Injection prevention
                        using (SqlConnection conn = new SqlConnection(connectionString))
                        {
                            using (SqlCommand command = new SqlCommand(@"
                        INSERT INTO [users]
                            ([first_name]
                            ,[last_name]
                            ,[password]
                            ,[email]
                            ,[salt]
                            ,[email_confirmed]
                            ,[email_token]
                            ,[degree_prefix]
                            ,[degree_append])
                        VALUES
                            (@first_name
                            ,@last_name
                            ,@password
                            ,@email
                            ,@salt
                            ,@email_confirmed
                            ,@email_token
                            ,@degree_prefix
                            ,@degree_append)
                    ", conn))
                            {
                                // The row stores the trimmed names and email, the hex hash, the
                                // Base64 salt, email_confirmed = false and the same token the link
                                // carries.
                                command.Parameters.AddWithValue("@first_name", FirstName.Text.Trim());
                                command.Parameters.AddWithValue("@last_name", LastName.Text.Trim());
                                command.Parameters.AddWithValue("@password", passwordHash);
                                command.Parameters.AddWithValue("@email", Email.Text.Trim());
                                command.Parameters.AddWithValue("@salt", salt);
                                command.Parameters.AddWithValue("@email_confirmed", false);
                                command.Parameters.AddWithValue("@email_token", emailToken);

                                // Blank degree fields are stored as NULL rather than as an empty
                                // string; non-blank ones are saved trimmed.
                                if (String.IsNullOrWhiteSpace(DegreePrefix.Text.Trim()))
                                    command.Parameters.AddWithValue("@degree_prefix", DBNull.Value);
                                else
                                    command.Parameters.AddWithValue("@degree_prefix", DegreePrefix.Text.Trim());

                                if (String.IsNullOrWhiteSpace(DegreeAppend.Text.Trim()))
                                    command.Parameters.AddWithValue("@degree_append", DBNull.Value);
                                else
                                    command.Parameters.AddWithValue("@degree_append", DegreeAppend.Text.Trim());

                                conn.Open();
                                command.ExecuteNonQuery();
                            }
                        }

                        // Reached only after both the mail and the insert returned without an
                        // exception.
                        Message.Text = "Byl zaslán potvrzovací email na zadanou emailovou adresu.";
                        Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Hint;
                    }
                    catch
                    {
                        // Any exception thrown after the duplicate check, from hashing, mailing or
                        // the insert, ends here with one generic alert and no detail.
                        Message.Text = "Registrace se nezdařila.";
                        Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
                    }
                }
                else
                {
                    Message.Text = "Zadaný email je již zaregistrován.";
                    Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
                }
            }
        }
    }
}
