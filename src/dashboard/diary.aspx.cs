/*
 * Renders the dashboard page for one construction diary. Page_Load resolves the diary id and
 * view-only flag, loads the diary info, and collects the timestamps that have records, so the
 * calendar opens on the latest month and highlights those days. DiaryRecords and DiaryDetails
 * build HTML strings from SQL Server and from the loaded detail list. The calendar's SelectedDate
 * decides whether DiaryRecords shows the newest ten records or only one day's records. Each method
 * that reads pageDiary or calendarDates relies on Page_Load having filled them first, and
 * isViewOnly gates every edit and add link.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Text;
using System.Security.Cryptography;
using System.Drawing;

namespace Stavebni_Denik.dashboard
{
    /// <summary>
    /// Code-behind page class; a new instance serves each request, so the fields below hold state
    /// only for the current request.
    /// </summary>
    public class diary : System.Web.UI.Page
    {
        /// <summary>
        /// Filled in Page_Load; DiaryRecords, DiaryDetails and ChangeButtonOrText read its ID, so
        /// they cannot run before Page_Load.
        /// </summary>
        public Diary pageDiary;
        /// <summary>
        /// Assigned through the out parameter of DiaryPageAuthorization; when true,
        /// ChangeButtonOrText and DiaryDetails omit the "Změnit", "Přidat osobu" and "Přidat
        /// dokument" links.
        /// </summary>
        public bool isViewOnly;
        /// <summary>
        /// Read from the "SQLServer" connection string entry when the page object is constructed,
        /// before any event handler runs.
        /// </summary>
        private readonly string connectionString = ConfigurationManager.ConnectionStrings["SQLServer"].ConnectionString;

        /// <summary>
        /// Timestamps of this diary's records, loaded in Page_Load and read by
        /// DiaryCalendar_DayRender to colour the matching days.
        /// </summary>
        private List<DateTime> calendarDates;

        /// <summary>
        /// Its SelectedDate is the switch for DiaryRecords: DateTime.MinValue means no day is
        /// chosen, and any other value filters the records to that day.
        /// </summary>
        protected Calendar DiaryCalendar;
        /// <summary>
        /// Button whose click handler clears the calendar selection, returning DiaryRecords to the
        /// newest-ten view.
        /// </summary>
        protected Button ResetCalendar;

        /// <summary>
        /// Runs before the click and render events, so calendarDates and pageDiary are ready when
        /// DiaryCalendar_DayRender and the HTML builders use them.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            pageDiary = new Diary();
            // The query-string key "id" and the diaries list URL are handed to
            // DiaryPageAuthorization; its return value becomes the diary id used by every query on
            // this page.
            pageDiary.ID = Extensions.DiaryPageAuthorization("id", out isViewOnly, "/dashboard/diaries.aspx");
            // Passes the diary object so LoadDiaryInfo can fill its other properties from the ID
            // set just above.
            Extensions.LoadDiaryInfo(pageDiary);


            // Load calendar dates with diary records.
            calendarDates = new List<DateTime>();

            // A fresh connection is opened for this query and disposed at the end of the using
            // block; DiaryRecords opens its own connection separately.
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                // DISTINCT works on the full datetime, not on the day, so two records on the same
                // day at different times give two entries in calendarDates.
                using (SqlCommand cmd = new SqlCommand(@"
                    SELECT DISTINCT [datetime]
                    FROM [Diary_records]
                    WHERE [diary_id] = @diary_id", con))
                {
                    // The id is sent as a parameter rather than concatenated into the SQL text.
                    cmd.Parameters.AddWithValue("@diary_id", pageDiary.ID);
                    con.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // The cast assumes the column is never NULL; a NULL would fail the
                                // cast.
                                calendarDates.Add((DateTime)reader["datetime"]);
                            }
                        }
                    }
                }
            }

            // Set the calendar to show the month with the last record for this diary.
            // If there are no records for this diary, the calendar will show the current month.
            if (calendarDates.Any())
            {
                // Max picks the latest timestamp, and the calendar shows the month that contains
                // it; with no records VisibleDate is left unchanged.
                DiaryCalendar.VisibleDate = calendarDates.Max();
            }
        }

        /// <summary>
        /// Builds the record timeline as HTML; the outer div is written only when rows exist,
        /// otherwise a single message div is returned.
        /// </summary>
        public string DiaryRecords()
        {
            StringBuilder sb = new StringBuilder();

            // Used when no calendar day is selected: the ten most recently posted records, newest
            // first, with no date filter.
            string defaultCommand = @"
                SELECT TOP 10 [Diary_records].[id] as [id], [datetime], [posted], [text], [text_signed], [signature_name], [signature_key]
                FROM [Diary_records]
                INNER JOIN [Diaries]
                ON [Diary_records].[diary_id] = [Diaries].[id]
                WHERE [Diaries].[id] = @id
                ORDER BY [Diary_records].[posted] DESC";

            // Used when a day is selected. CONVERT(DATE, ...) drops the time part, so a record
            // stamped 14:30 on the selected day still matches a @date that carries midnight. This
            // query has no TOP limit.
            string calendarCommand = @"
                SELECT [Diary_records].[id] as [id], [datetime], [posted], [text], [text_signed], [signature_name], [signature_key]
                FROM [Diary_records]
                INNER JOIN [Diaries]
                ON [Diary_records].[diary_id] = [Diaries].[id]
                WHERE [Diaries].[id] = @id AND CONVERT(DATE,[Diary_records].[datetime]) = @date
                ORDER BY [Diary_records].[posted] DESC";



            using (SqlConnection con = new SqlConnection(connectionString))
            {
                // The same MinValue test appears again below for the @date parameter, and both
                // tests must stay in step. The default query has no @date, and the calendar query
                // needs it.
                using (SqlCommand cmd = new SqlCommand((DiaryCalendar.SelectedDate == DateTime.MinValue) ? defaultCommand : calendarCommand, con))
                {
                    // Both queries filter on the Diaries id through the join, so the same @id
                    // parameter serves either one.
                    cmd.Parameters.AddWithValue("@id", pageDiary.ID);

                    if (DiaryCalendar.SelectedDate != DateTime.MinValue)
                        cmd.Parameters.AddWithValue("@date", DiaryCalendar.SelectedDate);

                    con.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            // Opens the timeline container that is closed after the loop, together
                            // with the book-icon root element.
                            sb.AppendLine("<div class=\"timeline readwidth\">");

                            while (reader.Read())
                            {
                                sb.AppendLine("<div class=\"timeline-item\">");
                                // The display date comes from [datetime], the day the record is
                                // about, while the line below shows [posted], when the entry was
                                // made.
                                sb.AppendLine(string.Format("    <div class=\"container timeline-datetime\">{0}</div>", ((DateTime)reader["datetime"]).ToLongDateString()));
                                sb.AppendLine("    <div class=\"container timeline-content\">");
                                // Record text is HTML-encoded inside <pre>, so line breaks in the
                                // stored text are kept and markup is shown as plain text.
                                sb.AppendLine(string.Format("        <pre>{0}</pre>", HttpUtility.HtmlEncode(reader["text"].ToString())));
                                sb.AppendLine("        <div class=\"record-info\">");
                                // [posted] is formatted with the server's current culture through
                                // ToString().
                                sb.AppendLine(string.Format("            <i class=\"fa fa-fw fa-calendar\"></i><span>Zápis do stavebního deníku proveden {0}</span><br/>", ((DateTime)reader["posted"]).ToString()));
                                sb.AppendLine(string.Format("            <i class=\"fa fa-fw fa-pencil\"></i><span>Podepsal {0}</span><br/>", HttpUtility.HtmlEncode(reader["signature_name"].ToString())));
                                // `as byte[]` gives null when the [text_signed] column holds
                                // DBNull rather than bytes; the text passed here is the raw stored
                                // text, not the encoded copy shown above.
                                sb.AppendLine(string.Format("            {0}<br/>", CheckDigitalSignature(reader["text"].ToString(), reader["signature_key"].ToString(), reader["text_signed"] as byte[])));
                                // The record id passed to ShowKey matches the "key-{id}" element
                                // written on the next line, which pairs each link with its own key
                                // block.
                                sb.AppendLine(string.Format("            <i class=\"fa fa-fw fa-key\"></i><span onclick=\"javascript:ShowKey({0}, this)\" class=\"public-key-title\">Zobrazit veřejný klíč</span>", reader["id"].ToString()));
                                sb.AppendLine(string.Format("            <pre id=\"key-{0}\" class=\"public-key\">{1}</pre>", reader["id"].ToString(), HttpUtility.HtmlEncode(reader["signature_key"].ToString())));
                                sb.AppendLine("        </div>");
                                sb.AppendLine("    </div>");
                                sb.AppendLine("</div>");
                            }

                            // Written once after all records and closed by the div below, so it
                            // sits at the end of the timeline.
                            sb.AppendLine("<div class=\"container timeline-root\"><i class=\"fa fa-book fa-lg\"></i></div>");
                            sb.AppendLine("</div>");
                        }
                        else
                        {
                            sb.AppendLine("<div class=\"container readwidth\">");
                            // The same MinValue test decides the message: no selection means the
                            // diary is empty, and a selection means only that day has no records.
                            if (DiaryCalendar.SelectedDate == DateTime.MinValue)
                            {
                                sb.AppendLine("Ve stavebním deníku nejsou žádné záznamy.");
                            }
                            else
                            {
                                sb.AppendLine("Vybranému datu neodpovídají žádné záznamy.");
                            }
                            sb.AppendLine("</div>");
                        }
                    }

                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Checks that signedHash is a PKCS#1 v1.5 RSA signature of the SHA-1 hash of text, using
        /// the public key given as RSA XML. It returns a ready-made HTML fragment showing either a
        /// check mark or a red cross.
        /// </summary>
        public string CheckDigitalSignature(string text, string publicKeyXML, byte[] signedHash)
        {
            RSACryptoServiceProvider rsaCSP = new RSACryptoServiceProvider();
            // Only the public parameters are needed to verify, so the stored key XML is enough to
            // rebuild the provider.
            rsaCSP.FromXmlString(publicKeyXML);

            //Hash text with specific algorithm
            string hashAlgorithm = "SHA1";
            // The hash computed here and the algorithm name passed to the deformatter below must
            // both be SHA-1, the same algorithm used when the signature was made.
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();

            // Verification depends on exact bytes. The text must encode to the same UTF-8 bytes
            // that were signed, so any change to the stored text, even whitespace, makes the
            // signature fail.
            byte[] textBytes = Encoding.UTF8.GetBytes(text);
            byte[] hashedText = sha1.ComputeHash(textBytes);

            RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter(rsaCSP);
            deformatter.SetHashAlgorithm(hashAlgorithm);

            if (deformatter.VerifySignature(hashedText, signedHash))
            {
                return "<i class=\"fa fa-fw fa-check\"></i><span>Digitální podpis je v pořádku</span>";
            }
            else
            {
                return "<i class=\"fa fa-fw fa-times\"></i><span style=\"color:#bf2200;\">Digitální podpis není v pořádku</span>";
            }
        }

        /// <summary>
        /// Builds every section of the diary's detail data (parties, people, project documentation,
        /// documents) from one list loaded once, separating original entries (Initial true) from
        /// later changes and additions (Initial false).
        /// </summary>
        public string DiaryDetails()
        {
            StringBuilder sb = new StringBuilder();

            List<DiaryDetail> details = new List<DiaryDetail>();
            // Fills the list in place for this diary id; every section below filters this same
            // in-memory list and runs no further queries.
            Extensions.LoadDiaryDetails(details, pageDiary.ID);

            #region Firms
            sb.AppendLine("<h1>Zúčastněné strany</h1>");
            sb.AppendLine("<div class=\"bpadding\">");
            sb.AppendLine("<table class=\"colored-table\">");
            sb.AppendLine("<tr>");
            sb.AppendLine("    <th>Účastník výstavby</th>");
            sb.AppendLine("    <th>Obchodní firma, místo podnikání nebo sídlo</th>");
            sb.AppendLine("    <th></th>");
            sb.AppendLine("</tr>");

            // Drives the "Nevyplněno" placeholder row.
            bool anyRowWritten = false;

            // Rows follow the order of Extensions.Firms, not database order. If a firm key has
            // several initial entries, each one gets its own row.
            foreach (string firm in Extensions.Firms)
            {
                foreach (DiaryDetail detail in details.Where(item => (item.Key == firm) && (item.Initial == true)))
                {
                    // ChangedStyle returns either the class attribute or an empty string, so an
                    // unchanged row renders as "<tr >".
                    sb.AppendLine(string.Format("<tr {0}>", ChangedStyle(detail.Changed)));
                    sb.AppendLine(string.Format("    <td>{0}</td>", detail.Key));
                    // Firm values are wrapped in <pre>, so multi-line addresses keep their line
                    // breaks.
                    sb.AppendLine(string.Format("    <td><pre>{0}</pre></td>", HttpUtility.HtmlEncode(detail.Value)));
                    sb.AppendLine(string.Format("    <td class=\"text-right\">{0}</td>", ChangeButtonOrText(detail)));
                    sb.AppendLine("</tr>");
                    anyRowWritten = true;
                }
            }

            if (!anyRowWritten)
            {
                sb.AppendLine("<tr>");
                sb.AppendLine("    <td colspan=\"3\"><em>Nevyplněno.</em></td>");
                sb.AppendLine("</tr>");
            }

            sb.AppendLine("</table>");
            sb.AppendLine("</div>");
            #endregion

            #region Participants
            sb.AppendLine("<div class=\"bpadding\">");
            sb.AppendLine("<table class=\"colored-table\">");
            sb.AppendLine("<tr>");
            sb.AppendLine("    <th>Funkce</th>");
            sb.AppendLine("    <th>Jméno a příjmení</th>");
            sb.AppendLine("    <th>Rozsah oprávnění a odpovědnosti</th>");
            sb.AppendLine("    <th>Telefon</th>");
            sb.AppendLine("    <th></th>");
            sb.AppendLine("</tr>");

            // Reset so the placeholder for the people table depends only on this table's rows, not
            // on the firms table above.
            anyRowWritten = false;

            foreach (string person in Extensions.Participants)
            {
                foreach (DiaryDetail detail in details.Where(item => (item.Key == person) && (item.Initial == true)))
                {
                    sb.AppendLine(string.Format("<tr {0}>", ChangedStyle(detail.Changed)));
                    sb.AppendLine(string.Format("    <td>{0}</td>", detail.Key));
                    sb.AppendLine(string.Format("    <td>{0}</td>", HttpUtility.HtmlEncode(detail.Value)));

                    // The authority and responsibility column has content only for keys in
                    // ParticipantsExtended; other roles get a ban icon, so every row still has
                    // five cells.
                    if (Extensions.ParticipantsExtended.Contains(detail.Key))
                    {
                        sb.AppendLine(string.Format("    <td>{0}</td>", HttpUtility.HtmlEncode(detail.ValueExtended)));
                    }
                    else
                    {
                        sb.AppendLine("    <td><i class=\"fa fa-ban fa-lg\"></i></td>");
                    }

                    sb.AppendLine(string.Format("    <td>{0}</td>", HttpUtility.HtmlEncode(detail.Phone)));
                    sb.AppendLine(string.Format("    <td class=\"text-right\">{0}</td>", ChangeButtonOrText(detail)));
                    sb.AppendLine("</tr>");
                    anyRowWritten = true;
                }
            }

            if (!anyRowWritten)
            {
                sb.AppendLine("<tr>");
                sb.AppendLine("    <td colspan=\"5\"><em>Nevyplněno.</em></td>");
                sb.AppendLine("</tr>");
            }

            sb.AppendLine("</table>");
            sb.AppendLine("</div>");

            // Adding a person is offered only to users who are not view-only.
            if (!isViewOnly)
            {
                sb.AppendLine("<div class=\"bpadding\">");
                sb.AppendLine(string.Format("    <a class=\"button\" href=\"/dashboard/add-participant.aspx?id={0}\"><i class=\"fa fa-user-plus fa-lg fa-fw\"></i>Přidat osobu</a>", pageDiary.ID));
                sb.AppendLine("</div>");
            }


            // Collects later changes for both firms and participants into one table, oldest first
            // by DateTime. Initial entries were already shown in the two tables above.
            IOrderedEnumerable<DiaryDetail> orderedChanges = details.Where(item => (Extensions.Participants.Contains(item.Key) || Extensions.Firms.Contains(item.Key)) && (item.Initial == false)).OrderBy(item => item.DateTime);

            sb.AppendLine("<h2 id=\"changes-participants\">Změny a doplňky</h2>");
            sb.AppendLine("<div class=\"bpadding\">");
            sb.AppendLine("<table class=\"colored-table\">");
            sb.AppendLine("<tr>");
            sb.AppendLine("    <th>Datum</th>");
            sb.AppendLine("    <th>Strana</th>");
            sb.AppendLine("    <th>Půdovní</th>");
            sb.AppendLine("    <th>Nový</th>");
            sb.AppendLine("    <th></th>");
            sb.AppendLine("</tr>");

            if (orderedChanges.Any())
            {
                foreach (DiaryDetail detail in orderedChanges)
                {

                    sb.AppendLine(string.Format("<tr {0}>", ChangedStyle(detail.Changed)));
                    sb.AppendLine(string.Format("    <td>{0}</td>", detail.DateTime.ToString()));
                    sb.AppendLine(string.Format("    <td>{0}</td>", detail.Key));

                    //Add old values
                    sb.AppendLine("    <td class=\"text-top\">");

                    // An empty or null OldValue leaves the old-value cell blank, for example when
                    // the row is an addition rather than a replacement.
                    if (!string.IsNullOrEmpty(detail.OldValue)) { sb.Append(ChangeHtml(detail.Key, detail.OldValue, detail.OldPhone, detail.OldValueExtended)); }

                    sb.AppendLine("    </td>");

                    //Add new values
                    sb.AppendLine("    <td class=\"text-top\">");

                    // The new value is always rendered, and ChangeHtml adds the headings that fit
                    // the key's category.
                    sb.Append(ChangeHtml(detail.Key, detail.Value, detail.Phone, detail.ValueExtended));

                    sb.AppendLine("    </td>");

                    //Add buttons
                    sb.AppendLine(string.Format("    <td class=\"text-right\">{0}</td>", ChangeButtonOrText(detail)));

                    sb.AppendLine("</tr>");
                }
            }
            else
            {
                sb.AppendLine("<tr>");
                sb.AppendLine("    <td colspan=\"5\"><em>Žádné změny či doplňky.</em></td>");
                sb.AppendLine("</tr>");
            }

            sb.AppendLine("</table>");
            sb.AppendLine("</div>");
            #endregion

            #region Documentation - PD
            // Only the first initial "Dokumentace" entry is displayed below, even if several
            // exist.
            var pdDocs = details.Where(item => (item.Key == "Dokumentace") && (item.Initial == true));
            // Later documentation changes are listed oldest first, each with its own change
            // button.
            var pdDocsChanges = details.Where(item => (item.Key == "Dokumentace") && (item.Initial == false)).OrderBy(item => item.DateTime);

            sb.AppendLine("<br/><h1>Údaje o projektové a ostatní technické dokumentaci stavby</h1>");
            sb.AppendLine("<div class=\"bpadding\">");
            sb.AppendLine("<table class=\"colored-table\">");
            sb.AppendLine("<tr>");
            sb.AppendLine("    <th>Údaje o projektové a ostatní technické dokumentaci stavby</th>");
            sb.AppendLine("    <th></th>");
            sb.AppendLine("</tr>");

            if (pdDocs.Any())
            {
                // Any() has already confirmed a match, so FirstOrDefault cannot return null here.
                DiaryDetail doc = pdDocs.FirstOrDefault();

                sb.AppendLine(string.Format("<tr {0}>", ChangedStyle(doc.Changed)));
                sb.AppendLine(string.Format("    <td><pre>{0}</pre></td>", HttpUtility.HtmlEncode(doc.Value)));
                sb.AppendLine(string.Format("    <td class=\"text-right\">{0}</td>", ChangeButtonOrText(doc)));
                sb.AppendLine("</tr>");
            }
            else
            {
                sb.AppendLine("<tr>");
                sb.AppendLine("    <td colspan=\"2\"><em>Nevyplněno.</em></td>");
                sb.AppendLine("</tr>");
            }

            sb.AppendLine("</table>");
            sb.AppendLine("</div>");

            sb.AppendLine("<h2 id=\"changes-documentation\">Změny</h2>");
            sb.AppendLine("<div class=\"bpadding\">");
            sb.AppendLine("<table class=\"colored-table\">");
            sb.AppendLine("<tr>");
            sb.AppendLine("    <th>Datum</th>");
            sb.AppendLine("    <th>Změněné údaje o projektové a ostatní technické dokumentaci stavby</th>");
            sb.AppendLine("    <th></th>");
            sb.AppendLine("</tr>");

            if (pdDocsChanges.Any())
            {
                foreach (DiaryDetail detail in pdDocsChanges)
                {
                    sb.AppendLine(string.Format("<tr {0}>", ChangedStyle(detail.Changed)));
                    sb.AppendLine(string.Format("    <td>{0}</td>", detail.DateTime.ToString()));
                    sb.AppendLine(string.Format("    <td><pre>{0}</pre></td>", HttpUtility.HtmlEncode(detail.Value)));
                    sb.AppendLine(string.Format("    <td class=\"text-right\">{0}</td>", ChangeButtonOrText(detail)));
                    sb.AppendLine("</tr>");
                }
            }
            else
            {
                sb.AppendLine("<tr>");
                sb.AppendLine("    <td colspan=\"3\"><em>Žádné změny.</em></td>");
                sb.AppendLine("</tr>");
            }

            sb.AppendLine("</table>");
            sb.AppendLine("</div>");
            #endregion

            #region Documentation - docs
            // Initial documents are listed without a change button, unlike the sections above.
            var docs = details.Where(item => (item.Key == "Dokument") && (item.Initial == true));
            // Added documents are ordered by DateTime. Their rows take no ChangedStyle class and
            // no button.
            var docsAdded = details.Where(item => (item.Key == "Dokument") && (item.Initial == false)).OrderBy(item => item.DateTime);

            sb.AppendLine("<br/><h1>Seznam dokumentů a dokladů ke stavbě</h1>");
            sb.AppendLine("<div class=\"bpadding\">");
            sb.AppendLine("<table class=\"colored-table\">");
            sb.AppendLine("<tr>");
            sb.AppendLine("    <th>Seznam dokumentů a dokladů ke stavbě</th>");
            sb.AppendLine("</tr>");

            if (docs.Any())
            {
                foreach (DiaryDetail doc in docs)
                {
                    sb.AppendLine(string.Format("<tr {0}>", ChangedStyle(doc.Changed)));
                    sb.AppendLine(string.Format("    <td>{0}</td>", HttpUtility.HtmlEncode(doc.Value)));
                    sb.AppendLine("</tr>");
                }
            }
            else
            {
                sb.AppendLine("<tr>");
                sb.AppendLine("    <td><em>Nevyplněno.</em></td>");
                sb.AppendLine("</tr>");
            }

            sb.AppendLine("</table>");
            sb.AppendLine("</div>");

            sb.AppendLine("<h2>Doplňky</h2>");
            sb.AppendLine("<div class=\"bpadding\">");
            sb.AppendLine("<table class=\"colored-table\">");
            sb.AppendLine("<tr>");
            sb.AppendLine("    <th>Datum</th>");
            sb.AppendLine("    <th>Doplněný dokument či doklad</th>");
            sb.AppendLine("</tr>");

            if (docsAdded.Any())
            {
                foreach (DiaryDetail doc in docsAdded)
                {
                    sb.AppendLine("<tr>");
                    sb.AppendLine(string.Format("    <td>{0}</td>", doc.DateTime.ToString()));
                    sb.AppendLine(string.Format("    <td>{0}</td>", HttpUtility.HtmlEncode(doc.Value)));
                    sb.AppendLine("</tr>");
                }
            }
            else
            {
                sb.AppendLine("<tr>");
                sb.AppendLine("    <td colspan=\"2\"><em>Žádný doplněný dokument či doklad.</em></td>");
                sb.AppendLine("</tr>");
            }

            sb.AppendLine("</table>");
            sb.AppendLine("</div>");

            // The add-document link is placed after the tables and only when the page is editable.
            if (!isViewOnly)
            {
                sb.AppendLine(string.Format("<a class=\"button\" href=\"/dashboard/add-document.aspx?id={0}\"><i class=\"fa fa-files-o fa-lg fa-fw\"></i>Přidat dokument</a>", pageDiary.ID));
            }
            #endregion

            return sb.ToString();
        }

        #region Calendar

        /// <summary>
        /// Setting MinValue clears the selection. The click event runs before rendering, so
        /// DiaryRecords then uses the newest-ten query.
        /// </summary>
        protected void ResetCalendar_Click(object sender, EventArgs e)
        {
            DiaryCalendar.SelectedDate = DateTime.MinValue;
        }

        /// <summary>
        /// Called once for each day cell the calendar renders. It colours days that have at least
        /// one record, reading the calendarDates filled in Page_Load.
        /// </summary>
        protected void DiaryCalendar_DayRender(object sender, DayRenderEventArgs e)
        {
            // The selected day is left alone so its selection styling is not replaced by the
            // record colour; with no selection, SelectedDate.Date is MinValue and matches no shown
            // day.
            if (e.Day.Date == DiaryCalendar.SelectedDate.Date) return;
            // Because several timestamps can share one day, BackColor may be set more than once
            // with the same colour, which has no further effect.
            foreach (DateTime date in calendarDates)
            {
                if (date.Date == e.Day.Date)
                {
                    e.Cell.BackColor = Color.FromArgb(194, 234, 255);
                }
            }
        }

        #endregion

        /// <summary>
        /// Build information about item change.
        /// </summary>
        /// <returns>HTML string</returns>
        private string ChangeHtml(string key, string value, string phone, string value_extended)
        {
            // The key's category picks the parts: Participants add a name heading and a phone
            // section, Firms add a heading and a <pre> block, and ParticipantsExtended add an
            // authority section.
            StringBuilder sb = new StringBuilder();

            //if legal/natural person
            if (Extensions.Participants.Contains(key)) { sb.Append("<strong>Jméno a příjmení</strong><br/>"); }

            // Firm values are wrapped in <pre> to keep their line layout; every other value is
            // encoded inline.
            if (Extensions.Firms.Contains(key))
            {
                sb.Append("<strong>Obchodní firma, místo podnikání nebo sídlo</strong><br/>");
                //value is in <pre></pre>
                sb.Append(string.Format("<pre>{0}</pre>", HttpUtility.HtmlEncode(value)));
            }
            else
            {
                sb.Append(HttpUtility.HtmlEncode(value));
            }

            //extended values
            if (Extensions.ParticipantsExtended.Contains(key))
            {
                sb.Append("<hr/><strong>Rozsah oprávnění a odpovědnosti</strong><br/>");
                // Empty or null extended values show the "Nevyplněno." placeholder instead of a
                // blank section.
                if (!string.IsNullOrEmpty(value_extended))
                {
                    sb.Append(HttpUtility.HtmlEncode(value_extended));
                }
                else
                {
                    sb.Append("<em>Nevyplněno.</em>");
                }
            }

            //phone
            if (Extensions.Participants.Contains(key))
            {
                sb.Append("<hr/><strong>Telefon</strong><br/>");
                // A missing phone number shows the same placeholder, so the section is never left
                // empty.
                if (!string.IsNullOrEmpty(phone))
                {
                    sb.Append(HttpUtility.HtmlEncode(phone));
                }
                else
                {
                    sb.Append("<em>Nevyplněno.</em>");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Return background color if changed
        /// </summary>
        /// <returns>HTML string</returns>
        public string ChangedStyle(bool changed)
        {
            // Returns a complete attribute string, not just a class name, so callers insert it
            // straight into the opening <tr> tag.
            if (changed)
            {
                return "class=\"changed\"";
            }
            else
            {
                return string.Empty;
            }
        }


        /// <summary>
        /// Returns Change Button or Text "Changed"
        /// </summary>
        /// <returns>HTML string</returns>
        public string ChangeButtonOrText(DiaryDetail detail)
        {
            // Three outcomes: a changed item always shows the "změněno" marker; an unchanged item
            // shows an edit link carrying the diary id and the item id; in view-only mode an
            // unchanged item shows nothing.
            if (!detail.Changed)
            {
                if (!isViewOnly)
                {
                    // Both ids go into the query string of the edit page, the diary id from
                    // pageDiary and the item id from the detail.
                    return string.Format("<a class=\"button\" href=\"/dashboard/edit_diary.aspx?id={0}&item={1}\"><i class=\"fa fa-pencil fa-lg\" ></i>Změnit</a>", pageDiary.ID, detail.ID);
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                // Changed items show this marker even in view-only mode, because this branch does
                // not check isViewOnly.
                return "<i class=\"fa fa-refresh fa-lg fa-fw\"></i>&nbsp;změněno";
            }
        }
    }
}
