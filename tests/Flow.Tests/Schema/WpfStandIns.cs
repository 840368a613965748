// Test-only: stands in, under Mono only, for the two WPF assemblies Mono lacks (PresentationCore
// and PresentationFramework). The data contexts and their entities hold bitmaps and collection
// views in fields, and LINQ to SQL reflects over all their members; the controllers (FlowController,
// ProjectController, ...) hold panels and name windows and dialogs; without these types none of
// them loads. Only the types those classes' fields and signatures name and the members the tests'
// paths call: the collection view filters and moves its current item like WPF's; the XAML loader
// makes a view's named elements; a dialog's ShowDialog returns what the test answers for the user
// (AnswerDialogs); the application's Shutdown raises Exit; colours, fonts and effects hold what a
// layout item saves. Compiled at first use and handed to the runtime when it looks the assemblies
// up. Mono's own WindowsBase stays in use, so code on these paths cannot run here: its
// Dispatcher.Invoke(priority, method) queues the call and then runs a frame on the calling thread
// that nothing ends (with the dispatcher's thread in Dispatcher.Run the call is made there, but the
// caller still never returns), its other Invoke overloads and DispatcherOperation.Wait throw
// NotImplementedException, and Invoke(Action) is missing; Freezable.Freeze throws
// NotImplementedException; DependencyObject.GetHashCode throws (effects here are therefore plain
// classes, as the layout's XML writer hashes every object it writes).
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Flow.Tests.Schema
{
	public static class WpfStandIns
	{
		/// <summary>
		/// Type names and namespaces are WPF's, so members of other assemblies that name them bind
		/// by full name. Bases such as DependencyObject, Freezable and DispatcherObject come from
		/// Mono's WindowsBase. Animatable overrides Freezable's abstract CreateInstanceCore with an
		/// instance of the runtime type, so concrete transforms and brushes compile. Color compares
		/// through its ToString, "#AARRGGBB" in hex, and hashes the same string, so Equals and
		/// GetHashCode agree. For example, FromRgb(0, 0, 0) sets alpha 255 and prints "#FF000000",
		/// the value Colors.Black returns.
		/// </summary>
		const string Core = @"
[assembly: System.Reflection.AssemblyVersion(""4.0.0.0"")]
namespace System.Windows.Media { public class ImageSource { } }
namespace System.Windows.Media.Imaging { public class BitmapSource : System.Windows.Media.ImageSource { public int PixelWidth { get; set; } public int PixelHeight { get; set; } } }
namespace System.Windows.Media.Imaging { public class BitmapImage : BitmapSource { public void BeginInit() {} public void EndInit() {} public System.Uri UriSource { get; set; } public System.IO.Stream StreamSource { get; set; } } }
namespace System.Windows.Media { public abstract class Visual : System.Windows.DependencyObject { } }
namespace System.Windows { public class UIElement : System.Windows.Media.Visual { public System.Windows.Media.Transform RenderTransform { get; set; } public bool IsVisible { get; set; } public System.Windows.Visibility Visibility { get; set; } public bool Focus() { return true; } public void UpdateLayout() { } } }
namespace System.Windows { public class RoutedEventArgs : System.EventArgs { } }
namespace System.Windows { public delegate void RoutedEventHandler(object sender, RoutedEventArgs e); }
namespace System.Windows.Media.Animation { public abstract class Animatable : System.Windows.Freezable { protected override System.Windows.Freezable CreateInstanceCore() { return (System.Windows.Freezable)System.Activator.CreateInstance(GetType()); } } }
namespace System.Windows.Media { public abstract class GeneralTransform : System.Windows.Media.Animation.Animatable { } }
namespace System.Windows.Media { public abstract class Transform : System.Windows.Media.GeneralTransform { } }
namespace System.Windows.Media { public class TranslateTransform : System.Windows.Media.Transform { } }
namespace System.Windows.Media { public class TransformGroup : System.Windows.Media.Transform { public System.Windows.Media.TransformCollection Children { get; set; } = new System.Windows.Media.TransformCollection(); } }
namespace System.Windows.Media { public class TransformCollection : System.Windows.Media.Animation.Animatable { public void Add(System.Windows.Media.Transform value) { } } }
namespace System.Windows.Media { public abstract class DrawingContext : System.Windows.Threading.DispatcherObject { } }
namespace System.Windows.Input { public class InputEventArgs : System.Windows.RoutedEventArgs { } }
namespace System.Windows.Input { public class KeyboardEventArgs : System.Windows.Input.InputEventArgs { } }
namespace System.Windows.Input { public class KeyEventArgs : System.Windows.Input.KeyboardEventArgs { } }
namespace System.Windows.Media { public abstract class Brush : System.Windows.Media.Animation.Animatable { } }
namespace System.Windows.Media.Effects { public abstract class Effect { } }
namespace System.Windows.Input { public class InputScope { } }
namespace System.Windows.Media { public struct Color { public byte A { get; set; } public byte R { get; set; } public byte G { get; set; } public byte B { get; set; }
  public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; } public static Color FromRgb(byte r, byte g, byte b) { return FromArgb(255, r, g, b); }
  public static bool operator ==(Color x, Color y) { return x.Equals(y); } public static bool operator !=(Color x, Color y) { return !x.Equals(y); }
  public override bool Equals(object o) { return o is Color && ((Color)o).ToString() == ToString(); } public override int GetHashCode() { return ToString().GetHashCode(); }
  public override string ToString() { return string.Format(""#{0:X2}{1:X2}{2:X2}{3:X2}"", A, R, G, B); } } }
namespace System.Windows.Media { public sealed class Colors { public static Color Black { get { return Color.FromRgb(0, 0, 0); } } public static Color White { get { return Color.FromRgb(255, 255, 255); } } } }
namespace System.Windows.Media { public class FontFamily { public FontFamily(string familyName) { Source = familyName; } public string Source { get; private set; } } }
namespace System.Windows { public enum TextAlignment { Left=0, Right=1, Center=2, Justify=3 } }
namespace System.Windows.Media.Effects { public sealed class DropShadowEffect : Effect { public System.Windows.Media.Color Color { get; set; } public double Direction { get; set; } public double ShadowDepth { get; set; } public double BlurRadius { get; set; } public double Opacity { get; set; } } }
namespace System.Windows.Media.Effects { public sealed class BlurEffect : Effect { public KernelType KernelType { get; set; } public double Radius { get; set; } } }
namespace System.Windows.Media.Effects { public enum KernelType { Gaussian=0, Box=1 } }
namespace System.Windows { public enum Visibility { Visible=0, Hidden=1, Collapsed=2 } }
namespace System.Windows { public enum SizeToContent { Manual=0, Width=1, Height=2, WidthAndHeight=3 } }
";

		const string Framework = @"
using System; using System.Collections; using System.Collections.Generic; using System.Collections.ObjectModel;
using System.Collections.Specialized; using System.ComponentModel; using System.Linq;
[assembly: System.Reflection.AssemblyVersion(""4.0.0.0"")]
namespace System.Windows { public class Window : System.Windows.Controls.ContentControl { public static Func<object, bool?> Answer; public bool? ShowDialog() { return Answer == null ? null : Answer(this); } public void Close() { } public static Window GetWindow(DependencyObject dependencyObject) { while (dependencyObject != null && !(dependencyObject is Window)) dependencyObject = (dependencyObject as FrameworkElement)?.Parent; return (Window)dependencyObject; } public string Title { get; set; } public System.Windows.SizeToContent SizeToContent { get; set; } public System.Windows.Window Owner { get; set; } public System.Windows.WindowStartupLocation WindowStartupLocation { get; set; } } }
namespace System.Windows.Controls { public class ContentControl : Control { object content; public object Content { get { return content; } set { content = value; if (value is FrameworkElement) ((FrameworkElement)value).Parent = this; } } public static readonly System.Windows.DependencyProperty ContentProperty; } }
namespace System.Windows { public class FrameworkElement : UIElement { public DependencyObject Parent { get; internal set; } public event System.Windows.DependencyPropertyChangedEventHandler DataContextChanged; public object DataContext { get; set; } public System.Windows.Data.BindingExpressionBase SetBinding(System.Windows.DependencyProperty dp, System.Windows.Data.BindingBase binding) { return default(System.Windows.Data.BindingExpressionBase); } } }
namespace System.Windows.Controls { public class Control : FrameworkElement { } }
namespace System.Windows {
  public class Application {
    public Application() { Current = this; }
    public static Application Current { get; private set; }
    public Window MainWindow { get; set; }
    public event ExitEventHandler Exit;
    public void Shutdown() { if (Exit != null) Exit(this, new ExitEventArgs()); }
    // The XAML loader's part that the code behind relies on: every named element (a null field
    // of an element type) is made; the element typed as the component itself is the component.
    // An element that cannot be made under Mono (WebView2 needs Windows, and so the panel holding
    // one) stays null.
    public static void LoadComponent(object component, Uri resourceLocator) {
      for (Type t = component.GetType(); t != null && t.Assembly != typeof(Application).Assembly; t = t.BaseType)
        foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
          try { if (typeof(DependencyObject).IsAssignableFrom(f.FieldType) && f.GetValue(component) == null)
            f.SetValue(component, f.FieldType.IsInstanceOfType(component) ? component : f.FieldType.IsAbstract || f.FieldType.GetConstructor(Type.EmptyTypes) == null ? null : Activator.CreateInstance(f.FieldType)); }
          catch (Exception) { }
    }
  }
}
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
namespace System.Windows { public class ExitEventArgs : System.EventArgs { } }
namespace System.Windows { public delegate void ExitEventHandler(object sender, ExitEventArgs e); }
namespace System.Windows.Controls { public class UserControl : System.Windows.Controls.ContentControl { } }
namespace System.Windows.Controls.Primitives { public abstract class ButtonBase : System.Windows.Controls.ContentControl { public event System.Windows.RoutedEventHandler Click; } }
namespace System.Windows.Controls { public class Button : System.Windows.Controls.Primitives.ButtonBase { } }
namespace System.Windows.Controls { public class Image : System.Windows.FrameworkElement { } }
namespace System.Windows.Controls { public abstract class Panel : System.Windows.FrameworkElement { } }
namespace System.Windows.Controls { public class DockPanel : System.Windows.Controls.Panel { } }
namespace System.Windows.Controls { public class Canvas : System.Windows.Controls.Panel { } }
namespace System.Windows.Controls { public class Decorator : System.Windows.FrameworkElement { } }
namespace System.Windows.Controls { public class Border : System.Windows.Controls.Decorator { } }
namespace System.Windows.Controls { public class TextBlock : System.Windows.FrameworkElement { public string Text { get; set; } } }
namespace System.Windows.Controls { public class StackPanel : System.Windows.Controls.Panel { } }
namespace System.Windows.Controls { public class Label : System.Windows.Controls.ContentControl { } }
namespace System.Windows.Controls.Primitives { public class ToggleButton : System.Windows.Controls.Primitives.ButtonBase { public System.Nullable<bool> IsChecked { get; set; } public static readonly System.Windows.DependencyProperty IsCheckedProperty; } }
namespace System.Windows.Controls { public class CheckBox : System.Windows.Controls.Primitives.ToggleButton { } }
namespace System.Windows.Controls { public class ItemsControl : System.Windows.Controls.Control { public System.Collections.IEnumerable ItemsSource { get; set; } } }
namespace System.Windows.Controls.Primitives { public abstract class Selector : System.Windows.Controls.ItemsControl { } }
namespace System.Windows.Controls { public class ComboBox : System.Windows.Controls.Primitives.Selector { } }
namespace System.Windows.Markup { public interface IStyleConnector { void Connect(int connectionId, object target); } }
namespace System.Windows.Controls { public class Grid : System.Windows.Controls.Panel { } }
namespace System.Windows.Controls { public class RadioButton : System.Windows.Controls.Primitives.ToggleButton { } }
namespace System.Windows.Controls.Primitives { public abstract class TextBoxBase : System.Windows.Controls.Control { } }
namespace System.Windows.Controls { public class TextBox : System.Windows.Controls.Primitives.TextBoxBase { public string Text { get; set; } } }
namespace System.Windows.Controls { public class DatePicker : System.Windows.Controls.Control { } }
namespace System.Windows.Controls { public class ListBox : System.Windows.Controls.Primitives.Selector { } }
namespace System.Windows.Controls { public class ListView : System.Windows.Controls.ListBox { } }
namespace System.Windows.Controls { public class GridViewColumnHeader : System.Windows.Controls.Primitives.ButtonBase { } }
namespace System.Windows.Controls { public class HeaderedContentControl : System.Windows.Controls.ContentControl { } }
namespace System.Windows.Controls { public class GroupBox : System.Windows.Controls.HeaderedContentControl { } }
namespace System.Windows.Interop { public abstract class HwndHost : System.Windows.FrameworkElement { } }
namespace System.Windows.Controls.Primitives { public abstract class MenuBase : System.Windows.Controls.ItemsControl { } }
namespace System.Windows.Controls { public class ContextMenu : System.Windows.Controls.Primitives.MenuBase { } }
namespace System.Windows.Controls { public class PrintDialog { } }
namespace System.Windows { public class Style : System.Windows.Threading.DispatcherObject { } }
namespace System.Windows { public sealed class MessageBox { public static System.Windows.MessageBoxResult Show(string messageBoxText) { return default(System.Windows.MessageBoxResult); } } }
namespace System.Windows { public enum MessageBoxResult { None=0, OK=1, Cancel=2, Yes=6, No=7 } }
namespace System.Windows { public enum WindowStartupLocation { Manual=0, CenterScreen=1, CenterOwner=2 } }
namespace System.Windows.Data { public abstract class BindingBase { } }
namespace System.Windows.Data { public class Binding : System.Windows.Data.BindingBase { public Binding(string path) { } public object Source { get; set; } public System.Windows.Data.BindingMode Mode { get; set; } } }
namespace System.Windows.Data { public enum BindingMode { TwoWay=0, OneWay=1, OneTime=2, OneWayToSource=3, Default=4 } }
namespace System.Windows.Data { public abstract class BindingExpressionBase { } }
";

		/// <summary>
		/// Keyed by simple assembly name. An entry means Register has compiled, and Compile adds
		/// every entry's file as a reference to the next compilation.
		/// </summary>
		static readonly Dictionary<string, Assembly> assemblies = new Dictionary<string, Assembly>();

		/// <summary>
		/// Call first in a test class's constructor, before any method naming the data contexts
		/// is compiled. Does nothing outside Mono.
		/// </summary>
		public static void Register()
		{
			// Constructors of test classes in different collections can run at the same time. The
			// lock keeps compilation and handler setup to one of them, and the handler takes the
			// same lock to read.
			lock (assemblies)
			{
				// The Mono.Runtime type exists only under Mono, so on another runtime the name
				// resolves to null and the real WPF assemblies stay in use. A filled dictionary
				// means the work is already done.
				if (Type.GetType("Mono.Runtime") == null || assemblies.Count > 0)
				{
					return;
				}
				// The compiled dlls go to a fresh test folder, where Assembly.LoadFrom later finds
				// them.
				string dir = Flow.Tests.Lib.TestFolders.NewFolder();
				// Core comes first because the Framework source derives from Core's types, such as
				// UIElement and Visual. It can only compile once Core is in the dictionary as a
				// reference.
				assemblies["PresentationCore"] = Compile(dir, "PresentationCore", Core);
				assemblies["PresentationFramework"] = Compile(dir, "PresentationFramework", Framework);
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
			// Answer is a static field, so the function stays in force for every later dialog in
			// the run, in any test, until replaced. ShowDialog passes the window to it.
			Type.GetType("System.Windows.Window, PresentationFramework").GetField("Answer").SetValue(null, answer);
		}

		/// <summary>
		/// Compiles one source string with the C# CodeDom provider and loads the result. Any
		/// compile error stops Register with an exception.
		/// </summary>
		static Assembly Compile(string dir, string name, string source)
		{
			// WindowsBase is Mono's own and supplies DependencyObject, Freezable and the
			// dispatcher types the sources build on. System.Core backs the LINQ calls in the
			// Framework source.
			List<string> references = new List<string> { "System.dll", "System.Core.dll", "WindowsBase.dll" };
			// Assemblies compiled earlier are referenced by their file on disk.
			foreach (Assembly built in assemblies.Values)
			{
				references.Add(built.Location);
			}
			// The output goes to name.dll in dir, for example PresentationCore.dll.
			CompilerParameters parameters = new CompilerParameters(references.ToArray(), Path.Combine(dir, name + ".dll"));
			CompilerResults results = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromSource(parameters, source);
			// Only the first error is put in the message, with the assembly name in front.
			if (results.Errors.HasErrors)
			{
				throw new InvalidOperationException(name + ": " + results.Errors[0]);
			}
			// Loading from the written path gives the assembly a Location, which the next Compile
			// call needs as a reference.
			return Assembly.LoadFrom(results.PathToAssembly);
		}
	}
}
