/*
 * Names three orbit levels; Top is 0 and is the default value.
 */
using System;

namespace SolriBex.DataManagement.Enum
{
    public enum CinemachineOrbitType
    {
        Top,
        Middle,
        Bottom
    }
}
