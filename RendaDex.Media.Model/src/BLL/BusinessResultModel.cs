namespace RendaDex.Media.Model.BLL
{
    /// <summary>
    /// The outcome of a command run for the business layer: whether it succeeded and its message.
    /// </summary>
    public class BusinessResultModel
    {
        public bool Result { get; set; }
        public string Message { get; set; }
    }
}
