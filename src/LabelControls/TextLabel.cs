/*
 * Shows a string as a CCLabel child that is shrunk to fit the node's content rectangle. SetData
 * chooses font name, base size and whether the system-font scaled path is used; SetTextColor sets
 * color. Each of these, and the first non-empty text, rebuilds the label.
 */
using CocosSharp;
using ExtensionMethods;
using System;

namespace LabelControls
{
	internal class TextLabel : Scene.SceneNode
	{
		private bool isSelected;

		private CCTextAlignment alignment;

		private string text;

		private CCLabel label;

		private string fontName;

		private float baseFontSize;

		private float fontSize;

		private CCColor4B textColor;

		private CCColor3B labelColor;

		private bool isCustomFont;

		private NamedValues.NamedFloat data;

		public bool IsSelected()
		{
			return isSelected;
		}

		public void SetSelected(bool a)
		{
			isSelected = a;
		}

		public NamedValues.NamedFloat Data()
		{
			return data;
		}

		/// <summary>
		/// Starts as a custom font named by the value, then matches the name against resource
		/// strings: one gives a fixed font with base size 70, one only turns off custom rendering,
		/// three swap in another font name.
		/// </summary>
		public void SetData(NamedValues.NamedFloat a)
		{
			data = a;
			isCustomFont = true;
			baseFontSize = data.Value;
			fontName = data.Name;
			if (data.Name.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(7858)))
			{
				isCustomFont = false;
				fontName = Resources.ResourceDecoder.ReadResourceString(7876);
				baseFontSize = 70f;
			}
			else if (data.Name.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(7914)))
			{
				isCustomFont = false;
			}
			else if (data.Name.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(7930)))
			{
				fontName = Resources.ResourceDecoder.ReadResourceString(7976);
			}
			else if (data.Name.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(8014)))
			{
				fontName = Resources.ResourceDecoder.ReadResourceString(8064);
			}
			else if (data.Name.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(8102)))
			{
				fontName = Resources.ResourceDecoder.ReadResourceString(8140);
			}
			// fontSize takes the raw value even when baseFontSize was replaced, so a non-custom
			// label scales by fontSize / baseFontSize.
			fontSize = data.Value;
			RebuildLabel();
		}

		public CCColor4B TextColor()
		{
			return textColor;
		}

		public void SetTextColor(CCColor4B a)
		{
			textColor = a;
			labelColor = new CCColor3B(textColor.R, textColor.G, textColor.B);
			RebuildLabel();
		}

		public CCTextAlignment Alignment()
		{
			return alignment;
		}

		public void SetAlignment(CCTextAlignment a)
		{
			// Takes effect only on a later rebuild, and only in the custom-font path.
			alignment = a;
		}

		public TextLabel()
		{
			fontSize = 16f;
			fontName = Resources.ResourceDecoder.ReadResourceString(7914);
			// Text must already be empty here so the rebuild triggered by SetTextColor returns
			// before creating a label.
			text = "";
			SetTextColor(CCColor4B.Black);
		}

		public TextLabel(BriroVia.CGRect a)
			: this()
		{
			SetDisplayRect(a);
		}

		public void SetText(string a)
		{
			// Changed text on an existing label is assigned directly without rerunning the fit
			// loop.
			if (a.Equals(text))
			{
				return;
			}
			text = a;
			if (label == null)
			{
				RebuildLabel();
			}
			else
			{
				label.Text = a;
			}
		}

		public string Text()
		{
			return text;
		}

		private void RebuildLabel()
		{
			if (text == "")
			{
				return;
			}
			RemoveChild(label, cleanup: true);
			float num = 1f;
			if (baseFontSize > 0f)
			{
				num = fontSize / baseFontSize;
			}
			float num2 = fontSize;
			float num3 = 2f;
			// Custom fonts render at double size in a doubled box and scale by one half. While the
			// label is taller than twice the content height, the font drops one point and the
			// label is rebuilt, stopping after trying size 5 or below. Example: height 100, font
			// 20 builds at 40 in a 200-high box; if it measures 250, retry at 38.
			while (true)
			{
				if (isCustomFont)
				{
					num = 1f / num3;
					label = new CCLabel(text, fontName, new CCSize(GetContentRect().size.Width * num3, GetContentRect().size.Height * num3), CCLabelFormat.SystemFont);
					label.SystemFontSize = fontSize * num3;
					label.HorizontalAlignment = Alignment();
				}
				else
				{
					label = new CCLabel(text, fontName, fontSize);
				}
				if (!(label.ContentSize.Height > GetContentRect().size.Height * num3))
				{
					break;
				}
				float num4 = fontSize;
				fontSize = num4 - 1f;
				if (!(num4 > 5f))
				{
					break;
				}
			}
			// The reduced size only serves fitting; restoring it lets later rebuilds start from
			// the requested size.
			fontSize = num2;
			label.Color = labelColor;
			label.Scale = num;
			label.ScaleY = -label.ScaleY;
			AttachChild(label);
		}
	}
}
