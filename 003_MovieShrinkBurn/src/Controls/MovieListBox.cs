/*
 * A ListBox that handles two kinds of drag and drop: reordering its own items, and accepting files
 * dragged in from outside. The files are passed on through the bubbling OnFileDrop routed event. A
 * left mouse press records the start point and the item under the cursor. A mouse move past the
 * system drag distance starts DoDragDrop, with that item stored under a private data format. While
 * the drag is over the list, the handlers scroll near the edges and mark the hovered item as the
 * Before or After drop target. A drop on another item calls Move on the ItemsSource. EndDragMode
 * resets the shared drag fields when the button is released, when a modifier key is held at a
 * press, and when the button turns out to be up during a move.
 */
using System;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Reflection;
using System.Security.Permissions;
using System.ComponentModel;
using System.Windows.Media;
using MovieShrinkBurn.Classes;

namespace MovieShrinkBurn.Controls
{
    public class MovieListBox : ListBox
    {
        /// <summary>
        /// Carries the path strings taken from DataFormats.FileDrop when files or folders are
        /// dropped on the list.
        /// </summary>
        public class FileDropRoutedEventArgs : RoutedEventArgs
        {
            public FileDropRoutedEventArgs(RoutedEvent routedEvent, string[] aDroppedPaths)
                : base(routedEvent)
            {
                DroppedPaths = aDroppedPaths;
            }

            public FileDropRoutedEventArgs(RoutedEvent routedEvent, object source, string[] aDroppedPaths)
                : base(routedEvent, source)
            {
                DroppedPaths = aDroppedPaths;
            }

            public string[] DroppedPaths { get; set; }
        }

        public delegate void FileDropHandler(object sender, MovieListBox.FileDropRoutedEventArgs e);

        /// <summary>
        /// Bubble routing lets any ancestor element handle a file drop without holding a reference
        /// to this list.
        /// </summary>
        public static readonly RoutedEvent OnFileDropEvent =
            EventManager.RegisterRoutedEvent("OnFileDrop", RoutingStrategy.Bubble, typeof(FileDropHandler), typeof(MovieListBox));

        /// <summary>
        /// The presence of this data format is what tells a reorder drag apart from a file drop.
        /// Only this control's mouse-move handler puts data under it.
        /// </summary>
        private static readonly string REORDER_FORMAT_MARKER = "TrackListView.Reorder";

        /// <summary>
        /// Set on a plain left press while reordering is allowed. A non-null value means a drag may
        /// begin once the mouse moves far enough.
        /// </summary>
        private MovieListBoxItem m_draggedItem = null;
        /// <summary>
        /// Stays -1 until a drag actually starts. The hovered item's index is compared with it to
        /// pick a Before or After position.
        /// </summary>
        private int m_draggedItemIndex = -1;
        /// <summary>
        /// The item currently flagged IsUnderDragCursor, kept so that the flag can be cleared when
        /// the cursor moves on or the drag ends.
        /// </summary>
        private MovieListBoxItem m_dragHoveredItem = null;
        private Point dragStartPoint;

        public MovieListBox()
        {
            // Draw item performance tricks
            VirtualizingStackPanel.SetVirtualizationMode(this, VirtualizationMode.Recycling);

            // Apply new ItemContainerStyle
            if (this.ItemContainerStyle == null)
            {
                // HACK: needed for setting new item template to all item containers
                // Style and ControlTemplate is needed because WPF Style gets higher priority than Template set 
                //    in container control;  see http://msdn.microsoft.com/en-us/library/ms748926.aspx
                Style style = new Style();

                // The template holds only a ContentPresenter, so each item shows its bound content
                // without the default ListBoxItem look.
                ControlTemplate controlTemplate = new ControlTemplate(typeof(MovieListBoxItem));
                controlTemplate.VisualTree = new FrameworkElementFactory(typeof(ContentPresenter));

                Setter setter = new Setter(Control.TemplateProperty, controlTemplate);
                style.Setters.Add(setter);

                this.ItemContainerStyle = style;
            }

            // Initialize drag props
            m_draggedItem = null;
            m_draggedItemIndex = -1;
            m_dragHoveredItem = null;
            base.AllowDrop |= this.AllowReorder;
        }

        /// <summary>
        /// Use overridden container.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Every container is a MovieListBoxItem, which is what the drag code's
            // FindAnchestor<MovieListBoxItem> lookups and its casts of the drag data rely on.
            return new MovieListBoxItem();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
        }

