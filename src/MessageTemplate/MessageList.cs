/*
 * Pages CRM_MessageInfo rows through PaginationQuery, joined to template, batch, customer,
 * operator, sales, house and send records. The constructor stores the user ID, registers the
 * session buffer key and registers each SQL fragment. SetWhereSql builds its filters in three
 * steps. First, GetConditonSql decodes the bound condition string into and-clauses. Second,
 * SetWhereSql adds a house-path filter when a HouseID key is present. Third, it limits users who
 * fail a grant check to their own messages. QuoteNonNumbers prepares the values for numeric and in
 * comparisons.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Web;
using COSystemLib;
using COSystemLib.Base;

namespace MessageLib.MessageTemplate
{
    public class MessageList : COSystemLib.PaginationQuery
    {
        string UserID = string.Empty;

        public MessageList(string SessionID, string UserID)
        {
            this.UserID = UserID;
            this.DefineBusinessKey(SessionID + "_PRIMARYBUFFERKEY");
            this.DefineSelectKeySql(this.GetSelectKeySql());
            this.DefineSelectDataSql(this.GetSelectDataSql());
            this.DefineFromAndJoinSql(this.GetFromAndJoinSql());
            this.DefineWhereSql(this.GetWhereSql());
            this.DefineOrderSql(this.GetOrderSql());
        }

        private string GetSelectKeySql()
        {
            // distinct is needed because the joins to Wygl_Tenement_Sales and CRM_MessageSend can
            // return several rows for one message.
            string SelectKeySql = "select distinct a.ID\r\n";
            return SelectKeySql;
        }

        private string GetSelectDataSql()
        {
            // MessageCount is the length divided by 70, rounded up. For 140 characters both sides
            // give 2.00, so the count is 2. For 141 characters, 2.01 differs from 2.00, so the
            // count is 3.
            string SelectDataSql = "select distinct a.ID, b.TemplateName, b.TemplateCode, c.BatchName, a.Destination, a.MessageContent,Len(a.MessageContent) As MessageLength,\n Case When Convert(decimal(9,2),Len(a.MessageContent)/70.00)=Convert(decimal(9,2),Len(a.MessageContent)/70) Then Len(a.MessageContent)/70 \n Else (Len(a.MessageContent)/70)+1 \n End As MessageCount,f.ResponseValue, \n Convert(varchar(10), a.GenerateTime, 120) GenerateTime, Convert(varchar(10), a.SendTime, 120) SendTime, a.MessageStatus, d.CustomerName, g.UserName\r\n";
            return SelectDataSql;
        }
        private string GetFromAndJoinSql()
        {
            // CustomerID is compared as text with the customer's converted ID. The x and y joins
            // exist only to serve the HouseID filter in SetWhereSql.
            string FromAndJoinSql =
                "from CRM_MessageInfo a with(nolock)\r\n" +
                "left join CRM_Template b with(nolock) on b.ID = a.TemplateID\r\n" +
                "left join CRM_Batch c with(nolock) on c.ID = a.BatchID\r\n" +
                "left join Wygl_Tenement_CustomerInfo d with(nolock) on Convert(varchar,d.ID) = a.CustomerID\r\n" +
                "left join System_Users g with(nolock) on g.UserID = a.OperatorCode\r\n" +
                "left join Wygl_Tenement_Sales x with(nolock) on x.CustomerID = a.CustomerID\r\n" +
                "left join CRM_HouseInfo y with(nolock) on y.ID = x.HouseID\r\n" +
				"left join CRM_MessageSend f with(nolock) on f.MessageID = a.ID\r\n";
            return FromAndJoinSql;

        }

        private string GetWhereSql()
        {
            string WhereSql = "where 1 = 1 ";
            return WhereSql;
        }

        private string GetOrderSql()
        {
            string OrderSql = " order by a.ID desc";
            return OrderSql;
        }

        public override void SetWhereSql(string BindCondition)
        {
            Hashtable htt = new Hashtable();//构造条件语句的附加参数
            // GetConditonSql also returns the parsed pairs in htt. Keys it does not turn into SQL,
            // such as HouseID, can then be handled here.
            this.WhereSql += GetConditonSql(BindCondition, out htt);//构造过滤条件

            if (htt.ContainsKey("HouseID")) 
            {
                // Matches when the given ID appears between '|' marks in AncestorID followed by
                // the house's own ID and '|'. For example, AncestorID '|1|5|' and ID 12 give
                // '|1|5|12|', which matches HouseID 5 or 12 but not 2.
                this.WhereSql += " and y.AncestorID + convert(varchar(10),y.ID) + '|' like '%|" + htt["HouseID"].ToString().Replace("'", "''") + "|%'\r\n";
            }
            SystemUtil Util_C = new SystemUtil();
            // Session["UserID"] must be set, or ToString throws. A user for whom IsGranted returns
            // false for "8" sees only messages where that user is the operator.
            if (!Util_C.IsGranted(HttpContext.Current.Session["UserID"].ToString(), "8"))
            {
                this.WhereSql += " And A.OperatorCode ='" + HttpContext.Current.Session["UserID"].ToString().Replace("'", "''") + "' \n";
            }

            this.DefineWhereSql(this.WhereSql);//重构执行记录集的WhereSql语句
        }
        private string GetConditonSql(string BindCondition, out Hashtable KeyValuePair)
        {
            // KeyValuePair is always assigned, and it stays empty when BindCondition is empty.
            KeyValuePair = new Hashtable();
            string FilterCondition = string.Empty;
            if (BindCondition.Length > 0)
            {
                // Pairs are separated by '§', and key and value by '￡', as in
                // "a_sDestination_l￡139§HouseID￡5". A pair without '￡' throws
                // IndexOutOfRangeException. A repeated key keeps its last value.
                string[] PairAll = BindCondition.Split('§');
                for (int I = 0; I < PairAll.Length; I++)
                {
                    string[] Pair = PairAll[I].Split('￡');
                    KeyValuePair[Pair[0]] = Pair[1];
                }

                // Hashtable order is unspecified, so the and-clauses can come out in any order,
                // which does not change the result.
                foreach (System.Collections.DictionaryEntry Temp in KeyValuePair)
                {
                    string strTable = Temp.Key.ToString();
                    string strValue = Temp.Value.ToString();
                    string strQuoted = strValue.Replace("'", "''");

                    string[] TempStr = strTable.Split('_');
                    // Only keys of the form table_prefixField_op become conditions. For example,
                    // "a_sDestination_l" gives table a, field Destination (the middle part's first
                    // character is dropped) and op l. The regex admits only word characters in
                    // table and field. Other keys are skipped but stay in the Hashtable.
                    if (TempStr.Length == 3 && System.Text.RegularExpressions.Regex.IsMatch(TempStr[0] + TempStr[1], @"\A\w+\z"))//表名、字段名只取字母数字
                    {
                        string TableName = TempStr[0];
                        string FieldName = (TempStr[1].Length > 0) ? TempStr[1].Substring(1) : "";
                        string FormType = TempStr[2];
                        if (FormType.Equals("l"))//like
                        {
                            FilterCondition += " and " + TableName + "." + FieldName + " like '%" + strQuoted.Trim() + "%'";
                        }
                        else if (FormType.Equals("i"))//in
                        {
                            FilterCondition += " and " + TableName + "." + FieldName + " in (" + QuoteNonNumbers(strValue) + ")";
                        }
                        else if (FormType.Equals("e"))//=
                        {
                            // The dropped first character decides the quoting. "s" compares as a
                            // quoted string and "i" goes through QuoteNonNumbers. Any other prefix
                            // adds nothing for the e, more and less ops.
                            if (TempStr[1].StartsWith("s"))
                            {
                                FilterCondition += " and " + TableName + "." + FieldName + " = '" + strQuoted + "'";
                            }
                            else if (TempStr[1].StartsWith("i"))
                            {
                                FilterCondition += " and " + TableName + "." + FieldName + " = " + QuoteNonNumbers(strValue);
                            }
                        }
                        else if (FormType.Equals("more"))//>=
                        {
                            if (TempStr[1].StartsWith("s"))
                            {
                                FilterCondition += " and " + TableName + "." + FieldName + " >= '" + strQuoted + "'";
                            }
                            else if (TempStr[1].StartsWith("i"))
                            {
                                FilterCondition += " and " + TableName + "." + FieldName + " >= " + QuoteNonNumbers(strValue);
                            }
                        }
                        else if (FormType.Equals("less"))//<=
                        {
                            if (TempStr[1].StartsWith("s"))
                            {
                                FilterCondition += " and " + TableName + "." + FieldName + " <= '" + strQuoted + "'";
                            }
                            else if (TempStr[1].StartsWith("i"))
                            {
                                FilterCondition += " and " + TableName + "." + FieldName + " <= " + QuoteNonNumbers(strValue);
                            }
                        }
                        else if (FormType.Equals("d"))//DateTime==
                        {
                            // datediff in days compares calendar dates only. d requires the same
                            // day, dless keeps rows whose field falls on or before the value's
                            // day, and dmore keeps rows on or after it.
                            FilterCondition += " and datediff(DD," + TableName + "." + FieldName + ",'" + strQuoted + "')=0";
                        }
                        else if (FormType.Equals("dless"))//DateTime>=
                        {
                            FilterCondition += " and datediff(DD," + TableName + "." + FieldName + ",'" + strQuoted + "')>=0";
                        }
                        else if (FormType.Equals("dmore"))//DateTimen<=
                        {
                            FilterCondition += " and datediff(DD," + TableName + "." + FieldName + ",'" + strQuoted + "')<=0";
                        }
                    }
                }
            }
            return FilterCondition;

        }

        private static string QuoteNonNumbers(string Value)//以逗号分隔的各值：数值照写，其余作为字符串加引号
        {
            // For example, "1,2.5,x'y" returns "1,2.5,'x''y'". An empty item becomes ''. Under
            // Float style, items such as " 3" or "1e2" parse as numbers and stay unquoted.
            string[] Items = Value.Split(',');
            decimal Number;
            for (int I = 0; I < Items.Length; I++)
            {
                if (!decimal.TryParse(Items[I], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out Number))
                {
                    Items[I] = "'" + Items[I].Replace("'", "''") + "'";
                }
            }
            return string.Join(",", Items);
        }
    }
}
