/*
 * Describes one module by code, display name, icon and a free string value; every member stores
 * and returns its field as given.
 */
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class Module
    {
        private string moduleCode;
        public string ModuleCode
        {
            get { return moduleCode; }
            set { moduleCode = value; }
        }

        private string moduleName;
        public string ModuleName
        {
            get { return moduleName; }
            set { moduleName = value; }
        }

        private string moduleIcon;
        public string ModuleIcon
        {
            get { return moduleIcon; }
            set { moduleIcon = value; }
        }

        /// <summary>
        /// A plain string; this class applies no parsing or format to it.
        /// </summary>
        private string moduleValue;
        public string ModuleValue
        {
            get { return moduleValue; }
            set { moduleValue = value; }
        }
    }
}
