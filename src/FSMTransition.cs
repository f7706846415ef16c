/*
 * Describes animator state transitions. FSMTransitionMetadata names its states with strings, and
 * ToTransition converts them into an FSMTransition that holds AnimHashContainer hashes along with
 * the same criteria and on-end flag. Expire blanks a transition to zero hashes, null criteria and
 * no on-end flag.
 */
using Mirror;
using UnityEngine;

public class FSMTransitionMetadata
{
    public string fromState;
    public string toState;
    public bool transitionOnEnd;
    public FSMTransitionCriteria transitionCriteria;

    public FSMTransitionMetadata(string nameOfSelf, string nameOfDestination, FSMTransitionCriteria transitionCriteria, bool activateOnEnd = false)
    {
        fromState = nameOfSelf;
        toState = nameOfDestination;
        transitionOnEnd = activateOnEnd;
        this.transitionCriteria = transitionCriteria;
    }

    /// <summary>The same without on-end, for the callers that name the criteria condition.</summary>
    public FSMTransitionMetadata(string from, string to, FSMTransitionCriteria condition) : this(from, to, condition, false)
    {
    }

    public FSMTransition ToTransition()
    {
        // Converting a transition registers both state names in AnimHashContainer, so
        // FindStringFromHash can later name them.
        return new FSMTransition(AnimHashContainer.Instance.GetHash(fromState), AnimHashContainer.Instance.GetHash(toState), transitionCriteria, transitionOnEnd);
    }
}

public class FSMTransition
{
    public int fromState;
    public int toState;
    public bool transitionOnEnd;
    public FSMTransitionCriteria transitionCriteria;

    public FSMTransition(int from, int to, FSMTransitionCriteria criteria, bool activateOnEnd)
    {
        fromState = from;
        toState = to;
        transitionOnEnd = activateOnEnd;
        transitionCriteria = criteria;
    }

    /// <summary>
    /// After this, both hashes are 0 and the criteria are null, so any code that reads an expired
    /// transition must not invoke its criteria.
    /// </summary>
    public void Expire()
    {
        this.fromState = 0;
        this.toState = 0;
        this.transitionCriteria = null;
        this.transitionOnEnd = false;
    }
}
