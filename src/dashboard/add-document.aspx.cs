/*
 * Adds a document entry to a diary. Page_Load resolves and checks the diary on every request, and
 * the button handler inserts one Diary_details row keyed "Dokument" that holds the trimmed text.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Stavebni_Denik.dashboard
{
    public class add_document : System.Web.UI.Page
    {
        public Diary pageDiary;

        protected Stavebni_Denik.Controls.Message Message;
        protected HtmlForm AddForm;
        protected TextBox Document;
        protected Button AddDocument;

        readonly string connectionString = ConfigurationManager.ConnectionStrings["SQLServer"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on postbacks too, before the click handler, so pageDiary.ID is set from the
            // checks below before AddDocument_Click uses it.
            pageDiary = new Diary();

            pageDiary.ID = Extensions.DiaryOwnerAuthorization("id", "/dashboard/diaries.aspx");
            Extensions.DiaryNotClosedAuthorization(pageDiary.ID, "/dashboard/diaries.aspx");
            Extensions.LoadDiaryInfo(pageDiary);
        }
        protected void AddDocument_Click(object sender, EventArgs e)
        {
            // Whitespace-only text is rejected here; accepted text is stored trimmed.
            if (string.IsNullOrWhiteSpace(Document.Text))
            {
                Message.Text = "Dokument není vyplněn.";
                Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
                return;
            }

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand(@"
                INSERT INTO [Diary_details]
                    ([diary_id]
                    ,[initial]
                    ,[changed]
                    ,[datetime]
                    ,[key]
                    ,[value])
                VALUES
                    (@diary_id
                    ,0
                    ,0
                    ,@datetime
                    ,@key
                    ,@value)", conn))
                {
                    // initial and changed are fixed at 0 in the SQL, and datetime is the web
                    // server's local time at the moment of the insert.
                    command.Parameters.AddWithValue("@diary_id", pageDiary.ID);
                    command.Parameters.AddWithValue("@datetime", DateTime.Now);
                    command.Parameters.AddWithValue("@key", "Dokument");
                    command.Parameters.AddWithValue("@value", Document.Text.Trim());

                    conn.Open();
                    command.ExecuteNonQuery();
                }
            }

            Message.Text = "Dokument přidán do deníku.";
            Message.Type = Stavebni_Denik.Controls.Message.TypeOption.OK;
        }
    }
}
