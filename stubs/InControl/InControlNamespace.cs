// Stand-in for the InControl namespace (Gallant Games' InControl input library, not available here): src/ only names it
// in `using InControl;` lines, so the namespace must exist; a namespace needs one public type to exist in an assembly.
namespace InControl
{
    /// <summary>Placeholder so that the namespace exists. Nothing uses it.</summary>
    public static class InControlStandIn
    {
    }
}
