/*
 * Base class for bindable view items. It raises PropertyChanged with cached event arguments, marks
 * the item Dirty after each notification, and exposes a design-mode flag that is computed once.
 */
using System.ComponentModel;
using System.Collections.Generic;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MovieShrinkBurn.Classes
 {
    public class BaseBindingItem : INotifyPropertyChanged
    {
		#region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Holds one PropertyChangedEventArgs per property name, created on first use and reused
        /// for later notifications.
        /// </summary>
        private readonly Dictionary<string, PropertyChangedEventArgs> _propertyChangedArgsCache =
            new Dictionary<string, PropertyChangedEventArgs>();

        public BaseBindingItem()
        {
            Dirty = true;
        }
        public bool Dirty { get; set; }
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            // With no subscribers nothing is raised, and Dirty is left unchanged.
            if (propertyChanged == null ||
                _propertyChangedArgsCache == null)
                return;

            if (!_propertyChangedArgsCache.ContainsKey(name))
            {
                _propertyChangedArgsCache[name] = new PropertyChangedEventArgs(name);
            }

            propertyChanged(this, _propertyChangedArgsCache[name]);
            Dirty = true;
        }
        #endregion

		// helper for design mode visibility 
        public static readonly bool IsInDesignMode = DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject());
    }
}
