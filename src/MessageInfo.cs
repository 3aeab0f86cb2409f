/*
 * Records outgoing SMS messages and lists the ones already sent, using the shared DataSource
 * helper. Each send method runs one SQL batch inside a transaction. The batch inserts a
 * CRM_MessageInfo row, reads the new identity with SCOPE_IDENTITY, and then inserts a
 * CRM_MessageSend row keyed by that ID, so both rows share one MessageID. The list overload reads
 * CRM_MessageSend back together with the operator's user name. Every method here turns a
 * ReturnCode of zero or less into an exception that carries its Summary.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;

using COSystemLib;
using COSystemLib.Base;



namespace MessageLib
{
    public class MessageInfo : BusinessBase
    {
        /// <summary>
        /// Passes the table name Crm_MessageInfo to BusinessBase; the methods below name their
        /// tables directly in their SQL.
        /// </summary>
        public MessageInfo() : base("Crm_MessageInfo")
        {
        }
        /// <summary>
        /// 发送单条短信[向其他系统提供接口]
        /// </summary>
        /// <param name="Destination">号码</param>
        /// <param name="LinkName">收件人姓名</param>
        /// <param name="MessageContent">短信内容</param>
        /// <param name="BusinessID">业务的ID</param>
        /// <param name="BusinessType">业务的类型</param>
        /// <param name="UserID">操作人</param>
        public ReturnCode SendMessage(string Destination, string LinkName,string MessageContent, string BusinessID, string BusinessType, long UserID)
        {
            // Only empty strings are replaced, and a null BusinessID or BusinessType passes
            // through unchanged. Both values are bound below as numeric parameters, so "" is
            // turned into "0" before binding.
            if (BusinessID == "")
            {
                BusinessID = "0";
            }
            if (BusinessType == "")
            {
                BusinessType = "0";
            }
            // The message starts with status 0 in CRM_MessageInfo. BusinessID and LinkName are
            // stored only in CRM_MessageSend. The second insert needs @MessageID, which is set
            // from SCOPE_IDENTITY right after the first insert, so the two statements must stay in
            // this order.
            string Sql = "begin tran\r\n" +
                //插入信息表
                "declare @MessageID bigint \r\n" +
                "insert into CRM_MessageInfo(Destination,MessageContent,OperatorCode,MessageStatus,BusinessType)\r\n" +
                "values(@Destination,@MessageContent,@UserID,0,@BusinessType) \r\n" +
                "set @MessageID = SCOPE_IDENTITY()\t\r\n" +

                //插入短信表
                "insert into CRM_MessageSend (MessageID,Destination,MessageContent,BusinessID,BusinessType,LinkName,OperateUserID)\r\n" +
                "values(@MessageID,@Destination,@MessageContent,@BusinessID,@BusinessType,@LinkName,@UserID) \r\n" +
                "commit tran";
            ParameterList Param = new ParameterList();
            Param.addParameter("@Destination", SqlDbType.VarChar, 12, Destination);
            Param.addParameter("@LinkName", SqlDbType.VarChar, 200, LinkName);
            Param.addParameter("@MessageContent", SqlDbType.VarChar, 1000, MessageContent);
            
            // The numeric parameters get size 0 and receive the string or long values exactly as
            // passed in.
            Param.addParameter("@BusinessID", SqlDbType.BigInt, 0, BusinessID);
            Param.addParameter("@BusinessType", SqlDbType.Int, 0, BusinessType);
            Param.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);

            ReturnCode rtn = DataSource.Execute(Sql, Param);
            // A Code of 0 also counts as failure here, whereas the TemplateEdit methods throw only
            // when the Code is below 0.
            if (rtn.Code <= 0)
            {
                throw (new Exception(rtn.Summary));
            }
            return rtn;
        }

        /// <summary>
        /// 发送单条短信列表
        /// </summary>
        /// <param name="SqlCondition"></param>
        /// <returns></returns>
        public DataTable SendMessage(string SqlCondition)
        {
            // SqlCondition is appended after "where 1=1 ", so it must be empty or start with
            // "and", e.g. " and a.MessageStatus=0". SendTime uses style 120, yyyy-mm-dd hh:mi:ss.
            // OperateUserName is '' when no System_Users row matches, and the newest IDs come
            // first.
            string Sql = "select a.LinkName,a.Destination,a.MessageContent,a.MessageStatus,a.ResponseValue,convert(varchar(19),a.SendTime,120) as SendTime,ISNULL(u1.UserName,'') as OperateUserName \r\n"
                       + "from CRM_MessageSend(nolock) a \r\n"
                       + "left join System_Users(nolock) u1 on u1.UserID = a.OperateUserID \r\n"
                       + "where 1=1 " + SqlCondition + "  \r\norder by a.ID desc";
            DataTable Dt = new DataTable();
            ReturnCode rtn = DataSource.Query(Sql, null, Dt);
            if (rtn.Code <= 0)
            {
                throw (new Exception(rtn.Summary));
            }
            return Dt;
        }

        /// <summary>
        /// 模板短信发送[向其他系统提供接口]
        /// </summary>
        /// <param name="Destination">号码</param>
        /// <param name="LinkName">收件人姓名</param>
        /// <param name="MessageContent">短信内容</param>
        /// <param name="TemplateParamJson">json字符串参数[{"#code#":"","#company#":""}]，无参数时给[]</param>
        /// <param name="UserID">操作人</param>
        public ReturnCode SendTempleMessage(string Destination, string LinkName, string MessageContent, string TemplateCode, string TemplateParamJson, string MessageType, long UserID)
        {
           
            // This is the same two-insert transaction as SendMessage, with three differences:
            // MessageType takes the place of BusinessType, no BusinessID is written, and
            // TemplateCode and TemplateParamJson go only to CRM_MessageSend.
            string Sql = "begin tran\r\n" +
                //插入信息表
                "declare @MessageID bigint \r\n" +
                "insert into CRM_MessageInfo(Destination,MessageContent,OperatorCode,MessageStatus,MessageType)\r\n" +
                "values(@Destination,@MessageContent,@UserID,0,@MessageType) \r\n" +
                "set @MessageID = SCOPE_IDENTITY()\t\r\n" +
                "insert into CRM_MessageSend (MessageID,Destination,MessageContent,TemplateCode,TemplateParamJson,MessageType,LinkName,OperateUserID)\r\n" +
                "values(@MessageID,@Destination,@MessageContent,@TemplateCode,@TemplateParamJson,@MessageType,@LinkName,@UserID) \r\n" +
                "commit tran";

            ParameterList Param = new ParameterList();
            Param.addParameter("@Destination", SqlDbType.VarChar, 12, Destination);
            Param.addParameter("@LinkName", SqlDbType.VarChar, 200, LinkName);
            Param.addParameter("@MessageContent", SqlDbType.VarChar, 1000, MessageContent);
            Param.addParameter("@TemplateCode", SqlDbType.VarChar, 1000, TemplateCode);
            Param.addParameter("@TemplateParamJson", SqlDbType.VarChar, 1000, TemplateParamJson);
            // MessageType arrives as a string and is bound as Int. Unlike BusinessType in
            // SendMessage, it gets no "0" default when empty.
            Param.addParameter("@MessageType", SqlDbType.Int, 0, MessageType);
            Param.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            
            ReturnCode rtn = DataSource.Execute(Sql, Param);
            if (rtn.Code <= 0)
            {
                throw (new Exception(rtn.Summary));
            }
            return rtn;
        }

    }
}
