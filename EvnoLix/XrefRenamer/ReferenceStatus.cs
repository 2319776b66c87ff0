/*
 * Defines six named status values, from OK to FoundAwaitingApply, for classifying a reference.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace EvnoLix.XrefRenamer
{
    public enum ReferenceStatus
    {
        OK,
        NotFound,
        NotLoaded,
        NotResolved,
        NotFoundInHost,
        FoundAwaitingApply
    }
}
