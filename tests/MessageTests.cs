/*
 * Checks the message services against a fresh database with UserID 1 in the session. Queuing a
 * plain or template SMS writes a CRM_MessageInfo row and a CRM_MessageSend row tied to it, and the
 * sent list and the send statistics read such rows back. It also checks that the choice lists
 * leave out expired or financial entries, that a group's condition is stored, and that templates
 * go through add, read, change and delete. Every check reads rows back as text through Host.Text.
 */
using MessageLib;
using MessageLib.MessageTemplate;
using Xunit;

public class MessageTests : Host
{
    [Fact]
    public void SendMessageQueuesTheMessageAndItsSendRow()
    {
        // A row is inserted first so the new message gets ID 2; MessageID 2 in CRM_MessageSend
        // then shows the send row points at that message, not at ID 1 by chance.
        Sql("insert into CRM_MessageInfo (Destination) values ('13700000000')");
        new MessageInfo().SendMessage("13800000001", "Li", "Hello", "", "", 1);
        Assert.Equal("2|13800000001|Hello|1|0|0", Text("select ID, Destination, MessageContent, OperatorCode, MessageStatus, BusinessType from CRM_MessageInfo where ID = 2"));
        // The send row is expected to keep the contact name, Li, as LinkName, with BusinessID and
        // BusinessType 0.
        Assert.Equal("2|13800000001|Hello|0|0|Li|1", Text("select MessageID, Destination, MessageContent, BusinessID, BusinessType, LinkName, OperateUserID from CRM_MessageSend"));
    }

    [Fact]
    public void SendTempleMessageQueuesTheTemplateWithItsParameters()
    {
        Sql("insert into CRM_MessageInfo (Destination) values ('13700000000')");
        // The parameters are stored as the JSON text passed, and the "2" argument is expected as
        // MessageType in both rows.
        new MessageInfo().SendTempleMessage("13800000002", "Wang", "Code 1234", "SMS_1", "[{\"#code#\":\"1234\"}]", "2", 1);
        Assert.Equal("2|13800000002|Code 1234|1|0|2", Text("select ID, Destination, MessageContent, OperatorCode, MessageStatus, MessageType from CRM_MessageInfo where ID = 2"));
        Assert.Equal("2|SMS_1|[{\"#code#\":\"1234\"}]|2|Wang|1", Text("select MessageID, TemplateCode, TemplateParamJson, MessageType, LinkName, OperateUserID from CRM_MessageSend"));
    }

    [Fact]
    public void SentMessagesAreListedNewestFirstWithTheOperator()
    {
        Sql("insert into System_Users (UserID, UserName) values (1, 'Admin')");
        MessageInfo Info = new MessageInfo();
        Info.SendMessage("13800000001", "Li", "First", "", "", 1);
        Info.SendMessage("13800000002", "Wang", "Second", "", "", 1);
        // This overload takes a where fragment beginning with and. It is expected to return the
        // sends newest first with the operator's name from System_Users, and SendTime must read as
        // yyyy-MM-dd HH:mm:ss.
        System.Data.DataTable Sent = Info.SendMessage(" and a.Destination like '138%'");
        Assert.Equal("Wang|Second|Admin\nLi|First|Admin", Text(Sent, "LinkName,MessageContent,OperateUserName"));
        Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", Sent.Rows[0]["SendTime"].ToString());
        // A condition matching nothing gives an empty table, not an error.
        Assert.Empty(Info.SendMessage(" and a.Destination = 'none'").Rows);
    }

    [Fact]
    public void SendStatisticsCountReadMessagesPerPrecinctAndBusiness()
    {
        // House A has two read sends and one unread send. The unread one is expected to be left
        // out of every count, and the send with no BusinessType is labelled 群发短信.
        Sql("insert into CRM_HouseInfo (HouseName, ResName) values ('House A', 'Residence A');" +
            "insert into System_ParamValue (ParamTypeID, ParamValue, ParamValueName) values ('60204006', '3', 'Repair');" +
            "insert into CRM_MessageSend (PrecinctID, BusinessType, ReadStatus, MessageContent) values " +
            "(1, 3, 1, '" + new string('x', 75) + "'), (1, null, 1, 'short'), (1, 3, 0, 'unread')");
        MessageStatistics Statistics = new MessageStatistics();
        // The summary ends with a 总计 row whose TotalCount, 2, is the sum of the rows above it.
        Assert.Equal("House A|Repair|1\nHouse A|群发短信|1\n总计||2", Text(Statistics.MessageSendStatistics(""), "ResName,BusinessName,TotalCount"));
        // In the detail the 75-character message counts 2 where the 5-character one counts 1, and
        // PrecinctName is the house's ResName.
        Assert.Equal("Repair|75|2|Residence A|发送成功\n群发短信|5|1|Residence A|发送成功",
            Text(Statistics.MessageSendStatisticsDetail(" and A.PrecinctID = 1"), "BusinessName,MessageContentLength,TotalCount,PrecinctName,ReadStatusName"));
    }

