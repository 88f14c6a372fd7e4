/*
 * Declares an empty UserControl subclass whose constructor does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppLauncher
{
    public class StylesWinforms : UserControl
    {
        public StylesWinforms()
        {
        }
    }
}
