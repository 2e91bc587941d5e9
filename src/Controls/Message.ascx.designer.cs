namespace Stavebni_Denik.Controls
{
    public partial class Message
    {
        protected global::System.Web.UI.WebControls.Label Message_icon;

        protected global::System.Web.UI.WebControls.Label Message_body;
    }
}
