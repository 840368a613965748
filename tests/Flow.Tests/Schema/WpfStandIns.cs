// Stands in, under Mono only, for the two WPF assemblies Mono lacks (PresentationCore and
// PresentationFramework): the data contexts and their entities hold bitmaps and collection views
// in fields, and LINQ to SQL reflects over all their members, so without these types no context
// loads. Only the types those classes name, with the members the tests' paths call; the
// collection view filters and moves its current item like WPF's. Compiled at first use and handed
// to the runtime when it looks the assemblies up.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Flow.Tests.Schema
{
	public static class WpfStandIns
	{
		const string Core = @"
[assembly: System.Reflection.AssemblyVersion(""4.0.0.0"")]
namespace System.Windows.Media { public class ImageSource { } }
namespace System.Windows.Media.Imaging { public class BitmapSource : System.Windows.Media.ImageSource { public int PixelWidth { get; set; } public int PixelHeight { get; set; } } }
namespace System.Windows.Media.Imaging { public class BitmapImage : BitmapSource { public void BeginInit() {} public void EndInit() {} public System.Uri UriSource { get; set; } public System.IO.Stream StreamSource { get; set; } } }
namespace System.Windows.Media { public abstract class Visual : System.Windows.DependencyObject { } }
namespace System.Windows { public class UIElement : System.Windows.Media.Visual { public System.Windows.Media.Transform RenderTransform { get; set; } public bool Focus() { return default(bool); } public System.Windows.Visibility Visibility { get; set; } public event System.Windows.Input.MouseButtonEventHandler MouseLeftButtonDown; public event System.Windows.Input.MouseButtonEventHandler MouseLeftButtonUp; public event System.Windows.Input.MouseEventHandler MouseMove; public bool IsEnabled { get; set; } public bool IsVisible { get; set; } } }
namespace System.Windows { public class RoutedEventArgs : System.EventArgs { } }
namespace System.Windows { public delegate void RoutedEventHandler(System.Object p0, System.Windows.RoutedEventArgs p1); }
namespace System.Windows.Media.Animation { public abstract class Animatable : System.Windows.Freezable { protected override System.Windows.Freezable CreateInstanceCore() { return (System.Windows.Freezable)System.Activator.CreateInstance(GetType()); } } }
namespace System.Windows.Media { public abstract class GeneralTransform : System.Windows.Media.Animation.Animatable { } }
namespace System.Windows.Media { public abstract class Transform : System.Windows.Media.GeneralTransform { } }
namespace System.Windows.Media { public class TranslateTransform : System.Windows.Media.Transform { } }
namespace System.Windows.Media { public class TransformGroup : System.Windows.Media.Transform { public System.Windows.Media.TransformCollection Children { get; set; } = new System.Windows.Media.TransformCollection(); } }
namespace System.Windows.Media { public class TransformCollection : System.Windows.Media.Animation.Animatable { public void Add(System.Windows.Media.Transform value) { } } }
namespace System.Windows { public enum Visibility { Visible=0, Hidden=1, Collapsed=2 } }
namespace System.Windows.Media { public abstract class DrawingContext : System.Windows.Threading.DispatcherObject { } }
namespace System.Windows.Input { public class InputEventArgs : System.Windows.RoutedEventArgs { } }
namespace System.Windows.Input { public class KeyboardEventArgs : System.Windows.Input.InputEventArgs { } }
namespace System.Windows.Input { public class KeyEventArgs : System.Windows.Input.KeyboardEventArgs { } }
namespace System.Windows.Media { public abstract class Brush : System.Windows.Media.Animation.Animatable { public double Opacity { get; set; } } }
namespace System.Windows.Media.Effects { public abstract class Effect : System.Windows.Media.Animation.Animatable { } }
namespace System.Windows.Input { public class InputScope { } }
namespace System.Windows { public abstract class FontWeights { public static System.Windows.FontWeight Normal { get; set; } public static System.Windows.FontWeight Bold { get; set; } } }
namespace System.Windows { public struct FontWeight { } }
namespace System.Windows { public class UIPropertyMetadata : System.Windows.PropertyMetadata { public UIPropertyMetadata() { }
  public UIPropertyMetadata(object defaultValue) : base(defaultValue) { } public UIPropertyMetadata(PropertyChangedCallback changed) : base(changed) { }
  public UIPropertyMetadata(object defaultValue, PropertyChangedCallback changed) : base(defaultValue, changed) { }
  public UIPropertyMetadata(object defaultValue, PropertyChangedCallback changed, CoerceValueCallback coerce) : base(defaultValue, changed, coerce) { } } }
namespace System.Windows.Input { public class MouseEventArgs : System.Windows.Input.InputEventArgs { } }
namespace System.Windows.Input { public class MouseButtonEventArgs : System.Windows.Input.MouseEventArgs { } }
namespace System.Windows.Input { public delegate void MouseButtonEventHandler(System.Object p0, System.Windows.Input.MouseButtonEventArgs p1); }
namespace System.Windows.Input { public delegate void MouseEventHandler(System.Object p0, System.Windows.Input.MouseEventArgs p1); }
namespace System.Windows.Media { public class Colors { public static System.Windows.Media.Color Black { get; set; } public static System.Windows.Media.Color Blue { get; set; } } }
namespace System.Windows.Media { public struct Color { } }
namespace System.Windows.Media { public class SolidColorBrush : System.Windows.Media.Brush { public SolidColorBrush(System.Windows.Media.Color color) { } } }
namespace System.Windows { public enum SizeToContent { Manual=0, Width=1, Height=2, WidthAndHeight=3 } }
";

		const string Framework = @"
using System; using System.Collections; using System.Collections.Generic; using System.Collections.ObjectModel;
using System.Collections.Specialized; using System.ComponentModel; using System.Linq;
[assembly: System.Reflection.AssemblyVersion(""4.0.0.0"")]
namespace System.Windows { public class Window : System.Windows.Controls.ContentControl { public static Func<object, bool?> Answer; public bool? ShowDialog() { return Answer == null ? null : Answer(this); } public string Title { get; set; } public System.Windows.Window Owner { get; set; } public System.Windows.WindowStartupLocation WindowStartupLocation { get; set; } public static Window GetWindow(DependencyObject dependencyObject) { while (dependencyObject != null && !(dependencyObject is Window)) dependencyObject = (dependencyObject as FrameworkElement)?.Parent; return (Window)dependencyObject; } public void Close() { } public System.Windows.SizeToContent SizeToContent { get; set; } } }
namespace System.Windows.Controls { public class TextBlock : FrameworkElement { public string Text { get; set; } } }
namespace System.Windows.Controls { public class Button : Primitives.ButtonBase { } }
namespace System.Windows.Controls { public class ItemsControl : Control { public System.Collections.IEnumerable ItemsSource { get; set; } public static readonly System.Windows.DependencyProperty ItemsSourceProperty; public bool HasItems { get; set; } } }
namespace System.Windows.Controls { public class ListBox : Primitives.Selector { } }
namespace System.Windows.Controls { public class CheckBox : Primitives.ToggleButton { } }
namespace System.Windows.Controls.Primitives { public class ButtonBase : ContentControl { public event System.Windows.RoutedEventHandler Click; } }
namespace System.Windows.Controls.Primitives { public class ToggleButton : ButtonBase { public bool? IsChecked { get; set; } } }
namespace System.Windows.Controls.Primitives { public class Selector : ItemsControl { public int SelectedIndex { get; set; } public object SelectedValue { get; set; } } }
namespace System.Windows.Data {
  public class PropertyGroupDescription : GroupDescription { public PropertyGroupDescription(string p) { }
    public override object GroupNameFromItem(object item, int level, System.Globalization.CultureInfo culture) { return null; } }
  public class CollectionViewSource { static Dictionary<object, ListCollectionView> views = new Dictionary<object, ListCollectionView>();
    public static ICollectionView GetDefaultView(object source) { lock (views) { if (!views.ContainsKey(source)) views[source] = new ListCollectionView((IList)source); return views[source]; } } }
  public class ListCollectionView : CollectionView { public ListCollectionView(IList list) : base(list) { } }
  public class CollectionView : ICollectionView {
    IList source; List<object> view = new List<object>(); int pos = -1; Predicate<object> filter;
    public CollectionView(IList list) { source = list; ((INotifyCollectionChanged)list).CollectionChanged += (s, e) => Refresh(); Refresh(); }
    public Predicate<object> Filter { get { return filter; } set { filter = value; Refresh(); } }
    public int Count { get { return view.Count; } }
    public int CurrentPosition { get { return pos; } }
    public object CurrentItem { get { return pos >= 0 && pos < view.Count ? view[pos] : null; } }
    public bool CanFilter { get { return true; } } public bool CanGroup { get { return true; } } public bool CanSort { get { return true; } }
    public System.Globalization.CultureInfo Culture { get; set; }
    ObservableCollection<GroupDescription> groupDescriptions = new ObservableCollection<GroupDescription>();
    public ObservableCollection<GroupDescription> GroupDescriptions { get { return groupDescriptions; } }
    public ReadOnlyObservableCollection<object> Groups { get { return null; } }
    public bool IsCurrentAfterLast { get { return pos >= view.Count; } } public bool IsCurrentBeforeFirst { get { return pos < 0; } }
    public bool IsEmpty { get { return view.Count == 0; } }
    SortDescriptionCollection sortDescriptions = new SortDescriptionCollection();
    public SortDescriptionCollection SortDescriptions { get { return sortDescriptions; } }
    public IEnumerable SourceCollection { get { return source; } }
    public event EventHandler CurrentChanged; public event CurrentChangingEventHandler CurrentChanging;
    public event NotifyCollectionChangedEventHandler CollectionChanged;
    public bool Contains(object item) { return view.Contains(item); }
    public IDisposable DeferRefresh() { return new Deferred(this); }
    class Deferred : IDisposable { CollectionView v; public Deferred(CollectionView v) { this.v = v; } public void Dispose() { v.Refresh(); } }
    public IEnumerator GetEnumerator() { return view.GetEnumerator(); }
    bool Move(int p) { if (CurrentChanging != null) CurrentChanging(this, new CurrentChangingEventArgs()); pos = p;
      if (CurrentChanged != null) CurrentChanged(this, EventArgs.Empty); return pos >= 0 && pos < view.Count; }
    public bool MoveCurrentTo(object item) { return Move(view.IndexOf(item)); }
    public bool MoveCurrentToFirst() { return Move(0); } public bool MoveCurrentToLast() { return Move(view.Count - 1); }
    public bool MoveCurrentToNext() { return Move(pos + 1); } public bool MoveCurrentToPrevious() { return Move(pos - 1); }
    public bool MoveCurrentToPosition(int p) { return Move(p); }
    public void Refresh() { object cur = CurrentItem; view = source.Cast<object>().Where(o => filter == null || filter(o)).ToList();
      pos = cur != null ? view.IndexOf(cur) : (view.Count > 0 ? 0 : -1);
      if (CollectionChanged != null) CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)); }
  }
}
namespace System.Windows { public class FrameworkElement : UIElement { public DependencyObject Parent { get; internal set; } public event System.Windows.DependencyPropertyChangedEventHandler DataContextChanged; public object DataContext { get; set; } public event System.Windows.RoutedEventHandler Loaded; public event System.Windows.SizeChangedEventHandler SizeChanged; public System.Windows.Data.BindingExpression GetBindingExpression(System.Windows.DependencyProperty dp) { return default(System.Windows.Data.BindingExpression); } } }
namespace System.Windows.Controls { public class Control : FrameworkElement { public System.Windows.FontWeight FontWeight { get; set; } } }
namespace System.Windows.Controls { public class ContentControl : Control { object content; public object Content { get { return content; } set { content = value; if (value is FrameworkElement) ((FrameworkElement)value).Parent = this; } } } }
namespace System.Windows.Controls { public class UserControl : ContentControl { } }
namespace System.Windows {
  public class Application {
    public Application() { Current = this; }
    public static Application Current { get; private set; }
    public Window MainWindow { get; set; }
    public event ExitEventHandler Exit;
    public void Shutdown() { if (Exit != null) Exit(this, new ExitEventArgs()); }
    // The XAML loader's part that the code behind relies on: every named element (a null field
    // of an element type) is made; the element typed as the component itself is the component.
    // An element that cannot be made under Mono (WebView2 needs Windows) stays null.
    public static void LoadComponent(object component, Uri resourceLocator) {
      for (Type t = component.GetType(); t != null && t.Assembly != typeof(Application).Assembly; t = t.BaseType)
        foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
          try { if (typeof(DependencyObject).IsAssignableFrom(f.FieldType) && f.GetValue(component) == null)
            f.SetValue(component, f.FieldType.IsInstanceOfType(component) ? component : f.FieldType.IsAbstract || f.FieldType.GetConstructor(Type.EmptyTypes) == null ? null : Activator.CreateInstance(f.FieldType)); }
          catch (Exception e) { if (Environment.GetEnvironmentVariable(""WPFDEV"") != null) Console.WriteLine(""LOADER "" + f.FieldType + "": "" + (e.InnerException ?? e)); }
    }
  }
}
namespace System.Windows.Controls { public class Image : System.Windows.FrameworkElement { public System.Windows.Media.ImageSource Source { get; set; } } }
namespace System.Windows.Controls { public abstract class Panel : System.Windows.FrameworkElement { public System.Windows.Controls.UIElementCollection Children { get; } = new System.Windows.Controls.UIElementCollection(); } }
namespace System.Windows.Controls { public class DockPanel : System.Windows.Controls.Panel { } }
namespace System.Windows.Controls { public class Decorator : System.Windows.FrameworkElement { } }
namespace System.Windows.Controls { public class Border : System.Windows.Controls.Decorator { } }
namespace System.Windows.Controls { public class StackPanel : System.Windows.Controls.Panel { } }
namespace System.Windows.Controls { public class Label : System.Windows.Controls.ContentControl { } }
namespace System.Windows.Controls { public class ComboBox : System.Windows.Controls.Primitives.Selector { } }
namespace System.Windows.Markup { public interface IStyleConnector { void Connect(int connectionId, object target); } }
namespace System.Windows.Controls { public class Grid : System.Windows.Controls.Panel { } }
namespace System.Windows.Shapes { public abstract class Shape : System.Windows.FrameworkElement { public System.Windows.Media.Brush Stroke { get; set; } public double StrokeThickness { get; set; } public System.Windows.Media.Brush Fill { get; set; } } }
namespace System.Windows.Shapes { public class Rectangle : System.Windows.Shapes.Shape { public double RadiusX { get; set; } public double RadiusY { get; set; } } }
namespace System.Windows.Controls { public class RadioButton : System.Windows.Controls.Primitives.ToggleButton { } }
namespace System.Windows.Controls.Primitives { public abstract class TextBoxBase : System.Windows.Controls.Control { } }
namespace System.Windows.Controls { public class TextBox : System.Windows.Controls.Primitives.TextBoxBase { public string Text { get; set; } } }
namespace System.Windows.Controls { public class DatePicker : System.Windows.Controls.Control { } }
namespace System.Windows.Controls { public class ListView : System.Windows.Controls.ListBox { } }
namespace System.Windows.Interop { public abstract class HwndHost : System.Windows.FrameworkElement { } }
namespace System.Windows.Controls.Primitives { public abstract class MenuBase : System.Windows.Controls.ItemsControl { } }
namespace System.Windows.Controls { public class ContextMenu : System.Windows.Controls.Primitives.MenuBase { } }
namespace System.Windows { public class Style : System.Windows.Threading.DispatcherObject { } }
namespace System.Windows.Data { public abstract class BindingBase : System.Windows.Markup.MarkupExtension { public override object ProvideValue(System.IServiceProvider serviceProvider) { return null; } } }
namespace System.Windows.Data { public class Binding : System.Windows.Data.BindingBase { public Binding(string path) { } } }
namespace System.Windows.Controls { public class UIElementCollection : IEnumerable { List<UIElement> items = new List<UIElement>();
  public int Count { get { return items.Count; } } public UIElement this[int index] { get { return items[index]; } set { items[index] = value; } }
  public int Add(UIElement element) { items.Add(element); return items.Count - 1; } public void Clear() { items.Clear(); } public void Remove(UIElement element) { items.Remove(element); }
  public bool Contains(UIElement element) { return items.Contains(element); } public void Insert(int index, UIElement element) { items.Insert(index, element); }
  public IEnumerator GetEnumerator() { return items.GetEnumerator(); } } }
