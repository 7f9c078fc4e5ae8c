/*
 * Base controller for plugins: it resolves view names against the plugin's own directory and
 * redirects through the "/PluginContainer/" page. The logged-in user's id comes from the "Account"
 * session entry. The path-aware helpers need the directory constructor; the parameterless one
 * leaves PluginDirectory null.
 */
using JALNOREL.Common.Models.ViewModels;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace Jalnorel.Sdk.Plugin
{
    public abstract class PluginBaseController : Controller
    {

        protected string PluginDirectory;

        public PluginBaseController()
        {

        }

        /// <summary>
        /// A trailing '/' is added when missing, so "~/Plugins/Blog" becomes "~/Plugins/Blog/". A
        /// null argument throws on EndsWith.
        /// </summary>
        public PluginBaseController(string pluginDirectory)
        {
            if (pluginDirectory.EndsWith("/"))
                PluginDirectory = pluginDirectory;
            else
                PluginDirectory = pluginDirectory + "/";
        }

        public ViewResult RelativeView(string viewName, object model)
        {
            // When PluginDirectory is null, concatenation treats it as empty, so the name passes
            // through unchanged.
            viewName = PluginDirectory + viewName;
            return View(viewName, model);
        }

        public ViewResult RelativeView(string viewName)
        {
            viewName = PluginDirectory + viewName;
            return View(viewName);
        }

        public PartialViewResult ParitalRelativeView(string viewName,  object model)
        {
            viewName = PluginDirectory + viewName;
            return PartialView(viewName, model);
        }

        public PartialViewResult ParitalRelativeView(string viewName)
        {
            viewName = PluginDirectory + viewName;
            return PartialView(viewName);
        }

        protected RedirectResult RedirectAction(string actionName, string controllerName)
        {
            // The names are placed into the query string without URL encoding, so they must not
            // contain '&', '=' or '#'.
            return Redirect("/PluginContainer/?ActionName=" + actionName + "&ControllerName=" + controllerName);
        }

        protected RedirectResult RedirectAction(string actionName, string controllerName, string routeValues)
        {
            // routeValues is appended as raw query text, for example "id=5&mode=edit".
            return Redirect("/PluginContainer/?ActionName=" + actionName + "&ControllerName=" + controllerName +"&" + routeValues);
        }

        protected System.Guid UserId
        {
            get
            {
                // Guid.Empty stands for "no logged-in user"; HttpContext.Current and its Session
                // must be non-null here.
                if (System.Web.HttpContext.Current.Session["Account"]==null)
                {
                    return System.Guid.Empty;
                }
                // The cast throws InvalidCastException if the session entry is not an
                // AccountViewModel.
                return ((AccountViewModel)System.Web.HttpContext.Current.Session["Account"]).User.Id;
            }
        }
    }
}
