namespace Silver.Models.EditModel
{
    /// <summary>
    /// Follows the edits of the building file's models that it is attached to
    /// </summary>
    public class ChangeTracker
    {
    }
}
