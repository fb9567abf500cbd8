using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    using Interface;
    using WeakEvents;

    /// <summary>
    /// A strongly-typed collection that holds <c>IWorkspaceMember</c>s.
    /// </summary>
    [DoXmlName("MemberList")]
    public class WorkspaceMemberCollection : List<IWorkspaceMember>, IWorkspaceMemberCollection, IWeakEventListener
    {
        /// <summary>
        /// The workspace that owns this collection.
        /// </summary>
        private Workspace _workspace;

        /// <summary>
        /// Initializes a new <c>WorkspaceMemberCollection</c> instance.
        /// </summary>
        /// <param name="workspace">The workspace that creates this collection.</param>
        public WorkspaceMemberCollection(Workspace workspace)
        {
            _workspace = workspace;
        }

        /// <summary>
        /// Adds an object to the collection.
        /// </summary>
        /// <param name="value">The object to add to the collection.</param>
        public new int Add(object value)
        {
            WorkspaceMember member = null;

            // Only an exact VersionKey is cast to WorkspaceMember; subclasses take the constructor
            // path below, so the order of these checks matters.
            if (value.GetType() == typeof(PELMEDEX.ProcessAutomation.ConfigLayer.VersionKey))
            {
                member = (WorkspaceMember)(value as PELMEDEX.ProcessAutomation.ConfigLayer.VersionKey);
            }
            else if (value.GetType().IsSubclassOf(typeof(PELMEDEX.ProcessAutomation.ConfigLayer.VersionKey)))
            {
                member = new WorkspaceMember(value as PELMEDEX.ProcessAutomation.ConfigLayer.VersionKey);
            }
            else if (value.GetType() == typeof(WorkspaceMember))
            {
                member = value as WorkspaceMember;
            }
            else if (value is ReadOnlyCollection<IWorkspaceMember>)
            {
                // Each member in the collection is merged one by one, so duplicates and same-id
                // entries are handled the same way as a single add.
                this.Add(value as ReadOnlyCollection<IWorkspaceMember>);

                // Return a non-negative integer so we don't get an argument exception while doing XmlDeserialization.
                return 0;
            }
            else if (value is Collection<IWorkspaceMember>)
            {
                // A writable collection is wrapped read-only so that it reaches the same private
                // overload as above.
                this.Add(new ReadOnlyCollection<IWorkspaceMember>(value as Collection<IWorkspaceMember>));

                // Return a non-negative integer so we don't get an argument exception while doing XmlDeserialization.
                return 0;
            }
            else
            {
                // Unsupported input is ignored and reported as -1 instead of throwing.
                return -1;
            }

            // The index where the member ended up after the sort.
            return this.InternalAddMember(member) ? this.IndexOf(member) : -1;
        }

        private void Add(ReadOnlyCollection<IWorkspaceMember> members)
        {
            foreach (WorkspaceMember workspaceMember in members)
            {
                this.InternalAddMember(workspaceMember);
            }
        }

        private bool InternalAddMember(WorkspaceMember member)
        {
            for (int i = 0; i < this.Count; i++)
            {
                // Reference equality: the very same instance already present is a no-op and
                // reports false.
                if (this[i] == member)
                {
                    return false;
                }
                else if (this[i].Id == member.Id)
                {
                    // An entry with the same id is swapped, and the new instance is listened to and
                    // sorted in instead of the old one.
                    PropertyChangedWeakEventManager.RemoveListener((INotifyPropertyChanged)this[i], this);
                    PropertyChangedWeakEventManager.AddListener(member, this);
                    this[i] = member;
                    base.Sort(new WorkspaceMemberComparer());
                    return true;
                }
            }

            // A weak listener lets the collection hear renames without keeping members alive.
            PropertyChangedWeakEventManager.AddListener(member, this);

            base.Add(member);
            // The whole list is re-sorted on every add, which keeps name order but costs a full
            // sort per member.
            base.Sort(new WorkspaceMemberComparer());
            return true;
        }

        /// <summary>
        /// Handles property changed events raised by <c>WorkspaceMember</c>s in this collection.
        /// </summary>
        /// <param name="sender">The sender of this event.</param>
        /// <param name="e">The arguments of this event.</param>
        private void member_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Do a re-sort if this is a name change.
            if (e.PropertyName == "Name")
            {
                // Renaming one member can move it anywhere, so the whole list is re-sorted.
                base.Sort(new WorkspaceMemberComparer());
            }
        }

        /// <summary>
        /// Removes a member from the collection.
        /// </summary>
        /// <param name="item">The member to remove from the collection.</param>
        public new bool Remove(IWorkspaceMember item)
        {
            // The listener is detached even if the item is not in the list; the cast throws for
            // items without INotifyPropertyChanged.
            PropertyChangedWeakEventManager.RemoveListener((INotifyPropertyChanged)item, this);

            return base.Remove(item);
        }

        /// <summary>
        /// Handles weak events raised by members of this collection.
        /// </summary>
        /// <param name="managerType">The type of the weak event manager.</param>
        /// <param name="sender">The sender of this event.</param>
        /// <param name="e">The arguments of this event.</param>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Returning false for other events tells the weak event manager this listener did not
            // handle them.
            if (managerType == typeof(PropertyChangedWeakEventManager) && sender is WorkspaceMember)
            {
                this.member_PropertyChanged(sender, e as PropertyChangedEventArgs);
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// A comparer that orders IWorkspaceMembers by name.
    /// </summary>
    internal class WorkspaceMemberComparer : IComparer<IWorkspaceMember>
    {
        /// <summary>
        /// Compares two IWorkspaceMember objects and returns a value
        /// indicating whether one is less than, equal to, or greater than the other.
        /// All comparisons compare the names of the objects.
        /// </summary>
        /// <param name="x">The first member to compare.</param>
        /// <param name="y">The second member to compare.</param>
        /// <returns>A signed number indicating the relative values of x and y,
        /// as shown in the following list:
        /// Value Meaning 
        /// Less than zero x is less than y. 
        /// Zero x equals y. 
        /// Greater than zero x is greater than y.</returns>
        public int Compare(IWorkspaceMember x, IWorkspaceMember y)
        {
            // Case-insensitive and culture-invariant, so "abc" and "ABC" compare equal and their
            // relative order after a sort is not fixed.
            return string.Compare(x.Name, y.Name, true, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A comparer that orders KeyValuePair&lt;IWorkspaceMember, Exception&gt;s by the names of their keys.
    /// </summary>
    internal class FailedWorkspaceMemberComparer : WorkspaceMemberComparer, IComparer<KeyValuePair<IWorkspaceMember, Exception>>
    {
        /// <summary>
        /// Compares two KeyValuePair&lt;IWorkspaceMember, Exception&gt; objects and returns a value
        /// indicating whether one is less than, equal to, or greater than the other.
        /// All comparisons compare the keys of the pair objects.
        /// </summary>
        /// <param name="x">The first KeyValuePair to compare.</param>
        /// <param name="y">The second KeyValuePair to compare.</param>
        /// <returns>A signed number indicating the relative values of x and y,
        /// as shown in the following list:
        /// Value Meaning 
        /// Less than zero x is less than y. 
        /// Zero x equals y. 
        /// Greater than zero x is greater than y.</returns>
        public int Compare(KeyValuePair<IWorkspaceMember, Exception> x, KeyValuePair<IWorkspaceMember, Exception> y)
        {
            // Pairs are ordered only by their member's name; the exception is ignored.
            return base.Compare(x.Key, y.Key);
        }
    }
}
