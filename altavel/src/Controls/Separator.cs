/*
 * A thin grey horizontal rule, 0.5 units tall on iOS and 0.7 on other platforms.
 */
using Xamarin.Forms;

namespace altavel.Controls
{
    public class Separator : BoxView
    {
        public Separator()
        {
            Color = Color.FromHex("#c2c2c2");
            HeightRequest = Device.RuntimePlatform == Device.iOS ? 0.5 : 0.7;
        }
    }
}
