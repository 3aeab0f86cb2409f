/*
 * Tests quota and sending-account logic against a seeded database, using Sql to run setup
 * statements and Text to flatten results into rows split by newline and fields by "|". Each test
 * seeds tables, calls MessagePay or UserMessageSet, then checks both the return code and what
 * ended up in the tables.
 */
using MessageLib;
using COSystemLib;
using Xunit;

public class QuotaTests : Host
{
    [Fact]
    public void PayRefusesWhatIsNotAPayCode()
    {
        // A string that is not a pay code returns -10.
        Assert.Equal(-10, new MessagePay().Pay("not a pay code"));
        // Zeros and an empty MSG_PayHistory confirm the refused code credited nothing and logged
        // nothing.
        Assert.Equal("0|0|0", Text("select PayNum, SysPowerNum, (select count(*) from MSG_PayHistory) from MSG_CompanyInfo"));
    }

    [Fact]
    public void CompanyQuotaAndPayHistory()
    {
        // PowerCode stores the total quota encrypted, and getPowerNum decrypts it back to 500,
        // while SysPowerNum is stored as a plain number.
        Sql("update MSG_CompanyInfo set PowerCode = '" + PublicFuction.Encrypt("500") + "', SysPowerNum = 300;" +
            "insert into System_Users (UserID, UserName) values (1, 'Admin');" +
            "insert into MSG_PayHistory (PayCode, PayNum, ActionUserID) values ('a', 200, 1), ('b', 300, 1), ('c', 0, 1);");
        MessagePay Pay = new MessagePay();
        Assert.Equal(500, Pay.getPowerNum());
        Assert.Equal(300, Pay.getSysPowerNum());
        Assert.Equal("300", Text(Pay.queryMessageCompanyInfo(), "SysPowerNum"));
        // The filter drops the zero-amount row "c", and the expected order puts the 300 row "b"
        // before the 200 row "a".
        Assert.Equal("b|Admin\na|Admin", Text(Pay.queryPayHistory(" And A.PayNum > 0 \n"), "PayCode,ActionUserName"));
    }

    [Fact]
    public void AllotQuotaMovesOnlyTheDifference()
    {
        Sql("update MSG_CompanyInfo set SysPowerNum = 100");
        UserMessageSet Set = new UserMessageSet();
        Assert.True(Set.Pay(5, 30) > 0);
        Assert.True(Set.Pay(5, 40) > 0);
        Assert.Equal("5|40|40", Text("select UserID, PayNum, PowerNum from MSG_UserInfo"));
        // The second call raises the quota from 30 to 40 but logs only the difference of 10, while
        // PayNum and PowerNum hold the new total.
        Assert.Equal("5|30|1\n5|10|1", Text("select * from MSG_UserPayHistory"));
        // The company moves 40 into UserPowerNum, and its SysPowerNum falls from 100 to 60.
        Assert.Equal("40|60", Text("select UserPowerNum, SysPowerNum from MSG_CompanyInfo"));
    }

    [Fact]
    public void AllotQuotaRefusesNegativeAndOverTheSystemQuota()
    {
        Sql("update MSG_CompanyInfo set SysPowerNum = 100");
        UserMessageSet Set = new UserMessageSet();
        // A negative amount returns -10, and 101 against a SysPowerNum of 100 returns -20.
        Assert.Equal(-10, Set.Pay(5, -1));
        Assert.Equal(-20, Set.Pay(5, 101));
        Assert.Equal("0|100", Text("select UserPowerNum, SysPowerNum from MSG_CompanyInfo"));
    }

    [Fact]
    public void UsersWithQuotaInTheManagedDepartments()
    {
        Sql("insert into System_Department (DepartmentID, DepartmentName) values (1, 'Sales'), (2, 'Service');" +
            "insert into System_Users (UserID, UserName, Account, DepartmentID, userStatus) values " +
            "(1, 'Admin', 'admin', 1, 1), (2, 'Wang', 'wang', 2, 1), (3, 'Left', 'left', 1, 0), (4, 'NoAccount', '', 1, 1);" +
            "insert into MSG_UserInfo (UserID, PowerNum) values (2, 50)");
        UserMessageSet Set = new UserMessageSet();
        // Left (userStatus 0) and NoAccount (empty Account) are excluded, and Admin has no
        // MSG_UserInfo row, so PowerNum comes back empty.
        Assert.Equal("Wang|50|Service\nAdmin||Sales", Text(Set.queryUserInfo(null), "UserName,PowerNum,DepartmentName"));
        // With ManageDepartmentsID set to "1", results are limited to department 1, so Wang is
        // dropped.
        System.Web.HttpContext.Current.Session["ManageDepartmentsID"] = "1";
        Assert.Equal("Admin", Text(Set.queryUserInfo(" And U.Account = 'admin' \n"), "UserName"));
        Assert.Equal("Admin", Text(Set.queryUserInfo(null), "UserName"));
    }

    [Fact]
    public void DepartmentSendingAccountIsInsertedThenUpdated()
    {
        Sql("insert into System_Department (DepartmentID, DepartmentName, [Status], TypeID, IsDelete) values " +
            "(7, 'Sales', 1, 1, null), (8, 'Other type', 1, 2, 0), (9, 'Deleted', 1, 1, 1)");
        UserMessageSet Set = new UserMessageSet();
        Assert.Equal(1, Set.SaveAccount("7", "corp", "account", "secret"));
        // Saving again for department 7 updates the existing row, and single quotes in the values
        // must come back intact.
        Assert.Equal(1, Set.SaveAccount("7", "corp2", "o'brien", "it's"));
        // Department 8 (TypeID 2) and department 9 (IsDelete 1) are excluded, so only Sales is
        // listed.
        Assert.Equal("Sales|corp2|o'brien|it's", Text(Set.queryDepartmentInfo(null, 1), "DepartmentName,CorpID,Account,Password"));
        Assert.Equal("1", Text("select count(*) from CRM_SendAccountSet"));
        // An empty department ID returns -1.
        Assert.Equal(-1, Set.SaveAccount("", "", "", ""));
    }
}
