/*
 * Declares a public Label subclass whose only member is an empty constructor.
 */
using Xamarin.Forms;

namespace Dratazo
{
	public class MyLabel : Label
	{
		public MyLabel ()
		{
		}
	}
}
