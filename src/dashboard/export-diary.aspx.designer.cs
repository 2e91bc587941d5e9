namespace Stavebni_Denik.dashboard
{
    public partial class export_diary
    {
        protected global::Stavebni_Denik.Controls.Message Message;
    }
}
