/*
 * Adds a firm or a person to a diary as one Diary_details row. The drop-down lists firms first,
 * then participants. The chosen entry decides which text boxes CreateTable builds inside AddTable
 * and sets mode, which the click handler uses to read boxes Item_0 to Item_2 by ID. The boxes are
 * created in code, so Page_Load rebuilds them on every request and their posted values are there
 * when the click handler runs.
 */
using System;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Configuration;

namespace Stavebni_Denik.dashboard
{
    public class add_participant : System.Web.UI.Page
    {
        /// <summary>
        /// Firm gets one multi-line box; Participant gets a name and a phone; ParticipantExtended
        /// gets a name, a scope field and a phone.
        /// </summary>
        enum EditType { Firm, Participant, ParticipantExtended }

        public Diary pageDiary;
        /// <summary>
        /// Not kept across requests: it is reset to Firm in Page_Load and set again by CreateTable
        /// from the current selection.
        /// </summary>
        EditType mode;

        protected Stavebni_Denik.Controls.Message Message;
        protected HtmlForm AddForm;
        protected DropDownList List;
        protected Table AddTable;
        protected Button AddParticipant;

        readonly string connectionString = ConfigurationManager.ConnectionStrings["SQLServer"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            pageDiary = new Diary();
            mode = EditType.Firm;

            pageDiary.ID = Extensions.DiaryOwnerAuthorization("id", "/dashboard/diaries.aspx");
            Extensions.DiaryNotClosedAuthorization(pageDiary.ID, "/dashboard/diaries.aspx");
            Extensions.LoadDiaryInfo(pageDiary);

            // Items are added only while the list is empty, so the list is filled once rather than
            // again on postbacks where it already holds items.
            if (List.Items.Count == 0)
            {
                foreach (string item in Extensions.Firms)
                {
                    List.Items.Add(new ListItem(item, item));
                }

                foreach (string item in Extensions.Participants)
                {
                    List.Items.Add(new ListItem(item, item));
                }
            }

            // On a postback the list already holds the posted choice here, so the rebuilt boxes
            // match what the user submitted. If the choice changed, List_SelectedIndexChanged
            // builds the table again.
            CreateTable(List.SelectedItem.Text);
        }
        protected void List_SelectedIndexChanged(object sender, EventArgs e)
        {
            string selected = ((DropDownList)sender).SelectedItem.Text;
            CreateTable(selected);
        }
        void CreateTable(string selectedParticipant)
        {
            AddTable.Rows.Clear();
            // A name found in Firms wins over Participants, and ParticipantsExtended is checked
            // only for names in Participants. Text in neither list leaves the table empty and mode
            // unchanged.
            if (Extensions.Firms.Contains(selectedParticipant))
            {
                mode = EditType.Firm;
                AddTableInput(string.Empty, "Obchodní firma, místo podnikání nebo sídlo", TextBoxMode.MultiLine, "Item_0");
            }
            else if (Extensions.Participants.Contains(selectedParticipant))
            {
                if (Extensions.ParticipantsExtended.Contains(selectedParticipant))
                {
                    mode = EditType.ParticipantExtended;
                    AddTableInput(string.Empty, "Jméno a příjmení", TextBoxMode.SingleLine, "Item_0");
                    AddTableInput(string.Empty, "Rozsah oprávnění a odpovědnosti", TextBoxMode.MultiLine, "Item_1");
                    AddTableInput(string.Empty, "Telefon", TextBoxMode.SingleLine, "Item_2");
                }
                else
                {
                    mode = EditType.Participant;
                    AddTableInput(string.Empty, "Jméno a příjmení", TextBoxMode.SingleLine, "Item_0");
                    AddTableInput(string.Empty, "Telefon", TextBoxMode.SingleLine, "Item_1");
                }
            }
        }
        /// <summary>
        /// The ID must stay the same across requests so that the posted value is matched back to
        /// the rebuilt box.
        /// </summary>
        void AddTableInput(string value, string placeholder, TextBoxMode textBoxMode, string ID)
        {
            TableRow row = new TableRow();
            TableCell cell = new TableCell();
            TextBox box = new TextBox();
            box.Text = value;
            box.ID = ID;
            box.AutoCompleteType = AutoCompleteType.None;
            box.TextMode = textBoxMode;
            box.Attributes.Add("placeholder", placeholder);

            if (textBoxMode == TextBoxMode.MultiLine)
            {
                // Multi-line boxes get 6 rows; single-line boxes cancel the Enter key (keyCode 13)
                // so pressing it does not submit the form.
                box.Rows = 6;
            }
            else
            {
                box.Attributes.Add("onkeydown", "return (event.keyCode!=13);");
            }

            cell.Controls.Add(box);
            row.Cells.Add(cell);
            AddTable.Rows.Add(row);
        }

