/*
 * Runs a device through three phases held in workingPhase: 0 idle, 1 while its activation
 * animation plays, and 2 once that animation exits. The first interaction plays the work sound and
 * starts the animation. Interaction is blocked until the animator's exit callback calls Work. A
 * later interaction fades the screen out and branches on target inside the fade callback. Export
 * and Import save and restore the target settings as XML.
 */
using UnityEngine;
using FMODUnity;
using System.Xml.Linq;
using System.Collections.Generic;

public class AreaTeleporter : Interactable, IXml {
    public Animator2D_SpriteRenderer animator;
    public StudioEventEmitter workSoundEvent;

    [Header("Targets")]
    public ETarget target;
    public string targetSpawnPoint;
    public Vector3 targetSpawnOffset;

    [Header("Animation")]
    public LocalizedString workDescription = new LocalizedString("Interaction_ActivateDevice");

    int workingPhase = 0;

    /// <summary>
    /// Idle devices show workDescription. Once activated, the base interactionDescription is shown.
    /// </summary>
    public override LocalizedString InteractionDescription {
        get {
            if(workingPhase == 0) {
                return workDescription;
            }
            return interactionDescription;
        }
    }

    public override string ToString() {
        return base.ToString();
    }

    protected virtual void Start() {
        if(animator) {
            var transitions = new List<FSMTransitionMetadata>();

            // The IDLE to WORKING transition waits for workingPhase 1. WORKING then moves straight
            // on to EXIT, whose onExit hook is the only path to phase 2.
            transitions.Add(new FSMTransitionMetadata("IDLE", "WORKING", new FSMTransitionCriteria(() => workingPhase == 1), false));
            transitions.Add(new FSMTransitionMetadata("WORKING", "EXIT", new FSMTransitionCriteria(() => true), true));

            animator.SetTransition(transitions);
            animator.onExit += Work;
        }
    }

    public override bool IsInteractable(GameObject actor) {
        return base.IsInteractable(actor) && !(workingPhase == 1);
    }

    public override void Interactive(GameObject actor) {
        base.Interactive(actor);

        // Only actors with a CombatBehaviour can activate or use the device.
        var combatInstance = actor.GetComponent<CombatBehaviour>();
        if(!combatInstance) {
            return;
        }

        switch(workingPhase) {
            case 0:
                if(workSoundEvent) {
                    workSoundEvent.Play();
                }

                workingPhase = 1;
                break;
            case 2:
                ScreenFader.Instance.FadeOut(ScreenFader.ScreenType.None, () => {
                    switch(target) {
                        case ETarget.SpawnPoint:

                            break;
                    }
                }, true, 1.0f, 1.0f, 0);
                break;
        }
    }

    public XElement Export() {
        var result = new XElement("areaTeleporter");
        result.Add(new XElement("target", string.Format("{0}", (int)target)));
        result.Add(new XElement("targetSpawnPoint", targetSpawnPoint ?? ""));
        // The offset is written through Vector2ToString and read back with ParseToVector2, so the
        // z component comes back as 0 after a round trip.
        result.Add(new XElement("targetSpawnOffset", BratavexUtility.Vector2ToString(targetSpawnOffset) ?? ""));
        return result;
    }
    public void Import(XElement element) {
        var mainElement = element.Element("areaTeleporter");

        // Without an areaTeleporter child the current settings are kept. When the child exists,
        // target and targetSpawnPoint are expected to be present, while targetSpawnOffset is
        // optional.
        if(mainElement != null) {
            target = (ETarget)int.Parse(mainElement.Element("target").Value);
            targetSpawnPoint = mainElement.Element("targetSpawnPoint").Value;

            var spawnOffsetElement = mainElement.Element("targetSpawnOffset");
            if(spawnOffsetElement != null) {
                targetSpawnOffset = BratavexUtility.ParseToVector2(spawnOffsetElement.Value);
            }
        }
    }

    void Work() {
        workingPhase = 2;
    }

    public enum ETarget {
        SpawnPoint
    }

}
