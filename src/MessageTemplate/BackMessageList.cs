/*
 * Pages reply messages from CRM_MessageBack through the PaginationQuery base class. The
 * constructor registers a buffer key built from the session ID, along with each SQL fragment.
 * SetWhereSql later adds conditions from a bound condition string and registers the where clause
 * again. Each row carries the matched individual's ID and name and a message-type label taken from
 * System_ParamValue.
 */
using System;
using System.Collections;

namespace MessageLib.MessageTemplate
{
    public class BackMessageList : COSystemLib.PaginationQuery
    {
        public BackMessageList(string SessionID)
        {
            this.DefineBusinessKey(SessionID + "_PRIMARYBUFFERKEY");
            this.DefineSelectKeySql(this.GetSelectKeySql());
            this.DefineSelectDataSql(this.GetSelectDataSql());
            this.DefineFromAndJoinSql(this.GetFromAndJoinSql());
            this.DefineWhereSql(this.GetWhereSql());
            this.DefineOrderSql(this.GetOrderSql());
        }

        private string GetSelectKeySql()
        {
            string SelectKeySql = "select a.ID\r\n";
            return SelectKeySql;
        }

        private string GetSelectDataSql()
        {
            string SelectDataSql = "select a.ID, b.CustomerID, b.CustomerSurName + b.CustomerFirstName CustomerName, a.BackSource, Convert(varchar(19),a.BackTime,120) BackTime, a.BackContent,c.ParamValueName as MessageType\r\n";
            return SelectDataSql;
        }
        private string GetFromAndJoinSql()
        {
            // The join matches any individual whose MobilePhone or Pas contains BackSource as a
            // substring. One reply can therefore yield several rows, and a null BackSource matches
            // nobody.
            string FromAndJoinSql =
                "from CRM_MessageBack a\r\n" +
                "left join Wygl_Tenement_IndividualInfo b on b.MobilePhone like '%' + a.BackSource + '%' or b.Pas like '%' + a.BackSource + '%'\r\n" +
                "left join System_ParamValue c on c.ParamTypeID=60204004 and c.ParamValueID=a.MessageType \r\n";
            return FromAndJoinSql;

        }

        private string GetWhereSql()
        {
            string WhereSql = "where 1 = 1 ";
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
            // The output of GetStandardWhereSql is appended to the current WhereSql, which starts
            // as "where 1 = 1 ".
            this.WhereSql += GetStandardWhereSql(BindCondition, out htt);//构造过滤条件
            this.DefineWhereSql(this.WhereSql);//重构执行记录集的WhereSql语句
        }
    }
}
