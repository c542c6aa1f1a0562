/*
 * A tab button for a tabbed menu: it holds bindable properties for a command and its parameter, a
 * title, an active and an inactive icon, and an active flag, and a tap runs the command with that
 * parameter. Each change of IsActive, whether through its setter or a binding, calls SetIcon,
 * which picks the icon and sets the underline and background colours. Those three results live in
 * plain fields whose setters raise PropertyChanged, so the XAML can bind to them.
 */
using altavel.Services;
using System;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Controls.TabbedMenu
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TabbedMenuItem : ContentView, INotifyPropertyChanged
	{
		public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(
			propertyName: "TapCommand",
			returnType: typeof(ICommand),
			declaringType: typeof(TabbedMenuItem),
			defaultValue: default(ICommand));

		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter),
			typeof(ContentView),
			typeof(TabbedMenuItem),
			null);


		public static readonly BindableProperty ActiveIconSourceProperty = BindableProperty.Create(nameof(ActiveIconSource),
			typeof(ImageSource),
			typeof(TabbedItemControll),
			null,
			BindingMode.Default);

		public static readonly BindableProperty InActiveIconSourceProperty = BindableProperty.Create(nameof(InActiveIconSource),
			typeof(ImageSource),
			typeof(TabbedItemControll),
			null,
			BindingMode.Default);

		public static BindableProperty TitleProperty = BindableProperty.Create(propertyName: "Title",
			returnType: typeof(string),
			declaringType: typeof(TabbedItemControll),
			defaultValue: default(string),
			defaultBindingMode: BindingMode.Default);

		/// <summary>
		/// The callback runs only when the stored value really changes, so binding false onto the
		/// default false never calls SetIcon; the icon stays null and the colours stay at their
		/// defaults until the setter runs or the value flips.
		/// </summary>
		public static readonly BindableProperty IsActiveProperty = BindableProperty.Create(nameof(IsActive),
		typeof(bool),
		typeof(TabbedItemControll),
		defaultValue: false,
		defaultBindingMode: BindingMode.Default,
		propertyChanged: (bindable, oldValue, newValue) => (bindable as TabbedMenuItem)?.SetIcon());

		/// <summary>
		/// Backing fields written by SetIcon; they are not bindable properties, so nothing outside
		/// this class's setters updates them.
		/// </summary>
		ImageSource _iconSource;
		Color _lineColor;
		Color _tabBackroundColor;

		public TabbedMenuItem()
		{
			InitializeComponent();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Notifies only handlers attached to the event declared in this class.
		/// </summary>
		protected void RaisePropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		public ICommand TapCommand
		{
			get { return (ICommand)GetValue(TapCommandProperty); }
			set { SetValue(TapCommandProperty, value); }
		}

		public ContentView CommandParameter
		{
			get { return (ContentView)GetValue(CommandParameterProperty); }
			set { SetValue(CommandParameterProperty, value); }
		}

		public ImageSource ActiveIconSource
		{
			get { return (ImageSource)GetValue(ActiveIconSourceProperty); }
			set { SetValue(ActiveIconSourceProperty, value); }
		}
		public ImageSource InActiveIconSource
		{
			get { return (ImageSource)GetValue(InActiveIconSourceProperty); }
			set { SetValue(InActiveIconSourceProperty, value); }
		}

		public string Title
		{
			get { return (string)(GetValue(TitleProperty)); }
			set
			{
				SetValue(TitleProperty, value);
				// Raised only when the setter runs; a binding that writes TitleProperty directly
				// skips this call.
				RaisePropertyChanged("Title");
			}
		}

		public ImageSource IconSource
		{
			get { return _iconSource; }
			set
			{
				_iconSource = value;
				RaisePropertyChanged("IconSource");
			}
		}

		public bool IsActive
		{
			get { return (bool)(GetValue(IsActiveProperty)); }
			set
			{
				SetValue(IsActiveProperty, value);
				// SetIcon reads IsActive back, so the value has to be stored first. A binding or a
				// direct SetValue call skips the setter; the property-changed callback updates the
				// icon and colours then.
				SetIcon();
			}
		}
		public void SetIcon()
		{
			IconSource = IsActive ? ActiveIconSource : InActiveIconSource;
			// Active gives a BlueColor underline on a WhiteColor tab; inactive gives a transparent
			// underline on a #DBDBDB grey tab. The active branch looks both colours up in the
			// application resources.
			LineColor = IsActive ? (Color)Application.Current.Resources["BlueColor"] : Color.Transparent;
			TabBackroundColor = IsActive ? (Color)Application.Current.Resources["WhiteColor"] : Color.FromHex("#DBDBDB");
		}

		public Color LineColor
		{
			get { return _lineColor; }
			set
			{
				_lineColor = value;
				RaisePropertyChanged("LineColor");
			}
		}

		public Color TabBackroundColor
		{
			get { return _tabBackroundColor; }
			set
			{
				_tabBackroundColor = value;
				RaisePropertyChanged("TabBackroundColor");
			}
		}

		private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			// With no command bound, a tap does nothing; CanExecute is not consulted before
			// Execute.
			TapCommand?.Execute(CommandParameter);
		}
	}
}
