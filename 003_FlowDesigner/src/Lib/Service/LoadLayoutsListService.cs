/*
 * Fluent loader for a directory listing. Callers set the items to clear and the callbacks, then
 * call LoadLayouts. The callback receives, in order, an up-directory marker, each subfolder name
 * in brackets sorted by name, a separator, and the .lyt files sorted by name. The marker entries
 * are FileInfo objects whose names resolve against the process's current directory, not the listed
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.IO;
using Flow.Designer.Model;
using StructureMap;
using Flow.Lib.Exceptions;
using System.Windows;
using Flow.Designer.Lib.ProjectInterop;
using Flow.Lib.Persister;

namespace Flow.Designer.Lib.Service
{
	public class LoadLayoutsListService
	{

		/// <summary>
		/// Items to remove before loading the layouts.
		/// </summary>
		protected ItemCollection ItemsToRemove {get;set;}

		public LoadLayoutsListService ItemsToRemoveAre(ItemCollection ic)
		{
			ItemsToRemove = ic;
			return this;
		}
		protected Action NoFilesAction { get; set; }
		public LoadLayoutsListService WhenNoFilesFound(Action action)
		{
			NoFilesAction = action;
			return this;
		}

		protected Action<FileInfo> FileFoundAction { get; set; }
		public LoadLayoutsListService ForEachFileFound(Action<FileInfo> action)
		{
			FileFoundAction = action;
			return this;
		}
		public void LoadLayouts(string LayoutsDirectory)
		{
			if (ItemsToRemove != null)
				while (ItemsToRemove.Count > 0)
				{ ItemsToRemove.RemoveAt(0); }

			DirectoryInfo di = new DirectoryInfo(LayoutsDirectory);
			FileInfo[] files = new FileInfo[] { };
			var dFi = new List<FileInfo>();
			if (di.Exists)
			{
				dFi.Add(new FileInfo(".. (up a directory)"));
				foreach (var d in di.GetDirectories().OrderBy(d => d.Name))
				{
					dFi.Add(new FileInfo(Path.Combine(d.Parent.FullName, "[" + d.Name + "]")));
				}
				dFi.Add(new FileInfo("--------------------------"));
				dFi.AddRange(di.GetFiles("*.lyt").OrderBy(f => f.Name));
			}
			files = dFi.ToArray();

			// An existing directory always adds the two marker entries, so this branch runs only
			// when the directory does not exist.
			if (files.Length == 0)
			{
				if (NoFilesAction != null)
					NoFilesAction();
				return;
			}


			foreach (FileInfo f in files)
			{
				if (FileFoundAction != null)
					FileFoundAction(f);
			}
		}
	}
}
