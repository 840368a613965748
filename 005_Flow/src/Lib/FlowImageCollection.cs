/*
 * Observable list of FlowImage-derived items built from filenames, one item per name created
 * through the parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Flow.Lib
{
	public class FlowImageCollection<T> : ObservableCollection<T>, IDisposable where T : FlowImage, new()
	{
		#region Constructors
		public FlowImageCollection()
		{
		}
		#endregion

		#region Factories
		public static FlowImageCollection<T> GetFlowImageCollectionFromList(IEnumerable<string> imageFileNameList)
		{
			return new FlowImageCollection<T>(imageFileNameList);
		}
		#endregion

		public FlowImageCollection(IEnumerable<string> imageFileNameList)
		{
			// Order is kept and duplicate names each get their own item; each ImageFilename
			// assignment checks that file's existence.
			foreach (var item in imageFileNameList)
			{
				T fpi = new T();
				fpi.ImageFilename = item;
				Add(fpi);
			}

		}
		public void Dispose()
		{
			System.Windows.Forms.MessageBox.Show("FlowImage.Dispose");
		}

	}
}
