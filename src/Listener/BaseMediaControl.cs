/*
 * Abstract WPF UserControl base that adds nothing beyond a protected constructor.
 */
using System.Windows.Controls;

namespace DorreZo.Listener
{
	public abstract class BaseMediaControl : UserControl
	{
        protected BaseMediaControl()
		{
		}
	}
}
