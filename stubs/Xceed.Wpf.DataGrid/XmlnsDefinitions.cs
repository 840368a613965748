// Stand-in for Xceed DataGrid for WPF: maps the XAML namespace the program's XAML uses
// (xmlns:xcdg="http://schemas.xceed.com/wpf/xaml/datagrid") to the stand-in's namespaces.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid.Views")]
