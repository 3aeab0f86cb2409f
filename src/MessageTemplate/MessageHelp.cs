/*
 * Runs fixed lookup queries against the template, template type and batch tables, and saves query
 * groups. Each lookup returns a DataTable with two columns aliased Value and Label. The lookups
 * pass their table straight to DataSource.Query and discard its ReturnCode. SaveGroup throws only
 * when the Code of its insert is below zero.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;

using COSystemLib;
using COSystemLib.Base;

namespace MessageLib.MessageTemplate
{
    public class MessageHelp
    {
        public MessageHelp()
        {
        }

        public DataTable GetTemplateTypeWithAll()
        {
            string Sql = "select ID Value, TemplateTypeName Label from CRM_TemplateType order by ID";
            DataTable Dt = new DataTable();
            DataSource.Query(Sql, null, Dt);

            return Dt;
        }

        public DataTable GetTemplateWithAll()
        {
            // Lists only rows with IsFinacial = 0, ordered by template type and then by ID.
            string Sql = "select ID Value, TemplateName Label from CRM_Template where IsFinacial = 0 order by TemplateType, ID";
            DataTable Dt = new DataTable();
            DataSource.Query(Sql, null, Dt);

            return Dt;
        }

        public DataTable GetTemplateWithNoExpire()
        {
            // ExpireDate is compared with the current date and time, so a template that expires at
            // midnight today is already excluded. Rows with a null ExpireDate never match.
            string Sql = "select ID Value, TemplateName Label\r\n" +
                "from CRM_Template\r\n" +
                "where IsFinacial = 0 and ExpireDate >= getDate()\r\n" +
                "order by TemplateType, ID ";
            DataTable Dt = new DataTable();
            DataSource.Query(Sql, null, Dt);

            return Dt;
        }

        public DataTable GetTemplates(string TemplateType)
        {
            string Sql = "select ID Value, TemplateName Label\r\n" +
                "from CRM_Template where IsFinacial = 0 \r\n";
            ParameterList Param = null;
                // A null TemplateType throws on Length. An empty one leaves Param null and returns
                // every non-financial template.
                if(TemplateType.Length > 0)
                {
                    Sql += "and TemplateType = @TemplateType\r\n";
                    Param = new ParameterList();
                    Param.addParameter("@TemplateType", SqlDbType.VarChar, 50, TemplateType);
                }
            Sql += "order by TemplateType, ID";
            DataTable Dt = new DataTable();
            DataSource.Query(Sql, Param, Dt);

            return Dt;
        }

        public DataTable GetBatchWithAll()
        {
            string Sql = "select ID Value, BatchName Label from CRM_Batch order by ID";
            DataTable Dt = new DataTable();
            DataSource.Query(Sql, null, Dt);

            return Dt;
        }

        public DataTable GetBatchWithNoExpire()
        {
            // Uses the same expiry rule as GetTemplateWithNoExpire: batches whose ExpireDate is
            // null or already past are left out.
            string Sql = "select ID Value, BatchName Label\r\n" +
                "from CRM_Batch\r\n" +
                "where ExpireDate >= getDate()\r\n" +
                "order by ID ";
            DataTable Dt = new DataTable();
            DataSource.Query(Sql, null, Dt);

            return Dt;
        }

        public void SaveGroup(string GroupName, string QueryCondition, string UserID)
        {
            // Every saved group gets DefineType 2 and IsForClient 1, and the server sets
            // CreateTime.
            string Sql = "insert into CRM_GroupSet (GroupName, DefineType, QueryCondition, OperatorCode, CreateTime, IsForClient)\r\n" +
                "values (@GroupName,2,@QueryCondition,@UserID,getDate(),1)";
            ParameterList Param = new ParameterList();
            Param.addParameter("@GroupName", SqlDbType.NVarChar, 200, GroupName);
            // Single quotes in QueryCondition are stored as '§', so "a='x'" is saved as "a=§x§".
            Param.addParameter("@QueryCondition", SqlDbType.NVarChar, 4000, QueryCondition.Replace("'", "§"));
            Param.addParameter("@UserID", SqlDbType.VarChar, 50, UserID);
            ReturnCode rtn = DataSource.Execute(Sql, Param);
            if (rtn.Code < 0)
            {
                throw (new System.Exception(rtn.Summary));
            }
        }
    }
}
