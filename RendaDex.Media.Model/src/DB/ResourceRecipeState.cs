/*
 * Defines the string values stored for a resource recipe's state and for each of its items'
 * states. The recipe set adds empty and changed, and the item set adds rejected.
 */
namespace RendaDex.Media.Model.DB
{
    public static class ResourceRecipeState
    {
        public const string Empty = "empty";
        public const string Unchecked = "unchecked";
        public const string Checked = "checked";
        public const string Changed = "changed";
    }

    public static class ResourceRecipeItemState
    {
        public const string Unchecked = "unchecked";
        public const string Checked = "checked";
        public const string Rejected = "rejected";
    }
}
