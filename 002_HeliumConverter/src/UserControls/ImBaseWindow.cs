/*
 * A WPF Window subclass that declares no members of its own.
 */
using System.Windows;

namespace Helium.App.UserControls
{
    public class ImBaseWindow : Window
    {
    }
}
