/*
 * Checks two small pieces on their own: that animation state names convert to and from the hashes
 * an FSM transition stores, and that a prop's id survives export to level XML and import back.
 */
using System.Xml.Linq;
using UnityEngine;
using Xunit;

/// <summary>The animation hash cache and FSM transitions, and a prop's id in level XML.</summary>
public class AnimationAndPropTests : EngineTest
{
    [Fact]
    public void HashContainerResolvesNamesBothWaysForTransitions()
    {
        // ToTransition turns both state names into hashes; the assertions below expect the source
        // to equal Animator.StringToHash("Idle") and the target to equal the cached AttackHash.
        FSMTransition transition = new FSMTransitionMetadata("Idle", "Attack", () => true).ToTransition();

        Assert.Equal(Animator.StringToHash("Idle"), transition.fromState);
        Assert.Equal(AnimHashContainer.Instance.AttackHash, transition.toState);
        Assert.Equal("Idle", AnimHashContainer.Instance.FindStringFromHash(transition.fromState));
        Assert.False(transition.transitionOnEnd);
        // A hash that no registered name produced reads back as an empty string.
        Assert.Equal("", AnimHashContainer.Instance.FindStringFromHash(12345));

        transition.Expire();
        Assert.Null(transition.transitionCriteria);
    }

    [Fact]
    public void PropIdRoundTripsThroughXmlAndUnsetIdIsLeftOut()
    {
        PropIdentification prop = new GameObject("Prop").AddComponent<PropIdentification>();
        // A fresh prop has no id, so Export writes no id element at all.
        Assert.Null(prop.Export().Element("id"));

        prop.id = prop.GenerateRandomGuid();
        XElement level = new XElement("prop", prop.Export());
        PropIdentification copy = new GameObject("Copy").AddComponent<PropIdentification>();
        copy.Import(level);
        Assert.Equal(prop.id, copy.id);

        // Importing an element with no id keeps the id already set instead of clearing it.
        copy.Import(new XElement("prop"));
        Assert.Equal(prop.id, copy.id);
    }
}
