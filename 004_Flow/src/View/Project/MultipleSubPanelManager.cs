using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Flow.Lib.Helpers;

namespace Flow.View.Project
{
	/// <summary>
	/// Shows one sub-panel at a time in a host panel. Each panel is made once per panel type and
	/// key (the button that asked for it, or any other object) and reused when shown again, until
	/// it is killed. The tracked buttons show which of them is the key of the panel on screen.
	/// </summary>
	public class MultipleSubPanelManager
	{
		private List<Button> _buttons;
		private Panel _host;
		private Dictionary<Tuple<Type, object>, UIElement> _panels = new Dictionary<Tuple<Type, object>, UIElement>();

		/// <summary>
		/// Raised after a panel has been put on screen, with that panel.
		/// </summary>
		public event EventHandler<EventArgs<UIElement>> PanelShown;

		public MultipleSubPanelManager(List<Button> buttons, Panel host)
		{
			_buttons = buttons;
			_host = host;
		}

		public T ShowPanel<T>(object key) where T : UIElement, new()
		{
			Tuple<Type, object> id = Tuple.Create(typeof(T), key);
			UIElement panel;
			if (!_panels.TryGetValue(id, out panel))
			{
				panel = new T();
				_panels[id] = panel;
			}

			if (!(_host.Children.Count == 1 && _host.Children[0] == panel))
			{
				_host.Children.Clear();
				_host.Children.Add(panel);
			}

			foreach (Button button in _buttons)
			{
				button.FontWeight = (button == key) ? FontWeights.Bold : FontWeights.Normal;
			}

			if (PanelShown != null)
			{
				PanelShown(this, new EventArgs<UIElement>(panel));
			}

			return (T)panel;
		}

		/// <summary>
		/// Forgets the panel of this type and key, and takes it off screen if it is shown; the next
		/// ShowPanel makes a new one.
		/// </summary>
		public void KillPanel<T>(object key) where T : UIElement
		{
			Tuple<Type, object> id = Tuple.Create(typeof(T), key);
			UIElement panel;
			if (_panels.TryGetValue(id, out panel))
			{
				_panels.Remove(id);
				_host.Children.Remove(panel);
			}
		}
	}
}
