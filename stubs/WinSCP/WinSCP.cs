// Stand-in for the WinSCP .NET library (not served by any registry here).
namespace WinSCP
{
    public class Session
    {
    }
}
