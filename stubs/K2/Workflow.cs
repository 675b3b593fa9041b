// Stand-in for the K2 workflow client and management API (SourceCode.Workflow.Client / SourceCode.Workflow.Management).
namespace SourceCode.Workflow.Client
{
    public class WorklistItem
    {
    }
}

namespace SourceCode.Workflow.Management
{
    public class WorklistItem
    {
    }
}
