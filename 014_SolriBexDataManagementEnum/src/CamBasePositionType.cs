/*
 * Names camera base positions; Center is 0, so it is the default value.
 */
using System;

namespace SolriBex.DataManagement.Enum
{
    public enum CamBasePositionType
    {
        Center,
        Left,
        Right
    }
}
