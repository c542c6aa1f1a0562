/*
 * Keeps an Entry's text no longer than MaxLength. Attaching subscribes to TextChanged and
 * detaching unsubscribes. Any edit that makes the text too long is undone by restoring the text
 * from before the edit.
 */
using Xamarin.Forms;

namespace altavel.Behaviors
{
    class EntryLengthValidatorBehavior : Behavior<Entry>
    {
        public int MaxLength { get; set; }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= OnEntryTextChanged;
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            // Null text passes. MaxLength defaults to 0, so until it is set, every non-empty edit
            // is reverted.
            if (entry.Text != null && entry.Text.Length > MaxLength)
            {
                // The handler is unhooked while the old text is restored, so the reset does not
                // run this check again.
                entry.TextChanged -= OnEntryTextChanged;
                entry.Text = e.OldTextValue;
                entry.TextChanged += OnEntryTextChanged;
            }
        }
    }
}
