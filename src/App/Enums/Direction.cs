/*
 * Two values in declared order, so Y is 0 and X is 1.
 */
namespace Plugin.App.Enums
{
    public enum Direction
    {
        Y,
        X
    }
}
