/*
 * Pages non-financial templates (IsFinacial = 0), with their type name and operator, through
 * PaginationQuery. It also offers an unpaged Query that builds its own SQL. The session
 * constructor registers the buffer key and SQL fragments. The parameterless constructor registers
 * none of them, so on such an instance only Query has SQL to run.
 */
using System;
using System.Collections;
using System.Data;

using COSystemLib;
using COSystemLib.Base;

namespace MessageLib.MessageTemplate
{
    public class TemplateList : COSystemLib.PaginationQuery
    {
        public TemplateList(string SessionID)
        {
            this.DefineBusinessKey(SessionID + "_PRIMARYBUFFERKEY");
            this.DefineSelectKeySql(this.GetSelectKeySql());
            this.DefineSelectDataSql(this.GetSelectDataSql());
            this.DefineFromAndJoinSql(this.GetFromAndJoinSql());
            this.DefineWhereSql(this.GetWhereSql());
            this.DefineOrderSql(this.GetOrderSql());
        }
        public TemplateList()
        {
        }
        private string GetSelectKeySql()
        {
            string SelectKeySql = "select a.ID\r\n";
            return SelectKeySql;
        }

        private string GetSelectDataSql()
        {
            string SelectDataSql = "select a.ID, b.TemplateTypeName, a.TemplateName, a.TemplateCode, a.TemplateContent, a.MessageType,a.BusinessType,a.BusinessStepID,a.BusinessUserType, Convert(varchar(10),a.CreateDate,120) CreateDate, Convert(varchar(10),a.ExpireDate,120) ExpireDate, c.UserName\r\n";
            return SelectDataSql;
        }

        private string GetFromAndJoinSql()
        {
            string FromAndJoinSql =
                "from CRM_Template a\r\n" +
                "left join CRM_TemplateType b on b.ID = a.TemplateType\r\n" +
                "left join System_Users c on c.UserID = a.OperatorCode\r\n";
            return FromAndJoinSql;

        }

        private string GetWhereSql()
        {
            string WhereSql = "where IsFinacial = 0 ";
            return WhereSql;
        }

        private string GetOrderSql()
        {
            string OrderSql = "order by a.ID desc";
            return OrderSql;
        }

        public override void SetWhereSql(string BindCondition)
        {
            Hashtable htt = new Hashtable();//构造条件语句的附加参数
            // The conditions are appended to the base clause "where IsFinacial = 0 ", so financial
            // templates stay excluded from the paged list.
            this.WhereSql += GetStandardWhereSql(BindCondition, out htt);//构造过滤条件
            this.DefineWhereSql(this.WhereSql);//重构执行记录集的WhereSql语句
        }

        public DataTable Query(string Condition)
        {
            // Unlike the paged query, this one has no IsFinacial filter. Condition is appended
            // after "Where 1=1", so it must be empty or start with "and". The newest IDs come
            // first.
            string Sql = @"
select 
a.*,
b.TemplateTypeName,
c.UserName
from CRM_Template a
left join CRM_TemplateType b on b.ID = a.TemplateType
left join System_Users c on c.UserID = a.OperatorCode
Where 1=1
";
            Sql += Condition;
            Sql += " Order By A.ID Desc ";
                    
            DataTable Dt =new DataTable ();
            DataSource.Query(Sql, null, Dt);
            return Dt;

        }
    }
}
