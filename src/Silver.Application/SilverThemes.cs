/*
 * A plain list of SilverTheme objects with no added members.
 */
using System.Collections.Generic;
using Silver.Configuration;

namespace Silver.Application
{
    public class SilverThemes: List<SilverTheme>
    {
        public SilverThemes()
        {
        }
    }

}
