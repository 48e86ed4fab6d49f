/*
 * Stacks TaskItem controls vertically in the order they are added and sizes itself to fit them.
 * The first item added becomes the main task. The main task's height sets the list's minimum
 * height, and SubTasksEnabled skips it. Adding, removing and the property setters all end in
 * UpdateDimensions, which raises every item to at least MinimumTaskHeight, restacks the items
 * without gaps and sets the list's size and minimum size. Painting checks whether the system menu
 * font has changed and, if so, refreshes every item and resizes the list.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DalroTo.Common.UIComponents
{
	internal class TaskItemList : UserControl
	{
		protected TaskItem mainTask;

		/// <summary>
		/// Holds the sum of all item heights from the last UpdateDimensions, or 0 when there are no
		/// items.
		/// </summary>
		protected uint preferredHeight;

		protected uint minimumTaskHeight;

		/// <summary>
		/// A value of 0 means there is no custom width.
		/// </summary>
		protected int customMinWidth;

		protected Font referenceFont;

		protected const uint InitialWidth = 10u;

		protected const uint InitialHeight = 10u;

		public uint PreferredHeight
		{
			get
			{
				return preferredHeight;
			}
		}

		public uint MinimumTaskHeight
		{
			get
			{
				return minimumTaskHeight;
			}
			set
			{
				minimumTaskHeight = value;
				UpdateDimensions();
			}
		}

		public bool SubTasksEnabled
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// Returns true if any item other than the main task is enabled, and false when
				// there are no such items.
				bool anyEnabled = false;
				IEnumerator enumerator = base.Controls.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						// Every child is cast to TaskItem, so the list must hold only task items.
						TaskItem taskItem = (TaskItem)enumerator.Current;
						if (taskItem != mainTask)
						{
							anyEnabled |= taskItem.Enabled;
						}
					}
				}
				finally
				{
					if (enumerator is IDisposable disposable)
					{
						disposable.Dispose();
					}
				}
				return anyEnabled;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				IEnumerator enumerator = base.Controls.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						TaskItem taskItem = (TaskItem)enumerator.Current;
						if (taskItem == mainTask)
						{
							continue;
						}
						if (value)
						{
							// Enabling restores each item's own state from the object in its Tag,
							// so an item disabled there stays disabled. Every non-main item must
							// carry that object in Tag.
							CollapsiblePanel.Task task = (CollapsiblePanel.Task)taskItem.Tag;
							taskItem.Enabled = task.Enabled;
						}
						else
						{
							taskItem.Enabled = value;
						}
					}
				}
				finally
				{
					if (enumerator is IDisposable disposable)
					{
						disposable.Dispose();
					}
				}
			}
		}

		public int CustomMinimumWidth
		{
			get
			{
				return customMinWidth;
			}
			set
			{
				// A value that is not wider than the current minimum width clears the custom
				// width. Example: with items 120 wide, 100 gives 0 and 150 is kept.
				if (value > base.MinimumSize.Width)
				{
					customMinWidth = value;
				}
				else
				{
					customMinWidth = 0;
				}
				UpdateDimensions();
			}
		}

		public TaskItemList()
		{
			bool initSuccess = false;
			try
			{
				InitializeComponent();
				initSuccess = true;
			}
			finally
			{
				if (!initSuccess)
				{
					Dispose(disposing: true);
				}
			}
		}

		public void AddTaskItem(TaskItem task)
		{
			// The new item goes below the lowest existing one. The existing items are renumbered
			// 0, 1, 2 and so on for tab order, so the new item comes last.
			int nextTop = 0;
			uint tabIndex = 0u;
			foreach (TaskItem control in base.Controls)
			{
				nextTop = Math.Max(nextTop, control.Top + control.Height);
				control.TabIndex = (int)tabIndex++;
			}
			base.SuspendLayout();
			base.Controls.Add(task);
			task.Location = new Point(0, nextTop);
			task.TabIndex = (int)tabIndex;
			task.TabStop = true;
			task.Visible = true;
			task.Height = (int)Math.Max((uint)task.MinimumSize.Height, minimumTaskHeight);
			base.ResumeLayout(performLayout: false);
			// The first item added becomes the main task.
			if (mainTask == null)
			{
				mainTask = task;
			}
			UpdateDimensions();
		}

		public void RemoveTaskItem(TaskItem task)
		{
			bool found = false;
			uint previousTop = 0u;
			uint tabIndex = 0u;
			base.SuspendLayout();
			IEnumerator enumerator = base.Controls.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					TaskItem taskItem = (TaskItem)enumerator.Current;
					// Each item after the removed one takes the previous item's top. Example: tops
					// 0, 20, 40 with the first item removed become 0, 20. The remaining items are
					// renumbered for tab order whether or not the item is found.
					if (task == taskItem)
					{
						found = true;
						previousTop = (uint)taskItem.Top;
					}
					else
					{
						taskItem.TabIndex = (int)tabIndex++;
						if (!found)
						{
							continue;
						}
					}
					if (task != taskItem)
					{
						int top = taskItem.Top;
						taskItem.Top = (int)previousTop;
						previousTop = (uint)top;
					}
				}
			}
			finally
			{
				if (enumerator is IDisposable disposable)
				{
					disposable.Dispose();
				}
			}
			if (found)
			{
				base.Controls.Remove(task);
				base.ResumeLayout(performLayout: false);
				if (mainTask == task)
				{
					// The first remaining child becomes the main task, or null when the list is
					// empty.
					mainTask = ((base.Controls.Count != 0) ? ((TaskItem)base.Controls[0]) : null);
				}
				UpdateDimensions();
			}
			else
			{
				base.ResumeLayout(performLayout: false);
			}
		}

		public void RemoveAllTaskItems()
		{
			base.SuspendLayout();
			base.Controls.Clear();
			base.ResumeLayout(performLayout: false);
			mainTask = null;
			UpdateDimensions();
		}

		protected void InitializeComponent()
		{
			base.Name = "TaskItemList";
			base.Cursor = Cursors.Hand;
			base.MinimumSize = new Size((int)InitialWidth, (int)InitialHeight);
			base.BackColor = Color.Transparent;
			base.DoubleBuffered = true;
			referenceFont = SystemFonts.MenuFont;
			minimumTaskHeight = 0u;
			preferredHeight = 0u;
			customMinWidth = 0;
		}

		protected void UpdateDimensions()
		{
			preferredHeight = 0u;
			int width = (int)InitialWidth;
			int minHeight = (int)InitialHeight;
			if (mainTask != null)
			{
				// The minimum height is the larger of the main task's minimum height and
				// MinimumTaskHeight. With no main task it stays at 10.
				if (mainTask.MinimumSize.Height > (int)minimumTaskHeight)
				{
					minHeight = mainTask.MinimumSize.Height;
				}
				else
				{
					minHeight = (int)minimumTaskHeight;
				}
			}
			IEnumerator enumerator = base.Controls.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					TaskItem taskItem = (TaskItem)enumerator.Current;
					// The width is that of the widest item, but never less than 10.
					width = Math.Max(width, taskItem.Width);
					if (taskItem.MinimumSize.Height > (int)minimumTaskHeight)
					{
						taskItem.Height = taskItem.MinimumSize.Height;
					}
					else
					{
						taskItem.Height = (int)minimumTaskHeight;
					}
					preferredHeight += (uint)taskItem.Height;
				}
			}
			finally
			{
				if (enumerator is IDisposable disposable)
				{
					disposable.Dispose();
				}
			}
			// This second pass stacks the items from top 0 using the heights just set, so they sit
			// without gaps.
			uint top = 0u;
			IEnumerator enumerator2 = base.Controls.GetEnumerator();
			try
			{
				while (enumerator2.MoveNext())
				{
					TaskItem taskItem = (TaskItem)enumerator2.Current;
					taskItem.Top = (int)top;
					top += (uint)taskItem.Height;
				}
			}
			finally
			{
				if (enumerator2 is IDisposable disposable2)
				{
					disposable2.Dispose();
				}
			}
			if (customMinWidth > width)
			{
				width = customMinWidth;
			}
			base.MinimumSize = new Size(width, minHeight);
			// Example: items 22 and 30 high give a height of 52, and an empty list falls back to
			// 10.
			uint height = ((preferredHeight > 0) ? preferredHeight : ((uint)minHeight));
			base.Size = new Size(width, (int)height);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// On most paints only this font comparison runs, and the refresh happens once after
			// each change to the system menu font.
			if (!referenceFont.Equals(SystemFonts.MenuFont))
			{
				referenceFont = SystemFonts.MenuFont;
				IEnumerator enumerator = base.Controls.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						((TaskItem)enumerator.Current).UpdateUI();
					}
				}
				finally
				{
					if (enumerator is IDisposable disposable)
					{
						disposable.Dispose();
					}
				}
				UpdateDimensions();
			}
		}
	}
}
