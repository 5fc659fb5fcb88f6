// Example: starts the Office 365 stand-in with the account and calendar of a file, reads the
// calendar through the legacy Exchange Web Services reader and prints each item.
// Arguments: calendar file, username, password, from, to. The file's first line is the account
// ("username password"), each further line an item ("start end subject").
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

namespace ExchangeCalendarHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Blank lines are dropped. Each line splits into at most three parts, so a subject
            // keeps its spaces: "09:00 10:00 Team sync" gives start, end and "Team sync".
            var lines = File.ReadAllLines(args[0]).Where(l => l.Trim() != "").Select(l => l.Split(new[] { ' ' }, 3)).ToArray();
            using (var server = new Office365StandIn.ExchangeServer(new Uri(ConfigurationManager.AppSettings["O365WebServiceUrl"])))
            {
                // An empty file throws here, outside the try, so Main ends with an exception
                // instead of returning 1.
                server.AddAccount(lines[0][0], lines[0][1]);
                // An item line with fewer than three parts also throws outside the try.
                foreach (var item in lines.Skip(1))
                    server.AddCalendarItem(item[2], DateTime.Parse(item[0]), DateTime.Parse(item[1]));
                try
                {
                    // Username and password come from the arguments, so they may differ from the
                    // account added from the file.
                    foreach (var item in ExchangeCalendarService.GetCalendarItems(args[1], args[2], DateTime.Parse(args[3]), DateTime.Parse(args[4])))
                        Console.WriteLine($"{item.Subject}: {item.Start:yyyy-MM-dd HH:mm} - {item.End:yyyy-MM-dd HH:mm}");
                    // Exit code 0 on success; any failure while reading returns 1.
                    return 0;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Could not read the calendar: " + e.Message);
                    return 1;
                }
            }
        }
    }
}
