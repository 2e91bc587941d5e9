/*
 * Shows and manages the stamp images attached to a diary. Page_Load authorizes the viewer, sets
 * isViewOnly, and handles a delete request carried in the query string. SubmitFile_Click stores an
 * uploaded JPEG, PNG or BMP under 1,000,000 bytes as a row in Diary_stamps, and StampsHtml renders
 * every stored image inline. Both changing paths redirect view-only users away. The delete links
 * that StampsHtml emits carry the anti-forgery token that Page_Load compares before deleting.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Text;
using Stavebni_Denik.Controls;

namespace Stavebni_Denik.dashboard {
    public partial class diary_stamps : System.Web.UI.Page {
        private readonly string connectionString = ConfigurationManager.ConnectionStrings["SQLServer"].ConnectionString;
        public Diary pageDiary;
        /// <summary>
        /// Set by DiaryPageAuthorization in Page_Load; the click handler and StampsHtml read it
        /// afterwards, so it must be assigned before either of them runs.
        /// </summary>
        public bool isViewOnly;

        protected void Page_Load(object sender, EventArgs e) {
            pageDiary = new Diary();
            pageDiary.ID = Extensions.DiaryPageAuthorization("id", out isViewOnly, "/dashboard/diaries.aspx");
            Extensions.LoadDiaryInfo(pageDiary);

            // Each failed check below calls Response.Redirect, which ends the ASP.NET request, so
            // later steps run only when every check passed.
            if (Request.QueryString["delete"] != null) {
                if (isViewOnly) Response.Redirect("/dashboard/diaries.aspx");

                int deleteID;
                if (Request.QueryString["token"] != Extensions.AntiForgeryToken())
                    Response.Redirect("/dashboard/diaries.aspx");
                if (! int.TryParse(Request.QueryString["delete"], out deleteID))
                    Response.Redirect("/dashboard/diaries.aspx");
                
                Extensions.DiaryOwnerAuthorization("id", "/dashboard/diaries.aspx");

                using (SqlConnection con = new SqlConnection(connectionString)) {
                    // Matching on both id and diary_id means a stamp ID that belongs to another
                    // diary deletes nothing.
                    using (SqlCommand cmd = new SqlCommand(@"
                    DELETE FROM [Diary_stamps]
                    WHERE [id] = @id
                    AND [diary_id] = @diary_id", con)) {
                        cmd.Parameters.AddWithValue("@id", deleteID);
                        cmd.Parameters.AddWithValue("@diary_id", pageDiary.ID);

                        con.Open();
                        cmd.ExecuteNonQuery();

                        // Redirecting to the URL without delete and token shows the updated list,
                        // and reloading that page does not repeat the delete.
                        Response.Redirect(String.Format("/dashboard/diary-stamps.aspx?id={0}", pageDiary.ID));
                    }
                }
            }
        }

        protected void SubmitFile_Click(object sender, EventArgs e) {
            // Page_Load has already run on this postback, so isViewOnly reflects the current user.
            if (isViewOnly) Response.Redirect("/dashboard/diaries.aspx");

            System.Web.HttpPostedFile file = UploadFile.PostedFile;
            string fileName = file.FileName;
            string fileType = file.ContentType;
            // The limit is strict: 999,999 bytes are accepted and 1,000,000 are not.
            if (file.ContentLength < 1000000) {
                // The content type is the one sent with the upload. It is compared lowercased and
                // stored lowercased, so StampsHtml can use it in the data URI as it is.
                if (fileType.ToLower() == "image/jpeg" || fileType.ToLower() == "image/png" || fileType.ToLower() == "image/bmp") {
                    using (System.IO.Stream fs = file.InputStream) {
                        using (System.IO.BinaryReader br = new System.IO.BinaryReader(fs)) {
                            // The stream length fits an Int32 because the size check above caps it
                            // below one million bytes.
                            byte[] bytes = br.ReadBytes((Int32)fs.Length);
                            using (SqlConnection con = new SqlConnection(connectionString)) {
                                using (SqlCommand cmd = new SqlCommand(@"
                                INSERT INTO [Diary_stamps]
                                    ([diary_id]
                                    ,[filename]
                                    ,[image]
                                    ,[type])
                                VALUES
                                    (@diary_id
                                    ,@filename
                                    ,@image
                                    ,@type)
                                ", con)) {
                                    cmd.Parameters.AddWithValue("@diary_id", pageDiary.ID);
                                    cmd.Parameters.AddWithValue("@filename", fileName);
                                    cmd.Parameters.AddWithValue("@image", bytes);
                                    cmd.Parameters.AddWithValue("@type", fileType.ToLower());

                                    con.Open();
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            Message.Text = "Soubor byl nahrán.";
                            Message.Type = Message.TypeOption.OK;
                        }
                    }
                } else {
                    Message.Text = "Je vyžadován obrázek JPEG, PNG nebo BMP.";
                    Message.Type = Message.TypeOption.Alert;
                }
            } else {
                Message.Text = "Soubor je příliš velký.";
                Message.Type = Message.TypeOption.Alert;
            }
        }

        public string StampsHtml() {
            StringBuilder sb = new StringBuilder();
            using (SqlConnection con = new SqlConnection(connectionString)) {
                using (SqlCommand cmd = new SqlCommand(@"
                    SELECT [id], [filename], [image], [type]
                    FROM [Diary_stamps]
                    WHERE [diary_id] = @diary_id", con)) {
                    cmd.Parameters.AddWithValue("@diary_id", pageDiary.ID);

                    con.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader()) {
                        if (reader.HasRows) {
                            sb.AppendLine("<div class=\"uploaded-images\">");
                            while (reader.Read()) {
                                string fileName = System.Web.HttpUtility.HtmlEncode(reader["filename"].ToString());
                                // Images are embedded as data URIs, so no separate image request
                                // is needed. Base64 grows the data by a third; for example, 300
                                // bytes become 400 characters. The filename is HTML-encoded once
                                // above and reused for both the alt text and the caption.
                                sb.AppendLine(String.Format("    <div class=\"image-content\"><img src=\"data:{0};base64,{1}\" alt=\"{2}\" /></div>", System.Web.HttpUtility.HtmlEncode(reader["type"].ToString()), Convert.ToBase64String((byte[])reader["image"]), fileName));
                                sb.AppendLine("    <div class=\"image-description\">");
                                if (! isViewOnly) {
                                    // Delete links appear only for users who may edit, and each
                                    // one carries the token that Page_Load checks.
                                    sb.AppendLine(String.Format("        <div class=\"right\"><a class=\"button\" href=\"/dashboard/diary-stamps.aspx?id={0}&delete={1}&token={2}\"><i class=\"fa fa-trash fa-lg fa-fw\"></i>Odstranit obrázek</a></div>", pageDiary.ID, reader["id"], Extensions.AntiForgeryToken()));
                                }
                                sb.AppendLine(String.Format("        <span>{0}</span>", fileName));
                                sb.AppendLine("        <br style=\"clear:both;\"/>");
                                sb.AppendLine("    </div>");
                            }
                            sb.AppendLine("</div>");
                        } else {
                            // A diary with no stamps gets a placeholder instead of the wrapper
                            // div.
                            sb.Append("<em>Žádné nahrané soubory.</em>");
                        }
                    }
                }
                return sb.ToString();
            }
        }
    }
}
