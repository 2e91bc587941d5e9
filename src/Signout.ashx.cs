/*
 * Ends the forms-authentication login and redirects to the site root; each request gets a new
 * handler.
 */
using System.Web;
using System.Web.Security;

namespace Stavebni_Denik
{
    public class Signout : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            FormsAuthentication.SignOut();
            context.Response.Redirect("/");
        }
        public bool IsReusable { get {return false;} }
    }
}
