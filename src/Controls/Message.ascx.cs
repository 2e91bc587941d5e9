/*
 * Shows one status line whose icon and style depend on the chosen type. Pages set Text and Type in
 * their own event handlers, and the control applies them only at PreRender, so values set in click
 * handlers, which run after Load, still show. Text is a plain field and lasts for one request
 * only.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Stavebni_Denik.Controls
{
    public partial class Message : System.Web.UI.UserControl
    {
        private string _text = null;

        protected void Page_Load(object sender, EventArgs e)
        {
            Message_body.PreRender += Message_body_PreRender;
        }

        private void Message_body_PreRender(object sender, EventArgs e)
        {
            // With null or empty text the label gets no class and no icon, so nothing visible
            // appears.
            Message_body.Text = _text;

            if(!string.IsNullOrEmpty(_text))
            {
                // The matching type branch below sets the class again with its type-specific
                // style. With Type left at None, the enum default, only this plain class remains
                // and no icon is shown.
                Message_body.Attributes.Add("class", "message");
                if (Type == TypeOption.OK)
                {
                    Message_icon.Text = "<i class=\"fa fa-check fa-lg\"></i>";
                    Message_icon.Attributes.Add("class", "message-icon message-ok");
                    Message_body.Attributes.Add("class", "message message-ok");
                }
                if (Type == TypeOption.Alert)
                {
                    Message_icon.Text = "<i class=\"fa fa-exclamation fa-lg\"></i>";
                    Message_icon.Attributes.Add("class", "message-icon message-alert");
                    Message_body.Attributes.Add("class", "message message-alert");
                }
                if (Type == TypeOption.Hint)
                {
                    Message_icon.Text = "<i class=\"fa fa-info fa-lg\"></i>";
                    Message_icon.Attributes.Add("class", "message-icon message-hint");
                    Message_body.Attributes.Add("class", "message message-hint");
                }
            }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public enum TypeOption
        {
            None,
            OK,
            Alert,
            Hint,
        }

        public TypeOption Type { get; set; }
    }
}
