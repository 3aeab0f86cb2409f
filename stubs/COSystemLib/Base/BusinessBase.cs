// Stand-in for the maker's COSystemLib framework: the base of MessageLib's business classes.
namespace COSystemLib.Base
{
    public class BusinessBase
    {
        protected readonly string TableName;

        public BusinessBase(string TableName)
        {
            this.TableName = TableName;
        }
    }
}
