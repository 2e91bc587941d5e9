/*
 * Master page that adds the site name to a non-empty page title. It offers two helpers returning
 * raw HTML strings: the sign-in or user links, and the active-menu class.
 */
using System;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Stavebni_Denik
{
    public class Site : MasterPage
    {
        protected ContentPlaceHolder HeadPlaceHolder;
        protected ContentPlaceHolder BodyPlaceHolder;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(this.Page.Title))
            {
                // Only non-empty titles get the suffix, so "Diaries" becomes "Diaries - Stavební
                // Deník" and an untitled page stays blank.
                this.Page.Title += " - Stavební Deník";
            }
        }
        public string UserString()
        {
            StringBuilder user = new StringBuilder();

            IPrincipal currentUser = HttpContext.Current.User;

            if (currentUser.Identity.IsAuthenticated)
            {
                // The identity name must contain '|', and the text before the last '|' is shown,
                // so "name|12" displays "name". With no '|', LastIndexOf returns -1 and Substring
                // throws.
                string currentUserName = currentUser.Identity.Name.Substring(0, currentUser.Identity.Name.LastIndexOf('|'));
                user.AppendLine(String.Format("<a href=\"/dashboard/user.aspx\"><i class=\"fa fa-user\"></i>{0}</a>" +
                    "<a href=\"/signout.ashx\"><i class=\"fa fa-sign-out\"></i>odhlásit se</a>", HttpUtility.HtmlEncode(currentUserName)));
            }
            else
            {
                user.AppendLine("<a href=\"/logon.aspx\"><i class=\"fa fa-sign-in\"></i>přihlásit se</a>");
            }

            return user.ToString();
        }

        public string MenuActive(string pages)
        {
            string[] pagesArray = pages.Split(new char[] { ';' });
            string activeClass = "class=\"active\"";

            foreach (string page in pagesArray)
            {
                // Entries must be lowercase exact paths separated by ';', such as
                // "/dashboard/diaries.aspx;/dashboard/user.aspx". The first match returns the
                // class attribute; no match returns an empty string.
                if (page == this.Context.Request.FilePath.ToLower())
                {
                    return activeClass;
                }
            }

            return String.Empty;
        }
    }
}
