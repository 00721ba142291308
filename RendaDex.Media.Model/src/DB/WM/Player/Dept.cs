/*
 * Pairs a department code with its display name; both start as null and are stored exactly as
 * assigned.
 */
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class Dept
    {
        private string deptCode;
        public string DeptCode
        {
            get { return deptCode; }
            set { deptCode = value; }
        }

        private string deptName;
        public string DeptName
        {
            get { return deptName; }
            set { deptName = value; }
        }
    }
}
