/*
 * Maps an item to a priority of a type the caller chooses.
 */
namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public interface IPriorityEvaluator<TPriority, TItem>
    {
        TPriority GetPriority(TItem item);
    }
}
