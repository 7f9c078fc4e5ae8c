/*
 * Defines an example blog for the host: BlogPlugin supplies the route name and the Blog/Index
 * defaults that the host maps for it. BlogStatsExtension claims the view BlogIndex, so the host
 * stores it under that key. BlogController lists, adds, renames and removes rows of the list
 * BlogPost through TalnovioObject builders. After each change it redirects back to Index, and it
 * gives the post count only as a child action.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using Jalnorel.Sdk;
using Jalnorel.Sdk.Log;
using Jalnorel.Sdk.Plugin;

namespace Blog
{
    /// <summary>
    /// The example plugin: a blog whose posts are rows of the list BlogPost.
    /// </summary>
    public class BlogPlugin : IPlugin
    {
        /// <summary>
        /// The host uses Name as both the route name and the URL prefix, so "Blog/Rename/5" reaches
        /// this plugin.
        /// </summary>
        public string Name { get { return "Blog"; } }
        public string MenuItemName { get { return "Blog"; } }
        public bool IsMenuItem { get { return true; } }
        public string DefaultController { get { return "Blog"; } }
        public string DefaultAction { get { return "Index"; } }
        /// <summary>
        /// The same view name is the key of BlogStatsExtension.PointList, which is what links that
        /// extension to this plugin's index view.
        /// </summary>
        public List<string> ExtensionPoints { get { return new List<string> { "BlogIndex" }; } }
    }

    /// <summary>
    /// Shows the post count in the view BlogIndex, and takes its form's post.
    /// </summary>
    public class BlogStatsExtension : IExtension
    {
        public string PluginName { get { return "Blog"; } }
        public string Name { get { return "BlogStats"; } }
        /// <summary>
        /// The host reads only the keys of this map, so BlogIndex is the view this extension is
        /// registered for.
        /// </summary>
        public Dictionary<string, string> PointList { get { return new Dictionary<string, string> { { "BlogIndex", "Blog_Stats" } }; } }
        public KeyValuePair<string, string> PostControllerAction { get { return new KeyValuePair<string, string>("Add", "Blog"); } }
    }

    public class BlogController : PluginBaseController
    {
        public BlogController() : base("~/Views")
        {
        }

        public ActionResult Index()
        {
            // Sorting by Id gives the posts in insertion order, oldest first.
            return RelativeView("Index.cshtml", TalnovioObject.Query("BlogPost").SortAsc("Id").ToList<UnigateBaseList>());
        }

        public ActionResult Add(string title)
        {
            // User stamps the new row with the signed-in user's id, and the log entry records the
            // title that was posted.
            TalnovioObject.Insert("BlogPost").Column("Title", title).User(UserId.ToString()).Execute();
            Logger.Add("/Blog/Add", "BlogPostAdded", title);
            return RedirectAction("Index", "Blog");
        }

        public ActionResult Rename(int id, string title)
        {
            // The Id filter limits the update to one row; without it, every post would be renamed.
            TalnovioObject.Update("BlogPost").Column("Title", title).Where("Id", id).User(UserId.ToString()).Execute();
            return RedirectAction("Index", "Blog");
        }

        public ActionResult Remove(int id)
        {
            // No User call is made here, because the delete only needs the Id filter.
            TalnovioObject.Delete("BlogPost").Where("Id", id).Execute();
            return RedirectAction("Index", "Blog", "removed=" + id);
        }

        /// <summary>
        /// ChildActionOnly makes MVC refuse a direct URL to Stats, so it runs only when a view such
        /// as BlogIndex renders it as a child action.
        /// </summary>
        [ChildActionOnly]
        public ActionResult Stats()
        {
            return ParitalRelativeView("Stats.cshtml", TalnovioObject.Query("BlogPost").Count());
        }
    }
}
