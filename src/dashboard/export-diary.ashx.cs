/*
 * Exports a closed diary as a signed PDF download. ProcessRequest first checks that the diary is
 * closed. It then checks that the uploaded .pfx opens with the posted password, holds a private
 * key and is within its validity dates, redirecting to the export page with code 5, then 1 to 4,
 * on the first failure. GeneratePDF then builds the unsigned document in memory from the diary
 * details and Diary_records, and ProcessRequest signs a copy with PdfStamper and sends it as an
 * attachment. Failures while building or signing answer status 500 with text from
 * Extensions.PDFErrorCodes instead of redirecting.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Security;
using static Stavebni_Denik.Pdf_test;

namespace Stavebni_Denik.dashboard
{
    /// <summary>
    /// Sends the owner's closed diary as a PDF laid out as Pdf_test lays out its sample, signed
    /// with the posted .pfx certificate. A refused certificate or an open diary goes back to
    /// export-diary.aspx with its error code.
    /// </summary>
    public class export_diary_pdf : IHttpHandler
    {
        private readonly string connectionString = ConfigurationManager.ConnectionStrings["SQLServer"].ConnectionString;

        public void ProcessRequest(HttpContext context)
        {
            Diary diary = new Diary();
            diary.ID = Extensions.DiaryOwnerAuthorization("id", "/dashboard/diaries.aspx");
            // Each redirect below appends its code to this base, so diary 12 with a keyless
            // certificate goes to /dashboard/export-diary.aspx?id=12&error=2.
            string back = "/dashboard/export-diary.aspx?id=" + diary.ID + "&error=";

            // This check comes first, so an open diary is refused with code 5 before the upload is
            // read.
            if (!diary.ID.IsDiaryClosed())
            {
                context.Response.Redirect(back + "5");
                return;
            }

            // Stays null if anything in the try throws: no file posted as certificate, a wrong
            // password, or bytes X509Certificate2 cannot open all become code 1 below.
            X509Certificate2 certificate = null;
            try
            {
                HttpPostedFile file = context.Request.Files["certificate"];
                byte[] certificateBytes = new BinaryReader(file.InputStream).ReadBytes(file.ContentLength);
                // Exportable is needed because DotNetUtilities.GetKeyPair exports the private
                // key's parameters at signing; without it signing throws and answers code 2.
                certificate = new X509Certificate2(certificateBytes, context.Request.Form["password"], X509KeyStorageFlags.Exportable);
            }
            catch (Exception) { }

            // The first failing test wins: no certificate 1, no private key 2, not yet valid 3,
            // expired 4, else 0. A keyed certificate whose NotAfter passed yesterday gives 4.
            int error = certificate == null ? 1 : !certificate.HasPrivateKey ? 2 : DateTime.Now < certificate.NotBefore ? 3 : DateTime.Now > certificate.NotAfter ? 4 : 0;
            if (error != 0)
            {
                context.Response.Redirect(back + error);
                return;
            }

            // Until here diary holds only its ID; the fields GeneratePDF and the file name read
            // are taken after this call.
            Extensions.LoadDiaryInfo(diary);
            MemoryStream pdf;
            try
            {
                // Any exception while building, from the database or iTextSharp, answers code 3 as
                // plain text with status 500.
                pdf = GeneratePDF(diary, new List<DiaryDetail>().LoadDiaryDetails(diary.ID));
            }
            catch (Exception)
            {
                Fail(context, 3);
                return;
            }

            MemoryStream signed = new MemoryStream();
            try
            {
                // The unsigned bytes are reread and stamped into signed; the version character
                // '\0' keeps the source's PDF version.
                PdfStamper stamper = PdfStamper.CreateSignature(new PdfReader(pdf.ToArray()), signed, '\0');
                // The key is converted to a BouncyCastle key, the chain holds only the signing
                // certificate and no CRLs are passed; a key GetKeyPair cannot convert throws and
                // ends as code 2.
                stamper.SignatureAppearance.SetCrypto(DotNetUtilities.GetKeyPair(certificate.PrivateKey).Private, new[] { DotNetUtilities.FromX509Certificate(certificate) }, null, PdfSignatureAppearance.WincerSigned);
                stamper.Close();
            }
            catch (Exception)
            {
                Fail(context, 2);
                return;
            }

            context.Response.ContentType = "application/pdf";
            // filename* carries the name percent-encoded in UTF-8 so Czech letters survive: a
            // diary named Most č.1 is sent as Most%20%C4%8D.1.pdf.
            context.Response.AddHeader("Content-Disposition", "attachment; filename*=UTF-8''" + Uri.EscapeDataString(diary.Name + ".pdf"));
            context.Response.BinaryWrite(signed.ToArray());
        }

        /// <summary>
        /// Answers one of Extensions.PDFErrorCodes as plain text.
        /// </summary>
        private static void Fail(HttpContext context, int code)
        {
            context.Response.StatusCode = 500;
            context.Response.ContentType = "text/plain";
            // First throws InvalidOperationException for a code missing from PDFErrorCodes; this
            // handler passes only 2 and 3.
            context.Response.Write(Extensions.PDFErrorCodes.First(item => item.Key == code).Value);
        }

        /// <summary>
        /// Page 1 is the title page, page 2 holds the identification, parties, documentation and
        /// documents, and the records start on page 3 under the numbered footer. Changed items
        /// show in their current form.
        /// </summary>
        private MemoryStream GeneratePDF(Diary diary, List<DiaryDetail> details)
        {
            MemoryStream output = new MemoryStream();
            // The 200 pt top margin lowers the title block on page 1; later margins take effect
            // only on the page opened by the next NewPage, so SetMargins precedes each NewPage.
            Document document = new Document(PageSize.A4, PageMargins.Left, PageMargins.Right, 200f, PageMargins.Bottom);
            PdfWriter writer = PdfWriter.GetInstance(document, output);
            document.Open();
            writer.PageEvent = new Footer();

            document.AddTitle(diary.Name);
            document.AddAuthor(diary.OwnerID.UserName());
            document.AddCreator("http://construction-log.example");
            document.AddCreationDate();
            document.AddSubject("Exportovaný stavební deník");

            document.Add(Centered("STAVEBNÍ DENÍK", fontTitle, 100f));
            document.Add(Centered("název stavby:", fontNormal, 0f));
            document.Add(Centered(diary.Name, fontLarger, 100f));
            document.Add(Centered("http://construction-log.example", fontNormal, 0f));

            document.SetMargins(PageMargins.Left, PageMargins.Right, PageMargins.Top, PageMargins.Bottom);
            document.NewPage();

            document.Add(Heading("Identifikační údaje stavby"));
            PdfPTable table = Table(2);
            table.SetWidths(new int[] { 1, 3 });
            string[] identification = { "Název stavby", diary.Name, "Kraj", diary.Region, "Obec", diary.Village, "Katastrální území", diary.Cadastral };
            // Labels sit at even indexes and values at odd ones, so each pair fills one row with
            // the label bold, for example Název stavby then the diary name.
            for (int i = 0; i < identification.Length; i++)
                table.AddCell(Cell(identification[i], i % 2 == 0 ? fontSmallBold : fontSmall));
            document.Add(table);

            document.Add(Heading("Zúčastněné strany"));
            PdfPTable parties = Table(4);
            foreach (string header in new[] { "", "Jméno, obchodní firma", "Rozsah oprávnění a odpovědnosti", "Telefon" })
                parties.AddCell(Cell(header, fontSmallBold));
            // Firms come before participants; each current item adds four cells, exactly one table
            // row.
            foreach (string key in Extensions.Firms.Concat(Extensions.Participants))
            {
                foreach (DiaryDetail detail in Current(details, key))
                {
                    parties.AddCell(Cell(detail.Key, fontSmallBold));
                    parties.AddCell(Cell(detail.Value, fontSmall));
                    parties.AddCell(Cell(detail.ValueExtended, fontSmall));
                    parties.AddCell(Cell(detail.Phone, fontSmall));
                }
            }
            document.Add(parties);

            foreach (string[] section in new[] { new[] { "Dokumentace", "Údaje o projektové a ostatní technické dokumentaci stavby" }, new[] { "Dokument", "Seznam dokumentů a dokladů ke stavbě" } })
            {
                document.Add(Heading(section[1]));
                PdfPTable list = Table(1);
                foreach (DiaryDetail detail in Current(details, section[0]))
                    list.AddCell(Cell(detail.Value, fontSmall));
                document.Add(list);
            }

            // A larger bottom margin keeps the records above the footer line, as in Pdf_test.
            document.SetMargins(PageMargins.Left, PageMargins.Right, PageMargins.Top, 1.5f * PageMargins.Bottom);
            document.NewPage();

            document.Add(Heading("Záznamy"));
            bool anyRecord = false;
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand(@"
                SELECT [datetime], [posted], [text], [signature_name]
                FROM [Diary_records]
                WHERE [diary_id] = @diary_id
                ORDER BY [datetime], [posted]", connection))
                {
                    command.Parameters.AddWithValue("@diary_id", diary.ID);
                    connection.Open();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            anyRecord = true;
                            // ToLongDateString and the ToString below follow the server thread's
                            // culture, so dates print in that culture's format.
                            document.Add(new Paragraph(((DateTime)reader["datetime"]).ToLongDateString(), fontNormalBold));
                            document.Add(new Paragraph(reader["text"].ToString(), fontNormal));
                            // A NULL signature_name arrives as DBNull, which string.Format prints
                            // as an empty name.
                            Paragraph info = new Paragraph(string.Format("Podepsal {0}, zápis do stavebního deníku proveden {1}", reader["signature_name"], ((DateTime)reader["posted"]).ToString()), fontSmall);
                            info.SpacingAfter = 24f;
                            document.Add(info);
                        }
                    }
                }
            }
            if (!anyRecord)
                document.Add(new Paragraph("Ve stavebním deníku nejsou žádné záznamy.", fontNormal));

            // Keeps output open when Close finishes writing the document into it, so the caller
            // can read it.
            writer.CloseStream = false;
            document.Close();
            return output;
        }

        /// <summary>
        /// The items under the key that no later change replaced, oldest first.
        /// </summary>
        private static IEnumerable<DiaryDetail> Current(List<DiaryDetail> details, string key)
        {
            // Keys compare ordinally and case-sensitively; Changed items are dropped, and the
            // stable OrderBy keeps list order for equal DateTime values.
            return details.Where(item => item.Key == key && !item.Changed).OrderBy(item => item.DateTime);
        }

        private static Paragraph Centered(string text, Font font, float spacingAfter)
        {
            Paragraph paragraph = new Paragraph(text, font);
            paragraph.Alignment = Element.ALIGN_CENTER;
            paragraph.SpacingAfter = spacingAfter;
            return paragraph;
        }

        private static Paragraph Heading(string text)
        {
            Paragraph paragraph = new Paragraph(text, fontLarger);
            paragraph.SpacingAfter = 24f;
            return paragraph;
        }

        private static PdfPTable Table(int columns)
        {
            PdfPTable table = new PdfPTable(columns);
            table.WidthPercentage = 100;
            table.SpacingAfter = 24f;
            return table;
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
