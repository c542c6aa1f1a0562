/*
 * Makes a Label tappable: the constructor adds one TapGestureRecognizer, and each tap runs the
 * bindable Command with the bindable CommandParameter, so XAML can bind both to a view model.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace altavel.Views.Framework
{
    /// <summary>
    /// Label that runs Command (with CommandParameter) when tapped.
    /// </summary>
    public class CustomClickLabel : Label
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CustomClickLabel), null);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(CustomClickLabel), null);

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public CustomClickLabel()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                // Command is read once per tap into a local, and the same instance is checked and
                // run; with no command, or with CanExecute false, the tap does nothing and the
                // label looks the same.
                var command = Command;
                if (command != null && command.CanExecute(CommandParameter))
                    command.Execute(CommandParameter);
            };
            GestureRecognizers.Add(tap);
        }
    }
}
