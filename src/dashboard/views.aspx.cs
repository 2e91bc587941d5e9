/*
 * Builds, as an HTML string, the list of open diaries the current user has been given a view of,
 * each with a link to its diary page. ViewsHtml runs one joined query and writes either a table or
 * a short note when nothing matches. Page_Load does nothing.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Stavebni_Denik.dashboard
{
    public partial class views : System.Web.UI.Page
    {
        private readonly string connectionString = ConfigurationManager.ConnectionStrings["SQLServer"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        public string ViewsHtml()
        {
            StringBuilder output = new StringBuilder();

            using(SqlConnection conn = new SqlConnection(connectionString))
            {
                // The inner join yields one row per matching Diary_views entry, so a diary listed
                // twice for the same user appears twice. The closed = 0 filter leaves closed
                // diaries out.
                using (SqlCommand comm = new SqlCommand(@"
                SELECT [Diaries].[id], [Diaries].[created], [Diaries].[name], [Diaries].[region], [Diaries].[village], [Diaries].[cadastral]
                FROM [Diaries]
                INNER JOIN [Diary_views]
                ON [Diaries].[id] = [Diary_views].[diary_id]
                WHERE [Diaries].[closed] = 0
                AND [Diary_views].[user_id] = @user_id", conn))
                {
                    comm.Parameters.AddWithValue("@user_id", Extensions.UserID());

                    conn.Open();
                    using(SqlDataReader reader = comm.ExecuteReader())
                    {
                        if(reader.HasRows)
                        {
                            // The header is written only once rows exist, so an empty result gets
                            // the italic note instead of an empty table.
                            output.AppendLine("<table class=\"colored-table diaries\">");
                            output.AppendLine("<tr>");
                            output.AppendLine("<th>Název stavby</th>");
                            output.AppendLine("<th>Kraj</th>");
                            output.AppendLine("<th>Obec</th>");
                            output.AppendLine("<th>Katastrální území</th>");
                            output.AppendLine("<th>Založen</th>");
                            output.AppendLine("<th></th>");
                            output.AppendLine("</tr>");
                            while(reader.Read())
                            {
                                output.AppendLine("<tr>");
                                // Text columns are HTML-encoded before going into cells, and a
                                // NULL column becomes an empty cell.
                                output.AppendLine(string.Format("<td>{0}</td>", HttpUtility.HtmlEncode(reader["name"].ToString())));
                                output.AppendLine(string.Format("<td>{0}</td>", HttpUtility.HtmlEncode(reader["region"].ToString())));
                                output.AppendLine(string.Format("<td>{0}</td>", HttpUtility.HtmlEncode(reader["village"].ToString())));
                                output.AppendLine(string.Format("<td>{0}</td>", HttpUtility.HtmlEncode(reader["cadastral"].ToString())));
                                // The cast needs created to hold a date; a NULL there would throw
                                // InvalidCastException. The date is formatted with the current
                                // thread's culture.
                                output.AppendLine(string.Format("<td>{0}</td>", ((DateTime)reader["created"]).ToShortDateString()));
                                // The diary id goes into the query string, so the Zobrazit button
                                // opens that diary.
                                output.AppendLine(string.Format("<td><a class=\"button\" href=\"/dashboard/diary.aspx?id={0}\">Zobrazit</a></td>", reader["id"].ToString()));
                                output.AppendLine("</tr>");
                            }
                            output.AppendLine("</table>");
                        }
                        else
                        {
                            output.Append("<em>Žádné náhledy do deníku.</em>");
                        }
                    }
                }

                // Returning inside the using still disposes the connection once the string is
                // built.
                return output.ToString();
            }
        }
    }
}
