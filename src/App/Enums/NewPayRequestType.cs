/*
 * Two request kinds by declared order: Return is 0, Cancel is 1.
 */
namespace Plugin.App.Enums
{
    public enum NewPayRequestType
    {
        Return,
        Cancel
    }
}
