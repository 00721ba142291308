/*
 * Holds one resource recipe with its creator, modifier, times, time-part link, name, remark and
 * type; State is normalized to the ResourceRecipeState values.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public class ResourceRecipeModel
    {
        private string _state;

        public DateTime CreateTime { get; set; }

        public string CreateUserId { get; set; }

        public string TimePartId { get; set; }

        public string Id { get; set; }

        public DateTime ModifyTime { get; set; }

        public string ModifyUserId { get; set; }

        public string Name { get; set; }

        public string Remark { get; set; }

        public string Type { get; set; }

        public string State
        {
            get
            {
                // An unset state reads as Empty and is written back to the field.
                if (String.IsNullOrEmpty(_state))
                {
                    _state = ResourceRecipeState.Empty;
                }
                return _state;
            }
            set
            {
                // Only Unchecked, Changed, Checked and Empty are kept; null or any other string
                // becomes Empty, so an invalid write clears the status rather than failing.
                if (String.IsNullOrEmpty(value) || value != ResourceRecipeState.Unchecked && value != ResourceRecipeState.Changed && value != ResourceRecipeState.Checked && value != ResourceRecipeState.Empty)
                {
                    _state = ResourceRecipeState.Empty;
                }
                else
                {
                    _state = value;
                }
            }
        }

    }
}
