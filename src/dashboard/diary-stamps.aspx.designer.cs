namespace Stavebni_Denik.dashboard {
    public partial class diary_stamps {
        protected global::Stavebni_Denik.Controls.Message Message;
        protected global::System.Web.UI.HtmlControls.HtmlForm UploadForm;
        protected global::Stavebni_Denik.Controls.FileUpload UploadFile;
        protected global::System.Web.UI.WebControls.Button SubmitFile;
    }
}
