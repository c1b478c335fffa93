/*
 * Wraps one Entry in a ContentView and mirrors three bindable properties onto it: Title becomes
 * the placeholder, IsPassword the masking and Text the entry's text. Text flows both ways: a new
 * Text is pushed into the entry, and the entry's TextChanged writes back to Text, which the
 * default two-way mode passes to a bound source.
 */
using Xamarin.Forms;

namespace Elnera.CustomControls
{
    /// <summary>
    /// An entry with a title shown as its placeholder; Text binds two-way.
    /// </summary>
    public class FloatingLabelInput : ContentView
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(FloatingLabelInput), null,
                propertyChanged: (b, o, n) => ((FloatingLabelInput)b).entry.Placeholder = (string)n);

        public static readonly BindableProperty IsPasswordProperty =
            BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(FloatingLabelInput), false,
                propertyChanged: (b, o, n) => ((FloatingLabelInput)b).entry.IsPassword = (bool)n);

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(FloatingLabelInput), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((FloatingLabelInput)b).entry.Text = (string)n);

        /// <summary>
        /// Built as a field initializer, so it exists before any property-changed callback can
        /// reach it.
        /// </summary>
        readonly Entry entry = new Entry();

        public FloatingLabelInput()
        {
            // This does not loop: Text set to the value it already holds raises no
            // propertyChanged, and an unchanged Entry.Text raises no TextChanged.
            entry.TextChanged += (s, e) => Text = e.NewTextValue;
            Content = entry;
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool IsPassword
        {
            get { return (bool)GetValue(IsPasswordProperty); }
            set { SetValue(IsPasswordProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}
