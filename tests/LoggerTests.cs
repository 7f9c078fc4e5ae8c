/*
 * Checks that Logger.Add writes one row to the Log table holding the signed-in account's slug, or
 * Anonymous when there is none, together with the event, its type and the host's name and address.
 * The constructor empties the table so that LogRow can read a single row. SignIn puts a fake
 * current request with a session in place, and Dispose clears it so that no test passes it on to
 * the next.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Web.SessionState;
using JALNOREL.Common.Models.DbModels;
using JALNOREL.Common.Models.ViewModels;
using Jalnorel.Sdk.Log;
using Xunit;

namespace Jalnorel.Sdk.Tests
{
    public class LoggerTests : IDisposable
    {
        public LoggerTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test and leaves
            // exactly the one row the test writes.
            Database.Run("DELETE FROM Log");
        }

        public void Dispose()
        {
            HttpContext.Current = null;
        }

        /// <summary>
        /// A current request with a session, as ASP.NET hands it in, holding the signed-in account
        /// when one is given.
        /// </summary>
        internal static void SignIn(AccountViewModel account)
        {
            var context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            var items = new SessionStateItemCollection();
            // The account goes in under the key Account, and null is stored as it is. The
            // anonymous case and PluginTests.UserIdIsTheSignedInAccountsId both depend on this.
            items["Account"] = account;
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test", items, new HttpStaticObjectsCollection(), 20, true,
                HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
        }

        private static string LogRow()
        {
            // concat_ws joins the columns with '|' into one string, so a single assertion can
            // check the whole row in column order.
            return (string)Database.Scalar("SELECT concat_ws('|', UserName, TargetResource, EventCode, EventDetails, Type, UserHostName, UserIp) FROM Log");
        }

        [Fact]
        public void AddWritesTheSignedInAccountsEvent()
        {
            SignIn(new AccountViewModel { User = new User { Id = Guid.NewGuid(), Slug = "ayse" } });

            Logger.Add("/Blog/Add", "BlogAdded", "İlk yazı");

            var hostName = Dns.GetHostName();
            // The host fields depend on the machine that runs the test: its host name and the
            // first address that name resolves to.
            Assert.Equal("ayse|/Blog/Add|BlogAdded|İlk yazı|Information|" + hostName + "|" + Dns.GetHostAddresses(hostName)[0], LogRow());
        }

        [Fact]
        public void AddWithoutAccountWritesAnonymous()
        {
            SignIn(null);

            // The fourth argument sets Type. Without it, as in the first test, Type is written as
            // Information.
            Logger.Add("/Blog/Delete", "BlogDeleted", "3", "Warning");

            // StartsWith leaves out the host fields, which the first test already checks.
            Assert.StartsWith("Anonymous|/Blog/Delete|BlogDeleted|3|Warning|", LogRow());
        }
    }
}
