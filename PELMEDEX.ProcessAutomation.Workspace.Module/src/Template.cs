/*
 * Holds a template's descriptive values as plain settable properties. Only Image has logic: it
 * guards its field with a lock and raises PropertyChanged for "Image" after each set. CustomCreate
 * is a virtual hook whose base version yields no flow and returns false.
 */
using System.ComponentModel;
using PELMEDEX.IceLib.People;
using PELMEDEX.IceLib.ProcessAutomation;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ResourcesCommon;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    public class Template : ITemplate, INotifyPropertyChanged
    {
        private readonly object _lockObj = new object();
        private IImageContainer _image;

        public string Id { get; set; }
        public bool IsTopMost { get; set; }
        public string Name { get; set; }       
        public string Description { get; set; }
        public bool IsSystem { get; set; }

        public IImageContainer Image
        {
            get
            {
                lock (_lockObj)
                {
                    return _image;
                }
            }
            set
            {
                lock (_lockObj)
                {
                    _image = value;
                }

                // Raised after the lock is released, so handlers run without holding it. It is
                // raised on every set, even when the value is unchanged.
                if (null != PropertyChanged) PropertyChanged(this, new PropertyChangedEventArgs("Image"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        public virtual bool CustomCreate(out IRevisionedDesignableObject flow)
        {
            flow = null;
            return false;
        }
    }
}
