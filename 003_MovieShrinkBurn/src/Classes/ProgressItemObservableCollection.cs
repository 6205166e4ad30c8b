using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using MovieShrinkBurn.Interfaces;

namespace MovieShrinkBurn.Classes
{
    /// <summary>
    /// Implements an observable collection for the progress items. It implements a callback member to 
    /// inform about all changes in the collection.
    /// </summary>
    public class ProgressItemObservableCollection : ObservableCollection<IProgressBaseItem>
    {
        /// <summary>
        /// Implements a callback that receives all notifications for all progress items in this 
        /// collection.
        /// </summary>
        PropertyChangedEventHandler m_PropertyChangedCallback;

        /// <summary>
        /// This event is raised when at least on of the IndexPriority properties inside the collection changes.
        /// </summary>
        public event EventHandler IndexPriorityChanged;

        /// <summary>
        /// Initialize a new instance of <see cref="ProgressItemObservableCollection"/>
        /// </summary>
        public ProgressItemObservableCollection()
        {
            // Prepare callback to catch all PropertyChanged events of all progressItems
            this.m_PropertyChangedCallback = new PropertyChangedEventHandler(progressItem_PropertyChanged);
        }

        /// <summary>
        /// Finalizers to avoid memory leaks because this method can't be called
        /// because of the subscribed virtual methods in the base class.
        /// </summary>
        ~ProgressItemObservableCollection()
        {
            // Clean up
            if (this.m_PropertyChangedCallback != null)
            {
                // Detaches the one shared handler from every item the collection still holds.
                foreach (IProgressBaseItem item in this)
                {
                    item.PropertyChanged -= this.m_PropertyChangedCallback;
                }
            }
            this.m_PropertyChangedCallback = null;
        }

        /// <summary>
        /// When clearing, ensure that we unsubscribe from all given progress items
        /// </summary>
        protected override void ClearItems()
        {
            // Unregister PropertyChanged callback
            if (this.m_PropertyChangedCallback != null)
            {
                // A Reset notification carries no OldItems, so OnCollectionChanged cannot detach
                // anything on Clear; the handlers must be removed here, before base.ClearItems
                // empties the list.
                foreach (IProgressBaseItem item in this)
                {
                    item.PropertyChanged -= this.m_PropertyChangedCallback;
                }
            }

            // Call via base member
            base.ClearItems();
        }

        /// <summary>
        /// This virtual member is called always the collection has been changed. We
        /// need to override this to keep track of progress items.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Call event in base class - not optional!
            base.OnCollectionChanged(e);

            // If no eventing is to do - return
            if (this.m_PropertyChangedCallback == null)
                return;

            // If we have removed or replaced items - detach from PropertyChanged
            if ((e.Action == NotifyCollectionChangedAction.Remove) || (e.Action == NotifyCollectionChangedAction.Replace))
            {
                // Replace lists the outgoing items in OldItems and the incoming ones in NewItems,
                // so it both detaches and attaches. Move changes neither list, so existing
                // subscriptions stay as they are.
                foreach (IProgressBaseItem item in e.OldItems)
                {
                    item.PropertyChanged -= this.m_PropertyChangedCallback;
                }
            }

            // If we have added or replaced items - attach to PropertyChanged
            if ((e.Action == NotifyCollectionChangedAction.Add) || (e.Action == NotifyCollectionChangedAction.Replace))
            {
                foreach (IProgressBaseItem item in e.NewItems)
                {
                    // The same delegate instance is used for every += and -=, so removal matches
                    // what was added. An item added twice is subscribed twice, and removing one
                    // copy detaches only one handler.
                    item.PropertyChanged += this.m_PropertyChangedCallback;
                }
            }
        }

        /// <summary>
        /// Receives notifications from all progress items in the collection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void progressItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Check for indexPriority changes - catch and invoke on sender
            if (e.PropertyName == "IndexPriority")
            {
                // The sender is this collection, not the item that changed. Listeners learn only
                // that some priority changed, once per changed item.
                if (this.IndexPriorityChanged != null)
                {
                    IndexPriorityChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
