/*
 * Shows one site on a map. The constructor stores the site details, loads the XAML layout and then
 * calls Init. Init parses the coordinate strings, builds a fixed, non-scrolling map centred on the
 * site with a pin named after it, and places the map in SiteMapContainer.
 */
using altavel.Models.Api.Site.Output;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace altavel.Controls.TabbedMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteDetailsView : ContentView
    {
        public SiteDetailsOutput.SiteDetails SiteDetails { get; set; }

        public SiteDetailsView(SiteDetailsOutput.SiteDetails siteDetails)
        {
            SiteDetails = siteDetails;

            InitializeComponent();

            // Init must come after InitializeComponent, because it assigns SiteMapContainer, which
            // the XAML loading sets up.
            Init();
        }

        public void Init()
        {
            var lat = 0d;
            var lng = 0d;

            try
            {
                // Invariant culture reads "48.85" with a dot on any device locale; a null or
                // malformed value throws here instead.
                lat = double.Parse(SiteDetails.Latitude, CultureInfo.InvariantCulture);
                lng = double.Parse(SiteDetails.Longitude, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                Console.WriteLine("Unable to convert value to a Double.");
                // On a parse failure, SiteMapContainer is left as the XAML defined it and no map
                // is added.
                return;
            }

            var map = new Xamarin.Forms.Maps.Map(
                    MapSpan.FromCenterAndRadius(
                        new Position(lat, lng), Distance.FromKilometers(10)))
            {
                IsShowingUser = false,
                HeightRequest = 350,
                WidthRequest = 500,
                HasScrollEnabled = false,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            map.Pins.Add(new Pin()
            {
                Label = SiteDetails.SiteName,
                Type = PinType.Generic,
                Position = new Position(
                    lat,
                    lng)
            });

            SiteMapContainer.Content = map;
        }
    }
}
