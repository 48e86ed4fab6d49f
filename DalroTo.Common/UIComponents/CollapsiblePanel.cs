/*
 * Builds a collapsible panel from two child controls: a header and a task list, both created in
 * InitializeComponent and found again by name in Controls on every access. Most display properties
 * only forward to the header. Clicking to collapse or expand flows from the header's Collapsed and
 * Expanded events into InternalCollapse and InternalExpand. These either resize at once or start
 * the shared animation timer, whose Tag holds the direction and whose ticks step Height until the
 * target is reached. UpdatePanel recomputes MinimumSize and the child positions from the border
 * flags, and nearly every change ends in it. Nested CollapsiblePanel children are tracked by last
 * height so that siblings below shift when one grows or shrinks.
 */
namespace DalroTo.Common.UIComponents
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// The Tag of each named child holds a bool that many members cast with (bool): for the header
	/// whether it is shown, and for the task list whether it currently holds any tasks.
	/// </summary>
	public class CollapsiblePanel : Panel
	{
		/// <summary>
		/// Flags may be combined. When thickness is added to heights, FrameBorder wins over
		/// HeadBorder, so Frame|Head counts two pixels, not three.
		/// </summary>
		[Flags]
		public enum PanelBorderStyle : uint
		{
			NoBorder    = 0,
			HeadBorder  = 0x00000001,
			FrameBorder = 0x00000002,
			TaskBorder  = 0x00000004
		};

		/// <summary>
		/// Stored in animationTimer.Tag so that AnimationTimer_Tick knows which way to step.
		/// </summary>
		protected enum TimerAction : uint
		{
			ActionCollapse  = 0x00000001,
			ActionExpand    = 0x00000002
		};

		/// <summary>
		/// A caller-held data object. AddTask copies its image, text and enabled state into a
		/// TaskItem and subscribes to Changed, so later setter calls refresh the displayed item.
		/// </summary>
		public class Task
		{
			public delegate void TaskChangedEventHandler(CollapsiblePanel.Task sender);
			public event TaskChangedEventHandler Changed;

			protected Image		image;
			protected string	text;
			protected Object	tag;
			protected bool		enabled;
			
			/// <summary>
			/// Copying the delegate to a local keeps a handler removed between the check and the
			/// call from causing a null invocation.
			/// </summary>
			protected void raise_Changed(CollapsiblePanel.Task sender)
			{
				TaskChangedEventHandler handler = Changed;
				if( null != handler )
				{
					handler(sender);
				}
			}

			public Task(Image image, string text, Object tag)
			{
				this.image = image;
				this.text = text;
				this.tag = tag;
				this.enabled = true;
			}
			/// <summary>
			/// Leaves tag null; TaskItem_Clicked still raises TaskClicked because it checks the
			/// Task itself, not its tag.
			/// </summary>
			public Task(Image image, string text)
			{
				this.image = image;
				this.text = text;
				this.enabled = true;
			}

			public Image TaskImage
			{
				get
				{
					return this.image;
				}
				set
				{
					this.image = value;
					if( null != Changed )
					{
						Changed( this );
					}
				}
			}
			public string TaskText
			{
				get
				{
					return this.text;
				}
				set
				{
					this.text = value;
					if( null != Changed )
					{
						Changed( this );
					}
				}
			}
			public bool Enabled
			{
				get
				{
					return this.enabled;
				}
				set
				{
					this.enabled = value;
					if( null != Changed )
					{
						Changed( this );
					}
				}
			}
			/// <summary>
			/// Unlike the other setters this raises no Changed, since the item does not display the
			/// tag.
			/// </summary>
			public Object Tag
			{
				get
				{
					return this.tag;
				}
				set
				{
					this.tag = value;
				}
			}
		}
		public delegate void PanelCollapsedEventHandler( CollapsiblePanel sender );
		public delegate void PanelExpandedEventHandler( CollapsiblePanel sender );
		public delegate void PanelTaskClickedEventHandler( CollapsiblePanel sender, CollapsiblePanel.Task task );
		public delegate void PanelHelpClickedEventHandler( CollapsiblePanel sender );
		public delegate void PanelItemsSizeChangedEventHandler( CollapsiblePanel sender );


		public event PanelCollapsedEventHandler		Collapsed;
		public event PanelExpandedEventHandler		Expanded;
		public event PanelTaskClickedEventHandler	TaskClicked;
		public event PanelHelpClickedEventHandler	HelpClicked;
		public event PanelItemsSizeChangedEventHandler ItemsSizeChanged;

		/// <summary>
		/// Each raise helper copies the event delegate to a local before the null check, like
		/// Task.raise_Changed.
		/// </summary>
		protected void raise_Collapsed(CollapsiblePanel sender)
		{
			PanelCollapsedEventHandler handler = Collapsed;
			if( null != handler )
			{
				handler(sender);
			}
		}
		protected void raise_Expanded(CollapsiblePanel sender)
		{
			PanelExpandedEventHandler handler = Expanded;
			if( null != handler )
			{
				handler(sender);
			}
		}
		protected void raise_TaskClicked(CollapsiblePanel sender, CollapsiblePanel.Task task)
		{
			PanelTaskClickedEventHandler handler = TaskClicked;
			if( null != handler )
			{
				handler(sender, task);
			}
		}
		protected void raise_HelpClicked(CollapsiblePanel sender)
		{
			PanelHelpClickedEventHandler handler = HelpClicked;
			if( null != handler )
			{
				handler(sender);
			}
		}
		protected void raise_ItemsSizeChanged(CollapsiblePanel sender)
		{
			PanelItemsSizeChangedEventHandler handler = ItemsSizeChanged;
			if( null != handler )
			{
				handler(sender);
			}
		}

		/// <summary>
		/// When false, InternalCollapse and InternalExpand resize in one step instead of starting
		/// the timer.
		/// </summary>
		protected bool				showAnimation;
		protected Timer				animationTimer;
		protected PanelBorderStyle	borderStyle;
		protected Pen				borderPen;
		/// <summary>
		/// Height to return to on expand; OnResize records it while expanded and idle, and
		/// UpdatePanel and OnResize never let it fall below the minimum height.
		/// </summary>
		protected int				expandedHeight;
		/// <summary>
		/// MinimumSize used while expanded; InternalCollapse saves it and InternalExpand restores
		/// it.
		/// </summary>
		protected Size				expandedMinSize;
		/// <summary>
		/// Last known height of each nested CollapsiblePanel child, used by OnControlResized to
		/// compute how far the siblings below must move.
		/// </summary>
		protected Dictionary<CollapsiblePanel, int> subPanelHeights;

		// constants
		protected const uint		ListBottomOffset = 5;
		/// <summary>
		/// Pixels per tick. Collapsing from 230 to a 25-pixel target gives 180, 130, 80, 30, 25,
		/// and a sixth tick finds the target and finishes, assuming nothing else constrains Height.
		/// </summary>
		protected const uint		AnimationResizeStep = 50;
		protected const uint		BorderSize = 1;

		protected const string		PanelName = "panelHeader";
		protected const string		TaskListName = "taskList";

		/// <summary>
		/// The setter discards the value it is given.
		/// </summary>
		public override bool AutoSize
		{
			get
			{
				return base.AutoSize;
			}
			set
			{
				// AutoSize size currently not supported
				base.AutoSize = false;
			}
		}

		/// <summary>
		/// The header's Tag mirrors this value, and PanelHeaderHeight reads it, so a hidden header
		/// reports height 0; this setter does not rerun the layout.
		/// </summary>
		[DefaultValue(true)]
		public bool ShowPanelHeader
		{
			get
			{
				return (bool)((CollapsiblePanelHeader)(Controls[PanelName])).Tag;
			}
			set
			{
				CollapsiblePanelHeader panelHeader = (CollapsiblePanelHeader)(Controls[PanelName]);
				panelHeader.Tag = value;
				panelHeader.Visible = value;
			}
		}
		public bool GradientEnabled
		{
			get
			{
				return ((CollapsiblePanelHeader)(Controls[PanelName])).GradientEnabled;
			}
			set
			{
				((CollapsiblePanelHeader)(Controls[PanelName])).GradientEnabled = value;
			}
		}

		[DefaultValue(true)]
		public bool ShowStateGlyph
		{
			get
			{
				return ((CollapsiblePanelHeader)(Controls[PanelName])).ShowStateGlyph;
			}
			set
			{
				((CollapsiblePanelHeader)(Controls[PanelName])).ShowStateGlyph = value;
				// Setters that call UpdatePanel rerun the layout from the header's current
				// MinimumSize; the image and gradient setters skip it.
				UpdatePanel();
			}
		}
		[DefaultValue(false)]
		public bool ShowAdditionalGlyph
		{
			get
			{
				return ((CollapsiblePanelHeader)(Controls[PanelName])).ShowAdditionalGlyph;
			}
			set
			{
				((CollapsiblePanelHeader)(Controls[PanelName])).ShowAdditionalGlyph = value;
				UpdatePanel();
			}
		}
		public Image AdditionalGlyphImage
		{
			get
			{
				return ((CollapsiblePanelHeader)(Controls[PanelName])).AdditionalGlyphImage;
			}
			set
			{
				((CollapsiblePanelHeader)(Controls[PanelName])).AdditionalGlyphImage = value;
			}
		}

		[DefaultValue("BoldCaptionText")]
		public string BoldText
		{
			get
			{
				return ((CollapsiblePanelHeader)(Controls[PanelName])).BoldText;
			}
			set
			{
				((CollapsiblePanelHeader)(Controls[PanelName])).BoldText = value;
				UpdatePanel();
			}
		}
		[DefaultValue("NormalCaptionText")]
		public string NormalText
		{
			get
			{
				return ((CollapsiblePanelHeader)(Controls[PanelName])).NormalText;
			}
			set
			{
				((CollapsiblePanelHeader)(Controls[PanelName])).NormalText = value;
				UpdatePanel();
			}
		}

		[DefaultValue(true)]
		public bool ShowHelpGlyph
		{
			get
			{
				return ((CollapsiblePanelHeader)(Controls[PanelName])).ShowHelpGlyph;
			}
			set
			{
				((CollapsiblePanelHeader)(Controls[PanelName])).ShowHelpGlyph = value;
				UpdatePanel();
			}
		}
		public Image HelpGlyphImage
		{
			get
			{
				return ((CollapsiblePanelHeader)(Controls[PanelName])).HelpGlyphImage;
			}
			set
			{
				((CollapsiblePanelHeader)(Controls[PanelName])).HelpGlyphImage = value;
			}
		}
		[DefaultValue("HelpText")]
		public string HelpText
		{
			get
			{
				return ((CollapsiblePanelHeader)(Controls[PanelName])).HelpText;
			}
			set
			{
				((CollapsiblePanelHeader)(Controls[PanelName])).HelpText = value;
				UpdatePanel();
			}
		}

		[DefaultValue(true)]
		public bool CollapseEnabled
		{
			get
			{
				return ((CollapsiblePanelHeader)(Controls[PanelName])).CollapseEnabled;
			}
			set
			{
				((CollapsiblePanelHeader)(Controls[PanelName])).CollapseEnabled = value;
				UpdatePanel();
			}
		}
		[DefaultValue(true)]
		public bool ShowAnimation
		{
			get
			{
				return this.showAnimation;
			}
			set
			{
				this.showAnimation = value;
			}
		}

		/// <summary>
		/// The value is the timer interval in milliseconds. Timer.Interval rejects zero with an
		/// exception, and it also rejects any value above int.MaxValue, which the unchecked cast
		/// turns negative.
		/// </summary>
		[DefaultValue(30)]
		public uint AnimationDelay
		{
			get
			{
				return (uint)this.animationTimer.Interval;
			}
			set
			{
				this.animationTimer.Interval = (int)value;
			}
		}

		/// <summary>
		/// Matches the value the constructor sets.
		/// </summary>
		[DefaultValue(PanelBorderStyle.FrameBorder | PanelBorderStyle.TaskBorder)]
		public PanelBorderStyle PanelBorder
		{
			get
			{
				return this.borderStyle;
			}
			set
			{
				this.borderStyle = value;
				UpdatePanel();
			}
		}

		public bool IsCollapsed
		{
			get
			{
				return ((CollapsiblePanelHeader)(Controls[PanelName])).IsCollapsed;
			}
		}

		/// <summary>
		/// Returns the header's bottom edge, not its height. With a frame border it includes the
		/// 1-pixel top offset, so a 24-pixel header gives 25.
		/// </summary>
		public int PanelHeaderHeight
		{
			get
			{
				Control panelHeader = Controls[PanelName];
				if( !(bool)panelHeader.Tag )
				{
					return 0;
				}
				return panelHeader.Top + panelHeader.Height;
			}
		}

		/// <summary>
		/// Measured from the list's left edge to the panel's right edge, so it includes the right
		/// frame pixel; it is 0 while there are no tasks.
		/// </summary>
		public int TaskListWidth
		{
			get
			{
				Control taskList = Controls[TaskListName];
				if( !(bool)taskList.Tag )
				{
					return 0;
				}
				return Width - taskList.Left;
			}
		}
		/// <summary>
		/// Subtracts the header's height, not its position; it is 0 while there are no tasks.
		/// </summary>
		public int TaskListHeight
		{
			get
			{
				Control panelHeader = Controls[PanelName];
				Control taskList = Controls[TaskListName];
				if( !(bool)taskList.Tag )
				{
					return 0;
				}
				return taskList.Height - panelHeader.Height;
			}
		}
		public int CustomTaskListWidth
		{
			get
			{
				TaskItemList taskList = (TaskItemList)Controls[TaskListName];
				if( null == taskList )
				{
					return 0;
				}
				return taskList.CustomMinimumWidth;
			}
			// The resize handlers are detached while the width changes, so resizes caused by
			// CustomMinimumWidth do not each run UpdatePanel and raise ItemsSizeChanged. One
			// UpdatePanel runs instead, and ItemsSizeChanged is not raised on this path.
			set
			{
				CollapsiblePanelHeader panelHeader = (CollapsiblePanelHeader)(Controls[PanelName]);
				TaskItemList taskList = (TaskItemList)(Controls[TaskListName]);
				if( null != taskList && null != panelHeader)
				{
					panelHeader.Resize -= new EventHandler(OnInternalControlResized);
					taskList.Resize -= new EventHandler(OnInternalControlResized);
					taskList.CustomMinimumWidth = value;
					UpdatePanel();
					panelHeader.Resize += new EventHandler(OnInternalControlResized);
					taskList.Resize += new EventHandler(OnInternalControlResized);
				}
			}
		}

		/// <summary>
		/// The dictionary is created before InitializeComponent because adding the children runs
		/// OnControlAdded. If initialisation throws, base.Dispose(true) releases the partly built
		/// control before the exception propagates.
		/// </summary>
		public CollapsiblePanel()
		{
			bool initSuccess = false;
			try
			{
				this.showAnimation = true;
				this.borderStyle = PanelBorderStyle.FrameBorder | PanelBorderStyle.TaskBorder;
				this.borderPen = new Pen(SystemColors.WindowFrame);
				
				this.expandedHeight = 0;
				this.subPanelHeights = new Dictionary<CollapsiblePanel, int>();
				
				InitializeComponent();
				initSuccess = true;
			}
			finally
			{
				if( !initSuccess )
				{
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		/// A null task is ignored. The item's Tag points back to the Task, which is how clicks,
		/// changes and RemoveTask map an item to its task. Adding the same Task twice creates a
		/// second item and a second Changed subscription.
		/// </summary>
		public void AddTask(CollapsiblePanel.Task task)
		{
			if( null != task)
			{
				CollapsiblePanelHeader panelHeader = (CollapsiblePanelHeader)(Controls[PanelName]);
				TaskItemList			taskList = (TaskItemList)(Controls[TaskListName]);

				TaskItem newTaskItem = new TaskItem();
				newTaskItem.TaskImage = task.TaskImage;
				newTaskItem.TaskText = task.TaskText;
				newTaskItem.Enabled = task.Enabled;
				newTaskItem.Tag = task;
				newTaskItem.TaskClicked += new TaskItem.TaskItemClickedEventHandler(TaskItem_Clicked);
				task.Changed += new CollapsiblePanel.Task.TaskChangedEventHandler(Task_Changed);
				taskList.AddTaskItem( newTaskItem );
				// Marks the list as non-empty; UpdatePanel and OnPaint include the list only while
				// this flag is true.
				taskList.Tag = true;
				taskList.Visible = true;

				UpdatePanel();
			}
		}
		/// <summary>
		/// Matches by reference through each item's Tag and removes only the first match. The loop
		/// breaks right after the removal, so the enumerator is never advanced over the changed
		/// collection. An unknown task removes nothing but still reruns the layout.
		/// </summary>
		public void RemoveTask(CollapsiblePanel.Task task)
		{
			if( null != task)
			{
				TaskItemList taskList = (TaskItemList)(Controls[TaskListName]);
				var controlEnumerator = taskList.Controls.GetEnumerator();
				try
				{
					while (controlEnumerator.MoveNext())
					{
						TaskItem taskItem = (TaskItem)controlEnumerator.Current;
						if( taskItem.Tag == task )
						{
							task.Changed -= new CollapsiblePanel.Task.TaskChangedEventHandler(Task_Changed);
							taskItem.TaskClicked -= new TaskItem.TaskItemClickedEventHandler(TaskItem_Clicked);
							taskList.RemoveTaskItem(taskItem);
							break;
						}
					}
				}
				finally
				{
					var disposable = controlEnumerator as IDisposable;
					if (disposable != null)
						disposable.Dispose();
				}
				// After the last task goes, the list is flagged empty and hidden, so the layout
				// again uses the header's size alone.
				if( 0 == taskList.Controls.Count )
				{
					taskList.Tag = false;
					taskList.Visible = false;
				}
				UpdatePanel();
			}
		}
		/// <summary>
		/// Every item is unsubscribed during the loop, and all items are removed afterwards in one
		/// call, so the collection is not changed while it is being enumerated. The cast assumes
		/// that every item came from AddTask and so has a Task tag.
		/// </summary>
		public void RemoveAllTasks()
		{
			TaskItemList taskList = (TaskItemList)(Controls[TaskListName]);
			var controlEnumerator = taskList.Controls.GetEnumerator();
			try
			{
				while (controlEnumerator.MoveNext())
				{
					TaskItem taskItem = (TaskItem)controlEnumerator.Current;
					((CollapsiblePanel.Task)taskItem.Tag).Changed -= new CollapsiblePanel.Task.TaskChangedEventHandler(Task_Changed);
					taskItem.TaskClicked -= new TaskItem.TaskItemClickedEventHandler(TaskItem_Clicked);
				}
			}
			finally
			{
				var disposable = controlEnumerator as IDisposable;
				if (disposable != null)
					disposable.Dispose();
			}
			taskList.RemoveAllTaskItems();
			taskList.Tag = false;
			taskList.Visible = false;
			UpdatePanel();
		}		

		/// <summary>
		/// Only the header's state is changed here. The panel itself resizes through the header's
		/// Collapsed and Expanded events, which InitializeComponent wires to InternalCollapse and
		/// InternalExpand.
		/// </summary>
		public void Collapse()
		{
			((CollapsiblePanelHeader)(Controls[PanelName])).Collapse();
		}
		public void Expand()
		{
			((CollapsiblePanelHeader)(Controls[PanelName])).Expand();
		}
		
		/// <summary>
		/// On the animated path the Tag is set before the timer is enabled, so the first tick reads
		/// the right action. Child controls stay disabled, and Expanded is raised only once a tick
		/// reaches expandedHeight.
		/// </summary>
		protected void InternalExpand()
		{
			if( showAnimation )
			{
				animationTimer.Tag = TimerAction.ActionExpand;
				animationTimer.Enabled = true;
				// Once the timer runs, so that a height the minimum forces is not taken as the
				// expanded height.
				MinimumSize = expandedMinSize;
			}
			else
			{
				// Without animation the saved height is applied first, then the saved minimum,
				// then the children are re-enabled before listeners hear Expanded.
				Height = expandedHeight;
				MinimumSize = expandedMinSize;
				EnableControls(true);
				UpdatePanel();
				raise_Expanded(this);
			}
		}
		/// <summary>
		/// The expanded MinimumSize is saved before it is lowered to the header height plus
		/// borders. Height could not drop below the old minimum otherwise, and InternalExpand
		/// restores the saved value.
		/// </summary>
		protected void InternalCollapse()
		{
			CollapsiblePanelHeader panelHeader = (CollapsiblePanelHeader)(Controls[PanelName]);
			EnableControls(false);				// Disable Controls (TaskItemList is disabled by flag)

			// Default constraint
			expandedMinSize = MinimumSize;
			// Only the height is lowered; the expanded minimum width is kept. For example, a
			// 24-pixel header minimum with a frame border gives a collapsed minimum of 26.
			Size collapsedMinSize = expandedMinSize;
			collapsedMinSize.Height = panelHeader.MinimumSize.Height;
			PanelBorderStyle borders = borderStyle;

			if( ((uint)borders & (uint)PanelBorderStyle.FrameBorder) != 0 )
			{
				collapsedMinSize.Height += (int)(2 * BorderSize);
			}
			else if( ((uint)borders & (uint)PanelBorderStyle.HeadBorder) != 0 )
			{
				collapsedMinSize.Height += (int)(1 * BorderSize);
			}
			MinimumSize = collapsedMinSize;

			// SetPanel
			if( showAnimation )
			{
				// The Tag is set before Enabled for the same reason as in InternalExpand.
				animationTimer.Tag = TimerAction.ActionCollapse;
				animationTimer.Enabled = true;
			}
			else
			{
				// Children stay disabled after an immediate collapse; only an expand re-enables
				// them.
				Height = collapsedMinSize.Height;
				UpdatePanel();
				raise_Collapsed(this);
			}
		}

		/// <summary>
		/// The header is added first and the task list second. Their Tags start as true (shown) and
		/// false (empty), and the list starts hidden. Resizes of either child rerun the layout
		/// through OnInternalControlResized. Neither child is an exact CollapsiblePanel, so
		/// OnControlAdded does not track them.
		/// </summary>
		protected void InitializeComponent()
		{
			CollapsiblePanelHeader  panelHeader = new CollapsiblePanelHeader();

			TaskItemList taskList = new TaskItemList();

			this.animationTimer = new Timer();
			this.SuspendLayout();

			this.Controls.Add(panelHeader);
			this.Controls.Add(taskList);

			animationTimer.Enabled = false;
			animationTimer.Interval = 30;
			animationTimer.Tick += new EventHandler(AnimationTimer_Tick);
			panelHeader.Name = PanelName;
			panelHeader.TabStop = true;
			panelHeader.TabIndex = 0;
			panelHeader.Visible = true;
			panelHeader.Tag = true;
			panelHeader.Collapsed += new CollapsiblePanelHeader.PanelCollapsedEventHandler(PanelHeader_Collapsed);
			panelHeader.Expanded += new CollapsiblePanelHeader.PanelExpandedEventHandler(PanelHeader_Expanded);
			panelHeader.HelpClicked += new CollapsiblePanelHeader.PanelHelpClickedEventHandler(PanelHeader_HelpClicked);
			panelHeader.Resize +=new EventHandler(OnInternalControlResized);
			taskList.Name = TaskListName;
			taskList.TabStop = true;
			taskList.TabIndex = 1;
			taskList.Visible = false;
			taskList.Tag = false;

			taskList.Resize +=new EventHandler(OnInternalControlResized);

			// must be at very end of whole panel-initialization!
			this.DoubleBuffered = true;
			this.BackColor = Color.Transparent;
			this.ResumeLayout(false);
			UpdatePanel();
		}

		/// <summary>
		/// Task items are toggled through SubTasksEnabled. Every other child except the header and
		/// the task list gets Enabled set, so the header itself stays enabled while collapsed.
		/// </summary>
		protected void EnableControls([MarshalAs(UnmanagedType.U1)] bool enable)
		{
			TaskItemList taskList = (TaskItemList)(Controls[TaskListName]);
			if( null != taskList )
			{
				taskList.SubTasksEnabled = enable;
			}
			var controlEnumerator = Controls.GetEnumerator();
			try
			{
				while (controlEnumerator.MoveNext())
				{
					Control control = (Control)controlEnumerator.Current;
					if( 0 != string.Compare(control.Name, PanelName) && 0 != string.Compare(control.Name, TaskListName) )
					{
						control.Enabled = enable;
					}
				}
			}
			finally
			{
				var disposable = controlEnumerator as IDisposable;
				if (disposable != null)
					disposable.Dispose();
			}
		}

		/// <summary>
		/// Computes the minimum size from the header and list minimums plus border pixels, and adds
		/// the list's preferred height when expanded. It records expandedMinSize, then places the
		/// header at the left and the list to its right. Setting MinimumSize above the current size
		/// enlarges the control, which runs OnResize and so this method again.
		/// </summary>
		protected void UpdatePanel()
		{
			CollapsiblePanelHeader panelHeader = (CollapsiblePanelHeader)(Controls[PanelName]);
			TaskItemList taskList = (TaskItemList)(Controls[TaskListName]);
			
			if( null != taskList && null != panelHeader)
			{
				// Default constraint
				// Task items take the header's minimum height, so rows line up with the header.
				taskList.MinimumTaskHeight = (uint)panelHeader.MinimumSize.Height;

				Size panelMinSize = new Size(0, 0);
				if( !(bool)taskList.Tag )
					panelMinSize = panelHeader.MinimumSize;
				else									// Set size of taskList before (adapt to actual)
				{
					// The header and list sit side by side, so their widths add and the taller
					// height wins. For example, 100x24 and 80x20 give 180x24.
					panelMinSize.Width = panelHeader.MinimumSize.Width + taskList.MinimumSize.Width;
					panelMinSize.Height = Math.Max(panelHeader.MinimumSize.Height, taskList.MinimumSize.Height);
				}
				PanelBorderStyle  borders = borderStyle;
				if( ((uint)borders & (uint)PanelBorderStyle.FrameBorder) != 0 )
				{
					panelMinSize.Height += (int)(2 * BorderSize);
				}
				else if( ((uint)borders & (uint)PanelBorderStyle.HeadBorder) != 0 )
				{
					panelMinSize.Height += (int)(1 * BorderSize);
				}
				// A frame adds 2 width pixels, plus 1 for the divider between header and list when
				// TaskBorder is set and tasks exist. Without a frame, the task border adds 2. For
				// example, 180 becomes 183 under Frame|Task.
				if( ((uint)borders & (uint)PanelBorderStyle.FrameBorder) != 0 )
				{
					panelMinSize.Width += (int)(2 * BorderSize);
					if( ((uint)borders & (uint)PanelBorderStyle.TaskBorder) != 0 && (bool)taskList.Tag )
					{
						panelMinSize.Width += (int)(1 * BorderSize);
					}
				}
				else if( ((uint)borders & (uint)PanelBorderStyle.TaskBorder) != 0 && (bool)taskList.Tag )
				{
					panelMinSize.Width += (int)(2 * BorderSize);
				}

				if( !this.IsCollapsed )
				{
					// Size of subtasks
					if( (bool)taskList.Tag )
					{
						// adapt taskList to required (max) heigth of tasklist
						panelMinSize.Height += (int)(taskList.PreferredHeight);
						panelMinSize.Height += (int)(ListBottomOffset);
					}

					// The current MinimumSize is kept when larger, so while expanded this method
					// never lowers the minimum.
					if( MinimumSize.Width > panelMinSize.Width )
					{
						panelMinSize.Width = MinimumSize.Width;
					}
					if( MinimumSize.Height > panelMinSize.Height)
					{
						panelMinSize.Height = MinimumSize.Height;
					}

					expandedMinSize = panelMinSize;
					// Keeps the height used on expand from falling below the new minimum.
					if( this.expandedHeight < panelMinSize.Height )
					{
						expandedHeight = panelMinSize.Height;
					}
				}
				// While collapsed, the minimum is the header/list size plus borders, without the
				// list's preferred height.
				MinimumSize = panelMinSize;

				// Position Header
				Size panelHeaderSize = new Size(0, 0);
				Point panelHeaderPos = new Point(0, 0);
				// The header takes its own minimum height, or the list's minimum height when tasks
				// exist and it is taller. The header is told this as PreferredHeight, or 0
				// otherwise.
				panelHeaderSize.Height = panelHeader.MinimumSize.Height;
				if( ((bool)taskList.Tag) && (taskList.MinimumSize.Height > panelHeaderSize.Height) )
				{
					panelHeader.PreferredHeight = (uint)taskList.MinimumSize.Height;
					panelHeaderSize.Height = taskList.MinimumSize.Height;
				}
				else panelHeader.PreferredHeight = 0;

				if( (uint)borders != 0 && borders != PanelBorderStyle.TaskBorder )
				{
					// For Width 300, a 100-pixel list and Frame|Task, the header sits at (1,1)
					// with width 300-2-100-1 = 197.
					if( ((uint)borders & (uint)PanelBorderStyle.FrameBorder) != 0 )
					{
						panelHeaderPos.X += (int)(1 * BorderSize);
						panelHeaderPos.Y += (int)(1 * BorderSize);
						panelHeaderSize.Width = Width - (int)(2 * BorderSize);
						int tasklistOffset = (bool)taskList.Tag ? taskList.Width : 0;
						panelHeaderSize.Width -= tasklistOffset;
						if( ((bool)taskList.Tag) && 0 != ((uint)borders & (uint)PanelBorderStyle.TaskBorder) )
						{
							panelHeaderSize.Width -= (int)(1 * BorderSize);
						}
					}
					else if( ((uint)borders & (uint)PanelBorderStyle.HeadBorder) != 0 )
					{
						// A head border only moves the header down by 1 pixel; the width loses the
						// list width, and 2 more when TaskBorder is set.
						panelHeaderPos.Y += (int)BorderSize;
						panelHeaderSize.Width = Width;
						int tasklistOffset = (bool)taskList.Tag ? taskList.Width : 0;
						panelHeaderSize.Width -= tasklistOffset;
						if( ((bool)taskList.Tag) && 0 != ((uint)borders & (uint)PanelBorderStyle.TaskBorder) )
						{
							panelHeaderSize.Width -= (int)(2 * BorderSize);
						}
					}
				}
				else
				{
					panelHeaderSize.Width = Width;
					int tasklistOffset = (bool)taskList.Tag ? taskList.Width : 0;
					panelHeaderSize.Width -= tasklistOffset;
					if( ((bool)taskList.Tag) && 0 != ((uint)borders & (uint)PanelBorderStyle.TaskBorder) )
					{
						panelHeaderSize.Width -= (int)(2 * BorderSize);
					}
				}

				panelHeader.Location = panelHeaderPos;
				panelHeader.Size = panelHeaderSize;

				// Subtasks
				Point taskListPos = new Point(0, 0);
				// This uses the width the header actually accepted, not the requested one. In the
				// example above the list lands at 197+1+1 = 199 and spans to 298, leaving 299 for
				// the right frame. Only the list's location is set here, never its size.
				taskListPos.X = panelHeader.Width + panelHeaderPos.X;		// due to border rendering
				if( 0 != ((uint)borders & (uint)PanelBorderStyle.TaskBorder) )
				{
					taskListPos.X += (int)(1 * BorderSize);
				}
				if( ((uint)borders & (uint)PanelBorderStyle.FrameBorder) != 0 || ((uint)borders & (uint)PanelBorderStyle.HeadBorder) != 0)
				{
					taskListPos.Y += (int)(1 * BorderSize);
				}
				taskList.Location = taskListPos;
				
				Invalidate();
			}
		}

		/// <summary>
		/// Only children whose type is exactly CollapsiblePanel are tracked, not subclasses. Their
		/// height at insertion becomes the baseline for OnControlResized.
		/// </summary>
		protected override void OnControlAdded(ControlEventArgs e)
		{
			if( e.Control.GetType() == typeof(CollapsiblePanel) )
			{
				this.subPanelHeights.Add( (CollapsiblePanel)e.Control, e.Control.Height );
				e.Control.Resize +=new EventHandler(OnControlResized);
			}
			base.OnControlAdded(e);
		}

		protected override void OnControlRemoved(ControlEventArgs e)
		{
			if( e.Control.GetType() == typeof(CollapsiblePanel) )
			{
				this.subPanelHeights.Remove( (CollapsiblePanel)e.Control );
				e.Control.Resize -= new EventHandler(OnControlResized);
			}
			base.OnControlRemoved(e);
		}
		/// <summary>
		/// Heights reached while collapsed or mid-animation are not recorded, so only settled
		/// expanded heights become the height to return to.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if( !this.IsCollapsed && !this.animationTimer.Enabled )
			{
				this.expandedHeight = this.Height;
			}

			// The stored height is then clamped up to the minimum, so expanding never targets less
			// than MinimumSize allows.
			Size actMinimum = MinimumSize;
			if( this.expandedHeight < actMinimum.Height )
			{
				expandedHeight = MinimumSize.Height;
			}
			
			UpdatePanel();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// The pen is rebuilt when the system WindowFrame colour no longer matches, so the
			// borders follow system colour changes.
			if( borderPen.Color != SystemColors.WindowFrame )
			{
				borderPen?.Dispose();
				borderPen = new Pen(SystemColors.WindowFrame);
			}
			base.OnPaint(e);
			if( (uint)this.borderStyle == 0 )
			{
				return;
			}
			PanelBorderStyle borders = borderStyle;
			if( ((uint)borders & (uint)PanelBorderStyle.HeadBorder) != 0 )
			{
				e.Graphics.DrawLine(borderPen, 0, 0, Width - 1, 0);
			}
			if( ((uint)borders & (uint)PanelBorderStyle.FrameBorder) != 0 )
			{
				e.Graphics.DrawRectangle(borderPen, 0, 0, Width-1, Height-1);
			}
			if( ((uint)borders & (uint)PanelBorderStyle.TaskBorder) != 0 )
			{
				CollapsiblePanelHeader panelHeader = (CollapsiblePanelHeader)(Controls[PanelName]);
				TaskItemList taskList = (TaskItemList)(Controls[TaskListName]);
				if( (bool)taskList.Tag )
				{
					// The rectangle starts 1 pixel left of the list to draw the divider. Its
					// height is capped at Height-1, so its bottom edge stays inside the panel.
					e.Graphics.DrawRectangle(borderPen, taskList.Left - 1, 0, taskList.Width + 1, Math.Min(taskList.Height + 1, Height - 1));
				}
			}
		}

		/// <summary>
		/// Subscribed only for tracked CollapsiblePanel children. The panel widens so the child
		/// fits with 1 spare pixel. Every sibling whose Top is below the resized child moves by the
		/// height difference. For example, a child at Top 30 growing from 40 to 100 moves a sibling
		/// at Top 80 to 140.
		/// </summary>
		protected void OnControlResized(Object sender, EventArgs resizeArgs)
		{
			CollapsiblePanel panel = (CollapsiblePanel)sender;
			if( (panel.Width + panel.Left) > this.Width )
			{
				Width = panel.Width + panel.Left + 1;
			}

			if( this.subPanelHeights.ContainsKey( panel ) )
			{
				int actHeight = panel.Height;
				int oldHeight = this.subPanelHeights[panel];
				int offset = actHeight - oldHeight;
				if( offset != 0 )
				{
					var controlEnumerator = Controls.GetEnumerator();
					try
					{
						while (controlEnumerator.MoveNext())
						{
							Control control = (Control)controlEnumerator.Current;
							if( control == sender )
								continue;
							if( control.Top > panel.Top )
							{
								control.Top += offset;
							}
						}
					}
					finally
					{
						var disposable = controlEnumerator as IDisposable;
						if (disposable != null)
							disposable.Dispose();
					}
					// The new height becomes the next baseline. The stored expanded height moves
					// by the same offset, but the visible height changes only while expanded.
					this.subPanelHeights[panel] = actHeight;
					this.expandedHeight += offset;
					if( !this.IsCollapsed )
					{
						this.Height += offset;
						Invalidate();
					}
				}
			}
		}
		/// <summary>
		/// Any size change of the header or task list reruns the layout and notifies listeners
		/// through ItemsSizeChanged.
		/// </summary>
		protected void OnInternalControlResized(Object sender, EventArgs resizeArgs)
		{
			UpdatePanel();
			raise_ItemsSizeChanged(this);
		}
		
		protected void PanelHeader_Collapsed(Object sender)
		{
			InternalCollapse();
		}
		protected void PanelHeader_Expanded(Object sender)
		{
			InternalExpand();
		}
		protected void PanelHeader_HelpClicked(Object sender)
		{
			raise_HelpClicked(this);
		}
		/// <summary>
		/// The item's Tag is the Task set by AddTask; a null Tag raises nothing.
		/// </summary>
		protected void TaskItem_Clicked(Object sender)
		{
			CollapsiblePanel.Task task = (CollapsiblePanel.Task)((TaskItem)sender).Tag;
			if( null != task )
			{
				raise_TaskClicked(this, task);
			}
		}

		protected void AnimationTimer_Tick(Object sender, EventArgs e)
		{
			// The timer is no component of the panel and outlives it: a disposed panel has no header to animate.
			if( this.IsDisposed )
			{
				this.animationTimer.Enabled = false;
				return;
			}
			// Valid because both InternalCollapse and InternalExpand set the Tag before enabling
			// the timer.
			TimerAction action = (TimerAction)this.animationTimer.Tag;

			if( action == TimerAction.ActionCollapse )
			{
				// Check boundaries
				int collapsedHeight = ((CollapsiblePanelHeader)(Controls[PanelName])).Height;
				PanelBorderStyle borders = borderStyle;
				if( ((uint)borders & (uint)PanelBorderStyle.FrameBorder) != 0 )
				{
					collapsedHeight += (int)(2 * BorderSize);
				}
				else if( ((uint)borders & (uint)PanelBorderStyle.HeadBorder) != 0 )
				{
					collapsedHeight += (int)(1 * BorderSize);
				}

				if( Height > collapsedHeight )
				{
					// Math.Min shrinks the last step so that Height lands exactly on the target.
					// The uint cast is never given a negative value, because Height exceeds the
					// target here.
					Height -= (int)(Math.Min( (uint)(Height - collapsedHeight ), AnimationResizeStep) );
				}
				else
				{
					// At the target, the timer stops before UpdatePanel runs and Collapsed is
					// raised.
					this.animationTimer.Enabled = false;
					UpdatePanel();
					raise_Collapsed(this);
				}
			}
			else if( action == TimerAction.ActionExpand )
			{
				if( Height < expandedHeight )
				{
					Height += (int)(Math.Min( (uint)(expandedHeight - Height), AnimationResizeStep) );
				}
				else
				{
					// The timer is disabled before UpdatePanel, so a resize that UpdatePanel
					// causes is again recorded as expandedHeight by OnResize, provided the header
					// no longer reports collapsed.
					this.animationTimer.Enabled = false;
					EnableControls(true);
					UpdatePanel();
					raise_Expanded(this);
				}
			}
		}

		/// <summary>
		/// Copies the task's current values into the first item tagged with it and reruns the
		/// layout. A task with no matching item changes nothing.
		/// </summary>
		protected void Task_Changed(CollapsiblePanel.Task sender)
		{
			TaskItemList taskList = (TaskItemList)(Controls[TaskListName]);
			var controlEnumerator = taskList.Controls.GetEnumerator();
			try
			{
				while (controlEnumerator.MoveNext())
				{
					TaskItem taskItem = (TaskItem)controlEnumerator.Current;
					if( taskItem.Tag == sender )
					{
						taskItem.TaskImage = sender.TaskImage;
						taskItem.TaskText = sender.TaskText;
						taskItem.Enabled = sender.Enabled;
						UpdatePanel();
						break;
					}
				}
			}
			finally
			{
				var disposable = controlEnumerator as IDisposable;
				if (disposable != null)
					disposable.Dispose();
			}
		}
	}
}