        /// <summary>
        /// OnFileDrop event; raised when files or folders have been dropped to list view
        /// </summary>
        public event MovieListBox.FileDropHandler OnFileDrop
        {
            add { AddHandler(OnFileDropEvent, value); }
            remove { RemoveHandler(OnFileDropEvent, value); }
        }

        public static readonly DependencyProperty AllowReorderProperty =
            DependencyProperty.Register("AllowReorder", typeof(bool), typeof(MovieListBox),
                new PropertyMetadata(false, OnAllowReorderPropertyChanged));

        /// <summary>
        /// Routes values set through bindings or XAML back into the CLR setter, so that AllowDrop
        /// is raised there too. WPF does not fire the change callback again when the same value is
        /// set, so this does not loop.
        /// </summary>
        protected static void OnAllowReorderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MovieListBox lc = (MovieListBox)d;
            lc.AllowReorder = (bool)e.NewValue;
        }

        /// <summary>
        /// Gets or sets a value that indicates whether list items can be reordered by Drap&Drop or not.
        /// </summary>
        [Category("Behavior"), Description("Gets or sets a value that indicates whether list items can be reordered by Drap&Drop or not.")]
        public bool AllowReorder
        {
            get { return (bool)GetValue(AllowReorderProperty); }
            set
            {
                SetValue(AllowReorderProperty, value);
                // The OR can only switch AllowDrop on. Setting AllowReorder back to false leaves
                // AllowDrop as it was.
                base.AllowDrop |= value;
            }
        }

        public static readonly DependencyProperty AllowFileDropProperty =
            DependencyProperty.Register("AllowFileDrop", typeof(bool), typeof(MovieListBox),
                new PropertyMetadata(false, OnAllowFileDropPropertyChanged));

        public static void OnAllowFileDropPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MovieListBox lc = (MovieListBox)d;
            lc.AllowFileDrop = (bool)e.NewValue;
        }

        /// <summary>
        /// Gets or sets a value that indicates whether files or folders can be dropped to the list (OnFileDrop events are fired) or not.
        /// </summary>
        [Category("Behavior"), Description("Gets or sets a value that indicates whether files or folders can be dropped to the list (OnFileDrop events are fired) or not.")]
        public bool AllowFileDrop
        {
            get { return (bool)GetValue(AllowFileDropProperty); }
            set
            {
                SetValue(AllowFileDropProperty, value);
                base.AllowDrop |= value;
            }
        }

        /// <summary>
        /// This hides the base property only for callers that hold a MovieListBox reference. While
        /// AllowReorder is true it always reads true, and setting it to false has no effect.
        /// </summary>
        public new bool AllowDrop
        {
            get { return base.AllowDrop || this.AllowReorder; }
            set { base.AllowDrop = value || this.AllowReorder; }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Shift or Ctrl presses extend or toggle the selection, so they clear any pending drag
            // instead of starting one. The base call still runs afterwards, so normal selection
            // handling happens in every case.
            if (!this.AllowReorder || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.LeftCtrl) ||
                Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // Selection process is updated, break reordering.
                this.EndDragMode();
            }
            else
            {
                this.dragStartPoint = e.GetPosition(this);
                this.m_draggedItem = (e.OriginalSource as DependencyObject).FindAnchestor<MovieListBoxItem>(false);
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (this.m_draggedItem != null)
            {
                // Check left button status
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    // Mouse button is already up, break Drag/Drop operation
                    EndDragMode();
                }
                else
                {
                    // Check drag distance
                    Point mousePos = e.GetPosition(this);
                    // The drag starts once either axis goes past its system threshold. For
                    // example, with a threshold of 4 pixels, moving from (10,10) to (10,15) gives
                    // |diff.Y| = 5, and the drag begins.
                    Vector diff = this.dragStartPoint - mousePos;
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        // Set data for Drag/Drop
                        if (m_draggedItem != null)
                        {
                            this.m_draggedItem.IsBeingDragged = true;
                            // The index is captured once, at drag start, and is reset to -1 only
                            // by EndDragMode.
                            this.m_draggedItemIndex = GetIndexOfItem(this.m_draggedItem);
                        }

                        // The payload is the container itself, not its data item. OnDrop reads it
                        // back and checks that it belongs to this list.
                        DataObject data = new DataObject(REORDER_FORMAT_MARKER, this.m_draggedItem);

                        // Processing Drag&Drop
                        DragDrop.DoDragDrop(this, data, DragDropEffects.Move);

                        e.Handled = true;

                        // Drag/Drop operation could affect Capture status

                        this.CaptureMouse();
                    }
                }
            }
            base.OnPreviewMouseMove(e);
        }

        /// <summary>
        /// Every left button release resets the drag state, whether or not a drag was started.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            EndDragMode();
            base.OnPreviewMouseLeftButtonUp(e);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            // A reorder drag is marked handled in every case, and gets no drop effect when
            // reordering is off. File drops are refused unless AllowFileDrop is true, and other
            // data goes to the base handler.
            if (e.Data.GetDataPresent(REORDER_FORMAT_MARKER))
            {
                e.Handled = true;
                if (this.AllowReorder)
                {
                    this.UpdateHoveredItemOnDragMode(e.GetPosition(this));
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Handled = true;
                if (!this.AllowFileDrop)
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            else
            {
                base.OnDragEnter(e);
            }
        }

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(REORDER_FORMAT_MARKER))
            {
                // Check scroll state
                if (this.m_draggedItem != null)
                {
                    // Auto-scroll zone: 10% of the dragged item's height. For a 30-pixel item the
                    // margin is 3 pixels, so Y < 3 scrolls up one line and Y > ActualHeight - 3
                    // scrolls down one line.
                    double Ypos = e.GetPosition(this).Y;
                    double marginTop = this.m_draggedItem.ActualHeight * 0.1;

                    if (Ypos < marginTop)
                    {
                        // Up scroll
                        ScrollBar.LineUpCommand.Execute(null, this.m_draggedItem);
                    }
                    else if (Ypos > this.ActualHeight - marginTop)
                    {
                        // Down scroll
                        ScrollBar.LineDownCommand.Execute(null, this.m_draggedItem);
                    }
                }
            }

            base.OnPreviewDragOver(e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(REORDER_FORMAT_MARKER))
            {
                e.Handled = true;
                if (this.AllowReorder)
                {
                    // Called on every drag-over, so the hover marking follows the cursor from item
                    // to item.
                    this.UpdateHoveredItemOnDragMode(e.GetPosition(this));
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Handled = true;
                if (!this.AllowFileDrop)
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            else
            {
                base.OnDragOver(e);
            }
        }

        protected override void OnDrop(DragEventArgs e)
        {
            if (this.AllowReorder && e.Data.GetDataPresent(REORDER_FORMAT_MARKER))
            {
                MovieListBoxItem itemData = e.Data.GetData(REORDER_FORMAT_MARKER) as MovieListBoxItem;
                if (itemData == null) return;

                // Convert drop position to item
                MovieListBoxItem dropPosItem = this.GetItemAtPosition(e.GetPosition(this), true);

                // Check validation of drop position
                if (this != itemData.FindAnchestor<MovieListBox>(false)) return;

                // Get indices
                int sourceIdx = this.GetIndexOfItem(itemData);
                int targetIdx = this.GetIndexOfItem(dropPosItem);

                // A drop on empty space below the items, or anywhere not over an item, moves the
                // dragged item to the last index. An empty list just returns.
                if (targetIdx < 0)
                {
                    targetIdx = this.Items.Count - 1;
                    if (targetIdx < 0) return;
                }

                if (sourceIdx != targetIdx)
                {
                    // ****************************************************
                    // * TRY TO GET SOURCE COLLECTION OBJ AND CALL MOVE() *
                    // ****************************************************
                    this.ItemsSource.GetType().GetMethod("Move").Invoke(this.ItemsSource, new object[] { sourceIdx, targetIdx });

                    e.Handled = true;
                    return;
                }
            }
            // A reorder dropped back on its own index skips the move and reaches this point. It
            // carries no FileDrop data, so it only gets the base handling.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Handled = true;

                // A file drop is marked handled even when file drops are off. In that case it
                // returns here without raising the event.
                if (!this.AllowFileDrop) return;

                string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
                if ((files == null) || (files.Length <= 0)) return;

                // Raise event
                RaiseEvent(new FileDropRoutedEventArgs(OnFileDropEvent, files));
            }
            base.OnDrop(e);
        }

        /// <summary>
        /// Marks the item under the cursor with IsUnderDragCursor and sets its drop position
        /// relative to the dragged item's index. For example, while index 2 is being dragged,
        /// hovering index 0 gives Before, hovering index 5 gives After, and an unknown index gives
        /// None. The previously hovered item is then cleared.
        /// </summary>
        private void UpdateHoveredItemOnDragMode(Point posInsideListView)
        {
            MovieListBoxItem newItemHoveredOnDrag = GetItemAtPosition(posInsideListView);

            // The method does nothing while the cursor stays over the same item, or stays over no
            // item.
            if (newItemHoveredOnDrag == m_dragHoveredItem)
                return;

            if (newItemHoveredOnDrag != null)
            {
                if (!newItemHoveredOnDrag.IsUnderDragCursor)
                    newItemHoveredOnDrag.IsUnderDragCursor = true;

                // The dragged item itself is flagged as under the cursor, but its drop position is
                // not changed.
                if (newItemHoveredOnDrag != m_draggedItem)
                {
                    int newItemHoveredOnDragIndex = GetIndexOfItem(newItemHoveredOnDrag);
                    MovieListBoxItem.ItemDropPositions newItemDropPosition = MovieListBoxItem.ItemDropPositions.None;
                    if (m_draggedItemIndex >= 0 && newItemHoveredOnDragIndex >= 0)
                    {
                        if (newItemHoveredOnDragIndex < m_draggedItemIndex)
                        {
                            // dragging to upper
                            newItemDropPosition = MovieListBoxItem.ItemDropPositions.Before;
                        }
                        else if (newItemHoveredOnDragIndex > m_draggedItemIndex)
                        {
                            // dragging to lower
                            newItemDropPosition = MovieListBoxItem.ItemDropPositions.After;
                        }
                    }

                    if (newItemDropPosition != newItemHoveredOnDrag.ItemDropPosition)
                        newItemHoveredOnDrag.ItemDropPosition = newItemDropPosition;
                }
            }
            if (m_dragHoveredItem != null && m_dragHoveredItem.IsUnderDragCursor)
            {
                m_dragHoveredItem.IsUnderDragCursor = false;
                m_dragHoveredItem.ItemDropPosition = MovieListBoxItem.ItemDropPositions.None;
            }

            m_dragHoveredItem = newItemHoveredOnDrag;
        }

        /// <summary>
        /// Returns to the idle state: no capture, no dragged or hovered item, and the index back at
        /// -1. The visual flags are cleared on both items first. When the control is already idle,
        /// only a held mouse capture is released.
        /// </summary>
        private void EndDragMode()
        {
            if (this.IsMouseCaptured)
            {
                this.ReleaseMouseCapture();
            }

            if (this.m_draggedItem != null)
            {
                this.m_draggedItem.IsBeingDragged = false;
            }
            this.m_draggedItem = null;
            this.m_draggedItemIndex = -1;
            if (this.m_dragHoveredItem != null)
            {
                this.m_dragHoveredItem.IsUnderDragCursor = false;
                this.m_dragHoveredItem.ItemDropPosition = MovieListBoxItem.ItemDropPositions.None;
            }
            this.m_dragHoveredItem = null;
        }

        /// <summary>
        /// Maps a container to its data item through ItemContainerGenerator, and then to that
        /// item's position in Items. If the container is not one the generator knows, the method
        /// tries the top-most MovieListBoxItem above its visual parent. It returns -1 for null or
        /// for anything it cannot resolve.
        /// </summary>
        public int GetIndexOfItem(MovieListBoxItem item)
        {
            if (item == null) return -1;

            object dataItem = this.ItemContainerGenerator.ItemFromContainer(item);
            if (dataItem == null || dataItem == DependencyProperty.UnsetValue)
            {
                MovieListBoxItem cont = VisualTreeHelper.GetParent(item).FindAnchestor<MovieListBoxItem>(true);
                if (cont != null)
                    dataItem = this.ItemContainerGenerator.ItemFromContainer(cont);
            }

            if (dataItem != null && dataItem != DependencyProperty.UnsetValue)
                return this.Items.IndexOf(dataItem);
            else
                return -1;
        }

        public MovieListBoxItem GetItemAtPosition(System.Windows.Point point, bool bReturnTopMost = false)
        {
            // Hit object object's display area
            UIElement uiElem = this.InputHitTest(point) as UIElement;
            // If hit-testing the point as list coordinates finds nothing, the point is tried again
            // as screen coordinates, converted through PointFromScreen.
            if (uiElem == null) uiElem = this.InputHitTest(this.PointFromScreen(point)) as UIElement;
            if (uiElem == null) return null;

            // Get list item
            return uiElem.FindAnchestor<MovieListBoxItem>(bReturnTopMost);
        }

    }
}
