/*
 * Wraps an inner file input so a page can read the posted file and whether one was sent, and set
 * which file types the browser's picker offers.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Stavebni_Denik.Controls
{
    public partial class FileUpload : System.Web.UI.UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        public HttpPostedFile PostedFile
        {
            get { return InputFile.PostedFile; }
        }

        public bool HasFile
        {
            get { return InputFile.HasFile; }
        }

        public string Accept
        {
            // Returns null until a value has been set.
            get { return InputFile.Attributes["accept"]; }
            set { InputFile.Attributes["accept"] = value; }
        }
    }
}
