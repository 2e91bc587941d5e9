namespace Stavebni_Denik.dashboard {
    public partial class diary_views_add {
        protected global::Stavebni_Denik.Controls.Message Message;
        protected global::System.Web.UI.WebControls.TextBox SearchQuery;
        protected global::System.Web.UI.WebControls.Button SearchSubmit;
        protected global::System.Web.UI.WebControls.Table SearchResults;
        protected global::System.Web.UI.WebControls.Label SearchLabel;
    }
}
