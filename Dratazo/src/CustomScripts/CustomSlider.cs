/*
 * Declares an internal Xamarin.Forms View subclass with an empty body.
 */
using Xamarin.Forms;

namespace Dratazo.CustomScripts
{
    class CustomSlider : View
    {
    }
}
