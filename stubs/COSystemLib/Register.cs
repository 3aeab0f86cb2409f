// Stand-in for the maker's COSystemLib framework: the licence registration. This machine holds none,
// so CompanyID stays null and MessagePay.Pay refuses every pay code. Nothing may give it a value.
namespace COSystemLib
{
    public class Register
    {
        public string CompanyID { get; private set; }
    }
}
