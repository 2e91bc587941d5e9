namespace Stavebni_Denik.dashboard
{
    public partial class new_diary
    {
        protected global::Stavebni_Denik.Controls.Message Message;

        protected global::System.Web.UI.HtmlControls.HtmlForm DiaryForm;

        protected global::System.Web.UI.WebControls.HiddenField scroll;

        protected global::System.Web.UI.WebControls.Table DiaryTable;

        protected global::System.Web.UI.WebControls.TextBox DiaryName;

        protected global::System.Web.UI.WebControls.TextBox DiaryRegion;

        protected global::System.Web.UI.WebControls.TextBox DiaryVillage;

        protected global::System.Web.UI.WebControls.TextBox DiaryCadastral;

        protected global::System.Web.UI.WebControls.Button SubmitNewDiary;
    }
}
