namespace SYRIVO.Helper.WPF
{
	using System;
	using System.Drawing;
	using System.Reflection;
	using System.Windows;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;

	/// <summary>
	/// A WPF element for the tray icon, backed by the Windows Forms NotifyIcon. It shows the icon of the program's exe
	/// while its Visibility is Visible, raises MouseClick and MouseDoubleClick with MouseButtonEventArgs, opens its
	/// ContextMenu on a right click and shows its ToolTip text (at most 63 characters) as the icon's text.
	/// </summary>
	public class NotifyIcon : FrameworkElement
	{
		#region Fields

		public static readonly RoutedEvent MouseClickEvent = EventManager.RegisterRoutedEvent(
			"MouseClick", RoutingStrategy.Bubble, typeof(MouseButtonEventHandler), typeof(NotifyIcon));

		public static readonly RoutedEvent MouseDoubleClickEvent = EventManager.RegisterRoutedEvent(
			"MouseDoubleClick", RoutingStrategy.Bubble, typeof(MouseButtonEventHandler), typeof(NotifyIcon));

		private System.Windows.Forms.NotifyIcon _notifyIcon;

		#endregion

		#region Construct

		public NotifyIcon()
		{
			this._notifyIcon = new System.Windows.Forms.NotifyIcon();
			this._notifyIcon.Icon = Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
			this._notifyIcon.MouseClick += this.notifyIcon_MouseClick;
			this._notifyIcon.MouseDoubleClick += this.notifyIcon_MouseDoubleClick;
			this._notifyIcon.Visible = this.Visibility == Visibility.Visible;

			// Without Dispose the icon stays in the tray after the program has ended.
			this.Dispatcher.ShutdownStarted += (sender, e) => this._notifyIcon.Dispose();
		}

		#endregion

		#region Events

		/// <summary>
		/// Raised when the tray icon is clicked with any mouse button.
		/// </summary>
		public event MouseButtonEventHandler MouseClick
		{
			add { this.AddHandler(MouseClickEvent, value); }
			remove { this.RemoveHandler(MouseClickEvent, value); }
		}

		/// <summary>
		/// Raised when the tray icon is double-clicked with any mouse button.
		/// </summary>
		public event MouseButtonEventHandler MouseDoubleClick
		{
			add { this.AddHandler(MouseDoubleClickEvent, value); }
			remove { this.RemoveHandler(MouseDoubleClickEvent, value); }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Visibility shows or hides the tray icon; ToolTip sets its text.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (this._notifyIcon == null)
			{
				return;
			}

			if (e.Property == VisibilityProperty)
			{
				this._notifyIcon.Visible = (Visibility)e.NewValue == Visibility.Visible;
			}
			else if (e.Property == ToolTipProperty)
			{
				this._notifyIcon.Text = e.NewValue as string;
			}
		}

		private void notifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			MouseButton button = toMouseButton(e.Button);
			if (button == MouseButton.Right && this.ContextMenu != null)
			{
				this.ContextMenu.Placement = PlacementMode.MousePoint;
				this.ContextMenu.IsOpen = true;
			}

			this.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, button) { RoutedEvent = MouseClickEvent });
		}

		private void notifyIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, toMouseButton(e.Button)) { RoutedEvent = MouseDoubleClickEvent });
		}

		private static MouseButton toMouseButton(System.Windows.Forms.MouseButtons button)
		{
			switch (button)
			{
				case System.Windows.Forms.MouseButtons.Right:
					return MouseButton.Right;
				case System.Windows.Forms.MouseButtons.Middle:
					return MouseButton.Middle;
				case System.Windows.Forms.MouseButtons.XButton1:
					return MouseButton.XButton1;
				case System.Windows.Forms.MouseButtons.XButton2:
					return MouseButton.XButton2;
				default:
					return MouseButton.Left;
			}
		}

		#endregion
	}
}