    [Fact]
    public void ChoiceListsLeaveOutWhatExpired()
    {
        // Template 1 and batch 2 have expired, templates 2 and 3 have not, and template 3 is
        // financial.
        Sql("insert into CRM_TemplateType (TemplateTypeName) values ('Notice'), ('Bill');" +
            "insert into CRM_Template (TemplateType, TemplateName, ExpireDate, IsFinacial) values " +
            "(2, 'Old bill', '2000-01-01', 0), (1, 'Live notice', '2999-01-01', 0), (1, 'Financial', '2999-01-01', 1);" +
            "insert into CRM_Batch (BatchName, ExpireDate) values ('Live batch', '2999-01-01'), ('Old batch', '2000-01-01')");
        MessageHelp Help = new MessageHelp();
        // The WithAll lists keep expired entries but never the financial template, giving the ID
        // as Value and the name as Label. The NoExpire lists drop the expired entries too.
        Assert.Equal("1|Notice\n2|Bill", Text(Help.GetTemplateTypeWithAll(), "Value,Label"));
        Assert.Equal("2|Live notice\n1|Old bill", Text(Help.GetTemplateWithAll(), "Value,Label"));
        Assert.Equal("Live notice", Text(Help.GetTemplateWithNoExpire(), "Label"));
        // GetTemplates filters by template type, and given "" it lists every type.
        Assert.Equal("Old bill", Text(Help.GetTemplates("2"), "Label"));
        Assert.Equal("Live notice\nOld bill", Text(Help.GetTemplates(""), "Label"));
        Assert.Equal("1|Live batch\n2|Old batch", Text(Help.GetBatchWithAll(), "Value,Label"));
        Assert.Equal("Live batch", Text(Help.GetBatchWithNoExpire(), "Label"));
    }

    [Fact]
    public void SaveGroupStoresTheConditionsQuotesAsSectionSigns()
    {
        new MessageHelp().SaveGroup("VIP", " and a.Name = 'Li'", "1");
        // Each single quote of the condition is expected to be stored as §, with DefineType 2,
        // OperatorCode 1, IsForClient 1 and CreateTime set.
        Assert.Equal("VIP|2| and a.Name = §Li§|1|1|1",
            Text("select GroupName, DefineType, QueryCondition, OperatorCode, IsForClient, CreateTime is not null from CRM_GroupSet"));
    }

    [Fact]
    public void TemplatesAreAddedReadChangedAndDeleted()
    {
        // The two System_Action rows refer to templates 2 and 1, so deleting template 2 must reset
        // only the first of them to 0.
        Sql("insert into System_Users (UserID, UserName) values (1, 'Admin'); insert into System_Action (MessageTemplate) values (2), (1)");
        TemplateEdit Edit = new TemplateEdit();
        // The six-argument AddTemplate stores a template code. The nine-argument one stores no
        // code but does store MessageType, BusinessType, BusinessStepID and BusinessUserType.
        Edit.AddTemplate("1", "Notice", "SMS_1", "Hello [Name]", "2030-01-31", "1");
        Edit.AddTemplate("2", "Bill", "Pay [Sum]", "2030-02-28", "1", "1", "3", "4", "5");
        const string Columns = "TemplateType,TemplateName,TemplateCode,TemplateContent,ExpireDate,UserName,MessageType,BusinessType,BusinessStepID,BusinessUserType";
        Assert.Equal("1|Notice|SMS_1|Hello [Name]|2030-01-31|Admin||||", Text(Edit.GetTemplate("1"), Columns));
        Assert.Equal("2|Bill||Pay [Sum]|2030-02-28|Admin|1|3|4|5", Text(Edit.GetTemplate("2"), Columns));
        // UpdateTemplate takes the template type first and the template's ID last. This call turns
        // template 1 into type 2, Notice 2, and the next turns template 2 into type 1 with the
        // values 6 to 9.
        Edit.UpdateTemplate("2", "Notice 2", "SMS_2", "Hi", "2031-01-01", "1");
        Edit.UpdateTemplate("1", "Bill 2", "Pay", "2031-02-01", "6", "7", "8", "9", "2");
        Assert.Equal("2|Notice 2|SMS_2|Hi|2031-01-01|Admin||||", Text(Edit.GetTemplate("1"), Columns));
        Assert.Equal("1|Bill 2||Pay|2031-02-01|Admin|6|7|8|9", Text(Edit.GetTemplate("2"), Columns));
        Edit.DeleteTemplate("2");
        Assert.Equal("1", Text("select ID from CRM_Template"));
        Assert.Equal("0\n1", Text("select MessageTemplate from System_Action"));
    }
}
