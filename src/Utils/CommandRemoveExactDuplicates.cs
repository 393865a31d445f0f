/*
 * Declares the exact-duplicate removal command, bound to the current CommandManager with two fixed
 * flags passed to its base.
 */
using FTM.Shared.Commands;

namespace FTM.UI.ExDuplicates.Utils
{
    public class CommandRemoveExactDuplicates : CommandBoundary
    {
        public CommandRemoveExactDuplicates(string name, CommandOwner? owner = null, int? ownerId = null, CommandOperationType? commandType = null)
                               : base(name, CommandManager.Current, owner, ownerId, commandType, true, false)
        {
        }
    }
}
