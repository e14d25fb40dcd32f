/*
 * Shows a translucent box listing the dropped files' names beside the cursor while something is
 * dragged over the element. The list is built once in the constructor, each DragOver stores the
 * cursor position and forces a redraw, and OnRender paints the box there.
 */
#pragma warning disable IDE0018
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace DragDropPreview
{
	internal class FileDropAdorner : Adorner
	{
		string vText;
		Point DragPos = new Point(0,0);

		public FileDropAdorner(UIElement element, StringCollection drops) : base(element)
		{
			vText = BuildText(drops);

			element.DragOver += Element_DragOver;
			// Not hit-testable, so the overlay does not block the drag it follows.
			IsHitTestVisible = false;
		}

		private void Element_DragOver(object sender, DragEventArgs e)
		{
			DragPos = e.GetPosition(AdornedElement) + new Vector(10, 0);
			InvalidateVisual();
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			// A zero coordinate means no position has arrived yet, so nothing is drawn before the
			// first DragOver.
			if(DragPos.X == 0 || DragPos.Y == 0) return;
			FormattedText text;

			text = new FormattedText(vText, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 13, Brushes.Black);
			text.MaxTextWidth = 500;
			text.MaxTextHeight = 400;

			Point boxOrigin = DragPos + new Vector(0, 20);
			// The box sits 20 below the stored point and pads the text by 20 in width and 10 in
			// height, so 100x40 text gives a 120x50 box.
			drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(200,255,255,255)), new Pen(Brushes.Black,0), new Rect(boxOrigin, boxOrigin + new Vector(text.Width + 20, text.Height + 10) ));

			drawingContext.DrawText(text, boxOrigin + new Vector(10,5));
			base.OnRender(drawingContext);
		}

		internal static bool PathExists(string path) { return Directory.Exists(path) || File.Exists(path); }
		string BuildText(StringCollection drops)
		{
			string drop = "";
			int entryCount = 0;
			foreach(string currentDrop in drops)
			{
				if(!PathExists(currentDrop)) continue;

				string fileName = Path.GetFileName(currentDrop);
				FileAttributes currentAttrib = File.GetAttributes(currentDrop);
				if((currentAttrib & FileAttributes.Directory) == FileAttributes.Directory) drop += "<" + fileName + ">" + Environment.NewLine;else drop += fileName + Environment.NewLine;
				entryCount++;
				// The check comes after the increment, so with 11 or more existing paths, 11 names
				// are listed and then "...".
				if(entryCount > 10)
				{
					drop += "...";
					break;
				}
			}
			return drop;
		}
	}
}
