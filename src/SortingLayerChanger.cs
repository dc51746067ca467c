/*
 * Switches the sorting layer of chosen sprites, and optionally the enabled state of colliders,
 * when the player enters or leaves this trigger or when the public methods are called from
 * elsewhere. Start turns each inspector list into a flat list of per-renderer entries that
 * remember both the target layer and the layer each renderer had at Start; change applies the
 * first, revert the second. The enum picks which list each trigger event changes or reverts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityToolbag;

public class SortingLayerChanger : MonoBehaviour {
  public enum Behaviour {
    ChangeOnEnter_RevertOnExit,
    ChangeOnExit_RevertOnEnter,
    ChangeOnEnter_ChangeOnExit,
    ChangeByEvent
  }
  public Behaviour behaviour;

  [System.Serializable]
  public struct Info {
    public GameObject target;
    public bool applyToChildren;
    [SortingLayer]
    public int changeLayerTo;

    public Collider2D collider;
    public bool colliderEnabled;
  }

  public List<Info> onEnterTargets;
  public List<Info> onExitTargets;
  public List<Info> onEventTargets;

  private List<ActualTarget> _onEnterTargets = new List<ActualTarget>();
  private List<ActualTarget> _onExitTargets = new List<ActualTarget>();
  private List<ActualTarget> _onEventTargets = new List<ActualTarget>();

  private void Start() {
    PopulateTargets(onEnterTargets, _onEnterTargets);
    PopulateTargets(onExitTargets, _onExitTargets);
    PopulateTargets(onEventTargets, _onEventTargets);
  }

  private void OnTriggerEnter2D(Collider2D other) {
    if (!other.isPlayer()) {
      return;
    }

    switch (behaviour) {
      case Behaviour.ChangeOnEnter_RevertOnExit:
      case Behaviour.ChangeOnEnter_ChangeOnExit:
      case Behaviour.ChangeByEvent:
        // ChangeByEvent still reacts to triggers using the onEnter and onExit lists; the onEvent
        // list is only touched through the public event methods.
        ChangeOnEnterTargetsSortingLayers();
        break;

      // This mode reverts on entry the onExit list that the last exit changed.
      case Behaviour.ChangeOnExit_RevertOnEnter:
        RevertOnExitTargetsSortingLayers();
        break;
    }
  }

  private void OnTriggerExit2D(Collider2D other) {
    if (!other.isPlayer()) {
      return;
    }

    switch (behaviour) {
      case Behaviour.ChangeOnEnter_RevertOnExit:
        RevertOnEnterTargetsSortingLayers();
        break;

      case Behaviour.ChangeOnExit_RevertOnEnter:
      case Behaviour.ChangeOnEnter_ChangeOnExit:
      case Behaviour.ChangeByEvent:
        // In ChangeOnEnter_ChangeOnExit nothing is reverted by the trigger, so entering and
        // exiting each push their own list to its target layer.
        ChangeOnExitTargetsSortingLayers();
        break;
    }
  }

  public void ChangeOnEnterTargetsSortingLayers() {
    ChangeSortingLayer(_onEnterTargets);
  }

  public void RevertOnEnterTargetsSortingLayers() {
    RevertSortingLayer(_onEnterTargets);
  }

  public void ChangeOnExitTargetsSortingLayers() {
    ChangeSortingLayer(_onExitTargets);
  }

  public void RevertOnExitTargetsSortingLayers() {
    RevertSortingLayer(_onExitTargets);
  }

  public void ChangeOnEventTargetsSortingLayers() {
    ChangeSortingLayer(_onEventTargets);
  }

  public void RevertOnEventTargetsSortingLayers() {
    RevertSortingLayer(_onEventTargets);
  }

  private void ChangeSortingLayer(List<ActualTarget> list) {
    foreach (var target in list) {
      if (target.renderer) {
        target.renderer.sortingLayerID = target.changeToId;
        target.renderer.sortingLayerName = target.changeToName; // temp debug
      }

      if (target.collider) {
        target.collider.enabled = target.changeToColliderEnabled;
      }
    }
  }

  /// <summary>
  /// Restores the values captured in PopulateTargets at Start, not whatever was set just before the
  /// change, so edits made by other code in between are overwritten.
  /// </summary>
  private void RevertSortingLayer(List<ActualTarget> list) {
    foreach (var target in list) {
      if (target.renderer) {
        target.renderer.sortingLayerID = target.revertToId;
        target.renderer.sortingLayerName = target.revertToName; // temp debug
      }

      if (target.collider) {
        target.collider.enabled = target.revertToColliderEnabled;
      }
    }
  }

  /// <summary>
  /// Each Info with a target yields one entry per SpriteRenderer on it, or on it and all its
  /// children when applyToChildren is set; an Info with no target but a collider yields one
  /// collider-only entry; an Info with neither yields nothing and leaves a null slot that the final
  /// loop skips. For example, one target with three child renderers plus one collider-only Info
  /// gives four entries.
  /// </summary>
  private void PopulateTargets(List<Info> readFrom, List<ActualTarget> writeTo) {
    writeTo.Clear();
    if (readFrom == null || readFrom.Count == 0) {
      return;
    }

    ActualTarget[][] actualTargets = new ActualTarget[readFrom.Count][];
    int goCounter = 0;
    int totalSprites = 0;

    foreach (Info enterInfo in readFrom) {
      if (enterInfo.target != null) {

        SpriteRenderer[] renderers;
        if (enterInfo.applyToChildren) {
          renderers = enterInfo.target.GetComponentsInChildren<SpriteRenderer>(true); // true to include children that are disabled
        }
        else {
          renderers = enterInfo.target.GetComponents<SpriteRenderer>();
        }

        totalSprites += renderers.Length;
        actualTargets[goCounter] = new ActualTarget[renderers.Length];

        for (int i = 0; i < renderers.Length; i++) {
          ActualTarget actual = new ActualTarget();
          actual.renderer = renderers[i];
          actual.revertToId = renderers[i].sortingLayerID;
          actual.revertToName = renderers[i].sortingLayerName;
          actual.changeToId = enterInfo.changeLayerTo;
          actual.changeToName = SortingLayer.IDToName(enterInfo.changeLayerTo);
          actualTargets[goCounter][i] = actual;
          // The collider is attached to every renderer entry of this Info, so it is switched once
          // per renderer; a target with no SpriteRenderer produces no entry and its collider is
          // not switched.
          AddColliderToActualTarget(enterInfo, actual);
        }

        goCounter++;
      }
      else if (enterInfo.collider != null) {

        actualTargets[goCounter] = new ActualTarget[1];

        ActualTarget actual = new ActualTarget();
        AddColliderToActualTarget(enterInfo, actual);
        actualTargets[goCounter][0] = actual;

        goCounter++;
      }

    }

    // Collider-only entries are not counted here; Capacity only pre-sizes the list, and AddRange
    // grows it as needed.
    writeTo.Capacity += totalSprites;
    foreach (ActualTarget[] targets in actualTargets) {
      if (targets != null) {
        writeTo.AddRange(targets);
      }
    }

  }

  private void AddColliderToActualTarget(Info info, ActualTarget actualTarget) {
    if (info.collider) {
      actualTarget.collider = info.collider;
      actualTarget.changeToColliderEnabled = info.colliderEnabled;
      // The revert value is the collider's enabled state at Start.
      actualTarget.revertToColliderEnabled = info.collider.enabled;
    }
  }

  private class ActualTarget {
    public SpriteRenderer renderer;
    public int revertToId;
    public string revertToName; // temp debug
    public int changeToId;
    public string changeToName; // temp debug

    public Collider2D collider;
    public bool changeToColliderEnabled;
    public bool revertToColliderEnabled;
  }


}
