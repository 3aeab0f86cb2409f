/*
 * Reads, inserts, updates and deletes CRM_Template rows through parameterised SQL. The add and
 * update methods each have two overloads. One overload writes TemplateCode. The other writes
 * MessageType, BusinessType, BusinessStepID and BusinessUserType instead, and leaves TemplateCode
 * alone. The write methods throw only when the ReturnCode is below zero, so a Code of 0 returns
 * normally.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;

using COSystemLib;
using COSystemLib.Base;

namespace MessageLib.MessageTemplate
{
    public class TemplateEdit
    {
        public TemplateEdit()
        {
        }

        public DataTable GetTemplate(string RowID)
        {
            DataTable Dt = new DataTable();
            // ExpireDate comes back as yyyy-mm-dd. UserName is null when no System_Users row
            // matches the operator. An ID that matches no template gives an empty table.
            string Sql = "select a.ID, a.TemplateType, a.TemplateName, a.TemplateCode, a.TemplateContent,a.MessageType,a.BusinessType,a.BusinessStepID,a.BusinessUserType, Convert(varchar(10),a.ExpireDate,120) ExpireDate, b.UserName\r\n" +
                "from CRM_Template a\r\n" +
                "left join System_Users b on b.UserID = a.OperatorCode\r\n" +
                "where a.ID = @RowID";
            ParameterList Param = new ParameterList();
            Param.addParameter("@RowID", SqlDbType.VarChar, 50, RowID);
            DataSource.Query(Sql, Param, Dt);

            return Dt;
        }

        public void AddTemplate(string TemplateType, string TemplateName, string TemplateCode, string TemplateContent, string ExpireDate, string UserID)
        {
            // The first overload sets TemplateCode and none of the business fields. Columns it
            // leaves out take whatever the table supplies.
            string Sql = "insert into CRM_Template (TemplateType, TemplateName, TemplateCode, TemplateContent, ExpireDate, OperatorCode)\r\n" +
                "values (@TemplateType,@TemplateName,@TemplateCode,@TemplateContent,@ExpireDate,@UserID)";
            ParameterList Param = new ParameterList();
            Param.addParameter("@TemplateType", SqlDbType.VarChar, 50, TemplateType);
            Param.addParameter("@TemplateName", SqlDbType.NVarChar, 200, TemplateName);
            Param.addParameter("@TemplateCode", SqlDbType.NVarChar, 200, TemplateCode);
            Param.addParameter("@TemplateContent", SqlDbType.NVarChar, 4000, TemplateContent);
            // ExpireDate is sent as text, so it must be in a format the server can convert for the
            // ExpireDate column.
            Param.addParameter("@ExpireDate", SqlDbType.VarChar, 50, ExpireDate);
            Param.addParameter("@UserID", SqlDbType.VarChar, 50, UserID);
            ReturnCode rtn = DataSource.Execute(Sql, Param);
            if (rtn.Code < 0)
            {
                throw (new System.Exception(rtn.Summary));
            }
        }
        public void AddTemplate(string TemplateType, string TemplateName, string TemplateContent, string ExpireDate, string UserID,string MessageType,string BusinessType,string BusinessStepID, string BusinessUserType)
        {
            // The second overload writes the business fields and no TemplateCode.
            string Sql = "insert into CRM_Template (TemplateType, TemplateName, TemplateContent, ExpireDate, OperatorCode,MessageType,BusinessType,BusinessStepID,BusinessUserType)\r\n" +
                "values (@TemplateType,@TemplateName,@TemplateContent,@ExpireDate,@UserID,@MessageType,@BusinessType,@BusinessStepID,@BusinessUserType)";
            ParameterList Param = new ParameterList();
            Param.addParameter("@TemplateType", SqlDbType.VarChar, 50, TemplateType);
            Param.addParameter("@TemplateName", SqlDbType.NVarChar, 200, TemplateName);
            Param.addParameter("@TemplateContent", SqlDbType.NVarChar, 4000, TemplateContent);
            Param.addParameter("@ExpireDate", SqlDbType.VarChar, 50, ExpireDate);
            Param.addParameter("@UserID", SqlDbType.VarChar, 50, UserID);
            Param.addParameter("@MessageType", SqlDbType.VarChar, 50, MessageType);
            Param.addParameter("@BusinessType", SqlDbType.VarChar, 50, BusinessType);
            Param.addParameter("@BusinessStepID", SqlDbType.VarChar, 50, BusinessStepID);
            Param.addParameter("@BusinessUserType", SqlDbType.VarChar, 50, BusinessUserType);
            ReturnCode rtn = DataSource.Execute(Sql, Param);
            if (rtn.Code < 0)
            {
                throw (new System.Exception(rtn.Summary));
            }
        }
        public void UpdateTemplate(string TemplateType, string TemplateName, string TemplateCode, string TemplateContent, string ExpireDate, string RowID)
        {
            // OperatorCode is not changed on update, so the template keeps its original operator.
            string Sql = "update CRM_Template set TemplateType = @TemplateType,\r\n" +
                "TemplateName = @TemplateName,\r\n" +
                "TemplateCode = @TemplateCode,\r\n" +
                "TemplateContent = @TemplateContent,\r\n" +
                "ExpireDate = @ExpireDate\r\n" +
                "where ID = @RowID";
            ParameterList Param = new ParameterList();
            Param.addParameter("@TemplateType", SqlDbType.VarChar, 50, TemplateType);
            Param.addParameter("@TemplateName", SqlDbType.NVarChar, 200, TemplateName);
            Param.addParameter("@TemplateCode", SqlDbType.NVarChar, 200, TemplateCode);
            Param.addParameter("@TemplateContent", SqlDbType.NVarChar, 4000, TemplateContent);
            Param.addParameter("@ExpireDate", SqlDbType.VarChar, 50, ExpireDate);
            Param.addParameter("@RowID", SqlDbType.VarChar, 50, RowID);
            ReturnCode rtn = DataSource.Execute(Sql, Param);
            if (rtn.Code < 0)
            {
                throw (new System.Exception(rtn.Summary));
            }
        }

        public void UpdateTemplate(string TemplateType, string TemplateName, string TemplateContent, string ExpireDate,string MessageType, string BusinessType, string BusinessStepID, string BusinessUserType,string RowID)
        {
            // This overload rewrites the business fields but leaves TemplateCode as stored.
            string Sql = "update CRM_Template set TemplateType = @TemplateType,\r\n" +
                "TemplateName = @TemplateName,\r\n" +
                "TemplateContent = @TemplateContent,\r\n" +
                "MessageType = @MessageType,\r\n" +
                "BusinessType = @BusinessType,\r\n" +
                "BusinessStepID = @BusinessStepID,\r\n" +
                "BusinessUserType = @BusinessUserType,\r\n" +
                "ExpireDate = @ExpireDate\r\n" +
                "where ID = @RowID";
            ParameterList Param = new ParameterList();
            Param.addParameter("@TemplateType", SqlDbType.VarChar, 50, TemplateType);
            Param.addParameter("@TemplateName", SqlDbType.NVarChar, 200, TemplateName);
            Param.addParameter("@TemplateContent", SqlDbType.NVarChar, 4000, TemplateContent);
            Param.addParameter("@MessageType", SqlDbType.VarChar, 50, MessageType);
            Param.addParameter("@BusinessType", SqlDbType.VarChar, 50, BusinessType);
            Param.addParameter("@BusinessStepID", SqlDbType.VarChar, 50, BusinessStepID);
            Param.addParameter("@BusinessUserType", SqlDbType.VarChar, 50, BusinessUserType);
            Param.addParameter("@ExpireDate", SqlDbType.VarChar, 50, ExpireDate);
            Param.addParameter("@RowID", SqlDbType.VarChar, 50, RowID);
            ReturnCode rtn = DataSource.Execute(Sql, Param);
            if (rtn.Code < 0)
            {
                throw (new System.Exception(rtn.Summary));
            }
        }

        public void DeleteTemplate(string RowID)
        {
            // Deleting a template also resets System_Action.MessageTemplate to 0 wherever it
            // points at that template. The two statements run as one batch with no explicit
            // transaction.
            string Sql = "delete from CRM_Template where ID = @RowID\r\n" +
                "update System_Action set MessageTemplate = 0 where MessageTemplate = @RowID";
            ParameterList Param = new ParameterList();
            Param.addParameter("@RowID", SqlDbType.VarChar, 50, RowID);
            ReturnCode rtn = DataSource.Execute(Sql, Param);
            if (rtn.Code < 0)
            {
                throw (new System.Exception(rtn.Summary));
            }
        }
    }
}
