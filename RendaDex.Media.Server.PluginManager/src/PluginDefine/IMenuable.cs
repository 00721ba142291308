/*
 * Optional plugin capability that supplies a WinForms ToolStripMenuItem.
 */
using System.Windows.Forms;

namespace RendaDex.Media.Server.PluginManager.PluginDefine
{
    public interface IMenuable
    {
        ToolStripMenuItem Menu { get; }
    }
}
