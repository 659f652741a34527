/*
 * Shows a short toast popup with a fixed opaque pink background, using the Coding4Fun ToastPrompt.
 */
using System.Windows.Media;
using Coding4Fun.Phone.Controls;

namespace Pelretix.Utils
{
	class ToastHelper
	{
        public static void Show(string text)
        {
            // Null or empty text shows nothing.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            ToastPrompt prompt = new ToastPrompt
            {
                Background = new SolidColorBrush(Color.FromArgb(255, 255, 102, 153)),
                Message = text
            };
            prompt.Show();
        }
	}
}