        protected void AddParticipant_Click(object sender, EventArgs e)
        {
            // Three slots cover the most boxes any mode builds; slots a mode does not use stay
            // null.
            TextBox[] controls = new TextBox[3];
            controls[0] = (TextBox)AddForm.FindControl("Item_0");

            // Item_0 is required in every mode; it holds the firm text or the person's name.
            if (string.IsNullOrWhiteSpace(controls[0].Text))
            {
                Message.Text = "Nejsou vyplněny požadované položky.";
                Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
                return;
            }

            // The selected text must appear in Participants or Firms, and it becomes the row's
            // key.
            if (!Extensions.Participants.Contains(List.SelectedItem.Text.Trim()) && !Extensions.Firms.Contains(List.SelectedItem.Text.Trim()))
            {
                Message.Text = "Neznámá osoba!";
                Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
                return;
            }

            string value = controls[0].Text.Trim(), phone = null, participantExtended = null;

            // Firm mode reads no further boxes, so phone and participantExtended stay null and
            // become NULL below. In extended mode the scope box is required and the phone is
            // optional.
            switch (mode)
            {
                case EditType.Participant:
                    controls[1] = (TextBox)AddForm.FindControl("Item_1");
                    phone = controls[1].Text.Trim();
                    break;
                case EditType.ParticipantExtended:
                    controls[1] = (TextBox)AddForm.FindControl("Item_1");

                    participantExtended = controls[1].Text.Trim();

                    if (string.IsNullOrWhiteSpace(controls[1].Text))
                    {
                        Message.Text = "Nejsou vyplněny požadované položky.";
                        Message.Type = Stavebni_Denik.Controls.Message.TypeOption.Alert;
                        return;
                    }

                    controls[2] = (TextBox)AddForm.FindControl("Item_2");
                    phone = controls[2].Text.Trim();
                    break;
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
                    ,[value]
                    ,[phone]
                    ,[value_extended])
                VALUES
                    (@diary_id
                    ,0
                    ,0
                    ,@datetime
                    ,@key
                    ,@value
                    ,@phone
                    ,@value_extended)", conn))
                {
                    command.Parameters.AddWithValue("@diary_id", pageDiary.ID);
                    command.Parameters.AddWithValue("@datetime", DateTime.Now);
                    command.Parameters.AddWithValue("@key", List.SelectedItem.Text.Trim());
                    command.Parameters.AddWithValue("@value", value);

                    // Blank values become NULL, so a Participant entry with an empty phone stores
                    // NULL in [phone].
                    if (string.IsNullOrWhiteSpace(phone))
                        command.Parameters.AddWithValue("@phone", DBNull.Value);
                    else
                        command.Parameters.AddWithValue("@phone", phone);

                    if (string.IsNullOrWhiteSpace(participantExtended))
                        command.Parameters.AddWithValue("@value_extended", DBNull.Value);
                    else
                        command.Parameters.AddWithValue("@value_extended", participantExtended);

                    conn.Open();
                    command.ExecuteNonQuery();
                }
            }

            Message.Text = "Osoba přidána do deníku.";
            Message.Type = Stavebni_Denik.Controls.Message.TypeOption.OK;
        }
    }
}
