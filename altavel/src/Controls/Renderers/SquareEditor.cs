using Xamarin.Forms;

namespace altavel.Controls.Renderers
{
    /// <summary>
    /// Editor drawn with square corners and no underline by its platform renderer; in shared code
    /// it is a plain Editor.
    /// </summary>
    public class SquareEditor : Editor
    {
    }
}
