using System.Collections.Generic;

namespace Silver.Models.Dashboard.Grid
{
    /// <summary>
    /// The grid layout of a business entity's list or of a user's dashboard
    /// </summary>
    public class GridLayoutModel : TrackedModel
    {
        public string Name { get; set; }

        public List<string> Columns { get; set; } = new List<string>();
    }
}
