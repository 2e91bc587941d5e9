namespace Stavebni_Denik.dashboard {
    public partial class diary_record {
        protected global::Stavebni_Denik.Controls.Message Message;
        protected global::System.Web.UI.WebControls.TextBox DiaryRecord;
        protected global::System.Web.UI.WebControls.Calendar DiaryDate;
        protected global::Stavebni_Denik.Controls.FileUpload DiaryCertificate;
        protected global::System.Web.UI.WebControls.TextBox DiaryCertificatePass;
        protected global::System.Web.UI.WebControls.Button SubmitDiaryRecord;
    }
}
