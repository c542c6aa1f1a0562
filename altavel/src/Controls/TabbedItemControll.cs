/*
 * Draws one tab item as a vertical stack: a 40x40 tappable image over a 4-unit colored line. The
 * control's own bindable properties drive both children. Tapping anywhere on the control runs
 * TransitionCommand with the ContentView given to the constructor. That calls SetViewContent,
 * which marks the item active, turns the line white and then passes the view on to TapCommand.
 * TapCommand must therefore be assigned before the first tap.
 */
using System;
using System.Windows.Input;
using altavel.Data;
using Xamarin.Forms;

namespace altavel.Controls
{
	public class TabbedItemControll : StackLayout
	{
		#region Binding Properties

		public static readonly BindableProperty IconSourceProperty =
			BindableProperty.Create(
				propertyName: "IconSource",
				returnType: typeof(ImageSource),
				declaringType: typeof(TabbedItemControll),
				defaultValue: null,
				defaultBindingMode: BindingMode.Default);

		/// <summary>
		/// Defaults to false; within this control only SetViewContent changes it, always to true.
		/// </summary>
		public static readonly BindableProperty IsActiveProperty =
			BindableProperty.Create(
				propertyName: "IsActive",
				returnType: typeof(bool),
				declaringType: typeof(TabbedItemControll),
				defaultValue: false,
				defaultBindingMode: BindingMode.Default);

		public static readonly BindableProperty LineColorProperty =
			BindableProperty.Create(
				propertyName: "LineColor",
				returnType: typeof(Color),
				declaringType: typeof(TabbedItemControll),
				defaultValue: Color.Black,
				defaultBindingMode: BindingMode.OneWay);

		public static readonly BindableProperty TapCommandProperty =
			BindableProperty.Create(
				propertyName: "TapCommand",
				returnType: typeof(ICommand),
				declaringType: typeof(TabbedItemControll),
				defaultValue: null,
				defaultBindingMode: BindingMode.OneWay);

		public static readonly BindableProperty TapCommandParameterProperty =
			BindableProperty.Create(
				propertyName: "TapCommandParameter",
				returnType: typeof(object),
				declaringType: typeof(TabbedItemControll),
				defaultValue: null,
				defaultBindingMode: BindingMode.OneWay);

		#endregion
		#region Properties
		/// <summary>
		/// A plain property rather than a bindable one, so assigning it raises no change
		/// notification.
		/// </summary>
		public TabbedViewType PageType { get; set; }
		public Command<ContentView> ItemTappedCommand { get; set; }
		public ImageSource IconSource
		{
			get { return (ImageSource)GetValue(IconSourceProperty); }
			set { SetValue(IconSourceProperty, value); }
		}

		public bool IsActive
		{
			get { return (bool)GetValue(IsActiveProperty); }
			set { SetValue(IsActiveProperty, value); }
		}

		public Color LineColor
		{
			get { return (Color)GetValue(LineColorProperty); }
			set { SetValue(LineColorProperty, value); }
		}

		public ICommand TapCommand
		{
			get { return (ICommand)GetValue(TapCommandProperty); }
			set { SetValue(TapCommandProperty, value); }
		}

		public object TapCommandParameter
		{
			get { return GetValue(TapCommandParameterProperty); }
			set { SetValue(TapCommandParameterProperty, value); }
		}

		#endregion
		#region Event Handlers

		/// <summary>
		/// Starts with an empty delegate, so raising it never needs a null check.
		/// </summary>
		public event EventHandler ItemTapped = delegate { };

		#endregion

		readonly ContentView _viewContent;

		public TabbedItemControll(ContentView viewContent)
		{
			_viewContent = viewContent;
			// Init reads PageType while still inside the constructor, so the image's tap parameter takes
			// its default value; setting PageType later does not change it.
			Init();
		}

		void Init()
		{
			var svgImage = new TappableImage
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 40,
				WidthRequest = 40,
				Margin = new Thickness(5),
				TappedCommandParameter = PageType
			};
			// The binding uses the control itself as its source, so the image follows every later
			// IconSource change without a BindingContext.
			svgImage.SetBinding(Image.SourceProperty, new Binding("IconSource", source: this));

			var bottomLine = new BoxView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				HeightRequest = 4,
				Margin = new Thickness(0, 0, 0,3),
			};
			// With TwoWay mode, anything that writes the box's BackgroundColor also writes back
			// into LineColor.
			bottomLine.SetBinding(BoxView.BackgroundColorProperty, new Binding("LineColor", BindingMode.TwoWay, source: this));

			Orientation = StackOrientation.Vertical;
			Children.Add(svgImage);
			Children.Add(bottomLine);
			// The command parameter is captured once here from the constructor argument, so every
			// tap passes the same ContentView.
			var tapGestureRecognizer = new TapGestureRecognizer
			{
				BindingContext = this,
				Command = TransitionCommand,
				CommandParameter = _viewContent,
			};
			GestureRecognizers.Add(tapGestureRecognizer);		
		}

		public void SetViewContent(ContentView viewType)
		{
			IsActive = true;
			// IsActive was set to true on the line above, so this always picks White; nothing in
			// this control resets the line to Black.
			LineColor = IsActive ? Color.White : Color.Black;

			// Execute is called directly on TapCommand, which defaults to null.
			TapCommand.Execute(viewType);
		}
		#region Supporting Methods

		/// <summary>
		/// Each read builds a new Command; Init reads it only once, so the gesture recognizer keeps
		/// that single instance.
		/// </summary>
		ICommand TransitionCommand => new Command<ContentView>(x => SetViewContent(x));

		#endregion


	}
}
