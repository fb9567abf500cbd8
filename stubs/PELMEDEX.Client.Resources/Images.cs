// Stand-in for the client's image library: the images the workspace module asks for, as blank
// placeholders (Placeholder.cs). An Icon without a size is 32 x 32.
using System.Drawing;

namespace PELMEDEX.Client.Resources
{
    public static class Generic
    {
        public static class Add
        {
            public static Image Image16 { get { return Placeholder.Image(16); } }
        }

        public static class Delete
        {
            public static Image Image16 { get { return Placeholder.Image(16); } }
        }

        public static class MoveDown
        {
            public static Image Image16 { get { return Placeholder.Image(16); } }
        }

        public static class MoveUp
        {
            public static Image Image16 { get { return Placeholder.Image(16); } }
        }

        public static class Warning
        {
            public static Image Image32 { get { return Placeholder.Image(32); } }
        }
    }
}

namespace PELMEDEX.Client.Resources.ProcessAutomation.General
{
    public static class Application
    {
        public static Icon Icon { get { return Placeholder.Icon(32); } }
    }

    public static class Data
    {
        public static Icon Icon { get { return Placeholder.Icon(32); } }
    }

    public static class ShowUsage
    {
        public static Image Image16 { get { return Placeholder.Image(16); } }
    }

    public static class Template
    {
        public static Icon Icon32 { get { return Placeholder.Icon(32); } }
    }
}

namespace PELMEDEX.Client.Resources.ProcessAutomation.Workspace
{
    public static class CheckIn
    {
        public static Image Image16 { get { return Placeholder.Image(16); } }
    }

    public static class CheckOut
    {
        public static Image Image16 { get { return Placeholder.Image(16); } }
    }

    public static class Deactivate
    {
        public static Image Image16 { get { return Placeholder.Image(16); } }
    }

    public static class Debug
    {
        public static Image Image16 { get { return Placeholder.Image(16); } }
    }

    public static class DocumentError
    {
        public static Icon Icon { get { return Placeholder.Icon(32); } }
    }

    public static class Open
    {
        public static Image Image16 { get { return Placeholder.Image(16); } }
    }

    public static class Outline
    {
        public static Icon Icon { get { return Placeholder.Icon(32); } }
    }

    public static class Publish
    {
        public static Image Image16 { get { return Placeholder.Image(16); } }
    }

    public static class Save
    {
        public static Image Image16 { get { return Placeholder.Image(16); } }
    }

    public static class SaveAll
    {
        public static Image Image16 { get { return Placeholder.Image(16); } }
    }

    public static class Toolbox
    {
        public static Icon Icon { get { return Placeholder.Icon(32); } }
    }
}
