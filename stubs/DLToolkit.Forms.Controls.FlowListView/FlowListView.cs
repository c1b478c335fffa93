// Replacement for DLToolkit.Forms.Controls.FlowListView (not served here): a ListView that shows
// FlowItemsSource, one FlowColumnTemplate view a row.
using System.Collections;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        public static readonly BindableProperty FlowItemsSourceProperty =
            BindableProperty.Create(nameof(FlowItemsSource), typeof(IList), typeof(FlowListView), null,
                propertyChanged: (b, o, n) => ((FlowListView)b).ItemsSource = (IList)n);

        DataTemplate flowColumnTemplate;

        public IList FlowItemsSource
        {
            get { return (IList)GetValue(FlowItemsSourceProperty); }
            set { SetValue(FlowItemsSourceProperty, value); }
        }

        public DataTemplate FlowColumnTemplate
        {
            get { return flowColumnTemplate; }
            set
            {
                flowColumnTemplate = value;
                ItemTemplate = new DataTemplate(() => new ViewCell { View = (View)value.CreateContent() });
            }
        }

        /// <summary>
        /// Stored but unused: this stub shows one item per row, where the real FlowListView fits
        /// several columns.
        /// </summary>
        public double FlowColumnMinWidth { get; set; }
    }
}
