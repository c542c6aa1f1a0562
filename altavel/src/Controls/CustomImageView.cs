using Xamarin.Forms;

namespace altavel.Controls
{
    /// <summary>
    /// Picture preview (NewProductPage): the chosen photo fitted into the space it is given.
    /// </summary>
    public class CustomImageView : Image
    {
        public CustomImageView()
        {
            Aspect = Aspect.AspectFit;
        }
    }
}
