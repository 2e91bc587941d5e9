/*
 * Lists the current user's diaries as an HTML table string. DiariesHtml picks the open or the
 * closed query and reads that owner's rows, newest first, using Extensions.UserID(). It writes one
 * table row per diary with a link to its diary.aspx page, or a short notice when there are none.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;
using System.Text;
using System.Web;

namespace Stavebni_Denik.dashboard
{
    public class diaries : System.Web.UI.Page
    {
        readonly string connectionString = ConfigurationManager.ConnectionStrings["SQLServer"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// active true selects diaries with closed = 0, and false selects those with closed = 1.
        /// Both queries return the same columns, so the same row code serves either.
        /// </summary>
        public string DiariesHtml(bool active)
        {
            StringBuilder html = new StringBuilder();

            string activeQuery = @"
                    SELECT id, created, name, region, village, cadastral
                    FROM Diaries
                    WHERE closed = 0 AND owner = @owner
                    ORDER BY created DESC";

            string closedQuery = @"
                    SELECT id, created, name, region, village, cadastral
                    FROM Diaries
                    WHERE closed = 1 AND owner = @owner
                    ORDER BY created DESC";

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand(active ? activeQuery : closedQuery, conn))
                {
                    command.Parameters.AddWithValue("@owner", Extensions.UserID());

                    conn.Open();

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            html.AppendLine("<table class=\"colored-table diaries\">");
                            html.AppendLine("<tr>");
                            html.AppendLine("<th>Název stavby</th>");
                            html.AppendLine("<th>Kraj</th>");
                            html.AppendLine("<th>Obec</th>");
                            html.AppendLine("<th>Katastrální území</th>");
                            html.AppendLine("<th>Založen</th>");
                            html.AppendLine("<th></th>");
                            html.AppendLine("</tr>");

                            while (reader.Read())
                            {
                                html.AppendLine("<tr>");
                                // Text columns are HTML-encoded before insertion, so markup typed
                                // into a diary name shows as plain text.
                                html.AppendLine(String.Format("<td>{0}</td>", HttpUtility.HtmlEncode(reader["name"].ToString())));
                                html.AppendLine(String.Format("<td>{0}</td>", HttpUtility.HtmlEncode(reader["region"].ToString())));
                                html.AppendLine(String.Format("<td>{0}</td>", HttpUtility.HtmlEncode(reader["village"].ToString())));
                                html.AppendLine(String.Format("<td>{0}</td>", HttpUtility.HtmlEncode(reader["cadastral"].ToString())));
                                // created must be a non-null date column for this cast; the date
                                // is formatted with the server's current culture.
                                html.AppendLine(String.Format("<td>{0}</td>", ((DateTime)reader["created"]).ToShortDateString()));
                                // The id is URL-encoded for the query string and then
                                // attribute-encoded for the href, so id 7 gives
                                // "/dashboard/diary.aspx?id=7".
                                html.AppendLine(String.Format("<td><a class=\"button\" href=\"/dashboard/diary.aspx?id={0}\">Zobrazit</a></td>", HttpUtility.HtmlAttributeEncode(HttpUtility.UrlEncode(reader["id"].ToString()))));
                                html.AppendLine("</tr>");
                            }

                            html.AppendLine("</table>");
                        }
                        else
                        {
                            // No rows means no table at all, only this notice.
                            html.Append("<em>Žádné stavební deníky.</em>");
                        }

                    }
                }

                // Returned from inside the using block, so the connection is disposed as the
                // method exits.
                return html.ToString();
            }
        }
    }
}
