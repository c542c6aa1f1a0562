/*
 * Builds the row template for a statistics list, where each row is a 30-high, three-column grid of
 * labels bound to Name, Count and Quantity. Label colour is looked up in the view's own resources
 * first, then in the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.TabbedSite.Internal
{
	public partial class SiteStatisticsInternalView : ContentView
	{
		private DataTemplate CreateStatisticItemTemplate()
		{
			// The factory runs for each cell the list creates, so every row gets its own grid and
			// labels.
			return new DataTemplate(() =>
			{
				var grid = new Grid
				{
					HeightRequest = 30d,
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = new GridLength(.6, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) }
					}
				};

				grid.Children.Add(CreateStatisticLabel("Quantity", 2, LayoutOptions.Center, TextAlignment.Center));
				grid.Children.Add(CreateStatisticLabel("Count", 1, LayoutOptions.Center, TextAlignment.Center));

				var nameLabel = CreateStatisticLabel("Name", 0, LayoutOptions.Start, TextAlignment.Start);
				nameLabel.LineBreakMode = LineBreakMode.WordWrap;
				grid.Children.Add(nameLabel);

				return new ViewCell { View = grid };
			});
		}

		private Label CreateStatisticLabel(string path, int column, LayoutOptions horizontalOptions, TextAlignment textAlignment)
		{
			var label = new Label
			{
				FontSize = 14d,
				HorizontalOptions = horizontalOptions,
				HorizontalTextAlignment = textAlignment,
				VerticalOptions = LayoutOptions.Center,
				TextColor = LookupColor("DRAVEVIOBlack")
			};
			Grid.SetColumn(label, column);
			// The path resolves against each row's BindingContext, that is, its list item.
			label.SetBinding(Label.TextProperty, new Binding(path));
			return label;
		}

		private Color LookupColor(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return (Color)value;
			// Reached only when this view has no such key.
			return (Color)Application.Current.Resources[key];
		}
	}
}
