/*
 * Gives each user an SMS quota taken from the company's system pool, lists users and departments
 * for quota and account screens, and stores a sending account for each department. Pay treats its
 * amount as the user's new total. It charges only the difference from the old total to the
 * company's SysPowerNum and moves that same difference into UserPowerNum. User queries are
 * narrowed to the departments held in the session's ManageDepartmentsID. Writes also need a UserID
 * in the session.
 */
using System;
using COSystemLib;
using COSystemLib.Base;
using COSystemLib.Ado;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


namespace MessageLib
{
    public class UserMessageSet : BusinessBase
    {
        public UserMessageSet()
            : base("MSG_UserInfo")
        { }

        /// <summary>
        /// Returns -10 for a negative total, -20 when the increase is larger than the pool, and
        /// -100 on any exception. For example, old 300 and new 500 give a difference of 200, which
        /// needs a pool of at least 200 and leaves it 200 smaller. A new total of 100 gives -200,
        /// which is returned to the pool.
        /// </summary>
        public int Pay(long UserID, long PowerNum)
        {
            try
            {
                #region 参数验证
                if (PowerNum < 0)
                    return -10;
                #endregion

                #region 本次添加的提出设置的额度
                string sSQL = "Select * From MSG_UserInfo Where UserID='" + UserID + "'\n";
                DataTable dtUserInfo = new DataTable();
                DataSource.Query(sSQL, null, dtUserInfo);
                // A user with no MSG_UserInfo row counts as having 0.
                Int64 lOldPowerNum = dtUserInfo.Rows.Count > 0
                    ? PublicFuction.CNullToInt64(dtUserInfo.Rows[0]["PowerNum"]) : 0;
                #endregion

                #region 系统额度验证
                DataTable dtSizeInfo = new MessagePay().queryMessageCompanyInfo();
                Int64 lSysPowerNum = dtSizeInfo.Rows.Count > 0
                    ? PublicFuction.CNullToInt64(dtSizeInfo.Rows[0]["SysPowerNum"]) : 0;
                // A company with no info row has a pool of 0.
                if ((PowerNum - lOldPowerNum) > lSysPowerNum)
                    return -20;
                #endregion

                Int64 lPowerNum = PowerNum - lOldPowerNum;
                // One batch updates or inserts the user row, logs the change in MSG_UserPayHistory
                // and adjusts both company totals.
                sSQL = "IF Exists(Select * From MSG_UserInfo Where UserID=" + UserID + ")\n" +
                       "Begin \n Update MSG_UserInfo \n      " +
                       "Set PayNum=PayNum+(" + lPowerNum.ToString() + "),PowerNum=" + PowerNum + ",PowerCode='" + PublicFuction.Encrypt(PowerNum.ToString()) +
                           "' \n         Where UserID='" + UserID + "' \nEnd \n" +
                       "Else \nBegin \n Insert Into MSG_UserInfo(UserID,PayNum,PowerNum,PowerCode,LastPayDate)Values\n      " +
                       "('" + UserID + "'," + lPowerNum + "," + PowerNum + ",'" + PublicFuction.Encrypt(PowerNum.ToString()) + "',GetDate())\nEnd \n" +
                       " Insert Into MSG_UserPayHistory(UserID,PayNum,ActionUserID)Values\n      " +
                       "('" + UserID.ToString() + "'," + lPowerNum.ToString() + ",'" +
                       HttpContext.Current.Session["UserID"].ToString() + "') \n " +
                       "Update MSG_CompanyInfo Set UserPowerNum=UserPowerNum+(" + lPowerNum + "),SysPowerNum=SysPowerNum-(" + lPowerNum + ") \n ";
                return DataSource.Execute(sSQL, null).Code;
            }
            catch
            {
                return -100;
            }
        }

        /// <summary>
        /// Only active users with a non-empty Account are included. The left join keeps users that
        /// have no quota row, and UID always carries their ID. The session's department list is
        /// inserted as is into IN(...).
        /// </summary>
        public DataTable queryUserInfo(string Condition)
        {
            string sSQL = "Select A.*,U.UserID As UID, U.UserName,U.Account,D.DepartmentName,D.AncestorName DepartmentAncestorName From System_Users U \n" +
                          " Left Join MSG_UserInfo A On A.UserID=U.UserID \n" +
                          " Left Join System_Department D On U.DepartmentID=D.DepartmentID \n" +
                          " Where userStatus=1 And  IsNull(Account,'')<>'' \n"+
                          (HttpContext.Current.Session["ManageDepartmentsID"] != null && HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim().Length > 0
                          ?(" And U.DepartmentID IN(" + HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim() + ") \n") : string.Empty);
            if (Condition != null)
                sSQL += Condition;
            sSQL += " Order By U.UserID Desc \n";
            DataTable dtMBSizeInfo = new DataTable();
            DataSource.Query(sSQL, null, dtMBSizeInfo);
            return dtMBSizeInfo;

        }

        /// <summary>
        /// Lists non-deleted departments with Status 1 of the given TypeID, along with any sending
        /// account they have.
        /// </summary>
        public DataTable queryDepartmentInfo(string Condition, int TypeID = 1)
        {
            string sSQL = @" select a.ID,a.DepartmentID,a.DepartmentName,a.AncestorName,b.CorpID,b.Account,b.[Password]
                            from System_Department a with(nolock)
                            left join CRM_SendAccountSet b with(nolock) on a.DepartmentID=b.DepartmentID
                            where isnull(a.IsDelete,0)=0 and a.[Status]=1 and a.TypeID='" + TypeID.ToString () + "' ";
            if (Condition != null)
                sSQL += Condition;
            sSQL += " Order By a.ID \n";
            DataTable dtMBSizeInfo = new DataTable();
            DataSource.Query(sSQL, null, dtMBSizeInfo);
            return dtMBSizeInfo;
        }

        /// <summary>
        /// Returns -1 only when all four values are empty. If any one is set, it updates or inserts
        /// the row keyed on DepartmentID, and on insert the session user is recorded as both
        /// creator and updater.
        /// </summary>
        public int SaveAccount(string DepartmentID, string CorpID, string Account, string Password)
        {
            if (string.IsNullOrEmpty(DepartmentID) && string.IsNullOrEmpty(CorpID) && string.IsNullOrEmpty(Account) && string.IsNullOrEmpty(Password))
                return -1;

            string sSQL = string.Empty;
            sSQL = string.Format(@"if not exists(select top 1 1 from CRM_SendAccountSet with(nolock) where DepartmentID='{0}')
begin 
    insert into CRM_SendAccountSet(DepartmentID,CorpID,Account,Password,CreateUserID,UpdateUserID) values 
    ('{0}','{1}','{2}','{3}','{4}','{4}') 
end 
else 
begin 
    update CRM_SendAccountSet set CorpID='{1}', Account='{2}',Password='{3}',UpdateUserID='{4}' 
    where DepartmentID='{0}' 
end 
"
                , EscapeSqlText(DepartmentID), EscapeSqlText(CorpID), EscapeSqlText(Account), EscapeSqlText(Password), HttpContext.Current.Session["UserID"].ToString());
            try
            {
                return DataSource.Execute(sSQL, null).Code;
            }
            catch
            {
                // The failure code is the same -1 used for empty input.
                return -1;
            }
        }

        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
