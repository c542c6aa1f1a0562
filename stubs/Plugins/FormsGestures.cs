// Stand-in for FormsGestures (not served by any registry): only imported by SitesListPage.2.xaml.cs, which uses nothing from it.
namespace FormsGestures
{
    // The package's gesture listener; nothing of it is called here.
    public class Listener
    {
    }
}
