using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.SessionState;
using COSystemLib;
using MessageLib;
using MessageLib.MessageTemplate;

/// <summary>
/// Uses MessageLib as the CRM's pages do. It plays the web host's part (a request whose session holds
/// the user), makes the database named in App.config from Schema.sql, then adds a template and lists
/// it, and queues an SMS and lists it.
/// </summary>
class Program
{
    static void Main()
    {
        File.Delete("example.db");
        ReturnCode Rtn = DataSource.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema.sql")), null);
        if (Rtn.Code < 0)
            throw new Exception(Rtn.Summary);
        HttpContext Context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(Console.Out));
        SessionStateUtility.AddHttpSessionStateToContext(Context, new HttpSessionStateContainer("example", new SessionStateItemCollection(),
            new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
        HttpContext.Current = Context;
        Context.Session["UserID"] = "1";

        new TemplateEdit().AddTemplate("1", "Payment notice", "SMS_100", "Dear [Name], your bill is due.", "2030-12-31", "1");
        TemplateList Templates = new TemplateList(Context.Session.SessionID);
        Templates.SetWhereSql("");
        int RowCount;
        foreach (DataRow Row in Templates.GetPage(1, 20, out RowCount).Rows)
            Console.WriteLine("Template {0}: {1} ({2}), expires {3}", Row["ID"], Row["TemplateName"], Row["TemplateContent"], Row["ExpireDate"]);

        MessageInfo Messages = new MessageInfo();
        Messages.SendMessage("13800000000", "Li Lei", "Your parcel has arrived.", "", "", 1);
        foreach (DataRow Row in Messages.SendMessage("").Rows)
            Console.WriteLine("Queued for {0} ({1}) at {2}: {3}", Row["LinkName"], Row["Destination"], Row["SendTime"], Row["MessageContent"]);
    }
}
