using System;

namespace RendaDex.Media.Model.Web
{
    /// <summary>
    /// One item of a combo box: the text shown and the value sent.
    /// </summary>
    [Serializable]
    public class TextValueComboItemModel
    {
        public string Text { get; set; }
        public string Value { get; set; }
    }
}
