/*
 * Closes a diary once the owner re-enters their password. Page_Load resolves and checks the diary
 * on every request. The submit handler loads the current user's stored hash and salt and compares
 * them with Extensions.HashPassword of the typed password. On a match it first deletes the diary's
 * Diary_views rows, then sets Diaries.closed to 1.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;
using System.Web.UI.WebControls;

namespace Stavebni_Denik.dashboard
{
    public class close_diary : System.Web.UI.Page
    {
        public Diary pageDiary;

        protected Stavebni_Denik.Controls.Message Message;
        protected TextBox CloseDiaryPassword;
        protected Button CloseDiarySubmit;

        readonly string connectionString = ConfigurationManager.ConnectionStrings["SQLServer"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            pageDiary = new Diary();

            pageDiary.ID = Extensions.DiaryOwnerAuthorization("id", "/dashboard/diaries.aspx");
            Extensions.DiaryNotClosedAuthorization(pageDiary.ID, "/dashboard/diaries.aspx");
            Extensions.LoadDiaryInfo(pageDiary);
        }

        protected void CloseDiarySubmit_Click(object sender, EventArgs e)
        {
            // Only an exactly empty box is rejected; whitespace is hashed like any other password.
            if (CloseDiaryPassword.Text == String.Empty)
            {
                Message.Text = "Nezadáno heslo.";
                Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
            }
            else
            {
                // Set only inside the read loop, when the hash matches.
                bool passwordMatch = false;

                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    using (SqlCommand command = new SqlCommand(@"
                SELECT [password], [salt]
                FROM [Users]
                WHERE [id] = @user_id"
                        , conn))
                    {
                        command.Parameters.AddWithValue("@user_id", Extensions.UserID());

                        conn.Open();

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // If no user row is found, passwordMatch stays false and the handler
                            // ends without writing any message. A non-matching hash shows an alert
                            // and returns before anything changes.
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // The typed text is hashed with the stored salt and compared
                                    // as an exact string, so HashPassword must produce the same
                                    // text format as the stored [password] value.
                                    if (Extensions.HashPassword(CloseDiaryPassword.Text, reader["salt"].ToString()) == reader["password"].ToString())
                                    {
                                        passwordMatch = true;
                                    }
                                    else
                                    {
                                        Message.Text = "Špatné heslo.";
                                        Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }

                if (passwordMatch)
                {
                    // Each statement opens its own connection, and the view rows are removed
                    // before the closed flag is set.
                    using (SqlConnection conn = new SqlConnection(connectionString))
                    {
                        using (SqlCommand command = new SqlCommand(@"
                    DELETE FROM [Diary_views]
                    WHERE [diary_id] = @diary_id", conn))
                        {
                            command.Parameters.AddWithValue("@diary_id", pageDiary.ID);

                            conn.Open();
                            command.ExecuteNonQuery();
                        }
                    }


                    using (SqlConnection conn = new SqlConnection(connectionString))
                    {
                        using (SqlCommand command = new SqlCommand(@"
                    UPDATE [Diaries]
                    SET [closed] = 1
                    WHERE [id] = @diary_id", conn))
                        {
                            command.Parameters.AddWithValue("@diary_id", pageDiary.ID);

                            conn.Open();
                            command.ExecuteNonQuery();
                        }
                    }

                    // Reached only when the stored hash matched and both statements ran without an
                    // exception.
                    Message.Text = "Stavební deník byl uzavřen.";
                    Message.Type = Stavebni_Denik.Controls.Message.TypeOption.OK;
                }
            }
        }
    }
}
