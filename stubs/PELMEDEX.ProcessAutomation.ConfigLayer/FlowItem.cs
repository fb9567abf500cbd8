// Stand-in for the configuration layer's flow item (a flow or template in the stand-in server's catalogue,
// see CatalogStore.cs) and for the data a client sends to create or update one.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PELMEDEX.ProcessAutomation.ConfigLayer
{
    /// <summary>
    /// A snapshot of a flow item on the server. Blob and Image are filled only by versioned queries.
    /// </summary>
    public class FlowItem : ICloneable
    {
        internal FlowItem()
        {
            Id = DisplayName = Description = IconFile = string.Empty;
            LockedUser = LockedComputer = LastChangedUser = LastChangedComputer = string.Empty;
        }

        public FlowItemCategory Category { get; internal set; }

        public string Id { get; internal set; }

        public string DisplayName { get; internal set; }

        public string Description { get; internal set; }

        /// <summary>
        /// The server's file of the item's custom image; empty when it has none.
        /// </summary>
        public string IconFile { get; internal set; }

        public Image Image { get; internal set; }

        /// <summary>
        /// The package (or flow XML) of the version asked for.
        /// </summary>
        public byte[] Blob { get; internal set; }

        public Version SavedVersion { get; internal set; }

        public Version CheckedInVersion { get; internal set; }

        public Version PublishedVersion { get; internal set; }

        public bool IsDeleted { get; internal set; }

        public bool IsSystem { get; internal set; }

        internal bool IsTemplate { get; set; }

        public bool PublishedActive { get; internal set; }

        public bool IsLocked
        {
            get { return LockedUser.Length > 0; }
        }

        public bool IsPublished
        {
            get { return PublishedVersion != null; }
        }

        public string LockedUser { get; internal set; }

        public string LockedComputer { get; internal set; }

        public DateTime LockedDateUTC { get; internal set; }

        public string LastChangedUser { get; internal set; }

        public string LastChangedComputer { get; internal set; }

        public object Clone()
        {
            FlowItem copy = (FlowItem)MemberwiseClone();
            if (Image != null)
            {
                copy.Image = (Image)Image.Clone();
            }
            return copy;
        }

        public override string ToString()
        {
            return String.Format("FlowItem Category={0}, Id={1}, Name={2}, Saved={3}, CheckedIn={4}, Published={5}, Active={6}, LockedBy={7}@{8}, Deleted={9}",
                Category, Id, DisplayName, SavedVersion, CheckedInVersion, PublishedVersion, PublishedActive, LockedUser, LockedComputer, IsDeleted);
        }

        /// <summary>
        /// The properties in which two snapshots of one item differ.
        /// </summary>
        internal static List<FlowItemProperty> Diff(FlowItem before, FlowItem after)
        {
            List<FlowItemProperty> changes = new List<FlowItemProperty>();
            Note(changes, FlowItemProperty.DisplayName, before.DisplayName != after.DisplayName);
            Note(changes, FlowItemProperty.Description, before.Description != after.Description);
            Note(changes, FlowItemProperty.Image, before.IconFile != after.IconFile);
            Note(changes, FlowItemProperty.IsSystem, before.IsSystem != after.IsSystem);
            Note(changes, FlowItemProperty.IsDeleted, before.IsDeleted != after.IsDeleted);
            Note(changes, FlowItemProperty.LockedUser, before.LockedUser != after.LockedUser);
            Note(changes, FlowItemProperty.LockedComputer, before.LockedComputer != after.LockedComputer);
            Note(changes, FlowItemProperty.SavedVersion, before.SavedVersion != after.SavedVersion);
            Note(changes, FlowItemProperty.CheckedInVersion, before.CheckedInVersion != after.CheckedInVersion);
            Note(changes, FlowItemProperty.PublishedVersion, before.PublishedVersion != after.PublishedVersion);
            Note(changes, FlowItemProperty.PublishedActive, before.PublishedActive != after.PublishedActive);
            return changes;
        }

        private static void Note(List<FlowItemProperty> changes, FlowItemProperty property, bool changed)
        {
            if (changed)
            {
                changes.Add(property);
            }
        }
    }

    /// <summary>
    /// What a save sends for one flow item. Only the properties assigned after construction are
    /// applied; a null Blob updates the item's data without saving flow content.
    /// </summary>
    public class UpdatableFlowItemData
    {
        private readonly HashSet<string> _assigned = new HashSet<string>();
        private string _displayName;
        private string _description;
        private Image _image;
        private bool _isSystem;
        private bool _isTemplate;
        private bool _publishedActive;

        public UpdatableFlowItemData()
        {
        }

        /// <summary>
        /// Starts from the values of an item; nothing counts as assigned yet.
        /// </summary>
        public UpdatableFlowItemData(FlowItem item)
        {
            _displayName = item.DisplayName;
            _description = item.Description;
            _image = item.Image;
            _isSystem = item.IsSystem;
            _isTemplate = item.IsTemplate;
            _publishedActive = item.PublishedActive;
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; _assigned.Add("DisplayName"); }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; _assigned.Add("Description"); }
        }

        public Image Image
        {
            get { return _image; }
            set { _image = value; _assigned.Add("Image"); }
        }

        public bool IsSystem
        {
            get { return _isSystem; }
            set { _isSystem = value; _assigned.Add("IsSystem"); }
        }

        public bool IsTemplate
        {
            get { return _isTemplate; }
            set { _isTemplate = value; _assigned.Add("IsTemplate"); }
        }

        public bool PublishedActive
        {
            get { return _publishedActive; }
            set { _publishedActive = value; _assigned.Add("PublishedActive"); }
        }

        public byte[] Blob { get; set; }

        public byte[] XmlInputs { get; set; }

        public byte[] XmlOutputs { get; set; }

        public byte[] XmlEvents { get; set; }

        internal bool IsAssigned(string property)
        {
            return _assigned.Contains(property);
        }
    }
}
