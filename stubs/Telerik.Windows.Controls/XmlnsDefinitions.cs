// Stand-in for Telerik UI for WPF, written from the callers in 002_HeliumConverter.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
