/*
 * Builds a scrollable editing form from a bound collection of serial numbers, and writes the
 * edited values back before running a bound save command. Assigning SerialNumbers rebuilds the
 * container: the first serial is shown as fixed labels, and each later one becomes an editable
 * CustomEntryForm tracked in Entries. Pressing the save button validates those entries, replaces
 * the collection's contents with their values, then executes SaveProductsCommand. The constructor
 * must create Entries and FormContainer first, because the change callback clears and fills both.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Button = Xamarin.Forms.Button;
using DatePicker = Xamarin.Forms.DatePicker;
using Entry = Xamarin.Forms.Entry;
using Grid = Xamarin.Forms.Grid;
using Label = Xamarin.Forms.Label;
using Picker = Xamarin.Forms.Picker;
using ScrollView = Xamarin.Forms.ScrollView;
using Switch = Xamarin.Forms.Switch;

namespace altavel.Controls
{
    public class ManyProductsEditForm : StackLayout
    {
        public StackLayout FormContainer;
        /// <summary>
        /// Holds only the editable entries, in display order, so for n serial numbers it has n-1
        /// items.
        /// </summary>
        public List<CustomEntryForm> Entries;

        /// <summary>
        /// Two-way bound; the change callback runs when a different collection instance is
        /// assigned, not when items inside the current collection change.
        /// </summary>
        public static BindableProperty SerialNumbersProperty = BindableProperty.Create(
            "SerialNumbersProperty",
            typeof(ObservableCollection<String>),
            typeof(ManyProductsEditForm),
            null,
            BindingMode.TwoWay,
            null,
            OnSerialNumbersChanged
    );

        public ObservableCollection<String> SerialNumbers
        {
            get => (ObservableCollection<String>)GetValue(SerialNumbersProperty);
            set => SetValue(SerialNumbersProperty, value);
        }

        public static readonly BindableProperty SaveProductsCommandProperty =
            BindableProperty.Create(nameof(SaveProductsCommand), typeof(Command), typeof(ManyProductsEditForm), null,
                BindingMode.TwoWay, propertyChanged: null);

        public Command SaveProductsCommand
        {
            get => (Command)GetValue(SaveProductsCommandProperty);
            set => SetValue(SaveProductsCommandProperty, value);
        }

        private static void OnSerialNumbersChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var form = (ManyProductsEditForm)bindable;
            var serialNumbers = (ObservableCollection<String>)newValue;

            // Both are cleared so that a repeated assignment replaces the rows rather than
            // appending to them.
            form.Entries.Clear();
            form.FormContainer.Children.Clear();
            for (int i = 0; i < serialNumbers.Count; i++)
            {
                // The first serial gets plain labels and no entry, so it cannot be edited.
                // Example: ["A","B","C"] gives labels for A, then entries "Product #2" holding B
                // and "Product #3" holding C.
                if (i == 0)
                {
                    var productContainer = new StackLayout
                    {
                        Margin = new Thickness(5, 0, 0, 10),
                        Children =
                        {
                            new Label(){Text = "Product #1"},
                            new Label(){Text = serialNumbers[i]}
                        }
                    };
                    form.FormContainer.Children.Add(productContainer);
                }
                else
                {
                    var formEntry = new CustomEntryForm
                    {
                        FormName = "Product #" + (i + 1).ToString(),
                        EntryValue = serialNumbers[i],
                        IsMandatory = false,
                        Margin = new Thickness(0, 0, 0, 10)
                    };

                    form.Entries.Add(formEntry);

                    form.FormContainer.Children.Add(formEntry);
                }
            }
        }

        void SaveProductsOnClicked(object sender, EventArgs e)
        {
            if (!Validate())
            {
                Application.Current.MainPage.DisplayAlert("Alert", "Serial number cannot be empty", "Ok");
                return;
            }
            // Clearing and refilling the same instance does not reassign the property, so
            // OnSerialNumbersChanged does not rebuild the form here; the collection ends up with
            // one value per editable entry.
            SerialNumbers.Clear();
            foreach (var formEntry in Entries)
            {
                SerialNumbers.Add(formEntry.EntryValue);
                Console.WriteLine(formEntry.EntryValue);
            }

            // Runs only after validation passes and the collection has been refilled; no parameter
            // is passed.
            SaveProductsCommand.Execute(null);
        }

        bool Validate()
        {
            // Stops at the first null or empty value; with no entries, as when only one serial is
            // bound, it returns true.
            foreach (var formEntry in Entries)
            {
                if (String.IsNullOrEmpty(formEntry.EntryValue))
                {
                    return false;
                }
            }

            return true;
        }

        public ManyProductsEditForm()
        {
            Init();
        }


        void Init()
        {
            Entries = new List<CustomEntryForm>();
            var saveProductsButton = new Button
            {
                Margin = new Thickness(10),
                Padding = new Thickness(6),
                Text = "Save products",
                BackgroundColor = Color.FromHex("#3366FF"),
                HeightRequest = 44,
                TextColor = Color.White,
                FontSize = 16,
            };


            saveProductsButton.Clicked += SaveProductsOnClicked;

            FormContainer = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(6),
            };

            ScrollView scrollContent = new ScrollView()
            {
                Padding = new Thickness(6)
            };

            scrollContent.Content = FormContainer;

            Children.Add(scrollContent);
            Children.Add(saveProductsButton);
        }
    }
}
