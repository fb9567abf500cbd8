// Sub-namespaces of this module that Workspace.AddRemove.cs imports; they hold no types in this part of the module.
namespace PELMEDEX.ProcessAutomation.Workspace.Commands
{
}

namespace PELMEDEX.ProcessAutomation.Workspace.Designer.FlowItemDesigner.UserInterfaceUtilities.Commands
{
}
