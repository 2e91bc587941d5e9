/*
 * Lists the users who can view a diary and removes access on request. Page_Load authorizes the
 * owner of an open diary. When the query string names a user with a matching anti-forgery token,
 * it deletes that user's Diary_views row and redirects back to this page. DiaryViewsHtml renders
 * the current list with one remove link per user, and each link leads into that delete path.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Text;
using Stavebni_Denik.Controls;

namespace Stavebni_Denik.dashboard {
    public class diary_views : System.Web.UI.Page {
        private readonly string connectionString = ConfigurationManager.ConnectionStrings["SQLServer"].ConnectionString;
        public Diary pageDiary;

        protected void Page_Load(object sender, EventArgs e) {
            pageDiary = new Diary();
            pageDiary.ID = Extensions.DiaryOwnerAuthorization("id", "/dashboard/diaries.aspx");
            Extensions.DiaryNotClosedAuthorization(pageDiary.ID, "/dashboard/diaries.aspx");
            Extensions.LoadDiaryInfo(pageDiary);

            // A failed token or a non-numeric ID redirects away and ends the request before the
            // delete.
            if (Request.QueryString["user"] != null) {
                int userID;
                if (Request.QueryString["token"] != Extensions.AntiForgeryToken())
                    Response.Redirect("/dashboard/diaries.aspx");
                if (!int.TryParse(Request.QueryString["user"], out userID))
                    Response.Redirect("/dashboard/diaries.aspx");

                using (SqlConnection con = new SqlConnection(connectionString)) {
                    // Removing a user who has no row for this diary affects no rows, so a repeated
                    // link has no effect.
                    using (SqlCommand cmd = new SqlCommand(@"
                        DELETE FROM [Diary_views]
                        WHERE [user_id] = @user_id
                        AND [diary_id] = @diary_id", con)) {
                        cmd.Parameters.AddWithValue("@user_id", userID);
                        cmd.Parameters.AddWithValue("@diary_id", pageDiary.ID);

                        con.Open();
                        cmd.ExecuteNonQuery();

                        // Redirecting without user and token in the URL means a reload shows the
                        // list instead of repeating the delete.
                        Response.Redirect(String.Format("/dashboard/diary-views.aspx?id={0}", pageDiary.ID));
                    }
                }
            }
        }

        public string DiaryViewsHtml() {
            StringBuilder sb = new StringBuilder();
            using (SqlConnection con = new SqlConnection(connectionString)) {
                using (SqlCommand cmd = new SqlCommand(@"
                    SELECT [user_id]
                    FROM [Diary_views]
                    WHERE [diary_id] = @diary_id", con)) {
                    cmd.Parameters.AddWithValue("@diary_id", pageDiary.ID);

                    con.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader()) {
                        if (reader.HasRows) {
                            sb.AppendLine("<table class=\"colored-table diary-views\">");
                            sb.AppendLine("<tr>");
                            sb.AppendLine("<th>Osoby s náhledem do stavebního deníku</th>");
                            sb.AppendLine("<th></th>");
                            sb.AppendLine("</tr>");
                            while (reader.Read()) {
                                sb.AppendLine("<tr>");
                                // The display name comes from Extensions.UserName, with one call
                                // per listed user.
                                sb.AppendLine(String.Format("<td>{0}</td>", Extensions.UserName((int)reader["user_id"])));
                                // Each remove link carries the diary ID, the user ID and the
                                // current token that Page_Load compares.
                                sb.AppendLine(String.Format("<td><a class=\"button\" href=\"/dashboard/diary-views.aspx?id={0}&user={1}&token={2}\"><i class=\"fa fa-user-times fa-lg\"></i>Odebrat</a></td>", pageDiary.ID, reader["user_id"].ToString(), Extensions.AntiForgeryToken()));
                                sb.AppendLine("</tr>");
                            }
                            sb.AppendLine("</table>");
                        } else {
                            // An empty list gets a placeholder instead of an empty table.
                            sb.Append("<em>Žádné náhledy do deníku.</em>");
                        }
                    }
                }
                return sb.ToString();
            }
        }
    }
}
