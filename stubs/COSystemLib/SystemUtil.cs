// Stand-in for the maker's COSystemLib framework: the user rights that MessageLib asks for,
// read from System_UserRight.
using System.Data;

namespace COSystemLib
{
    public class SystemUtil
    {
        public bool IsGranted(string UserID, string RightID)
        {
            ParameterList Param = new ParameterList();
            Param.addParameter("@UserID", SqlDbType.VarChar, 50, UserID);
            Param.addParameter("@RightID", SqlDbType.VarChar, 50, RightID);
            DataTable Dt = new DataTable();
            ReturnCode Rtn = DataSource.Query("select 1 from System_UserRight where UserID = @UserID and RightID = @RightID", Param, Dt);
            if (Rtn.Code <= 0)
                throw new System.Exception(Rtn.Summary);
            return Dt.Rows.Count > 0;
        }
    }
}
