namespace RendaDex.Media.Model.API
{
    /// <summary>
    /// A program as the program API lists it (times as text).
    /// </summary>
    public class ProgramAPIModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string CreateTime { get; set; }
        public string ModifyTime { get; set; }
        public string CreateUserId { get; set; }
        public string ModifyUserId { get; set; }
        public string State { get; set; }
        public string CategoryId { get; set; }
        public string CategoryName { get; set; }
    }

    /// <summary>
    /// A program category as the program API lists it.
    /// </summary>
    public class CategoryAPIModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
