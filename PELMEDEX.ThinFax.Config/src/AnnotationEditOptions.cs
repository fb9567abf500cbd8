/*
 * Lists the annotation editing modes, from Defaults through Datestamp.
 */
namespace PELMEDEX.ThinFax.Config
{
    public enum AnnotationEditOptions
    {
        Defaults,
        Rectangle,
        Line,
        Freehand,
        Text,
        Image,
        Datestamp
    }
}
