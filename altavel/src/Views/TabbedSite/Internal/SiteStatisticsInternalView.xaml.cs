/*
 * Runs a three-section accordion in a grid: tapping a header's arrow expands that section to fill
 * the remaining height and collapses the others, and tapping the open section again collapses it.
 * The string _currentTab records which section is open, so every tap compares the tapped ClassId
 * with it to choose between expanding and collapsing.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.TabbedSite.Internal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteStatisticsInternalView : ContentView
    {
        /// <summary>
        /// Holds "0", "1" or "2" for the open section, or "" when none is open.
        /// </summary>
        private string _currentTab = "2";

        public SiteStatisticsInternalView()
        {
            InitializeComponent();

            // Stands in for a tapped header so the constructor can reuse the tap handler; only its
            // ClassId is read.
            var test = new StackLayout();
            test.ClassId = _currentTab;

            // Because _currentTab starts at "2", this call takes the collapse branch of case "2",
            // leaving _currentTab as "".
            Arrow_Tapped(test, null);
        }

        /// <summary>
        /// The sender must be a StackLayout, because the cast fails on any other type; a ClassId
        /// other than "0", "1" or "2" matches no case and changes nothing.
        /// </summary>
        private void Arrow_Tapped(object sender, EventArgs e)
        {
            switch (((StackLayout)sender).ClassId)
            {
                case "0":
                    // When this section is already open, only it is collapsed, since no other
                    // section can be open at the same time.
                    if (_currentTab == "0")
                    {
                        FirstRow.Height = GridLength.Auto;
                        FirstCV.IsVisible = false;
                        // The arrow turns to 90 degrees over 200 ms when its section is closed,
                        // and to -90 when it is open.
                        categoriesArrow.RotateTo(90, 200);
                        _currentTab = "";
                        break;
                    }

                    // Star sizing gives this row all the leftover height, while Auto shrinks the
                    // other rows to their headers.
                    FirstRow.Height = GridLength.Star;
                    SecondRow.Height = GridLength.Auto;
                    ThirdRow.Height = GridLength.Auto;

                    FirstCV.IsVisible = true;
                    SecondCV.IsVisible = false;
                    ThirdCV.IsVisible = false;

                    categoriesArrow.RotateTo(-90, 200);
                    pgsArrow.RotateTo(90, 200);
                    productsArrow.RotateTo(90, 200);

                    _currentTab = "0";
                    break;
                case "1":
                    if (_currentTab == "1")
                    {
                        SecondRow.Height = GridLength.Auto;
                        SecondCV.IsVisible = false;
                        pgsArrow.RotateTo(90, 200);
                        _currentTab = "";
                        break;
                    }

                    FirstRow.Height = GridLength.Auto;
                    SecondRow.Height = GridLength.Star;
                    ThirdRow.Height = GridLength.Auto;

                    FirstCV.IsVisible = false;
                    SecondCV.IsVisible = true;
                    ThirdCV.IsVisible = false;

                    categoriesArrow.RotateTo(90, 200);
                    pgsArrow.RotateTo(-90, 200);
                    productsArrow.RotateTo(90, 200);
                    _currentTab = "1";
                    break;
                case "2":
                    if (_currentTab == "2")
                    {
                        ThirdRow.Height = GridLength.Auto;
                        ThirdCV.IsVisible = false;
                        productsArrow.RotateTo(90, 200);
                        _currentTab = "";
                        break;
                    }

                    FirstRow.Height = GridLength.Auto;
                    SecondRow.Height = GridLength.Auto;
                    ThirdRow.Height = GridLength.Star;

                    FirstCV.IsVisible = false;
                    SecondCV.IsVisible = false;
                    ThirdCV.IsVisible = true;

                    categoriesArrow.RotateTo(90, 200);
                    pgsArrow.RotateTo(90, 200);
                    productsArrow.RotateTo(-90, 200);

                    _currentTab = "2";
                    break;
            }
        }
    }
}
