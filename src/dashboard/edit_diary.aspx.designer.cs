namespace Stavebni_Denik.dashboard
{
    public partial class edit_diary
    {
        protected global::Stavebni_Denik.Controls.Message Message;

        protected global::System.Web.UI.HtmlControls.HtmlForm EditForm;

        protected global::System.Web.UI.WebControls.Table EditTable;

        protected global::System.Web.UI.WebControls.Button SubmitEditDiary;
    }
}
