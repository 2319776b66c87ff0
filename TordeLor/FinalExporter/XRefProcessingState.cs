using System.Collections.Generic;

namespace TordeLor.FinalExporter
{
    /// <summary>
    /// What happened to the XREFs over one batch: counts over every drawing, and one result per
    /// XREF name with the drawings it was found in.
    /// </summary>
    public class XRefProcessingState
    {
        public XRefGlobalStats GlobalStats { get; } = new XRefGlobalStats();

        public Dictionary<string, XRefResult> XRefResults { get; } = new Dictionary<string, XRefResult>();
    }

    public class XRefGlobalStats
    {
        public int TotalXRefsFound { get; set; }
        public int SuccessfullyBound { get; set; }
        public int CleanedAndBound { get; set; }
        public int NuclearRecoveryAndBound { get; set; }
        public int Failed { get; set; }
        public int NotFound { get; set; }
        public int Detached { get; set; }
        public int Deleted { get; set; }
    }

    /// <summary>
    /// The last outcome for an XREF name, with every drawing that referenced it.
    /// </summary>
    public class XRefResult
    {
        public string XRefName { get; set; }
        public BindStatus Status { get; set; }
        public string Message { get; set; }
        public List<string> DrawingsFound { get; } = new List<string>();
    }
}
