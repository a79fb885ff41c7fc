/*
 * Serializable pair of contact text and description for a report.
 */
using System;

namespace SolriBex.Studio.Domain
{
    [Serializable]
    public class ReportData
    {
        public string Contact { get; set; }
        public string Description { get; set; }
    }
}
