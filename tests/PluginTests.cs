/*
 * Tests the plugin SDK: the view paths and redirects that PluginBaseController builds, the user id
 * it reads from the session, the HtmlHelper lookup of registered extensions, and a full page
 * rendered by the example Blog host. The nested PostController makes protected members public so
 * the tests can call them, and PostExtension and ViewDataContainer are the smallest
 * implementations the helper test needs. Tests that need a current request borrow
 * LoggerTests.SignIn, and Dispose clears HttpContext.Current afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using JALNOREL.Common.Models.DbModels;
using JALNOREL.Common.Models.ViewModels;
using Jalnorel.Sdk.Helper;
using Jalnorel.Sdk.Plugin;
using Xunit;

namespace Jalnorel.Sdk.Tests
{
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// A plugin's controller, with its protected members called as its actions would.
        /// </summary>
        private class PostController : PluginBaseController
        {
            /// <summary>
            /// Sets a plugin directory. The parameterless constructor below sets none, and view
            /// names then pass through unprefixed.
            /// </summary>
            public PostController(string pluginDirectory) : base(pluginDirectory)
            {
            }

            public PostController()
            {
            }

            public string RedirectTo(string routeValues)
            {
                // A null route string picks the two-argument overload, so both overloads are
                // tested through the returned Url.
                return (routeValues == null ? RedirectAction("Index", "Post") : RedirectAction("Index", "Post", routeValues)).Url;
            }

            public Guid SignedInUserId
            {
                get { return UserId; }
            }
        }

        private class PostExtension : IExtension
        {
            public string PluginName { get { return "Post"; } }
            public string Name { get { return "PostForm"; } }
            /// <summary>
            /// One extension point key, PostIndex, and PostControllerAction give the (action,
            /// controller) pair that the helper test expects back for that point.
            /// </summary>
            public Dictionary<string, string> PointList { get { return new Dictionary<string, string> { { "PostIndex", "Post_Form" } }; } }
            public KeyValuePair<string, string> PostControllerAction { get { return new KeyValuePair<string, string>("Save", "Post"); } }
        }

        private class ViewDataContainer : IViewDataContainer
        {
            public ViewDataDictionary ViewData { get; set; }
        }

        public void Dispose()
        {
            HttpContext.Current = null;
        }

        [Fact]
        public void RelativeViewsArePrefixedWithThePluginDirectory()
        {
            // Both forms of the directory, with and without a trailing slash, must join the file
            // name with exactly one slash.
            foreach (var directory in new[] { "~/Plugins/Post", "~/Plugins/Post/" })
            {
                var controller = new PostController(directory);
                Assert.Equal("~/Plugins/Post/Index.cshtml", controller.RelativeView("Index.cshtml").ViewName);
                Assert.Equal("~/Plugins/Post/Form.cshtml", controller.ParitalRelativeView("Form.cshtml", 1).ViewName);
            }
            // With no plugin directory, the view name comes back unchanged.
            Assert.Equal("Index", new PostController().RelativeView("Index").ViewName);
        }

        [Fact]
        public void RedirectActionGoesThroughThePluginContainer()
        {
            var controller = new PostController("~/Plugins/Post");
            // The redirect always goes through /PluginContainer/ and carries the action and
            // controller as query values. The id=3 case shows that extra route values are appended
            // after them.
            Assert.Equal("/PluginContainer/?ActionName=Index&ControllerName=Post", controller.RedirectTo(null));
            Assert.Equal("/PluginContainer/?ActionName=Index&ControllerName=Post&id=3", controller.RedirectTo("id=3"));
        }

        [Fact]
        public void UserIdIsTheSignedInAccountsId()
        {
            var id = Guid.NewGuid();
            LoggerTests.SignIn(new AccountViewModel { User = new User { Id = id, Slug = "ayse" } });
            Assert.Equal(id, new PostController().SignedInUserId);
            LoggerTests.SignIn(null);
            // With a null account in the session, UserId comes back as Guid.Empty instead of
            // failing.
            Assert.Equal(Guid.Empty, new PostController().SignedInUserId);
        }

        [Fact]
        public void ExtensionControllerActionNameGivesTheRegisteredPostTarget()
        {
            LoggerTests.SignIn(null);
            // SignIn(null) is only used here to supply HttpContext.Current, whose Application
            // collection holds the extension registry under the key Extensions.
            var html = new HtmlHelper(new ViewContext { RouteData = new RouteData() }, new ViewDataContainer());
            HttpContext.Current.Application["Extensions"] = new Dictionary<string, IExtension> { { "PostIndex", new PostExtension() } };

            // For a registered point, the helper returns that extension's action and controller.
            Assert.Equal(new KeyValuePair<string, string>("Save", "Post"), html.ExtensionControllerActionName("PostIndex", "Index", "Home"));
            // An unregistered point falls back to the action and controller passed in.
            Assert.Equal(new KeyValuePair<string, string>("Index", "Home"), html.ExtensionControllerActionName("HomeIndex", "Index", "Home"));
            HttpContext.Current.Application.Remove("Extensions");
            // With no registry at all, the helper takes the same fallback instead of failing.
            Assert.Equal(new KeyValuePair<string, string>("Index", "Home"), html.ExtensionControllerActionName("PostIndex", "Index", "Home"));
        }

        [Fact]
        public void ExtensionPartialRendersTheChildActionInThePage()
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test output directory until it reaches an ancestor that has an
            // examples folder.
            while (!Directory.Exists(Path.Combine(root.FullName, "examples")))
            {
                root = root.Parent;
            }
            // Runs the built example Blog host under mono with the path /Blog/Index. Its standard
            // output carries the rendered response.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(root.FullName, "examples/Blog/bin/Blog.exe") + "\" /Blog/Index")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var host = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so the child process cannot block
                // on a full output pipe while the test waits for it.
                var page = host.StandardOutput.ReadToEnd();
                host.WaitForExit();

                Assert.Contains("200 OK", page);
                Assert.Contains("<p class=\"stats\">Yazı sayısı: ", page);
                // Besides the status and the page's own stats paragraph, the form that posts to
                // /Blog/Add must appear in the same output. This is the child action rendered
                // inside the page.
                Assert.Contains("<form method=\"post\" action=\"/Blog/Add\">", page);
            }
        }
    }
}
