using Silver.Models.EditModel;

namespace Silver.Models.Actions
{
    public interface IAction
    {
        void AttachTracker(ChangeTracker tracker, bool recursive);
    }

    /// <summary>
    /// An action of a solution's building file
    /// </summary>
    public class ActionModel : TrackedModel, IAction
    {
    }
}
