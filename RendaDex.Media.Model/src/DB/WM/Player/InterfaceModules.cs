/*
 * Wraps a list of Module entries, each a code, name, icon and value.
 */
using System.Collections.Generic;
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class InterfaceModules
    {
        private List<Module> moduleList;
        public List<Module> ModuleList
        {
            get { return moduleList; }
            set { moduleList = value; }
        }
    }
}
