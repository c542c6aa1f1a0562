/*
 * Builds one lifecycle list item as a padded stack of two wrapped labels, bound to
 * InstallationsNumber and LifecycleName through a converter looked up in parent resources first,
 * then in the application's.
 */
using Xamarin.Forms;

namespace altavel.Views.TabbedSite
{
	public partial class SiteStatisticsView : ContentView
	{
		private sealed partial class LifecyclesItemTemplate
		{
			internal object LoadDataTemplate()
			{
				// Looked up once and shared by both bindings.
				var emptyValueConverter = FindConverter("EmptyValueConverter");

				var layout = new StackLayout
				{
					Padding = new Thickness(18d, 10d),
				};

				var installationsLabel = new Label
				{
					FontSize = 16d,
					LineBreakMode = LineBreakMode.WordWrap,
					TextColor = Color.Black,
					VerticalOptions = LayoutOptions.EndAndExpand,
				};
				// The converter runs before stringFormat, so its output fills the {0} slot.
				installationsLabel.SetBinding(Label.TextProperty, new Binding("InstallationsNumber", converter: emptyValueConverter, stringFormat: "Installation number: {0}"));
				layout.Children.Add(installationsLabel);

				var lifecycleLabel = new Label
				{
					FontSize = 16d,
					LineBreakMode = LineBreakMode.WordWrap,
					TextColor = Color.Black,
					VerticalOptions = LayoutOptions.EndAndExpand,
				};
				lifecycleLabel.SetBinding(Label.TextProperty, new Binding("LifecycleName", converter: emptyValueConverter, stringFormat: "Lifecycle name: {0}"));
				layout.Children.Add(lifecycleLabel);

				return layout;
			}

			private IValueConverter FindConverter(string key)
			{
				if (parentValues != null)
				{
					foreach (var parent in parentValues)
					{
						// The first parent in iteration order that holds the key wins, and parents
						// that are not visual elements are skipped.
						if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
						{
							return (IValueConverter)value;
						}
					}
				}
				// The indexer throws if the application also lacks the key.
				return (IValueConverter)Application.Current.Resources[key];
			}
		}
	}
}
