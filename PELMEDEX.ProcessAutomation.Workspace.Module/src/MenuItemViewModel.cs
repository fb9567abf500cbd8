namespace PELMEDEX.ProcessAutomation.Workspace
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media.Imaging;
    using PELMEDEX.ProcessAutomation.Interface;

    /// <summary>
    /// Represents a single menu item in the navigation menu bar.
    /// </summary>
    public class MenuItemViewModel
    {
        /// <summary>
        /// a reference to the object we build out Name, Attributes, Icon, etc. from. Essentially our View Model kept in memory
        /// </summary>
        private readonly IDesignableObject _obj;
        /// <summary>
        /// The type of the controller used to show the object.
        /// </summary>
        private readonly Type _controllerType;

        /// <summary>
        /// Final Name that will be displayed in the nav bar.
        /// </summary>
        /// <value>The name of the display.</value>
        public string DisplayName
        {
            get
            {
                // Without a display type name only the object name is shown; otherwise "Type:
                // Name".
                if (String.IsNullOrEmpty(this._obj.Definition.DisplayTypeName))
                {
                    return _obj.Name;
                }
                return String.Format("{0}: {1}", this._obj.Definition.DisplayTypeName, this._obj.Name);
            }
        }

        /// <summary>
        /// Gets the Icon representing the object in the nav bar.
        /// </summary>
        /// <value>The object icon.</value>
        public BitmapSource ObjectIcon
        {
            get
            {
                if ((this._obj.Definition.ImageContainer != null))
                {
                    return this._obj.Definition.ImageContainer.BitmapSource;
                }
                return null;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuItemViewModel"/> class.
        /// This object represents a single menu item in the Nav bar.
        /// the type parameter is the controller type
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="controllerType">Type of the controller.</param>
        public MenuItemViewModel(IDesignableObject obj,Type controllerType = null)
        {
            this._obj = obj;
            this._controllerType = controllerType;
        }

        /// <summary>
        /// Determines whether this instance is parent
        /// </summary>
        /// <returns><c>true</c> if this instance is parent; otherwise, <c>false</c>.</returns>
        public bool IsParent()
        {
            // An object counts as top-level when its TopParent is the object itself.
            return this._obj.TopParent == this._obj;
        }
        /// <summary>
        /// Get the Parent with the information already stored in the parent designable object
        /// Gets the parent.
        /// </summary>
        public MenuItemViewModel GetParent()
        {
            if (this.IsParent())
            {
                return this;
            }
            // The top-parent item is created without a controller type, so it opens with the
            // definition's default controller.
            return new MenuItemViewModel(this._obj.TopParent);
        }

        /// <summary>
        /// Gets the key value pair.
        /// </summary>
        public KeyValuePair<IDesignableObject, Type> GetKeyValuePair()
        {
            return new KeyValuePair<IDesignableObject, Type>(this._obj, this._controllerType);
        }

        /// <summary>
        /// Determines whether the specified designable object is equal.
        /// </summary>
        /// <param name="designableObject">The designable object.</param>
        public bool Equals(IDesignableObject designableObject)
        {
            // Compares against a designable object, not another menu item, so it overloads rather
            // than overrides object equality.
            return this._obj.Equals(designableObject);
        }

        /// <summary>
        /// Gets the designable object.
        /// </summary>
        public IDesignableObject GetDesignableObject()
        {
            return _obj;
        }
    }
}
