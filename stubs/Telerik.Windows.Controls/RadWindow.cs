// Stand-in for Telerik UI for WPF, written from the callers in 002_HeliumConverter:
// a plain WPF window (Owner, Close(), Loaded).
using System.Windows;

namespace Telerik.Windows.Controls
{
    public class RadWindow : Window
    {
    }
}
