namespace Stavebni_Denik.Controls
{
    public partial class FileUpload
    {
        protected global::System.Web.UI.WebControls.FileUpload InputFile;
    }
}
