using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace OneCommander
{
    /// <summary>
    /// Dims the adorned element except over the given elements and rectangles (the rectangles in
    /// the adorned element's coordinates). The dimmed part takes the mouse and drops, so only the
    /// clear parts can be clicked or dropped on.
    /// </summary>
    internal class OverlayAdorner : Adorner
    {
        private static readonly Brush DimBrush = CreateDimBrush();
        private readonly List<UIElement> clearElements;
        private readonly List<Rect> clearRects;

        public OverlayAdorner(FrameworkElement adornedElement, List<UIElement> elements, List<Rect> rects) : base(adornedElement)
        {
            clearElements = elements ?? new List<UIElement>();
            clearRects = rects ?? new List<Rect>();
        }

        private static Brush CreateDimBrush()
        {
            Brush brush = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0));
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Where the element lies in the adorned element; Rect.Empty for an element outside it.
        /// </summary>
        internal static Rect BoundsIn(UIElement adornedElement, UIElement element)
        {
            if (!adornedElement.IsAncestorOf(element))
            {
                return Rect.Empty;
            }
            return element.TransformToAncestor(adornedElement).TransformBounds(new Rect(element.RenderSize));
        }

        /// <summary>
        /// A caller invalidates the measure after the layout moved the elements: they are found
        /// anew at the next render.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            InvalidateVisual();
            return base.MeasureOverride(constraint);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Geometry dimmed = new RectangleGeometry(new Rect(AdornedElement.RenderSize));
            List<Rect> clear = new List<Rect>(clearRects);
            foreach (UIElement element in clearElements)
            {
                clear.Add(BoundsIn(AdornedElement, element));
            }
            foreach (Rect rect in clear)
            {
                if (!rect.IsEmpty)
                {
                    dimmed = Geometry.Combine(dimmed, new RectangleGeometry(rect), GeometryCombineMode.Exclude, null);
                }
            }
            drawingContext.DrawGeometry(DimBrush, null, dimmed);
        }
    }
}
