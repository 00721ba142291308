using System;

namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// A category of programs or resources (Type "program", ...); Remark holds the id of the user
    /// who made it.
    /// </summary>
    [Serializable]
    public class CategoryModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Remark { get; set; }
    }
}
