using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Windows.Editors
{
    [DesignTimeVisible(false)]
    public class VirtualizingStackPanelEx : VirtualizingStackPanel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            // Without a scroll owner both viewport readings are zero, so no re-measure is
            // requested.
            double oldViewport = this.ScrollOwner == null ? 0 : this.Orientation == Orientation.Vertical ? this.ViewportHeight : this.ViewportWidth;

            Size result = base.MeasureOverride(availableSize);
            double newViewport = this.ScrollOwner == null ? 0 : this.Orientation == Orientation.Vertical ? this.ViewportHeight : this.ViewportWidth;

            if (!CoreUtilities.AreClose(oldViewport, newViewport))
            {
                // The scroll owner, not the immediate visual parent (the items presenter of a list),
                // is invalidated, and only when it is not already awaiting measure, so a viewport
                // change reaches it once per measure pass.
                UIElement scrollOwner = this.ScrollOwner;

                if (scrollOwner != null &&
                    scrollOwner.IsMeasureValid)
                {
                    scrollOwner.InvalidateMeasure();
                }
            }

            return result;
        }
    }
}
