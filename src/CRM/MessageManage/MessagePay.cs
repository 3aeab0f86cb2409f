/*
 * Redeems an encrypted recharge code for the company's SMS quota and reads the single company
 * quota row and the recharge history. Pay decrypts the code, splits it on '§' and returns a
 * negative status if the code is older than one day, is already in MSG_PayHistory, or names a
 * different company. Otherwise it adds the code's count to the current quota, and one batch both
 * records the code and updates MSG_CompanyInfo. Because every redeemed code is written to
 * PayHistory, the history lookup is what stops a code from being used twice.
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
    public class MessagePay:BusinessBase
    {
        public MessagePay()
            : base("MSG_PayHistory")
        {
           
        }

        /// <summary>
        /// Condition is appended right after "Where 1=1", so it must start with " And". Null
        /// returns every row, with the newest ID first.
        /// </summary>
        public DataTable queryPayHistory(string Condition)
        {
            string sSQL = "Select A.*,U.UserName As ActionUserName From MSG_PayHistory A \n" +
                          " Left Join System_Users U On A.ActionUserID=U.UserID \n" +
                          " Where 1=1 \n";
            if (Condition != null)
                sSQL += Condition;
            sSQL += " Order By A.ID Desc \n";
            DataTable dtMBSizeInfo = new DataTable();
            DataSource.Query(sSQL, null, dtMBSizeInfo);
            return dtMBSizeInfo;

        }


        public int Pay(string Code)
        {

            try
            {
                // Field 0 is the company ID, field 1 is the creation date and field 3 is the
                // count. If there are fewer than four fields, an exception is thrown and the
                // method returns -10.
                string sMessageCode = PublicFuction.Decrypt(Code);
                string[] arrMessageCode = sMessageCode.Split('§');
                string sCompanyID = arrMessageCode[0];
                DateTime dateCreate=PublicFuction.CNullToDate(arrMessageCode[1]);
                long lNum = PublicFuction.CNullToInt64(arrMessageCode[3]);

                #region 过期验证
                // A code created at 10:00 can be used until 10:00 the next day.
                if (dateCreate.AddDays(1) < DateTime.Now)
                    return -90;
                #endregion

                #region 已消耗的不允许重复使用
                // The lookup uses the encrypted code, which is exactly the value stored in
                // PayCode.
                if (queryPayHistory(" And A.PayCode='" + EscapeSqlText(Code) + "' \n").Rows.Count > 0)
                {
                    return -20;
                }
                #endregion

                #region 公司验证
                if (!new Register().CompanyID .Equals(sCompanyID ))
                    return -80;
                #endregion

                // The base quota comes from the decrypted PowerCode, not from the PowerNum column.
                // For example, 500 plus a code worth 200 gives 700, which is stored both in plain
                // form and encrypted.
                long lOldNum = getPowerNum();
                long lPowerNum = lOldNum + lNum;
                string sPowerCode = PublicFuction.Encrypt(lPowerNum.ToString());
                string sPayDate = DateTime.Now.ToString();

                // The Update has no Where clause, so it changes every row in MSG_CompanyInfo. It
                // also needs a UserID in the current session.
                string sSQL = "Insert Into MSG_PayHistory(PayCode,PayNum,ActionUserID,PayDate)\n" +
                              "Values\n('" + EscapeSqlText(Code) + "'," + lNum + "," +
                              HttpContext.Current.Session["UserID"].ToString() + ",GetDate()) \n" +
                              " Update MSG_CompanyInfo \n" +
                              "Set PayNum=PayNum+" + lNum +",PowerNum=" +
                              lPowerNum.ToString() + ",PowerCode='" + sPowerCode +
                              "',SysPowerNum=SysPowerNum+(" + lNum + "),LastPayDate=getDate() \n \n";
                return DataSource.Execute(sSQL, null).Code;
            }
            catch
            {
                // Any failure maps to -10, including a failed decrypt, a bad field count or a
                // missing session.
                return -10;
            }
        }

        /// <summary>
        /// 获取公司短信总额度
        /// </summary>
        /// <returns>短信总额度</returns>
        public long getPowerNum()
        {
            DataTable dtSizeInfo = new DataTable();
            String sSQL = " Select top 1 * From MSG_CompanyInfo";
            DataSource.Query(sSQL, null, dtSizeInfo);
            if (dtSizeInfo.Rows.Count > 0)
            {
                return PublicFuction.CNullToInt64(PublicFuction.Decrypt(dtSizeInfo.Rows[0]["PowerCode"].ToString()));
            }
            return 0;
        }

        /// <summary>
        /// 获取公司设置系统额度
        /// </summary>
        /// <returns>公司设置系统额度</returns>
        public long getSysPowerNum()
        {
            DataTable dtSizeInfo = new DataTable();
            String sSQL = " Select top 1 * From MSG_CompanyInfo";
            DataSource.Query(sSQL, null, dtSizeInfo);
            if (dtSizeInfo.Rows.Count > 0)
            {
                return PublicFuction.CNullToInt64(dtSizeInfo.Rows[0]["SysPowerNum"].ToString());
            }
            return 0;
        }

        /// <summary>
        /// Returns a table with zero rows or one row.
        /// </summary>
        public DataTable queryMessageCompanyInfo()
        {
            DataTable dtSizeInfo = new DataTable();
            String sSQL = " Select top 1 * From MSG_CompanyInfo";
            DataSource.Query(sSQL, null, dtSizeInfo);
            return dtSizeInfo;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal. Null passes
        /// through unchanged.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
