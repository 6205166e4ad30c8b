using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using MovieShrinkBurn.Classes.Adav;

namespace MovieShrinkBurn.Controls
{
    /// <summary>
    /// This class is an item of the <see cref="MovieListBox"/> class.
    /// </summary>
    [TemplateVisualState(Name = "Dragged", GroupName = "DraggingStates")]
    [TemplateVisualState(Name = "MouseOverOnDrag", GroupName = "DraggingStates")]
    [TemplateVisualState(Name = "NotDragged", GroupName = "DraggingStates")]
    [TemplateVisualState(Name = "DropBefore", GroupName = "ItemDropPosition")]
    [TemplateVisualState(Name = "DropAfter", GroupName = "ItemDropPosition")]
    [TemplateVisualState(Name = "DropNoWhere", GroupName = "ItemDropPosition")]
    [TemplatePart(Name = "PART_ReorderMark", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_DeleteButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_PlayButton", Type = typeof(ButtonBase))]
    public class MovieListBoxItem : ListBoxItem
    {
        #region Consts and Private fields

        /// <summary>
        /// Identifies the <see cref="IsBeingDragged"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsBeingDraggedProperty =
            DependencyProperty.RegisterAttached("IsBeingDragged", typeof(bool), typeof(MovieListBoxItem), new UIPropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="IsUnderDragCursorProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsUnderDragCursorProperty =
            DependencyProperty.RegisterAttached("IsUnderDragCursor", typeof(bool), typeof(MovieListBoxItem), new UIPropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="ItemDropPositionProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemDropPositionProperty =
            DependencyProperty.RegisterAttached("ItemDropPosition", typeof(ItemDropPositions), typeof(MovieListBoxItem), new UIPropertyMetadata(ItemDropPositions.None));

        #endregion

        #region Enums

        /// <summary>
        /// This enumeration specifies where an dragged item would insert if it woud be dropped.
        /// </summary>
        public enum ItemDropPositions
        {
            /// <summary>
            /// No drag item is currently over this item.
            /// </summary>
            None,

            /// <summary>
            /// The currently dragged item would be inserted BEFORE this item.
            /// </summary>
            Before,

            /// <summary>
            /// The currently dragged item would be inserted AFTER this item.
            /// </summary>
            After,
        }

        #endregion
        #region Construction

        /// <summary>
        /// Initializes the static instance of the <see cref="MovieListBoxItem"/> class.
        /// </summary>
        static MovieListBoxItem()
        {
            // Makes the item pick up its own default style instead of the ListBoxItem style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MovieListBoxItem), new FrameworkPropertyMetadata(typeof(MovieListBoxItem)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MovieListBoxItem"/> class.
        /// </summary>
        public MovieListBoxItem()
        {
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="MovieListBoxItem"/> class.
        /// </summary>
        ~MovieListBoxItem()
        {
        }

        #endregion
        #region Overridden Base Class Methods

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Without a template there are no parts to look up.
            if (this.Template == null) return;

            ButtonBase reorderMark = this.Template.FindName("PART_ReorderMark", this) as ButtonBase;
            if (reorderMark != null)
            {
                // The reorder mark starts collapsed and then follows the AllowReorder value of the
                // enclosing MovieListBox; with no such ancestor the binding fails and falls back to
                // collapsed.
                reorderMark.Visibility = Visibility.Collapsed;
                Binding v = new Binding("AllowReorder");
                v.FallbackValue = Visibility.Collapsed;
                v.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor);
                v.RelativeSource.AncestorType = typeof(MovieListBox);
                v.Converter = new BooleanToVisibilityConverter();
                reorderMark.SetBinding(VisibilityProperty, v);
            }
        }

        #endregion

        #region Public Properties
        [System.ComponentModel.Category("Behavior")]
        [System.ComponentModel.Description("Gets or sets a value that indicates whether the list item is currently dragged or not.")]
        public bool IsBeingDragged
        {
            get { return (bool)this.GetValue(IsBeingDraggedProperty); }
            // Each setter stores the value and then moves the visual state. Being dragged takes
            // priority: while dragged, the hover and drop setters store their value but leave the
            // visual state alone.
            set
            {
                this.SetValue(IsBeingDraggedProperty, value);
                // On leaving the dragged state, the item returns to the hover state if the cursor
                // is still over it.
                if (value)
                    VisualStateManager.GoToState(this, "Dragged", true);
                else if (this.IsUnderDragCursor)
                    VisualStateManager.GoToState(this, "MouseOverOnDrag", true);
                else
                    VisualStateManager.GoToState(this, "NotDragged", true);
            }
        }
        [System.ComponentModel.Category("Behavior")]
        [System.ComponentModel.Description("Gets or sets a value that indicates whether the list item is currently hovered (while another item is dragged) or not.")]
        public bool IsUnderDragCursor
        {
            get { return (bool)this.GetValue(IsUnderDragCursorProperty); }
            set
            {
                this.SetValue(IsUnderDragCursorProperty, value);
                if (this.IsBeingDragged)
                    return;
                if (value)
                    VisualStateManager.GoToState(this, "MouseOverOnDrag", true);
                else
                    VisualStateManager.GoToState(this, "NotDragged", true);
            }
        }
        [System.ComponentModel.Category("Behavior")]
        [System.ComponentModel.Description("Gets or sets a value that indicates where the currently dragged item would be inserted on dropping.")]
        public ItemDropPositions ItemDropPosition
        {
            get { return (ItemDropPositions)this.GetValue(ItemDropPositionProperty); }
            set
            {
                // None and any unknown value map to the DropNoWhere state.
                this.SetValue(ItemDropPositionProperty, value);
                if (this.IsBeingDragged)
                    return;
                if (value == ItemDropPositions.Before)
                    VisualStateManager.GoToState(this, "DropBefore", true);
                else if (value == ItemDropPositions.After)
                    VisualStateManager.GoToState(this, "DropAfter", true);
                else
                    VisualStateManager.GoToState(this, "DropNoWhere", true);
            }
        }
        #endregion
    }
}
