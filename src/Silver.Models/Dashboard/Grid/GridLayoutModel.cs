namespace Silver.Models.Dashboard.Grid
{
    /// <summary>
    /// The grid layout of a business entity's list or of a user's dashboard
    /// </summary>
    public class GridLayoutModel : TrackedModel
    {
    }
}