namespace System.Windows.Controls { public class TabControl : System.Windows.Controls.Primitives.Selector { } }
namespace System.Windows.Controls { public class HeaderedContentControl : System.Windows.Controls.ContentControl { } }
namespace System.Windows.Controls { public class TabItem : System.Windows.Controls.HeaderedContentControl { } }
namespace System.Windows.Controls { public enum Orientation { Horizontal=0, Vertical=1 } }
namespace System.Windows { public class FrameworkPropertyMetadata : System.Windows.UIPropertyMetadata { public FrameworkPropertyMetadata() { }
  public FrameworkPropertyMetadata(object defaultValue) : base(defaultValue) { } public FrameworkPropertyMetadata(PropertyChangedCallback changed) : base(changed) { }
  public FrameworkPropertyMetadata(object defaultValue, PropertyChangedCallback changed) : base(defaultValue, changed) { }
  public FrameworkPropertyMetadata(object defaultValue, PropertyChangedCallback changed, CoerceValueCallback coerce) : base(defaultValue, changed, coerce) { }
  public FrameworkPropertyMetadata(object defaultValue, FrameworkPropertyMetadataOptions flags) : base(defaultValue) { }
  public FrameworkPropertyMetadata(object defaultValue, FrameworkPropertyMetadataOptions flags, PropertyChangedCallback changed) : base(defaultValue, changed) { }
  public FrameworkPropertyMetadata(object defaultValue, FrameworkPropertyMetadataOptions flags, PropertyChangedCallback changed, CoerceValueCallback coerce) : base(defaultValue, changed, coerce) { } } }
