// Stand-in for the small parts of the process designer framework: the execution mode of the data blobs
// (Interop) and the help topic ids (Help); namespaces that the module imports and takes nothing from.
namespace PELMEDEX.ProcessAutomation.Interop.DataBlobs
{
    public enum eExecutionMode
    {
        emRUNTIME,
        emDESIGN
    }

    public static class ExecutionMode
    {
        public static eExecutionMode Mode { get; private set; }

        public static void SetExecutionMode(eExecutionMode mode)
        {
            Mode = mode;
        }
    }
}

namespace PELMEDEX.ProcessAutomation.Help
{
    public static class HelpIds
    {
        public const int NewFlowDlg = 1001;
        public const int ExportTemplateDlg = 1002;
        public const int PreparingTOUseIpaDesigner = 1003;
        public const int TheBuildDynamicDetailsDialogBO = 1004;
    }
}

namespace PELMEDEX.ProcessAutomation.Interop.IpaFile { internal static class NamespaceMarker { } }
namespace PELMEDEX.ProcessAutomation.Property { internal static class NamespaceMarker { } }
namespace PELMEDEX.ProcessAutomation.CategoriesModule { internal static class NamespaceMarker { } }
