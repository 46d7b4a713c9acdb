/*
 * A blocker flag, with an event for when a block is removed manually.
 */
using System;

namespace UI.Blockers
{
    public interface IBlocker
    {
	    event Action BlockRemovedManually;

	    bool IsBlocked { get; set; }
    }
}
