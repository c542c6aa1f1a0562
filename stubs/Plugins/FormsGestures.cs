// Stand-in for FormsGestures (not served by any registry): only imported by SitesListPage.InitializeComponent.cs, which uses nothing from it.
namespace FormsGestures
{
    // The package's gesture listener; nothing of it is called here.
    public class Listener
    {
    }
}
