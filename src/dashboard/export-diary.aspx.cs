/*
 * Prepares the export page for a closed diary owned by the current user. It also shows an alert
 * for an error code passed back in the query string.
 */
using Stavebni_Denik.Controls;
using System;
using System.Configuration;
using System.Web.UI;

namespace Stavebni_Denik.dashboard
{
    public partial class export_diary : Page
    {
        private readonly string connectionString = ConfigurationManager.ConnectionStrings["SQLServer"].ConnectionString;

        public Diary pageDiary;

        protected void Page_Load(object sender, EventArgs e)
        {
            #region Diary ID
            pageDiary = new Diary();

            pageDiary.ID = Extensions.DiaryOwnerAuthorization("id", "/dashboard/diaries.aspx");

            // Unlike the edit page, this page requires the diary to be closed.
            Extensions.DiaryClosedAuthorization(pageDiary.ID, "/dashboard/diaries.aspx");

            Extensions.LoadDiaryInfo(pageDiary);
            #endregion

            #region Error messages
            // Each known error value from 1 to 5 sets its own alert text about the certificate or
            // the diary state; any other or missing value leaves the message untouched.
            if (Request.QueryString["error"] == "1")
            {
                Message.Text = "Nepodařilo se načíst váš certifikát.";
                Message.Type = Message.TypeOption.Alert;
            }

            if (Request.QueryString["error"] == "2")
            {
                Message.Text = "Certifikát neobsahuje soukromý klíč.";
                Message.Type = Message.TypeOption.Alert;
            }

            if (Request.QueryString["error"] == "3")
            {
                Message.Text = "Certifikát zatím není platný.";
                Message.Type = Message.TypeOption.Alert;
            }

            if (Request.QueryString["error"] == "4")
            {
                Message.Text = "Překročena platnost certifikátu.";
                Message.Type = Message.TypeOption.Alert;
            }

            if (Request.QueryString["error"] == "5")
            {
                Message.Text = "Nejedná se o uzavřený stavební deník.";
                Message.Type = Message.TypeOption.Alert;
            }
            #endregion
        }
    }
}
