/*
 * Builds and saves the form for a new construction diary. Page_Init creates the repeatable firm,
 * participant and document fields from counts carried in the query string. Each add button posts
 * back to a URL with one count raised, so the next request rebuilds the form with one more box
 * while the typed values are restored from the post. The submit handler checks the header fields
 * and required sections and collects the filled boxes into DiaryDetail items. It then inserts the
 * diary header, reads back its new identity and inserts one detail row per item.
 */
using Stavebni_Denik.Controls;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Stavebni_Denik.dashboard
{
    public partial class new_diary : Page
    {
        private readonly string connectionString = ConfigurationManager.ConnectionStrings["SQLServer"].ConnectionString;

        /// <summary>
        /// Counts participant blocks as Page_Init builds them and serves as the loop bound when the
        /// submit handler reads them back. It starts at 0 on every request because each request
        /// gets a new page object.
        /// </summary>
        private int participantID = 0;
        /// <summary>
        /// The number of extra boxes beyond the first of each kind. Page_Init reads these from the
        /// query string, where a missing or non-numeric value gives 0.
        /// </summary>
        private int addedContractors = 0;
        private int addedSubcontractors = 0;
        private int addedDocuments = 0;

        /// <summary>
        /// Created in Page_Init so they can be placed in the table; Page_Load sets their
        /// PostBackUrl from the counts parsed there.
        /// </summary>
        private Button addContractor;
        private Button addSubcontractor;
        private Button addDocument;

        protected void Page_Init(object sender, EventArgs e)
        {
            addContractor = new Button();
            addContractor.Text = "Přidat dalšího zhotovitele";
            // With view state off, nothing from a previous request restores these buttons, so each
            // request's Page_Load decides where they post.
            addContractor.EnableViewState = false;

            addSubcontractor = new Button();
            addSubcontractor.Text = "Přidat dalšího poddodavatele";
            addSubcontractor.EnableViewState = false;

            addDocument = new Button();
            addDocument.Text = "Přidat dalšího dokument nebo doklad";
            addDocument.EnableViewState = false;

            int.TryParse(Request.QueryString["addedContractors"], out addedContractors);
            int.TryParse(Request.QueryString["addedSubcontractors"], out addedSubcontractors);
            int.TryParse(Request.QueryString["addedDocuments"], out addedDocuments);

            // Fields are created in Init, before post data is loaded, with the same IDs every
            // time, so ASP.NET can put back text typed before an add button was pressed. For
            // example, ?addedContractors=2 builds Contractor_0, Contractor_1 and Contractor_2.
            AddTableItem("Zhotovitel", "h4", "Obchodní firma, místo podnikání nebo sídlo", "Contractor_0", TextBoxMode.MultiLine);
            if (addedContractors > 0)
            {
                for (int i = 1; i <= addedContractors; i++)
                {
                    AddTableItem("Zhotovitel", "h4", "Obchodní firma, místo podnikání nebo sídlo", string.Format("Contractor_{0}", i), TextBoxMode.MultiLine);
                }
            }
            AddTableButton(addContractor);

            AddTableItem("Investor", "h4", "Obchodní firma, místo podnikání nebo sídlo", "Investor", TextBoxMode.MultiLine);
            AddTableItem("Projektant", "h4", "Obchodní firma, místo podnikání nebo sídlo", "Designer", TextBoxMode.MultiLine);

            AddTableItem("Poddodavatel", "h4", "Obchodní firma, místo podnikání nebo sídlo", "Subcontractor_0", TextBoxMode.MultiLine);
            if (addedSubcontractors > 0)
            {
                for (int i = 1; i <= addedSubcontractors; i++)
                {
                    AddTableItem("Poddodavatel", "h4", "Obchodní firma, místo podnikání nebo sídlo", string.Format("Subcontractor_{0}", i), TextBoxMode.MultiLine);
                }
            }
            AddTableButton(addSubcontractor);

            // Builds one block per entry in Extensions.Participants, in that list's order. IDs are
            // numbered by position (Participant_0_..., Participant_1_...), and the submit handler
            // walks the same indexes.
            foreach (string participant in Extensions.Participants)
            {
                AddTableParticipant(participant);
            }

            // Project documentation is a single box, and the submit handler requires it.
            AddTableItem("Údaje o projektové a ostatní technické dokumentaci stavby", "h3", "Údaje o dokumentaci", "ProjectDocumentation", TextBoxMode.MultiLine);

            // Only the first document box gets the section heading; extra ones are bare inputs
            // added right below it.
            AddTableItem("Seznam dokumentů a dokladů ke stavbě", "h3", "Dokument/doklad", "Document_0", TextBoxMode.SingleLine);
            if (addedDocuments > 0)
            {
                for (int i = 1; i <= addedDocuments; i++)
                {
                    AddTableInput("Dokument/doklad", TextBoxMode.SingleLine, string.Format("Document_{0}", i));
                }
            }
            AddTableButton(addDocument);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Each button carries all three counts so that pressing one keeps the others. For
            // example, with counts 1, 0 and 2, the contractor button posts to
            // ?addedContractors=2&addedSubcontractors=0&addedDocuments=2 and the document button
            // to ?addedContractors=1&addedSubcontractors=0&addedDocuments=3.
            addContractor.PostBackUrl = string.Format("?addedContractors={0}&addedSubcontractors={1}&addedDocuments={2}", addedContractors + 1, addedSubcontractors, addedDocuments);
            addSubcontractor.PostBackUrl = string.Format("?addedContractors={0}&addedSubcontractors={1}&addedDocuments={2}", addedContractors, addedSubcontractors + 1, addedDocuments);
            addDocument.PostBackUrl = string.Format("?addedContractors={0}&addedSubcontractors={1}&addedDocuments={2}", addedContractors, addedSubcontractors, addedDocuments + 1);
        }

        /// <summary>
        /// Adds a heading row, with tag choosing the heading element, followed by a text-box row
        /// from AddTableInput.
        /// </summary>
        private void AddTableItem(string heading, string tag, string placeholder, string ID, TextBoxMode textBoxMode)
        {
            TableRow tableRow = new TableRow();
            TableCell tableCell = new TableCell();

            HtmlGenericControl headingControl = new HtmlGenericControl(tag);

            headingControl.InnerText = heading;

            tableCell.Controls.Add(headingControl);
            tableRow.Controls.Add(tableCell);

            DiaryTable.Rows.Add(tableRow);

            this.AddTableInput(placeholder, textBoxMode, ID);
        }

        /// <summary>
        /// Writes a heading row and a hidden row holding the participant name as its key, then a
        /// name box. It adds an authority box for the two names matched below and a phone box, then
        /// moves participantID on to the next index.
        /// </summary>
        private void AddTableParticipant(string name)
        {
            TableRow tableRow = new TableRow();
            TableCell tableCell = new TableCell();

            HtmlGenericControl h4 = new HtmlGenericControl("h4");

            h4.InnerText = name;

            tableCell.Controls.Add(h4);
            tableRow.Controls.Add(tableCell);

            DiaryTable.Rows.Add(tableRow);

            this.AddHiddenField(string.Format("Participant_{0}_key", participantID), name);
            this.AddTableInput("Jméno a příjmení", TextBoxMode.SingleLine, string.Format("Participant_{0}_value", participantID));
            // SubmitNewDiary_Click tests the same two literals and looks up the authority box only
            // for them, so both places must agree.
            if (name == "Stavbyvedoucí" || name == "Stavební dozor")
            {
                this.AddTableInput("Rozsah oprávnění a odpovědnosti", TextBoxMode.MultiLine, string.Format("Participant_{0}_value_extended", participantID));
            }
            this.AddTableInput("Telefon", TextBoxMode.SingleLine, string.Format("Participant_{0}_phone", participantID));

            participantID++;
        }

        private void AddTableInput(string placeholder, TextBoxMode mode, string ID)
        {
            TableRow tableRow = new TableRow();
            TableCell tableCell = new TableCell();

            TextBox textBox = new TextBox();

            textBox.ID = ID;
            textBox.AutoCompleteType = AutoCompleteType.None;
            textBox.TextMode = mode;
            textBox.Attributes.Add("placeholder", placeholder);
            // Multi-line boxes get four rows here. Single-line boxes block the Enter key (code 13)
            // so it does not submit the form.
            if (mode == TextBoxMode.MultiLine)
            {
                textBox.Rows = 4;
            }
            else
            {
                textBox.Attributes.Add("onkeydown", "return (event.keyCode!=13);");
            }

            tableCell.Controls.Add(textBox);
            tableRow.Cells.Add(tableCell);

            DiaryTable.Rows.Add(tableRow);
        }

        /// <summary>
        /// The hidden value is posted with the form and tells the submit handler which participant
        /// a numbered block belongs to; display:none hides the row itself.
        /// </summary>
        private void AddHiddenField(string ID, string value)
        {
            TableRow tableRow = new TableRow();
            TableCell tableCell = new TableCell();

            HiddenField input = new HiddenField();

            input.ID = ID;
            input.Value = value;

            tableCell.Controls.Add(input);
            tableRow.Cells.Add(tableCell);

            tableRow.Style.Add("display", "none");

            DiaryTable.Rows.Add(tableRow);
        }

        private void AddTableButton(Button button)
        {
            TableRow tableRow = new TableRow();
            TableCell tableCell = new TableCell();

            tableCell.Controls.Add(button);
            tableRow.Cells.Add(tableCell);

            DiaryTable.Rows.Add(tableRow);
        }

        protected void SubmitNewDiary_Click(object sender, EventArgs e)
        {
            // Header fields are checked in order, and only the first missing one is reported. Each
            // check trims first, so whitespace counts as missing.
            if (string.IsNullOrEmpty(DiaryName.Text.Trim()))
            {
                Message.Text = "Nezadaný název stavby.";
                Message.Type = Message.TypeOption.Alert;
                return;
            }
            else if (string.IsNullOrEmpty(DiaryRegion.Text.Trim()))
            {
                Message.Text = "Nezadaný kraj.";
                Message.Type = Message.TypeOption.Alert;
                return;
            }
            else if (string.IsNullOrEmpty(DiaryVillage.Text.Trim()))
            {
                Message.Text = "Nezadaná obec.";
                Message.Type = Message.TypeOption.Alert;
                return;
            }
            else if (string.IsNullOrEmpty(DiaryCadastral.Text.Trim()))
            {
                Message.Text = "Nezadané katastrální území.";
                Message.Type = Message.TypeOption.Alert;
                return;
            }

            List<DiaryDetail> diaryData = new List<DiaryDetail>();

            TextBox input;

            bool valid = true;

            #region Contractors, (Sub)Contractors, Designer, Investor

            // The loop bound includes the count itself because index 0 is the box that always
            // exists; addedContractors = 2 reads Contractor_0 to Contractor_2. Empty boxes are
            // skipped, so the firm sections are optional.
            for (int i = 0; i <= addedContractors; i++)
            {
                input = (TextBox)DiaryForm.FindControl(string.Format("Contractor_{0}", i));
                if (!string.IsNullOrWhiteSpace(input.Text))
                {
                    diaryData.Add(new DiaryDetail("Zhotovitel", input.Text.Trim(), string.Empty, string.Empty));
                }
            }

            input = (TextBox)DiaryForm.FindControl("Investor");
            if (!string.IsNullOrWhiteSpace(input.Text))
            {
                diaryData.Add(new DiaryDetail("Investor", input.Text.Trim(), string.Empty, string.Empty));
            }

            input = (TextBox)DiaryForm.FindControl("Designer");
            if (!string.IsNullOrWhiteSpace(input.Text))
            {
                diaryData.Add(new DiaryDetail("Projektant", input.Text.Trim(), string.Empty, string.Empty));
            }

            for (int i = 0; i <= addedSubcontractors; i++)
            {
                input = (TextBox)DiaryForm.FindControl(string.Format("Subcontractor_{0}", i));
                if (!string.IsNullOrWhiteSpace(input.Text))
                {
                    diaryData.Add(new DiaryDetail("Poddodavatel", input.Text.Trim(), string.Empty, string.Empty));
                }
            }

            #endregion

            #region Participants

            // Page_Init rebuilt participantID on this request, so it equals the number of
            // participant blocks.
            for (int i = 0; i < participantID; i++)
            {
                HiddenField key = (HiddenField)DiaryForm.FindControl(string.Format("Participant_{0}_key", i));

                input = (TextBox)DiaryForm.FindControl(string.Format("Participant_{0}_value", i));

                string extVal = string.Empty;

                // For the two extended roles, a filled name without authority text stops the save.
                // A role left entirely empty is skipped without error.
                if (key.Value == "Stavbyvedoucí" || key.Value == "Stavební dozor")
                {
                    TextBox extInput = (TextBox)DiaryForm.FindControl(string.Format("Participant_{0}_value_extended", i));
                    extVal = extInput.Text.Trim();

                    if (!string.IsNullOrWhiteSpace(input.Text))
                    {
                        if (string.IsNullOrWhiteSpace(extVal))
                        {
                            Message.Text = "Není vyplněn rozsah oprávnění a odpovědnosti.";
                            Message.Type = Message.TypeOption.Alert;
                            valid = false;
                            return;
                        }
                    }
                }

                TextBox phone = (TextBox)DiaryForm.FindControl(string.Format("Participant_{0}_phone", i));

                if (!string.IsNullOrWhiteSpace(input.Text))
                {
                    // Only participants with a name are kept, and the phone may be empty. The
                    // extended text is passed before the phone.
                    diaryData.Add(new DiaryDetail(key.Value.Trim(), input.Text.Trim(), extVal, phone.Text.Trim()));
                }
            }

            #endregion

            #region Documentation

            // Documentation is mandatory: an empty box stops the save before anything is written.
            input = (TextBox)DiaryForm.FindControl("ProjectDocumentation");
            if (!string.IsNullOrWhiteSpace(input.Text))
            {
                diaryData.Add(new DiaryDetail("Dokumentace", input.Text.Trim(), string.Empty, string.Empty));
            }
            else
            {
                Message.Text = "Nejsou vyplněny údaje o projektové a ostatní technické dokumentaci stavby.";
                Message.Type = Message.TypeOption.Alert;
                valid = false;
                return;
            }

            for (int i = 0; i <= addedDocuments; i++)
            {
                input = (TextBox)DiaryForm.FindControl(string.Format("Document_{0}", i));
                if (!string.IsNullOrWhiteSpace(input.Text))
                {
                    diaryData.Add(new DiaryDetail("Dokument", input.Text.Trim(), string.Empty, string.Empty));
                }
            }

            // At least one document is required. Empty document boxes were never added, so this
            // amounts to checking that any Dokument item exists.
            IEnumerable<DiaryDetail> diaryDocuments = diaryData.Where(doc => doc.Key == "Dokument" && !string.IsNullOrWhiteSpace(doc.Value));
            if (!diaryDocuments.Any())
            {
                Message.Text = "Není vyplněn žádný dokument či doklad ke stavbě.";
                Message.Type = Message.TypeOption.Alert;
                valid = false;
                return;
            }

            #endregion

            if (valid)
            {
                #region Insert Diary header and details

                int lastInsertedDiary = -1;
                DateTime current = DateTime.Now;

                // The header is inserted first because every detail row needs its identity.
                // SCOPE_IDENTITY in the same batch returns the ID created by this insert, not one
                // created by other sessions.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    using (SqlCommand command = new SqlCommand(@"
                INSERT INTO [Diaries]
                    ([owner]
                    ,[created]
                    ,[closed]
                    ,[name]
                    ,[region]
                    ,[village]
                    ,[cadastral])
                VALUES
                    (@owner
                    ,@created
                    ,@closed
                    ,@name
                    ,@region
                    ,@village
                    ,@cadastral)
                ;SELECT SCOPE_IDENTITY();", connection))
                    {
                        command.Parameters.AddWithValue("@owner", Extensions.UserID());
                        command.Parameters.AddWithValue("@created", current);
                        command.Parameters.AddWithValue("@closed", false);
                        command.Parameters.AddWithValue("@name", DiaryName.Text.Trim());
                        command.Parameters.AddWithValue("@region", DiaryRegion.Text.Trim());
                        command.Parameters.AddWithValue("@village", DiaryVillage.Text.Trim());
                        command.Parameters.AddWithValue("@cadastral", DiaryCadastral.Text.Trim());

                        connection.Open();

                        // SCOPE_IDENTITY comes back as a decimal, hence the round trip through
                        // ToString and int.TryParse.
                        object result = command.ExecuteScalar();

                        int.TryParse(result.ToString(), out lastInsertedDiary);
                    }
                }

                if (lastInsertedDiary == -1)
                {
                    return;
                }

                // Detail rows keep the order of diaryData: contractors, investor, designer,
                // subcontractors, participants, documentation, documents. Each gets initial 1 and
                // changed 0 and shares the header's timestamp.
                foreach (DiaryDetail item in diaryData)
                {
                    using (SqlConnection connection = new SqlConnection(connectionString))
                    {
                        using (SqlCommand command = new SqlCommand(@"
                        INSERT INTO [Diary_details]
                            ([diary_id]
                            ,[initial]
                            ,[changed]
                            ,[datetime]
                            ,[key]
                            ,[value]
                            ,[phone]
                            ,[value_extended])
                        VALUES
                            (@diary_id
                            ,1
                            ,0
                            ,@datetime
                            ,@key
                            ,@value
                            ,@phone
                            ,@value_extended)
                        ", connection))
                        {
                            command.Parameters.AddWithValue("@diary_id", lastInsertedDiary);
                            command.Parameters.AddWithValue("@datetime", current);
                            command.Parameters.AddWithValue("@key", item.Key);
                            command.Parameters.AddWithValue("@value", item.Value);
                            // Blank phone or extended text becomes NULL; for example, a firm item
                            // built with string.Empty stores NULL in both columns.
                            command.Parameters.AddWithValue("@phone", string.IsNullOrWhiteSpace(item.Phone) ? (object)DBNull.Value : item.Phone);
                            command.Parameters.AddWithValue("@value_extended", string.IsNullOrWhiteSpace(item.ValueExtended) ? (object)DBNull.Value : item.ValueExtended);

                            connection.Open();

                            command.ExecuteNonQuery();
                        }
                    }
                }

                // Success is reported on the same page, and no redirect follows.
                Message.Text = "Nový stavební deník byl úspěšně vytvořen.";
                Message.Type = Message.TypeOption.OK;

                #endregion
            }
        }
    }
}
