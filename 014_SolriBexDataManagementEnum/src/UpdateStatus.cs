/*
 * Names update outcomes; Ongoing is 0, so a default value reads as ongoing.
 */
using System;

namespace SolriBex.DataManagement.Enum
{
    public enum UpdateStatus
    {
        Ongoing,
        Success,
        Failed
    }
}
