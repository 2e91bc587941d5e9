/*
 * Lets the owner of a diary that is still open change one current entry of its firms, participants
 * or documentation. Page_Load reads the row named by the "item" query value and picks an EditType
 * from the lists its key appears in. It then builds one to three text boxes named Item_0 upward,
 * and the click handler reads them back in the same order. Saving never overwrites a row: the old
 * row is flagged as changed, and a new row holds the new values beside copies of the old ones. The
 * user is then sent back to the diary page.
 */
using Stavebni_Denik.Controls;
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Stavebni_Denik.dashboard
{
    public partial class edit_diary : Page
    {
        /// <summary>
        /// Controls which boxes Page_Load builds and how the click handler reads Item_1 and Item_2.
        /// Participant uses Item_1 for the phone; ParticipantExtended uses Item_1 for the authority
        /// text and Item_2 for the phone.
        /// </summary>
        private enum EditType : int { Firm = 0, Participant = 1, ParticipantExtended = 2, TechnicalDocumentation = 3 }

        public Diary pageDiary;
        /// <summary>
        /// Page_Load sets this on every request, including the postback that fires the click
        /// handler, so the handler updates the same row that was loaded.
        /// </summary>
        private int editItemID;
        /// <summary>
        /// Snapshot of the row as loaded; its values are written into the old_ columns so the new
        /// row keeps what it replaced.
        /// </summary>
        private DiaryDetail currentDetail;
        /// <summary>
        /// Reset to Firm on each load and chosen again from the row's key. The click handler reads
        /// it to know which extra boxes exist.
        /// </summary>
        private EditType mode;

        private readonly string connectionString = ConfigurationManager.ConnectionStrings["SQLServer"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            #region Diary ID
            pageDiary = new Diary();

            mode = EditType.Firm;

            pageDiary.ID = Extensions.DiaryOwnerAuthorization("id", "/dashboard/diaries.aspx");

            Extensions.DiaryNotClosedAuthorization(pageDiary.ID, "/dashboard/diaries.aspx");

            Extensions.LoadDiaryInfo(pageDiary);
            #endregion

            // A missing item value only shows an alert. A non-numeric value, or a row that is
            // unknown or superseded, redirects to the diary list. A valid one builds the form.
            if (Request.QueryString["item"] != null)
            {
                if (int.TryParse(Request.QueryString["item"], out editItemID))
                {
                    currentDetail = new DiaryDetail();

                    using (SqlConnection conn = new SqlConnection(connectionString))
                    {
                        // The changed = 0 filter limits editing to the current version of an
                        // entry. Once an edit has flagged a row, opening that row's id again finds
                        // nothing and redirects.
                        using (SqlCommand cmd = new SqlCommand(@"
                        SELECT [key], [value], [phone], [value_extended]
                        FROM [Diary_details]
                        WHERE [diary_id] = @diary_id AND [id] = @item_id AND [changed] = 0", conn))
                        {
                            cmd.Parameters.AddWithValue("@diary_id", pageDiary.ID);
                            cmd.Parameters.AddWithValue("@item_id", editItemID);

                            conn.Open();

                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        currentDetail.Key = (string)reader["key"];
                                        currentDetail.Value = (string)reader["Value"];
                                        // Nullable columns come back as DBNull and become empty
                                        // strings so the text boxes can show them. The insert
                                        // later turns empty old values back into NULL.
                                        currentDetail.Phone = reader["phone"] == DBNull.Value ? string.Empty : (string)reader["phone"];
                                        currentDetail.ValueExtended = reader["value_extended"] == DBNull.Value ? string.Empty : (string)reader["value_extended"];
                                    }
                                }
                                else
                                {
                                    // Response.Redirect with one argument ends the response, so
                                    // the key checks below never run on an empty detail.
                                    Response.Redirect("/dashboard/diaries.aspx");
                                }
                            }
                        }
                    }

                    // The key decides the form. Firms gives one multi-line box, and Participants
                    // gives a name box and a phone box. Keys also in ParticipantsExtended add an
                    // authority box between those two, and any other key is treated as technical
                    // documentation.
                    if (Extensions.Firms.Contains(currentDetail.Key))
                    {
                        mode = EditType.Firm;
                        AddTableInput(currentDetail.Value, "Obchodní firma, místo podnikání nebo sídlo", TextBoxMode.MultiLine, "Item_0");
                    }
                    else if (Extensions.Participants.Contains(currentDetail.Key))
                    {
                        // This is checked only inside the Participants branch, so a key must be in
                        // both lists to get Item_0 name, Item_1 authority text and Item_2 phone.
                        if (Extensions.ParticipantsExtended.Contains(currentDetail.Key))
                        {
                            mode = EditType.ParticipantExtended;
                            AddTableInput(currentDetail.Value, "Jméno a příjmení", TextBoxMode.SingleLine, "Item_0");
                            AddTableInput(currentDetail.ValueExtended, "Rozsah oprávnění a odpovědnosti", TextBoxMode.MultiLine, "Item_1");
                            AddTableInput(currentDetail.Phone, "Telefon", TextBoxMode.SingleLine, "Item_2");
                        }
                        else
                        {
                            mode = EditType.Participant;
                            AddTableInput(currentDetail.Value, "Jméno a příjmení", TextBoxMode.SingleLine, "Item_0");
                            AddTableInput(currentDetail.Phone, "Telefon", TextBoxMode.SingleLine, "Item_1");
                        }
                    }
                    else
                    {
                        mode = EditType.TechnicalDocumentation;
                        AddTableInput(currentDetail.Value, "Údaje o projektové a ostatní technické dokumentaci stavby", TextBoxMode.MultiLine, "Item_0");
                    }
                }
                else
                {
                    Response.Redirect("/dashboard/diaries.aspx");
                }
            }
            else
            {
                // Without an item nothing is loaded or built; the page renders with only this
                // alert.
                this.Message.Text = "Nespecifikována položka!";
                this.Message.Type = Message.TypeOption.Alert;
            }
        }

        protected void SubmitEditDiary_Click(object sender, EventArgs e)
        {
            // Page_Load rebuilds the boxes with the same IDs on every request, which lets ASP.NET
            // restore the posted text before this handler runs.
            TextBox input = (TextBox)EditForm.FindControl("Item_0");

            // Without the item no inputs were made; Page_Load has already said so.
            if (input == null) return;

            // Item_0 is required in every mode; input that is only whitespace counts as empty.
            if (string.IsNullOrWhiteSpace(input.Text))
            {
                this.Message.Text = "Nejsou vyplněny požadované položky.";
                this.Message.Type = Message.TypeOption.Alert;
                return;
            }

            string value = input.Text.Trim();
            string phone = null;
            string extVal = null;

            // Firm and TechnicalDocumentation need nothing beyond Item_0, so phone and extVal stay
            // null and are stored as NULL.
            switch (mode)
            {
                case EditType.Participant:
                    input = (TextBox)EditForm.FindControl("Item_1");
                    phone = input.Text.Trim();
                    break;
                case EditType.ParticipantExtended:
                    input = (TextBox)EditForm.FindControl("Item_1");
                    extVal = input.Text.Trim();
                    // Authority text is required for extended participants, while the phone may
                    // stay empty in both participant modes.
                    if (string.IsNullOrWhiteSpace(input.Text))
                    {
                        this.Message.Text = "Nejsou vyplněny požadované položky.";
                        this.Message.Type = Message.TypeOption.Alert;
                        return;
                    }

                    input = (TextBox)EditForm.FindControl("Item_2");
                    phone = input.Text.Trim();
                    break;
            }

            // Flags the edited row as superseded so it drops out of the changed = 0 query in
            // Page_Load; the row inserted next takes its place.
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand(@"
                UPDATE [Diary_details]
                SET [changed] = 1
                WHERE [id] = @item_id", connection))
                {
                    command.Parameters.AddWithValue("@item_id", editItemID);

                    connection.Open();

                    command.ExecuteNonQuery();
                }
            }

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                // The replacement gets initial 0 and changed 0, the same key, the new values, and
                // the loaded values copied into the old_ columns.
                using (SqlCommand command = new SqlCommand(@"
                INSERT INTO [Diary_details]
                    ([diary_id]
                    ,[initial]
                    ,[changed]
                    ,[datetime]
                    ,[key]
                    ,[value]
                    ,[phone]
                    ,[value_extended]
                    ,[old_value]
                    ,[old_phone]
                    ,[old_value_extended])
                VALUES
                    (@diary_id
                    ,0
                    ,0
                    ,@datetime
                    ,@key
                    ,@value
                    ,@phone
                    ,@value_extended
                    ,@old_value
                    ,@old_phone
                    ,@old_value_extended)", connection))
                {
                    command.Parameters.AddWithValue("@diary_id", pageDiary.ID);
                    command.Parameters.AddWithValue("@datetime", DateTime.Now);
                    command.Parameters.AddWithValue("@key", currentDetail.Key);
                    command.Parameters.AddWithValue("@value", value);
                    // Blank new values are stored as NULL rather than as empty strings; for
                    // example, a phone of "   " trims to "" and is saved as NULL.
                    command.Parameters.AddWithValue("@phone", string.IsNullOrWhiteSpace(phone) ? (object)DBNull.Value : phone);
                    command.Parameters.AddWithValue("@value_extended", string.IsNullOrWhiteSpace(extVal) ? (object)DBNull.Value : extVal);
                    // Old values use IsNullOrEmpty because they were loaded untrimmed, so a column
                    // that was NULL (shown as empty) stays NULL in the history.
                    command.Parameters.AddWithValue("@old_value", string.IsNullOrEmpty(currentDetail.Value) ? (object)DBNull.Value : currentDetail.Value);
                    command.Parameters.AddWithValue("@old_phone", string.IsNullOrEmpty(currentDetail.Phone) ? (object)DBNull.Value : currentDetail.Phone);
                    command.Parameters.AddWithValue("@old_value_extended", string.IsNullOrEmpty(currentDetail.ValueExtended) ? (object)DBNull.Value : currentDetail.ValueExtended);

                    connection.Open();

                    command.ExecuteNonQuery();
                }
            }

            // Documentation edits return to the documentation changes anchor on the diary page;
            // firm and participant edits return to the participants anchor.
            if (mode == EditType.TechnicalDocumentation)
            {
                Response.Redirect(string.Format("/dashboard/diary.aspx?id={0}#changes-documentation", pageDiary.ID));
                return;
            }

            Response.Redirect(string.Format("/dashboard/diary.aspx?id={0}#changes-participants", pageDiary.ID));
        }

        /// <summary>
        /// Adds one single-cell row to EditTable holding a prefilled text box. The ID argument is
        /// what the click handler later passes to FindControl.
        /// </summary>
        private void AddTableInput(string value, string placeholder, TextBoxMode textBoxMode, string ID)
        {
            TableRow tableRow = new TableRow();
            TableCell tableCell = new TableCell();

            TextBox textBox = new TextBox();

            textBox.Text = value;
            textBox.ID = ID;
            textBox.AutoCompleteType = AutoCompleteType.None;
            textBox.TextMode = textBoxMode;
            textBox.Attributes.Add("placeholder", placeholder);

            // Multi-line boxes get six visible rows. Single-line boxes instead get a script that
            // swallows the Enter key (code 13), so pressing it does not submit the form.
            if (textBoxMode == TextBoxMode.MultiLine)
            {
                textBox.Rows = 6;
            }
            else
            {
                textBox.Attributes.Add("onkeydown", "return (event.keyCode!=13);");
            }

            tableCell.Controls.Add(textBox);
            tableRow.Cells.Add(tableCell);

            EditTable.Rows.Add(tableRow);
        }
    }
}
