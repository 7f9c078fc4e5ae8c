/*
 * Renders or resolves the controller actions that plugins register at named view points. Both
 * helpers read a dictionary of IExtension objects, keyed by view name, from application state
 * under "Extensions"; when it is absent or anything throws, nothing is rendered and the caller's
 * defaults are returned. ExtensionPartial looks the view name up in the matching extension's
 * PointList to get a "Controller_Action" string and renders that action inline.
 * ExtensionControllerActionName returns the extension's PostControllerAction instead.
 */
using JALNOREL.Common.Models;
using Jalnorel.Sdk.Plugin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;

namespace Jalnorel.Sdk.Helper
{
    public static class HtmlHelperExtension
    {
        public static void ExtensionPartial(this HtmlHelper htmlHelper, string partialViewName)
        {
            // A null model means the rendered action receives no model.
            ExtensionPartial(htmlHelper, partialViewName, null);
        }

        /// <summary>
        /// Every failure leaves the page without output for this point, because the catch block
        /// discards the exception: a wrong type under "Extensions", a value without '_', or an
        /// error thrown by the rendered action.
        /// </summary>
        public static void ExtensionPartial(this HtmlHelper htmlHelper, string viewName, object model)
        {
            try
            {
                HttpContext httpContext = HttpContext.Current;
                object appApplication = httpContext.Application["Extensions"];
                if (appApplication != null)
                {
                    Dictionary<string, IExtension> extensions = (Dictionary<string, IExtension>)appApplication;
                    foreach (var extension in extensions)
                    {

                        // Dictionary keys are unique, so at most one extension matches and at most
                        // one action is rendered.
                        if (extension.Key == viewName)
                        {
                            Dictionary<string, string> point = extension.Value.PointList;
                            string extensionAction = point.FirstOrDefault(i => i.Key == viewName).Value;
                            if (extensionAction == null)
                                return;

                            // For example, "Blog_Latest" splits into ["Blog", "Latest"], so the
                            // action "Latest" is rendered on the controller "Blog"; text after a
                            // second '_' is ignored.
                            string[] splitedAction = extensionAction.Split('_');

                            htmlHelper.RenderAction(splitedAction[1], splitedAction[0], model);
                        }
                    }

                }
            }
            catch (Exception)
            {
            }
        }

        public static KeyValuePair<string, string> ExtensionControllerActionName(this HtmlHelper htmlHelper, string viewName, string defaultAction, string defaultController)
        {
            var routeData = htmlHelper.ViewContext.RouteData;
            // The pair holds the action as its key and the controller as its value, in the same
            // order as PostControllerAction.
            KeyValuePair<string, string> controllerAction = new KeyValuePair<string, string>(defaultAction, defaultController);
            try
            {
                HttpContext httpContext = HttpContext.Current;
                object appApplication = httpContext.Application["Extensions"];
                if (appApplication != null)
                {
                    Dictionary<string, IExtension> extensions = (Dictionary<string, IExtension>)appApplication;
                    KeyValuePair<string, IExtension> extension = extensions.LastOrDefault(i => i.Key == viewName);
                    // With no match, LastOrDefault returns a default pair whose Key is null, so
                    // the defaults stay.
                    if (extension.Key != null)
                    {
                        controllerAction = extension.Value.PostControllerAction;
                    }
                }
            }
            catch (Exception)
            {
              
            }
            return controllerAction;
        }


        /// <summary>
        /// Matches a '&gt;' followed by whitespace that does not begin with a space, such as a
        /// newline or tab.
        /// </summary>
        private static readonly Regex RegexBetweenTags = new Regex(">(?! )\\s+", RegexOptions.Compiled);
        /// <summary>
        /// Matches a lazy run of whitespace that ends in at least two spaces directly before a
        /// '&lt;'.
        /// </summary>
        private static readonly Regex RegexLineBreaks = new Regex("([\\n\\s])+?(?<= {2,})<", RegexOptions.Compiled);
    }
}
