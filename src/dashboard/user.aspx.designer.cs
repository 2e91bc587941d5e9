namespace Stavebni_Denik.dashboard
{
    public partial class user
    {
        protected global::Stavebni_Denik.Controls.Message Message;

        protected global::System.Web.UI.WebControls.TextBox FirstName;

        protected global::System.Web.UI.WebControls.TextBox LastName;

        protected global::System.Web.UI.WebControls.TextBox DegreePrefix;

        protected global::System.Web.UI.WebControls.TextBox DegreeAppend;

        protected global::System.Web.UI.WebControls.TextBox Password_user;

        protected global::System.Web.UI.WebControls.Button SubmitUser;

        protected global::System.Web.UI.WebControls.TextBox Password_password;

        protected global::System.Web.UI.WebControls.TextBox Password_new1;

        protected global::System.Web.UI.WebControls.TextBox Password_new2;

        protected global::System.Web.UI.WebControls.Button SubmitPassword;
    }
}
