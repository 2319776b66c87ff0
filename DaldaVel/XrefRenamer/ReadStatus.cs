/*
 * Three read states of an xref list, each with its display text in a Description attribute.
 */
using System.ComponentModel;

namespace DaldaVel.XrefRenamer
{
    public enum ReadStatus
    {
        [Description("Ready To Read")]
        NotRead,
        [Description("Xrefs Loaded")]
        Read,
        [Description("Failed To Read")]
        Error
    }
}
