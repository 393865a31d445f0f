/*
 * Declares navigation operations that take the user to a given person, fact or citation object.
 */
using TaldaTor.Shared.Interfaces;

namespace FTM.UI.ExDuplicates
{
    public interface IFtmObjectNavigator
    {
        void NavigateToPerson(IPerson person);

        void NavigateToFact(IFact fact);
        
        void NavigateToCitation(ICitation citation);
    }
}
