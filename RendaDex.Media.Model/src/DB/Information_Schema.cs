/*
 * The upper-case properties TABLE_NAME, TABLE_COMMENT, COLUMN_NAME, COLUMN_COMMENT and INDEX_NAME
 * hold table, column and index names with their comments, all in one class.
 */
using RendaDex.Media.Model;

namespace RendaDex.Media.Model.DB
{
    public class Information_Schema
    {
        public string TABLE_NAME { get; set; }
        public string TABLE_COMMENT { get; set; }

        public string COLUMN_NAME { get; set; }
        public string COLUMN_COMMENT { get; set; }

        public string INDEX_NAME { get; set; }
    }
}
