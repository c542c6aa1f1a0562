/*
 * A Label that shows its text followed by an orange " *" span, marking a required field.
 */
using System;
using Xamarin.Forms;

namespace altavel.Controls
{
    public class MandatoryLabel : Label
    {
        public static BindableProperty MandatoryTextProperty = BindableProperty.Create("Text", typeof(string), typeof(MandatoryLabel), null, BindingMode.OneWay, propertyChanged: OnMandatoryTextChanged);
        /// <summary>
        /// This Text hides Label.Text, and setting it rebuilds FormattedText through the change
        /// handler.
        /// </summary>
        public string Text { get => (string)GetValue(MandatoryTextProperty); set => SetValue(MandatoryTextProperty, value); }
        static void OnMandatoryTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null value returns early and leaves the previous FormattedText in place.
            if (newValue == null || newValue == oldValue) { return; };
            var control = (MandatoryLabel)bindable;
            control.FormattedText = new FormattedString();
            control.FormattedText.Spans.Add(new Span() { Text = newValue.ToString() });
            // Reads "OrangeColor" from the application resources, so a missing key throws when the
            // text changes.
            control.FormattedText.Spans.Add(new Span() { Text = " *", ForegroundColor = (Color)Application.Current.Resources["OrangeColor"] });
        }
        public MandatoryLabel()
        {

        }
    }
}
