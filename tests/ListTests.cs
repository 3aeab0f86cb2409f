/*
 * Checks the paged lists of templates, messages and replies against rows inserted into a fresh
 * database: which rows a condition in the pages' condition language keeps, their order, the names
 * joined in from other tables and the total count. Each list takes its condition through
 * SetWhereSql before GetPage. Page asks for only the first two rows, so a count above the rows
 * shown proves that RowCount counts every match, not just the page.
 */
using System.Web;
using MessageLib.MessageTemplate;
using Xunit;

public class ListTests : Host
{
    private static string Page(COSystemLib.PaginationQuery List, string Condition, string Columns)
    {
        int RowCount;
        List.SetWhereSql(Condition);
        string Rows = Text(List.GetPage(1, 2, out RowCount), Columns);
        return Rows + "\n(" + RowCount + ")";
    }

    [Fact]
    public void TemplateListShowsAPageNewestFirstFiltered()
    {
        Sql("insert into System_Users (UserID, UserName) values (1, 'Admin');" +
            "insert into CRM_TemplateType (TemplateTypeName) values ('Notice'), ('Bill');" +
            "insert into CRM_Template (TemplateType, TemplateName, OperatorCode, IsFinacial) values " +
            "(1, 'Notice A', 1, 0), (2, 'Bill', 1, 0), (1, 'Notice B', 1, 0), (1, 'Notice C', 1, 0), (1, 'Notice Financial', 1, 1)");
        // The condition reads as a.TemplateName like '%Notice%' and a.TemplateType = 1. Notice A,
        // B and C match, giving the count 3, and the page of two shows the two newest. Notice
        // Financial, with IsFinacial 1, is expected to be left out.
        Assert.Equal("Notice C|Notice|Admin\nNotice B|Notice|Admin\n(3)",
            Page(new TemplateList("session"), "a_sTemplateName_l￡Notice§a_iTemplateType_e￡1", "TemplateName,TemplateTypeName,UserName"));
        // The i kind builds an in list, and Bill, not being a number, is quoted: a.TemplateName in
        // ('Bill').
        Assert.Equal("Bill\n(1)", Page(new TemplateList("session"), "a_sTemplateName_i￡Bill", "TemplateName"));
        // Query appends its raw fragment to the where clause, and here the financial template is
        // expected among the rows, with ID 5 ahead of ID 2.
        Assert.Equal("Notice Financial|Notice\nBill|Bill", Text(new TemplateList().Query(" and (a.IsFinacial = 1 or a.TemplateType = 2)"), "TemplateName,TemplateTypeName"));
    }

    private static void Messages()
    {
        // Message 1 is user 1's, for customer Li, with a template and a batch; messages 2 and 3
        // are user 2's, for Wang. Message 3 has 71 characters, and only user 1 holds right 8.
        Sql("insert into System_Users (UserID, UserName) values (1, 'Admin'), (2, 'Clerk'); insert into System_UserRight values (1, '8');" +
            "insert into CRM_Template (TemplateName, TemplateCode) values ('Notice', 'SMS_1'); insert into CRM_Batch (BatchName) values ('Batch 1');" +
            "insert into CRM_HouseInfo (HouseName, AncestorID) values ('Estate', '|'), ('Block 1', '|1|');" +
            "insert into Wygl_Tenement_CustomerInfo (CustomerName) values ('Li'), ('Wang'); insert into Wygl_Tenement_Sales values (1, 2), (2, 1);" +
            "insert into CRM_MessageInfo (TemplateID, BatchID, CustomerID, OperatorCode, Destination, MessageContent, MessageStatus, GenerateTime) values " +
            "(1, 1, '1', 1, '13800000001', 'Hello', 1, '2026-01-10 09:00:00'), (null, null, '2', 2, '13800000002', 'Hi', 0, '2026-02-20 10:00:00')," +
            "(null, null, '2', 2, '13800000003', '" + new string('x', 71) + "', 0, '2026-03-30 11:00:00')");
    }

