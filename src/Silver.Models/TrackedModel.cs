using Silver.Models.EditModel;

namespace Silver.Models
{
    /// <summary>
    /// A model of the building file whose changes a tracker follows
    /// </summary>
    public abstract class TrackedModel
    {
        private ChangeTracker tracker;

        public void AttachTracker(ChangeTracker tracker, bool recursive)
        {
            this.tracker = tracker;
        }
    }

    /// <summary>
    /// A style of a solution's pages
    /// </summary>
    public class CustomStylingModel : TrackedModel
    {
    }

    /// <summary>
    /// The card of a business entity
    /// </summary>
    public class BeCard : TrackedModel
    {
    }
}
