/*
 * Holds one item of a resource recipe: resource name, path, type, size, length, volume, priority,
 * recipe id and review details; its State property normalizes input to the three
 * ResourceRecipeItemState values.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public class ResourceRecipeItemModel
    {
        private string _state;

        public DateTime CheckTime { get; set; }

        public string CheckUserId { get; set; }

        public string Id { get; set; }

        public int Length { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public int Priority { get; set; }

        public string RecipeId { get; set; }
        public string State
        {
            get
            {
                // A never-set state is written back as Unchecked on first read, so the getter has
                // a side effect on the field.
                if (String.IsNullOrEmpty(_state))
                {
                    _state = ResourceRecipeItemState.Unchecked;
                }
                return _state;
            }

            set
            {
                // Any value other than Unchecked, Checked or Rejected, including null or a
                // misspelled string, is stored as Unchecked instead of raising an error, so a bad
                // write resets the review status without notice.
                if (String.IsNullOrEmpty(value) || value != ResourceRecipeItemState.Unchecked && value != ResourceRecipeItemState.Checked && value != ResourceRecipeItemState.Rejected)
                {
                    _state = ResourceRecipeItemState.Unchecked;
                }
                else
                {
                    _state = value;
                }
            }
        }

        public string Type { get; set; }

        public int Volume { get; set; }

        public string UserName { get; set; }

        public string ResourceDate { get; set; }

        public Int64 Size { get; set; }


    }
}
