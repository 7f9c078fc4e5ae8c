// The platform's part, a plain stand-in for the host that loads plugins: routes for each plugin,
// the plugins' extensions in Application["Extensions"] keyed by view name, a signed-in account in
// Session["Account"] (no real sign-in), and a runner that passes each request path given on the
// command line through ASP.NET in-process and prints the response.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;
using JALNOREL.Common.Models.DbModels;
using JALNOREL.Common.Models.ViewModels;
using Jalnorel.Sdk.Plugin;

namespace Blog.Host
{
    public class Global : HttpApplication
    {
        protected void Application_Start()
        {
            // Only concrete classes in the assembly that holds Global are scanned, so plugins and
            // extensions must be compiled into this project.
            var types = typeof(Global).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract).ToList();
            // Activator.CreateInstance needs a public parameterless constructor on every plugin
            // class.
            foreach (var plugin in types.Where(typeof(IPlugin).IsAssignableFrom).Select(t => (IPlugin)Activator.CreateInstance(t)))
            {
                // "Blog" alone gives the defaults Blog/Index, and "Blog/Rename/5" gives action
                // Rename with id 5; RouteCollection throws if two plugins share a Name, since the
                // route name must be unique.
                RouteTable.Routes.MapRoute(plugin.Name, plugin.Name + "/{action}/{id}", new { controller = plugin.DefaultController, action = plugin.DefaultAction, id = UrlParameter.Optional });
            }
            var extensions = new Dictionary<string, IExtension>();
            foreach (var extension in types.Where(typeof(IExtension).IsAssignableFrom).Select(t => (IExtension)Activator.CreateInstance(t)))
            {
                foreach (var viewName in extension.PointList.Keys)
                {
                    // Each view keeps a single extension, so a later class claiming the same view
                    // name replaces the earlier one.
                    extensions[viewName] = extension;
                }
            }
            Application["Extensions"] = extensions;
        }

        /// <summary>
        /// This handler runs after session state is acquired, and Session is null for requests that
        /// carry no session, hence the check.
        /// </summary>
        protected void Application_PostAcquireRequestState()
        {
            if (Context.Session != null && Context.Session["Account"] == null)
            {
                // The fixed account is set only while the session has none, so every later request
                // in that session sees the same "editor" user.
                Context.Session["Account"] = new AccountViewModel { User = new User { Id = new Guid("5f0c7a0e-3b7e-4d55-9a31-6c1f0b2d4e01"), Slug = "editor" } };
            }
        }
    }

    public class Runner : MarshalByRefObject
    {
        public static void Main(string[] args)
        {
            // Suppose the base directory is "C:\site\bin\": trimming the slash first makes
            // GetParent return "C:\site" rather than "C:\site\bin", and that parent is used as the
            // site root.
            var site = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\')).FullName;
            // CreateApplicationHost starts a new AppDomain rooted at the site. The returned Runner
            // is a MarshalByRefObject proxy, so each Get runs inside that domain.
            var runner = (Runner)ApplicationHost.CreateApplicationHost(typeof(Runner), "/", site);
            foreach (var path in args)
            {
                Console.WriteLine("GET " + path);
                Console.WriteLine(runner.Get(path));
            }
        }

        public string Get(string path)
        {
            // For "/Blog/Remove/3?x=1", this gives page "Blog/Remove/3" and query "x=1". The limit
            // of 2 keeps any later "?" inside the query.
            var parts = path.TrimStart('/').Split(new[] { '?' }, 2);
            var output = new StringWriter();
            var request = new Request(parts[0], parts.Length > 1 ? parts[1] : "", output);
            HttpRuntime.ProcessRequest(request);
            // ProcessRequest can finish asynchronously, so waiting for EndOfRequest ensures the
            // writer holds the whole response before it is read.
            request.Done.Wait();
            return output.ToString();
        }

        /// <summary>
        /// Writes the status and the redirect's location before the body.
        /// </summary>
        private class Request : SimpleWorkerRequest
        {
            private readonly TextWriter output;
            /// <summary>
            /// Done is set once by EndOfRequest, and Get waits on it.
            /// </summary>
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

            public Request(string page, string query, TextWriter output) : base(page, query, output)
            {
                this.output = output;
            }

            public override void SendStatus(int statusCode, string statusDescription)
            {
                // The status goes to the same writer that SimpleWorkerRequest writes the body to,
                // so it appears above the body.
                output.WriteLine(statusCode + " " + statusDescription);
            }

            public override void SendKnownResponseHeader(int index, string value)
            {
                // Location is the only header kept, so a redirect's target shows up; every other
                // known header is dropped.
                if (index == HeaderLocation)
                {
                    output.WriteLine("Location: " + value);
                }
            }

            public override void EndOfRequest()
            {
                Done.Set();
            }
        }
    }
}
