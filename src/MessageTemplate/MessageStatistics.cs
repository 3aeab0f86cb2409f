/*
 * Reports on CRM_MessageSend rows with ReadStatus = 1. One report counts messages per precinct and
 * business type and adds a grand-total row. The other lists messages one by one. Callers pass
 * Conditions as raw SQL starting with "and", which is appended after the ReadStatus filter.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Data.SqlTypes;

using COSystemLib.Base;
using COSystemLib;


namespace MessageLib.MessageTemplate
{
    public class MessageStatistics
    {
        public MessageStatistics()
        { 
        
        }

        public DataTable MessageSendStatistics(string Conditions)
        {
            // {0} appears twice, so Conditions filters both the grouped counts and the total. A
            // null BusinessType counts as business 0 ('群发短信'), and a null PrecinctID counts as 0.
            // The total row uses -1 for both and is labelled '总计'. IsNull(C.ID,9999999999) sorts
            // precincts with no house row after the others, and Business Desc then puts the -1
            // total last.
            string Sql = string.Format(@"
Select 
Case When B.Business=-1 Then '' When B.Business=0 Then '群发短信' Else P.ParamValueName End as BusinessName,
C.HouseName,
Case When B.PrecinctID=-1 Then '总计' Else Isnull(C.HouseName,'其他') End As ResName,

B.* From (
Select  IsNull(A.PrecinctID,0) As PrecinctID,IsNull(A.BusinessType,0) As Business,Count(*)  As TotalCount
FROM CRM_MessageSend A
Where A.ReadStatus = 1 {0}
Group by  A.PrecinctID,IsNull(A.BusinessType,0)
Union 
Select -1 As PrecinctID,-1 As Business,Count(*)  As TotalCount
FROM CRM_MessageSend A
Where A.ReadStatus = 1 {0}
) B
Left join CRM_HouseInfo C on B.PrecinctID=C.ID
Left Join System_ParamValue P On P.ParamTypeID='60204006' And P.ParamValue=B.Business
Order By IsNull(C.ID,9999999999),B.Business Desc
", Conditions);
            DataTable  Dt=new DataTable ();
            DataSource.Query(Sql, null, Dt);
            return Dt;
        }

        public DataTable MessageSendStatisticsDetail(string Conditions)
        {
            // TotalCount here is the number of 70-character segments, rounded up. 141 characters
            // give 141%70=1>0, so 1+2=3; an empty message gives 0.
            string Sql =@"Select 
Case When A.BusinessType IS NULL Then '群发短信' Else P.ParamValueName End as BusinessName,
A.*,
Case When A.ReadStatus=1 Then '发送成功' Else '发送异常' End As ReadStatusName,
B.UserName as OperateUserName,
Len(A.MessageContent) As MessageContentLength,
Case When Len(A.MessageContent)%70>0 Then 1+Len(A.MessageContent)/70 Else Len(A.MessageContent)/70 End TotalCount,
C.ResName as PrecinctName 
from CRM_MessageSend A
Left Join System_ParamValue P On P.ParamTypeID='60204006' And P.ParamValue=A.BusinessType
                    LEFT JOIN System_Users B ON A.CreateUserID=B.UserID
                    LEFT JOIN CRM_HouseInfo C ON A.PrecinctID=C.ID Where A.ReadStatus = 1 " + Conditions;
            DataTable Dt = new DataTable();
            DataSource.Query(Sql, null, Dt);
            return Dt;
        }
        private string GetSendStatisticsWhere(string SendTimeBegin, string SendTimeEnd, string PrecinctID)
        {
            // PrecinctID goes verbatim inside in (...), so it must already be a comma-separated
            // list such as 3,7. The time bounds are quoted strings that the server converts.
            string Where = " Where A.ReadStatus = 1 ";
            if(!string.IsNullOrEmpty(SendTimeBegin))
            {
                Where += " and A.SendTime>='" + SendTimeBegin.Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(SendTimeEnd))
            {
                Where += " and A.SendTime<='" + SendTimeEnd.Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(PrecinctID))
            {
                Where += " and A.PrecinctID in (" + PrecinctID + ")";
            }
            return Where;
        }
    }
}
