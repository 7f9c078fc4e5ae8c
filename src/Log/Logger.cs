/*
 * Writes one audit row per call to the "Log" table, with the calling user's slug or "Anonymous",
 * the target resource, the event code and details, and a type that defaults to "Information". The
 * shorter overloads only fill in defaults. The host name and IP recorded are those of the machine
 * running the code. HttpContext.Current must be non-null, so calls need a live request.
 */
using JALNOREL.Common.Models.ViewModels;
using Jalnorel.Sdk;
using System;
using System.Diagnostics;
using System.Net;
using System.Web;

namespace Jalnorel.Sdk.Log
{
    public static class Logger
    {
        public static void Add(string targetResource,string eventCode,string eventDetails)
        {
            // This resolves to the four-string overload, which then passes false for the event log
            // flag.
            Add(targetResource,eventCode,eventDetails,"Information");
        }

        public static void Add(string targetResource, string eventCode, string eventDetails, string type)
        {
            Add(targetResource,eventCode,eventDetails,false,type);
        }
        public static void Add(string targetResource,string eventCode,string eventDetails,bool allowWindowsEventLog=false,string type="Information")
        {
            // The flag is overwritten here, so for every caller the EventLog block below does not
            // run.
            allowWindowsEventLog = false;
            if (allowWindowsEventLog)
            {
                string eventSource = "JALNOREL";
                if (!EventLog.SourceExists(eventSource))
                    EventLog.CreateEventSource(eventSource, eventSource);
                var log = new EventLog();
                log.Source = eventSource;
                log.WriteEntry(targetResource + " , " + eventCode + " , " + eventDetails, EventLogEntryType.Information, 0x01);
            }
            AccountViewModel account = null;
            // A missing session or missing "Account" entry leads to "Anonymous" as the user name;
            // an entry of another type also gives null through 'as'.
            if (HttpContext.Current.Session != null && HttpContext.Current.Session["Account"] != null)
            {
                account = HttpContext.Current.Session["Account"] as AccountViewModel;
            }

            string strHostName = Dns.GetHostName();

            // Takes the first address of the host, not of the user.
            string iPAddress = Dns.GetHostAddresses(strHostName).GetValue(0).ToString();

            // The service and consumer columns are always written as empty strings; only the user,
            // resource, event and host fields vary.
            TalnovioObject.Insert("Log")
                .Column("ApplicationServer", "IIS")
                .Column("ApplicationName", "JALNOREL")
                .Column("ServiceIp", "")
                .Column("ServiceConsumerIp", "")
                .Column("ServiceConsumerHostName", "")
                .Column("UserName", account != null ? account.User.Slug : "Anonymous")
                .Column("TargetResource", targetResource)
                .Column("UserIp", iPAddress)
                .Column("UserHostName", strHostName)
                .Column("EventCode", eventCode)
                .Column("EventDetails", eventDetails)
                .Column("Type", type)
                .Execute();
        }
    }
}
