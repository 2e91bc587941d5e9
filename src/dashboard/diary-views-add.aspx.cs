/*
 * Lets a diary's owner grant other users read access to an open diary. Page_Load authorizes the
 * owner and loads the IDs of users who already have access into diaryViews. When the query string
 * names a user and carries the anti-forgery token, it inserts a Diary_views row and redirects to
 * the access list. SearchSubmit_Click searches users by name and uses the same diaryViews list to
 * offer an add link only to users without access. Those links lead back into Page_Load's insert
 * path.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Text;
using System.Web.UI.WebControls;
using Stavebni_Denik.Controls;

namespace Stavebni_Denik.dashboard {
    public partial class diary_views_add : System.Web.UI.Page {
        private readonly string connectionString = ConfigurationManager.ConnectionStrings["SQLServer"].ConnectionString;
        public Diary pageDiary;
        /// <summary>
        /// Filled in Page_Load on every request, before any click handler runs. It is used both to
        /// block duplicate grants and to mark existing ones in the search results.
        /// </summary>
        private List<int> diaryViews;

        protected void Page_Load(object sender, EventArgs e) {
            pageDiary = new Diary();
            diaryViews = new List<int>();
            pageDiary.ID = Extensions.DiaryOwnerAuthorization("id", "/dashboard/diaries.aspx");
            Extensions.DiaryNotClosedAuthorization(pageDiary.ID, "/dashboard/diaries.aspx");
            Extensions.LoadDiaryInfo(pageDiary);


            using (SqlConnection con = new SqlConnection(connectionString)) {
                using (SqlCommand cmd = new SqlCommand(@"
                    SELECT [user_id]
                    FROM [Diary_views]
                    WHERE [diary_id] = @diary_id", con)) {
                    cmd.Parameters.AddWithValue("@diary_id", pageDiary.ID);

                    con.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader()) {
                        if (reader.HasRows) {
                            while (reader.Read()) {
                                diaryViews.Add((int)reader["user_id"]);
                            }
                        }
                    }
                }
            }

            // The checks run in order, and each failed one redirects and ends the request: a bad
            // token, a non-numeric ID, an unknown user, the current user themselves, or a user who
            // already has access.
            if (Request.QueryString["user"] != null) {
                int userID;
                if (Request.QueryString["token"] != Extensions.AntiForgeryToken())
                    Response.Redirect("/dashboard/diaries.aspx");
                if (!int.TryParse(Request.QueryString["user"], out userID))
                    Response.Redirect("/dashboard/diaries.aspx");
                if (!Extensions.UserExists(userID))
                    Response.Redirect("/dashboard/diaries.aspx");
                if (userID == Extensions.UserID())
                    Response.Redirect("/dashboard/diaries.aspx");
                if (diaryViews.Contains(userID))
                    Response.Redirect("/dashboard/diaries.aspx");

                using (SqlConnection con = new SqlConnection(connectionString)) {
                    using (SqlCommand cmd = new SqlCommand(@"
                    INSERT INTO [Diary_views]
                        ([user_id]
                        ,[diary_id])
                    VALUES
                        (@user_id
                        ,@diary_id)", con)) {
                        cmd.Parameters.AddWithValue("@user_id", userID);
                        cmd.Parameters.AddWithValue("@diary_id", pageDiary.ID);

                        con.Open();
                        cmd.ExecuteNonQuery();

                        // The redirect leaves this page, so the add request in the query string is
                        // not replayed on reload.
                        Response.Redirect(String.Format("/dashboard/diary-views.aspx?id={0}", pageDiary.ID));
                    }
                }
            }
        }

        protected void SearchSubmit_Click(object sender, EventArgs e) {
            // A blank or whitespace-only query shows nothing and runs no query.
            if (String.IsNullOrWhiteSpace(SearchQuery.Text)) return;
            using (SqlConnection con = new SqlConnection(connectionString)) {
                // Matching covers either name alone and both name orders. With the query trimmed,
                // 'B A' finds a user whose first name is A and last name B through the
                // last-plus-first concatenation. The current user is always excluded.
                using (SqlCommand cmd = new SqlCommand(@"
                SELECT [id], [first_name], [last_name], [degree_prefix], [degree_append]
                FROM [users]
                WHERE [id] != @user_id
                AND ([last_name] LIKE ('%'+@query+'%')
                    OR [first_name] LIKE ('%'+@query+'%')
                    OR ([first_name] + ' ' + [last_name]) LIKE ('%'+@query+'%')
                    OR ([last_name] + ' ' + [first_name]) LIKE ('%'+@query+'%')
                )
                ", con)) {
                    cmd.Parameters.AddWithValue("@query", SearchQuery.Text.Trim());
                    cmd.Parameters.AddWithValue("@user_id", Extensions.UserID());

                    con.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader()) {
                        if (reader.HasRows) {
                            // The header row is added once, and only when there is at least one
                            // match.
                            TableRow headerRow = new TableRow();
                            headerRow.Cells.Add(new TableHeaderCell() { Text = "Výsledek hledání" });
                            headerRow.Cells.Add(new TableHeaderCell() { Text = "" });
                            SearchResults.Rows.Add(headerRow);
                            while (reader.Read()) {
                                // Set inside the loop, so the label hides as soon as any row is
                                // read.
                                SearchLabel.Visible = false;
                                TableRow row = new TableRow();
                                TableCell cell1 = new TableCell();
                                StringBuilder nameText = new StringBuilder();
                                // Degrees are added only when present, giving for example 'Ing. A
                                // B, Ph.D.' or just 'A B'. The whole name is HTML-encoded before
                                // it goes into the cell.
                                if (reader["degree_prefix"] != DBNull.Value) nameText.Append(String.Format("{0} ", reader["degree_prefix"].ToString()));
                                nameText.Append(String.Format("{0} {1}", reader["first_name"].ToString(), reader["last_name"].ToString()));
                                if (reader["degree_append"] != DBNull.Value) nameText.Append(String.Format(", {0}", reader["degree_append"].ToString()));
                                cell1.Text = System.Web.HttpUtility.HtmlEncode(nameText.ToString());
                                TableCell cell2 = new TableCell();
                                if (!diaryViews.Contains((int)reader["id"])) {
                                    // This cell's Text is raw HTML, so the link markup renders.
                                    // The link carries the diary ID, the user ID and the token
                                    // that Page_Load compares.
                                    cell2.Text = String.Format("<a class=\"button\" href=\"/dashboard/diary-views-add.aspx?id={0}&user={1}&token={2}\"><i class=\"fa fa-user-plus fa-lg\"></i>Přidat</a>", pageDiary.ID, reader["id"].ToString(), Extensions.AntiForgeryToken()); 
                                } else {
                                    cell2.Text = "<em>má&nbsp;náhled&nbsp;do&nbsp;deníku</em>";
                                }
                                row.Cells.Add(cell1);
                                row.Cells.Add(cell2);
                                SearchResults.Rows.Add(row);
                            }
                        } else {
                            SearchLabel.Text = "Nic nanelezeno.";
                        }
                    }
                }
            }
        }
    }
}
