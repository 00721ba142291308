/*
 * Wraps a list of Dept entries, each a department code with its name.
 */
using System.Collections.Generic;
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class InterfaceDepts
    {
        private List<Dept> deptList;
        public List<Dept> DeptList
        {
            get { return deptList; }
            set { deptList = value; }
        }
    }
}
