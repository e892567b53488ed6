using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Valmebex.UILibrary.Wpf
{
	/// <summary>Extension methods for WPF elements.</summary>
	public static class WpfExtensions
	{
		//----------------------------------------------------------------
		/// <summary>The element as drawn on screen, at its size and 96 dpi.</summary>
		public static RenderTargetBitmap RenderToBitmap(this FrameworkElement a_objElement)
		{
			RenderTargetBitmap objBitmap = new RenderTargetBitmap((int)Math.Ceiling(a_objElement.ActualWidth), (int)Math.Ceiling(a_objElement.ActualHeight), 96, 96, PixelFormats.Pbgra32);
			objBitmap.Render(a_objElement);
			return objBitmap;
		}
	}
}
