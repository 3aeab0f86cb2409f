// Stand-in for the maker's COSystemLib framework: the base of MessageLib's paged lists. It holds the
// SQL pieces that a list defines, reads the pages' condition language and returns one page of rows.
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace COSystemLib
{
    public class PaginationQuery
    {
        protected string BusinessKey, SelectKeySql, SelectDataSql, FromAndJoinSql, WhereSql, OrderSql;

        protected void DefineBusinessKey(string Key) { BusinessKey = Key; }
        protected void DefineSelectKeySql(string Sql) { SelectKeySql = Sql; }
        protected void DefineSelectDataSql(string Sql) { SelectDataSql = Sql; }
        protected void DefineFromAndJoinSql(string Sql) { FromAndJoinSql = Sql; }
        protected void DefineWhereSql(string Sql) { WhereSql = Sql; }
        protected void DefineOrderSql(string Sql) { OrderSql = Sql; }

        public virtual void SetWhereSql(string BindCondition)
        {
            Hashtable KeyValuePair;
            DefineWhereSql(WhereSql + GetStandardWhereSql(BindCondition, out KeyValuePair));
        }

        /// <summary>
        /// Reads "Table_sField_type￡value" pairs joined by '§' (s: text, i: number; types l, i, e, more, less,
        /// d, dless, dmore) into " and ..." conditions; the pairs are kept in KeyValuePair.
        /// </summary>
        protected string GetStandardWhereSql(string BindCondition, out Hashtable KeyValuePair)
        {
            KeyValuePair = new Hashtable();
            string Where = string.Empty;
            if (string.IsNullOrEmpty(BindCondition))
                return Where;
            foreach (string Pair in BindCondition.Split('§'))
                KeyValuePair[Pair.Split('￡')[0]] = Pair.Split('￡')[1];
            foreach (DictionaryEntry Entry in KeyValuePair)
            {
                string[] Key = Entry.Key.ToString().Split('_');
                if (Key.Length != 3 || Key[1].Length == 0 || !Regex.IsMatch(Key[0] + Key[1], @"\A\w+\z"))
                    continue;
                string Column = Key[0] + "." + Key[1].Substring(1), Value = Entry.Value.ToString();
                string Quoted = "'" + Value.Replace("'", "''") + "'";
                string Typed = Key[1][0] == 's' ? Quoted : Key[1][0] == 'i' ? QuoteNonNumbers(Value) : null;
                string DateDiff = "datediff(DD," + Column + "," + Quoted + ")";
                string Condition = null;
                switch (Key[2])
                {
                    case "l": Condition = Column + " like '%" + Value.Replace("'", "''").Trim() + "%'"; break;
                    case "i": Condition = Column + " in (" + QuoteNonNumbers(Value) + ")"; break;
                    case "e": Condition = Typed == null ? null : Column + " = " + Typed; break;
                    case "more": Condition = Typed == null ? null : Column + " >= " + Typed; break;
                    case "less": Condition = Typed == null ? null : Column + " <= " + Typed; break;
                    case "d": Condition = DateDiff + "=0"; break;
                    case "dless": Condition = DateDiff + ">=0"; break;
                    case "dmore": Condition = DateDiff + "<=0"; break;
                }
                if (Condition != null)
                    Where += " and " + Condition;
            }
            return Where;
        }

        /// <summary>The values of a ','-separated list: numbers as they are, the others as quoted text.</summary>
        private static string QuoteNonNumbers(string Value)
        {
            decimal Number;
            return string.Join(",", Value.Split(',').Select(Item =>
                decimal.TryParse(Item, NumberStyles.Float, CultureInfo.InvariantCulture, out Number) ? Item : "'" + Item.Replace("'", "''") + "'"));
        }

        /// <summary>One page of the list's rows (PageIndex from 1), and in RowCount the count of all rows.</summary>
        public DataTable GetPage(int PageIndex, int PageSize, out int RowCount)
        {
            DataTable All = new DataTable();
            ReturnCode Rtn = DataSource.Query(SelectDataSql + " " + FromAndJoinSql + " " + WhereSql + " " + OrderSql, null, All);
            if (Rtn.Code <= 0)
                throw new Exception(Rtn.Summary);
            RowCount = All.Rows.Count;
            DataTable Page = All.Clone();
            foreach (DataRow Row in All.Rows.Cast<DataRow>().Skip((PageIndex - 1) * PageSize).Take(PageSize))
                Page.ImportRow(Row);
            return Page;
        }
    }
}
