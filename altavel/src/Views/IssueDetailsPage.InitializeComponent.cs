/*
 * Builds the issue details page in code as a scrolling stack: an information section of caption
 * and value label pairs bound under IssueDetails, then messages and attachments lists. Each list
 * is a bindable StackLayout whose item template is loaded by a template object that receives the
 * enclosing elements and this page. An empty-state element bound to a visibility flag shares the
 * list's Grid. Styles, colors and converters come from GetResource.
 */
using Autofac;
using altavel.Controls;
using altavel.Resources;
using altavel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace altavel.Views
{
    public partial class IssueDetailsPage : BasePage
    {
        private IssueDetailsPage current;

        private void InitializeComponent()
        {
            current = this;

            var scrollView = new ScrollView { VerticalOptions = LayoutOptions.FillAndExpand };
            var content = new StackLayout();

            content.Children.Add(CreateSectionHeader(AppResources.IssueInformationUppText));

            var informationLayout = new StackLayout
            {
                Padding = new Thickness(18, 0, 18, 18),
                Spacing = 1
            };
            informationLayout.Children.Add(CreateCaptionLabel(AppResources.IssueIdUppText));
            informationLayout.Children.Add(CreateValueLabel("IssueDetails.Id"));
            informationLayout.Children.Add(CreateCaptionLabel(AppResources.IssueUppText));
            informationLayout.Children.Add(CreateValueLabel("IssueDetails.Issue"));
            informationLayout.Children.Add(CreateCaptionLabel(AppResources.DateUppText));
            informationLayout.Children.Add(CreateValueLabel("IssueDetails.Date"));
            informationLayout.Children.Add(CreateCaptionLabel(AppResources.ReportedByUppText));
            informationLayout.Children.Add(CreateValueLabel("IssueDetails.UserFullName"));
            informationLayout.Children.Add(CreateCaptionLabel(AppResources.AttachmentsCountUppText));
            informationLayout.Children.Add(CreateValueLabel("IssueDetails.AttachmentsCount"));
            content.Children.Add(informationLayout);

            content.Children.Add(CreateSectionHeader(AppResources.MessagesUppText));

            var messagesGrid = new Grid();
            var messagesLayout = new StackLayout();
            var messageTemplate = new DataTemplate();
            messagesLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Messages"));
            var messageTemplateLoader = new MessageItemTemplate
            {
                parentValues = new object[] { messageTemplate, messagesLayout, messagesGrid, content, scrollView, this },
                root = this
            };
            ((IDataTemplate)messageTemplate).LoadTemplate = messageTemplateLoader.LoadDataTemplate;
            BindableLayout.SetItemTemplate(messagesLayout, messageTemplate);
            messagesGrid.Children.Add(messagesLayout);

            var noMessagesLabel = new Label
            {
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                Text = AppResources.NoMessagesFoundText
            };
            noMessagesLabel.SetBinding(IsVisibleProperty, new Binding("NoMessagessFoundVisibility"));
            messagesGrid.Children.Add(noMessagesLabel);
            content.Children.Add(messagesGrid);

            content.Children.Add(CreateSectionHeader(AppResources.AttachmentsUppText));

            var attachmentsGrid = new Grid();
            var attachmentsLayout = new StackLayout();
            var attachmentTemplate = new DataTemplate();
            attachmentsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("AttachmentsIssue"));
            var attachmentTemplateLoader = new AttachmentItemTemplate
            {
                parentValues = new object[] { attachmentTemplate, attachmentsLayout, attachmentsGrid, content, scrollView, this },
                root = this
            };
            ((IDataTemplate)attachmentTemplate).LoadTemplate = attachmentTemplateLoader.LoadDataTemplate;
            BindableLayout.SetItemTemplate(attachmentsLayout, attachmentTemplate);
            attachmentsGrid.Children.Add(attachmentsLayout);

            var noAttachmentsGrid = new Grid { Padding = new Thickness(20, 40) };
            noAttachmentsGrid.SetBinding(IsVisibleProperty, new Binding("NoAttachmentsIssueVisibility"));
            noAttachmentsGrid.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Text = AppResources.NoAttachmentsAddedText
            });
            attachmentsGrid.Children.Add(noAttachmentsGrid);
            content.Children.Add(attachmentsGrid);

            scrollView.Content = content;
            ChildContent = scrollView;
        }

        private StackLayout CreateSectionHeader(string title)
        {
            // Top padding only, so the rule sits directly above its section.
            var header = new StackLayout { Padding = new Thickness(18, 18, 18, 0) };

            header.Children.Add(new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                Style = (Style)GetResource("BoldLabel"),
                Text = title,
                TextColor = (Color)GetResource("DRAVEVIOBlack"),
                VerticalOptions = LayoutOptions.EndAndExpand
            });

            header.Children.Add(new BoxView
            {
                BackgroundColor = (Color)GetResource("DRAVEVIOBlack"),
                HeightRequest = 3,
                HorizontalOptions = LayoutOptions.FillAndExpand
            });

            return header;
        }

        private Label CreateCaptionLabel(string text)
        {
            return new Label
            {
                Margin = new Thickness(0, 12, 0, 0),
                FontSize = 15,
                LineBreakMode = LineBreakMode.WordWrap,
                Text = text,
                TextColor = (Color)GetResource("DarkGrayColor"),
                VerticalOptions = LayoutOptions.StartAndExpand
            };
        }

        private Label CreateValueLabel(string path)
        {
            var label = new Label
            {
                FontSize = 16,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            // The path resolves against the page's BindingContext and passes through the
            // EmptyValueConverter resource.
            label.SetBinding(Label.TextProperty, new Binding(path, converter: (IValueConverter)GetResource("EmptyValueConverter")));
            return label;
        }

        private object GetResource(string key)
        {
            // Page resources take priority, and Application.Current.Resources is the fallback. A
            // key absent from both is not handled here.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            return Application.Current.Resources[key];
        }
    }
}
