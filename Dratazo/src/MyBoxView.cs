/*
 * Declares a public BoxView subclass whose only member is an empty constructor.
 */
using Xamarin.Forms;

namespace Dratazo
{
	public class MyBoxView : BoxView
	{
		public MyBoxView()
		{
		}
	}
}
