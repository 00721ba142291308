/*
 * Plain settings holder: FewWordsScreen, a fixed-window-count flag, a lattice type and a text
 * colour value, with no range checks.
 */
using System.Collections.Generic;

namespace RendaDex.Media.Model.Queue
{
    public class ScreenTypeConfigModel
    {
        public int FewWordsScreen { get; set; }

        /// <summary>
        /// 是否固定窗口数量
        /// </summary>
        public bool isFixedWindowNumber { get; set; }
        /// <summary>
        /// 点阵类型
        /// </summary>
        public int lattice { get; set; }
        /// <summary>
        /// 文字颜色值
        /// </summary>
        public int fontcolor { get; set; }
    }
}
