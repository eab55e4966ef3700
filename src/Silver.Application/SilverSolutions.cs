/*
 * Serializable list of SilverSolution objects, which SilverApplication searches by configuration
 * name.
 */
using System;
using System.Collections.Generic;

namespace Silver.Application
{
    [Serializable]
    public class SilverSolutions : List<SilverSolution>
    {
        public SilverSolutions()
        {
        }
    }
}
