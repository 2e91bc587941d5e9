namespace Stavebni_Denik
{
    public partial class Logon
    {
        protected global::Stavebni_Denik.Controls.Message Message;

        protected global::System.Web.UI.WebControls.TextBox Email;

        protected global::System.Web.UI.WebControls.TextBox Password;

        protected global::System.Web.UI.WebControls.CheckBox Persist;

        protected global::System.Web.UI.WebControls.Button SubmitLogin;
    }
}
