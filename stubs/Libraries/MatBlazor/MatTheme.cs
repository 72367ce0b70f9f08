// Stand-in for MatBlazor (not served here): the MatTheme type, which src/ imports with a using static without using a member.
namespace MatBlazor
{
    public class MatTheme
    {
    }
}
