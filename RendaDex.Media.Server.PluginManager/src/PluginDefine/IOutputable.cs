/*
 * Optional plugin capability supplying a WinForms control plus the caption text for its button.
 */
using System;
using System.Windows.Forms;

namespace RendaDex.Media.Server.PluginManager.PluginDefine
{
    public interface IOutputable
    {
        /// <summary>
        /// 分项按钮
        /// </summary>
        string Caption { get; }

        /// <summary>
        /// 控件
        /// </summary>
        Control Console { get; }
    }
}
