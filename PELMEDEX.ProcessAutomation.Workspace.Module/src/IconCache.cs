/*
 * Builds 16×16 icons for designable object definitions, with small status images drawn over the
 * definition's own icon. Every result is kept in a static cache keyed by definition id and by the
 * exact set of decoration flags. On a miss, GetIcon scales the definition's icon onto a blank
 * canvas, lets DrawDecoration overlay each requested image at a fixed corner, and turns the canvas
 * into an icon.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Core;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    public class IconCache
    {
        /// <summary>
        /// Each flag is a power of two, and each combination is its own cache entry: Error | Locked
        /// (1 + 4 = 5) is cached apart from Error (1) and Locked (4).
        /// </summary>
        [Flags]
        public enum IconDecoration
        {
            None = 0,
            Error = 1,
            Warning = 2,
            Locked = 4,
            Outdated = 8,
            New = 16,
            Key = 32
        }

        /// <summary>
        /// Entries are only ever added, so a cached icon stays for the life of the process.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<IconDecoration, Icon>> _iconCache = new Dictionary<string, Dictionary<IconDecoration, Icon>>();

        public static Icon GetIcon(IDesignableObjectDefinition definition, IconDecoration decorations)
        {
            GuardTrace.ArgumentNotNull(definition, "definition", TraceTopics.Workspace);
            if (_iconCache.ContainsKey(definition.Id) && _iconCache[definition.Id].ContainsKey(decorations))
                return _iconCache[definition.Id][decorations];

            using (Bitmap canvas = new Bitmap(16, 16))
            {
                using (Icon definitionIcon = new Icon(definition.ImageContainer.Icon, 16, 16))
                {
                    using (Bitmap baseImage = definitionIcon.ToBitmap())
                    {
                        // The base image goes first at the origin so every decoration lands on top
                        // of it.
                        DrawDecoration(canvas, baseImage, new Point(0, 0));

                        // Each decoration is placed from its own size against the 16-pixel edges:
                        // error, warning and new go bottom-left, lock bottom-right, outdated
                        // top-right and key top-left. Shared corners are painted in this order, so
                        // Error | New shows the new image over the error image.
                        if ((decorations & IconDecoration.Error) == IconDecoration.Error)
                        {
                            DrawDecoration(canvas, Properties.Resources.errorDecoration, new Point(0, 16 - Properties.Resources.errorDecoration.Height));
                        }
                        if ((decorations & IconDecoration.Warning) == IconDecoration.Warning)
                        {
                            DrawDecoration(canvas, Properties.Resources.warningDecoration, new Point(0, 16 - Properties.Resources.warningDecoration.Height));
                        }
                        if ((decorations & IconDecoration.Locked) == IconDecoration.Locked)
                        {
                            DrawDecoration(canvas, Properties.Resources.lockDecoration, new Point(16 - Properties.Resources.lockDecoration.Width, 16 - Properties.Resources.lockDecoration.Height));
                        }
                        if ((decorations & IconDecoration.Outdated) == IconDecoration.Outdated)
                        {
                            DrawDecoration(canvas, Properties.Resources.oldVersionDecoration, new Point(16 - Properties.Resources.oldVersionDecoration.Width, 0));
                        }
                        if ((decorations & IconDecoration.New) == IconDecoration.New)
                        {
                            DrawDecoration(canvas, Properties.Resources.unpublishedDecoration, new Point(0, 16 - Properties.Resources.unpublishedDecoration.Height));
                        }
                        if ((decorations & IconDecoration.Key) == IconDecoration.Key)
                        {
                            DrawDecoration(canvas, Properties.Resources.Key, new Point(0, 0));
                        }
                        Icon resultIcon = Icon.FromHandle(canvas.GetHicon());

                        if (!_iconCache.ContainsKey(definition.Id))
                            _iconCache.Add(definition.Id, new Dictionary<IconCache.IconDecoration, Icon>());
                        if (!_iconCache[definition.Id].ContainsKey(decorations))
                            _iconCache[definition.Id].Add(decorations, resultIcon);
                        return resultIcon;
                    }
                }
            }
        }

        /// <summary>
        /// Opens a Graphics for a single draw and disposes of it; a null image draws nothing, and a
        /// non-null one is drawn at its natural size.
        /// </summary>
        private static void DrawDecoration(Image destinationImage, Image decorationImage, Point point)
        {
            using (Graphics destinationGraphics = Graphics.FromImage(destinationImage))
            {
                if (decorationImage != null)
                {
                    destinationGraphics.DrawImage(decorationImage, new Rectangle(point, decorationImage.Size));
                }

                destinationGraphics.Save();
            }
        }
    }
}
