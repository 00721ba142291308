/*
 * Stores how a piece of text looks: content, font, decoration flags, WPF colours and alignment,
 * with nothing checking that the values agree.
 */
using System.Windows.Media;

namespace RendaDex.Media.Model.Other
{
	public class TextModel
	{
		public string Content { get; set; }
		public bool IsBold { get; set; }
		public bool IsItalic { get; set; }
		public bool IsUnderLine { get; set; }
		public bool IsStrickout { get; set; }
		public Color Foreground { get; set; }
		public Color Background { get; set; }
		public string FontName { get; set; }
		public double FontSize { get; set; }
		public enum AlignType
		{
			/// <summary>
			/// Numbered top=0 through right=4; one enum serves both vertical and horizontal
			/// alignment.
			/// </summary>
			top = 0, center, bottom, left, right
		}

		public AlignType Align { get; set; }
		public AlignType HorizontalAlignment { get; set; }
		public AlignType VerticalAlignment { get; set; }
		public string HAlign { get; set; }
		public string VAlign { get; set; }
		public bool IsStretch { get; set; }
		public bool IsTransparent { get; set; }
		public int CutLen { get; set; }

	}
}
