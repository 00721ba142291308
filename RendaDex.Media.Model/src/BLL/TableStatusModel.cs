/*
 * Carries one table's name, a status text and whether an operation on it succeeded.
 */
namespace RendaDex.Media.Model.BLL
{
    public class TableStatusModel
    {
        public string TableName { get; set; }
        public string Status { get; set; }
        public bool OperationResult { get; set; }
    }
}
