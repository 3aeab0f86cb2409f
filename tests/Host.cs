using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using COSystemLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the web host's part for each test, as the pages' host does: a new database made from Schema.sql
/// and a request whose session holds UserID 1.
/// </summary>
public abstract class Host
{
    protected Host()
    {
        // Each test starts from a fresh database file; File.Delete does nothing when the file is
        // absent.
        File.Delete("messagelib-tests.db");
        Sql(File.ReadAllText("Schema.sql"));
        HttpContext Context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
        SessionStateUtility.AddHttpSessionStateToContext(Context, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
            new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
        // HttpContext.Current is static, which is why the assembly turns test parallelization off.
        HttpContext.Current = Context;
        Context.Session["UserID"] = "1";
    }

    protected static void Sql(string Sql)
    {
        ReturnCode Rtn = DataSource.Execute(Sql, null);
        // Code 0 passes here, while Text below requires a Code above 0.
        Assert.True(Rtn.Code >= 0, Rtn.Summary);
    }

    /// <summary>The rows of a query as text: the values of a row joined by '|', the rows by '\n'.</summary>
    protected static string Text(string Sql)
    {
        DataTable Dt = new DataTable();
        ReturnCode Rtn = DataSource.Query(Sql, null, Dt);
        Assert.True(Rtn.Code > 0, Rtn.Summary);
        // Takes every column in the table's own order.
        return Text(Dt, string.Join(",", Dt.Columns.Cast<DataColumn>().Select(Column => Column.ColumnName)));
    }

    /// <summary>The named columns (joined by ',') of a table's rows as text.</summary>
    protected static string Text(DataTable Dt, string Columns)
    {
        // An empty table gives an empty string, and a column name the table lacks throws, so a
        // misspelt name fails the test.
        return string.Join("\n", Dt.Rows.Cast<DataRow>().Select(Row => string.Join("|", Columns.Split(',').Select(Name => Row[Name]))));
    }
}
