using Xamarin.Forms;

namespace altavel.Data
{

    public static class StaticImageManager
    {
        /// <summary>
        /// Static field initializers run once, when the class is first used, so every binding to
        /// this field shares the same ImageSource instance.
        /// </summary>
        public static ImageSource SmallProductIcon = ImageSource.FromFile("ico_smallproduct.png");
        /// <summary>
        /// Each "FromFile" twin holds the same file as the ImageSource above it. It is typed as
        /// FileImageSource so it can be assigned where a property demands that narrower type. The
        /// string becomes a FileImageSource through that type's implicit conversion.
        /// </summary>
        public static FileImageSource SmallProductIconFromFile = "ico_smallproduct.png";

        public static ImageSource HomeReport = ImageSource.FromFile("home_report.png");
        public static FileImageSource HomeReportFromFile = "home_report.png";

        public static ImageSource HomeCall = ImageSource.FromFile("home_call.png");
        public static FileImageSource HomeCallFromFile = "home_call.png";

        public static ImageSource HomeDoc = ImageSource.FromFile("home_doc.png");
        public static FileImageSource HomeDocFromFile = "home_doc.png";

        public static ImageSource HomeTools = ImageSource.FromFile("home_tools.png");
        public static FileImageSource HomeToolsFromFile = "home_tools.png";

        public static ImageSource HomeBlack = ImageSource.FromFile("home_black.png");
        public static FileImageSource HomeBlackFromFile = "home_black.png";

        public static ImageSource SitePointerGray = ImageSource.FromFile("ico_site0_menu.png");
        public static ImageSource ManageBarIcon = ImageSource.FromFile("manage.png");
        public static ImageSource NewProductIcon = ImageSource.FromFile("home_myproducts.png");
        public static ImageSource SelectIcon = ImageSource.FromFile("select_icon.png");

        public static ImageSource ExpandIcon = ImageSource.FromFile("ico_arrow_next.png");

        /// <summary>
        /// Resource paths are written out in full, so renaming an SVG or moving the Resources
        /// folder means editing every string that names it here.
        /// </summary>
        public static ImageSource ActiveSiteIcon = "resource://altavel.Resources.svg.site_icon_dravevio.svg";
        public static ImageSource InActiveSiteIcon = "resource://altavel.Resources.svg.site_icon_dravevio_white.svg";

        public static ImageSource ActiveDocumentIcon = "resource://altavel.Resources.svg.dravevio_document_32.svg";
        public static ImageSource InActiveDocumentIcon = "resource://altavel.Resources.svg.dravevio_document_32_white.svg";

        public static ImageSource ActiveProductsIcon = "resource://altavel.Resources.svg.dravevio_object_32.svg";
        public static ImageSource InActiveProductsIcon = "resource://altavel.Resources.svg.dravevio_object_32_white.svg";

        public static ImageSource ActiveContractsIcon = "resource://altavel.Resources.svg.dravevio_certificate-document-1_32.svg";
        public static ImageSource InActiveContractsIcon = "resource://altavel.Resources.svg.dravevio_certificate-document-1_32_white.svg";

        public static ImageSource ActiveStatisticsIcon = "resource://altavel.Resources.svg.dravevio_trend-scatter_32.svg";
        public static ImageSource InActiveStatisticsIcon = "resource://altavel.Resources.svg.dravevio_trend-scatter_32_white.svg";

        public static ImageSource Favorites = "resource://altavel.Resources.svg.favorites_icon_dravevio.svg";
        /// <summary>
        /// This gray star is a bundled PNG, while the Favorites icon just above is an SVG resource,
        /// so the two cannot be swapped without changing how they load.
        /// </summary>
        public static ImageSource FavoritiesGrayStarIcon = ImageSource.FromFile("ico_star2.png");
        public static ImageSource SettingsIcon = ImageSource.FromFile("more_settings.png");
        public static ImageSource ArrowExpand = ImageSource.FromFile("ic_arrow_expand.png");
        public static ImageSource RemoveCross = ImageSource.FromFile("ico_remove.png");

        public static ImageSource ReportProductProblemSelectTypeIcon = ImageSource.FromFile("qrcoderead_big.png");

