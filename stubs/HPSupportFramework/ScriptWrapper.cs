// Stand-in for HP.ScriptWrapper, the maker's script host wrapper: Battery Check imports its namespace and
// calls nothing in it.
namespace HP.ScriptWrapper
{
    public static class ScriptWrapper
    {
    }
}
