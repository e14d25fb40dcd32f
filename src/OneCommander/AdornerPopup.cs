using System.Collections.Generic;
using System.Windows;

namespace OneCommander
{
    /// <summary>
    /// Dims the window while a popup is open. A click on the dimmed part raises PreviewMouseUp
    /// on this adorner, where the caller closes the popup.
    /// </summary>
    internal class AdornerPopup : OverlayAdorner
    {
        public AdornerPopup(FrameworkElement adornedElement, List<UIElement> elements, List<Rect> rects) : base(adornedElement, elements, rects)
        {
        }
    }
}
