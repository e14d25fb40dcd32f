/*
 * Draws a 2-pixel border in the system highlight colour around each listed element, placed by
 * OverlayAdorner.BoundsIn relative to the adorned element, while the adorner's own opacity pulses
 * between 1 and 0.2.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace OneCommander
{
    /// <summary>
    /// Flashes a border around each given element until the adorner is removed. It takes no
    /// mouse input.
    /// </summary>
    internal class AdornerFlashBorder : Adorner
    {
        /// <summary>
        /// List is a reference type, so this is the caller's own list, and OnRender reads it again
        /// at each render.
        /// </summary>
        private readonly List<UIElement> flashedElements;

        public AdornerFlashBorder(FrameworkElement adornedElement, List<UIElement> elements) : base(adornedElement)
        {
            flashedElements = elements;
            IsHitTestVisible = false;
            // Each direction takes 400 ms, and AutoReverse makes one full pulse from 1 to 0.2 and
            // back take 800 ms.
            DoubleAnimation flash = new DoubleAnimation(1, 0.2, TimeSpan.FromMilliseconds(400));
            flash.AutoReverse = true;
            flash.RepeatBehavior = RepeatBehavior.Forever;
            BeginAnimation(OpacityProperty, flash);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Pen pen = new Pen(SystemColors.HighlightBrush, 2);
            foreach (UIElement element in flashedElements)
            {
                // An adorner draws in the adorned element's coordinates, so the bounds are taken
                // in that space.
                Rect bounds = OverlayAdorner.BoundsIn(AdornedElement, element);
                if (!bounds.IsEmpty)
                {
                    drawingContext.DrawRectangle(null, pen, bounds);
                }
            }
        }
    }
}