namespace System.Windows { public enum FrameworkPropertyMetadataOptions { None=0, AffectsMeasure=1, AffectsArrange=2, AffectsParentMeasure=4, AffectsParentArrange=8, AffectsRender=16, Inherits=32, OverridesInheritanceBehavior=64, NotDataBindable=128, BindsTwoWayByDefault=256, Journal=1024, SubPropertiesDoNotAffectRender=2048 } }
namespace System.Windows.Controls { public enum ScrollBarVisibility { Disabled=0, Auto=1, Hidden=2, Visible=3 } }
namespace System.Windows.Controls { public class Canvas : System.Windows.Controls.Panel { } }
namespace System.Windows.Controls { public class Expander : System.Windows.Controls.HeaderedContentControl { } }
namespace System.Windows { public struct GridLength { public GridLength(double pixels) { } public GridLength(double value, System.Windows.GridUnitType type) { } } }
namespace System.Windows { public enum GridUnitType { Auto=0, Pixel=1, Star=2 } }
namespace System.Windows.Controls { public class PrintDialog { } }
namespace System.Windows { public class SizeChangedEventArgs : System.Windows.RoutedEventArgs { } }
namespace System.Windows { public delegate void SizeChangedEventHandler(System.Object p0, System.Windows.SizeChangedEventArgs p1); }
namespace System.Windows.Controls.Primitives { public abstract class RangeBase : System.Windows.Controls.Control { } }
namespace System.Windows.Controls { public class Slider : System.Windows.Controls.Primitives.RangeBase { } }
namespace System.Windows.Controls.Primitives { public class Popup : System.Windows.FrameworkElement { } }
namespace System.Windows.Data { public abstract class BindingOperations { public static System.Windows.Data.BindingExpressionBase SetBinding(System.Windows.DependencyObject target, System.Windows.DependencyProperty dp, System.Windows.Data.BindingBase binding) { return default(System.Windows.Data.BindingExpressionBase); } } }
namespace System.Windows.Data { public abstract class BindingExpressionBase { public virtual void UpdateTarget() { } } }
namespace System.Windows.Controls { public class SelectionChangedEventArgs : System.Windows.RoutedEventArgs { } }
namespace System.Windows.Controls { public delegate void SelectionChangedEventHandler(System.Object p0, System.Windows.Controls.SelectionChangedEventArgs p1); }
namespace System.Windows.Data { public class BindingExpression : System.Windows.Data.BindingExpressionBase { } }
namespace System.Windows { public enum WindowStartupLocation { Manual=0, CenterScreen=1, CenterOwner=2 } }
namespace System.Windows { public class ExitEventArgs : System.EventArgs { } }
namespace System.Windows { public delegate void ExitEventHandler(System.Object p0, System.Windows.ExitEventArgs p1); }
namespace System.Windows { public sealed class MessageBox { public static System.Windows.MessageBoxResult Show(string messageBoxText) { return default(System.Windows.MessageBoxResult); } } }
namespace System.Windows { public enum MessageBoxResult { None=0, OK=1, Cancel=2, Yes=6, No=7 } }
";

		const string Printing = @"