    [Fact]
    public void MessageListShowsNamesFiltersByHouseAndHidesOthersMessagesWithoutRight8()
    {
        Messages();
        // Only 13800000001 contains 0001. 'Hello' gives length 5 and count 1, and GenerateTime is
        // expected as the date alone.
        Assert.Equal("Notice|SMS_1|Batch 1|Li|Admin|5|1|2026-01-10\n(1)",
            Page(new MessageList("session", "1"), "a_sDestination_l￡0001", "TemplateName,TemplateCode,BatchName,CustomerName,UserName,MessageLength,MessageCount,GenerateTime"));
        // House 1, the ancestor of Block 1, is expected to reach all three messages, newest first.
        // The 71-character message counts as 2 where a 2-character one counts as 1.
        Assert.Equal("3|71|2\n2|2|1\n(3)", Page(new MessageList("session", "1"), "HouseID￡1", "ID,MessageLength,MessageCount"));
        Assert.Equal("1\n(1)", Page(new MessageList("session", "1"), "HouseID￡2", "ID"));
        // User 2 lacks right 8, so only their own messages 3 and 2 are expected, even though like
        // '%138%' matches all three.
        HttpContext.Current.Session["UserID"] = "2";
        Assert.Equal("3|Clerk\n2|Clerk\n(2)", Page(new MessageList("session", "2"), "a_sDestination_l￡138", "ID,UserName"));
    }

    /// <summary>
    /// Each row gives a condition and the IDs expected, newest first. For example, dless reads as
    /// datediff(DD, a.GenerateTime, '2026-02-20') &gt;= 0, which keeps messages on or before that
    /// day, 2 and 1. The l kind trims ' 0002 ' to 0002. In the last row the quote is doubled, so
    /// the value stays text, matches nothing and raises no error.
    /// </summary>
    [Theory]
    [InlineData("a_sDestination_l￡ 0002 ", "2")]
    [InlineData("a_iID_i￡1,3", "3,1")]
    [InlineData("d_sCustomerName_i￡Wang", "3,2")]
    [InlineData("a_sDestination_e￡13800000003", "3")]
    [InlineData("a_iMessageStatus_e￡1", "1")]
    [InlineData("a_sDestination_more￡13800000002", "3,2")]
    [InlineData("a_iID_less￡2", "2,1")]
    [InlineData("a_sGenerateTime_d￡2026-02-20", "2")]
    [InlineData("a_sGenerateTime_dless￡2026-02-20", "2,1")]
    [InlineData("a_sGenerateTime_dmore￡2026-02-20", "3,2")]
    [InlineData("a_iID_more￡2§a_sDestination_l￡0003", "3")]
    [InlineData("a_sDestination_e￡1380'0000001", "")]
    public void MessageListConditionLanguage(string Condition, string IDs)
    {
        Messages();
        MessageList List = new MessageList("session", "1");
        List.SetWhereSql(Condition);
        int RowCount;
        Assert.Equal(IDs, Text(List.GetPage(1, 10, out RowCount), "ID").Replace("\n", ","));
    }

    [Fact]
    public void BackMessageListShowsRepliesNewestFirstWithTheSendingCustomer()
    {
        Sql("insert into Wygl_Tenement_IndividualInfo (CustomerID, CustomerSurName, CustomerFirstName, MobilePhone, Pas) values " +
            "(1, 'Li', 'Lei', '13800000001', ''), (2, 'Wang', 'Fang', '13900000002', '');" +
            "insert into System_ParamValue (ParamTypeID, ParamValueID, ParamValueName) values ('60204004', 1, 'Reply');" +
            "insert into CRM_MessageBack (BackSource, BackContent, MessageType, BackTime) values " +
            "('13800000001', 'Yes', 1, '2026-12-01 10:00:00'), ('13700000000', 'Stop', 1, '2026-12-02 11:00:00'), ('13900000002', 'No', 2, '2026-12-03 12:00:00')");
        // The reply from 13700000000 matches no customer, so its CustomerName is expected empty.
        // Li Lei's surname and first name are joined with no space, MessageType shows the name
        // 'Reply' of parameter type 60204004, and the MessageType 2 reply is filtered out.
        Assert.Equal("2||Stop|Reply|2026-12-02 11:00:00\n1|LiLei|Yes|Reply|2026-12-01 10:00:00\n(2)",
            Page(new BackMessageList("session"), "a_iMessageType_e￡1", "ID,CustomerName,BackContent,MessageType,BackTime"));
    }
}
