// Stand-in for Telerik UI for WPF, written from the callers in 002_HeliumConverter:
// a plain WPF button (Click).
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadButton : Button
    {
    }
}