[assembly: System.Reflection.AssemblyVersion(""4.0.0.0"")]
namespace System.Printing { public class PrintSystemObject { } }
namespace System.Printing { public class PrintServer : PrintSystemObject { } }
namespace System.Printing { public class PrintQueue : PrintSystemObject { public PrintQueue(PrintServer server, string name) { HostingPrintServer = server; Name = name; } public PrintServer HostingPrintServer { get; } public string Name { get; } public void Refresh() { } public int NumberOfJobs { get { return 0; } } } }
";

		const string Reach = @"
[assembly: System.Reflection.AssemblyVersion(""4.0.0.0"")]
namespace System.Printing { public sealed class PrintTicket { } }
";

		static readonly Dictionary<string, Assembly> assemblies = new Dictionary<string, Assembly>();

		/// <summary>
		/// Call first in a test class's constructor, before any method naming the data contexts
		/// is compiled. Does nothing outside Mono.
		/// </summary>
		public static void Register()
		{
			lock (assemblies)
			{
				if (Type.GetType("Mono.Runtime") == null || assemblies.Count > 0)
				{
					return;
				}
				string dir = Flow.Tests.Lib.TestFolders.NewFolder();
				string dev = Environment.GetEnvironmentVariable("WPFDEV");
				assemblies["PresentationCore"] = Compile(dir, "PresentationCore", dev != null ? File.ReadAllText(dev + "/Core.cs") : Core);
				assemblies["PresentationFramework"] = Compile(dir, "PresentationFramework", dev != null ? File.ReadAllText(dev + "/Framework.cs") : Framework);
				assemblies["ReachFramework"] = Compile(dir, "ReachFramework", dev != null ? File.ReadAllText(dev + "/Reach.cs") : Reach);
				assemblies["System.Printing"] = Compile(dir, "System.Printing", dev != null ? File.ReadAllText(dev + "/Printing.cs") : Printing);
				AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
				{
					Assembly assembly;
					lock (assemblies)
					{
						return assemblies.TryGetValue(new AssemblyName(e.Name).Name, out assembly) ? assembly : null;
					}
				};
			}
		}

		/// <summary>
		/// Answers every dialog the code shows from now on as the user would: true (OK), false
		/// (Cancel) or null (closed). The answer gets the dialog window.
		/// </summary>
		public static void AnswerDialogs(Func<object, bool?> answer)
		{
			Register();
			Type.GetType("System.Windows.Window, PresentationFramework").GetField("Answer").SetValue(null, answer);
		}

		static Assembly Compile(string dir, string name, string source)
		{
			List<string> references = new List<string> { "System.dll", "System.Core.dll", "System.Xaml.dll", "WindowsBase.dll" };
			foreach (Assembly built in assemblies.Values)
			{
				references.Add(built.Location);
			}
			CompilerParameters parameters = new CompilerParameters(references.ToArray(), Path.Combine(dir, name + ".dll"));
			CompilerResults results = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromSource(parameters, source);
			if (results.Errors.HasErrors)
			{
				throw new InvalidOperationException(name + ": " + results.Errors[0]);
			}
			return Assembly.LoadFrom(results.PathToAssembly);
		}
	}
}