        public static ImageSource SmallType = ImageSource.FromFile("ico_smalltype.png");
        public static ImageSource SmallSerialNumberIcon = ImageSource.FromFile("ico_smallsn.png");
        public static ImageSource SmallDateIcon = ImageSource.FromFile("ico_smalldate.png");
        public static ImageSource QrCodeIcon = ImageSource.FromFile("icoqrcode.png");
        public static ImageSource AddPlusIcon = ImageSource.FromFile("addplus.png");

        public static ImageSource InActiveCommentsIcon = "resource://altavel.Resources.svg.dravevio_comment_32_white.svg";
        public static ImageSource ActiveCommentsIcon = "resource://altavel.Resources.svg.dravevio_comment_32.svg";

        /// <summary>
        /// The services pair names exactly the same SVG files as the special-tools pair below, so
        /// the two screens always show identical icons unless one path is changed.
        /// </summary>
        public static ImageSource InActiveServicesIcon = "resource://altavel.Resources.svg.special_tools_icon_dravevio_white.svg";
        public static ImageSource ActiveServicesIcon = "resource://altavel.Resources.svg.special_tools_icon_dravevio.svg";

        public static ImageSource InActiveServiceEventsIcon = "resource://altavel.Resources.svg.service_events_dravevio_icon_white.svg";
        public static ImageSource ActiveServiceEventsIcon = "resource://altavel.Resources.svg.service_events_dravevio_icon.svg";

        public static ImageSource InActiveSpecialToolsIcon = "resource://altavel.Resources.svg.special_tools_icon_dravevio_white.svg";
        public static ImageSource ActiveSpecialToolsIcon = "resource://altavel.Resources.svg.special_tools_icon_dravevio.svg";

        public static ImageSource ActiveReportIcon = "resource://altavel.Resources.svg.report_issue_icon_dravevio.svg";
        public static ImageSource InActiveReportIcon = "resource://altavel.Resources.svg.report_issue_icon_dravevio_white.svg";

        /// <summary>
        /// The empty and normal special-tool images are separate PNG files, so the empty case is
        /// chosen by whichever field the caller binds, not by any logic here.
        /// </summary>
        public static ImageSource EmptySpecialTool = ImageSource.FromFile("specialtools_empty.png");
        public static ImageSource SmallSpecialTool = ImageSource.FromFile("specialtools.png");

        public static ImageSource SearchByQR = ImageSource.FromFile("qrsearch.png");
        public static ImageSource WhiteSearch = ImageSource.FromFile("white_search.png");

        public static ImageSource AddProduct = "resource://altavel.Resources.svg.add_product_icon_dravevio.svg";
        /// <summary>
        /// Report repeats the path of ActiveReportIcon, and Site and Site_white repeat
        /// ActiveSiteIcon and InActiveSiteIcon. Each is a separate ImageSource instance over the
        /// same file.
        /// </summary>
        public static ImageSource Report = "resource://altavel.Resources.svg.report_issue_icon_dravevio.svg";
        public static ImageSource Settings = "resource://altavel.Resources.svg.settings_icon_dravevio.svg";
        public static ImageSource AppInfo = "resource://altavel.Resources.svg.dravevio_information-circle-2_32.svg";

        public static ImageSource Site = "resource://altavel.Resources.svg.site_icon_dravevio.svg";
        public static ImageSource Site_white = "resource://altavel.Resources.svg.site_icon_dravevio_white.svg";
        public static ImageSource SpecialTools = "resource://altavel.Resources.svg.special_tools_icon_dravevio.svg";
        public static ImageSource GrayHomeIcon = "resource://altavel.Resources.svg.dravevio_home_32.svg";

        public static ImageSource MyActivities = "resource://altavel.Resources.svg.my_activities_icon_dravevio.svg";
        public static ImageSource Feedback = "resource://altavel.Resources.svg.dravevio_feedback_32.svg";
        public static ImageSource Drafts = "resource://altavel.Resources.svg.dravevio_edit_32.svg";

        /// <summary>
        /// The factory icon follows the same Active and white InActive naming pattern as the other
        /// pairs, here without an "Active" prefix on the first field.
        /// </summary>
        public static ImageSource DravevioFactoryIcon = "resource://altavel.Resources.svg.dravevio_factory.svg";
        public static ImageSource InActiveDravevioFactoryIcon = "resource://altavel.Resources.svg.dravevio_factory_white.svg";
    }
}
