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
namespace System.Windows.Media.Imaging {
  public class BitmapSource : System.Windows.Media.ImageSource { public int PixelWidth { get; set; } public int PixelHeight { get; set; } }
  public class BitmapImage : BitmapSource { public void BeginInit() {} public void EndInit() {} public System.Uri UriSource { get; set; } public System.IO.Stream StreamSource { get; set; } }
}";

		const string Framework = @"
using System; using System.Collections; using System.Collections.Generic; using System.Collections.ObjectModel;
using System.Collections.Specialized; using System.ComponentModel; using System.Linq;
[assembly: System.Reflection.AssemblyVersion(""4.0.0.0"")]
namespace System.Windows { public class Window { public bool? ShowDialog() { return null; } } }
namespace System.Windows.Controls { public class TextBlock { } public class Button { } }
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
}";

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

		static Assembly Compile(string dir, string name, string source)
		{
			CompilerParameters parameters = new CompilerParameters(new[] { "System.dll", "System.Core.dll", "WindowsBase.dll" }, Path.Combine(dir, name + ".dll"));
			CompilerResults results = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromSource(parameters, source);
			if (results.Errors.HasErrors)
			{
				throw new InvalidOperationException(name + ": " + results.Errors[0]);
			}
			return Assembly.LoadFrom(results.PathToAssembly);
		}
	}
}
