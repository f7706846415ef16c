/*
 * Plays an FMOD snapshot event while the observed camera target is inside this object's 2D box
 * collider, and stops it when the target leaves or the component is disabled. Update checks
 * position only on ticks where checkTimer.Update returns true, and only while a background track
 * instance is valid. isPaused records whether the snapshot is playing, so Play and Stop fire once
 * per transition. Export and Import store and restore the collider's size and offset as XML.
 */
using FMODUnity;
using System.Xml.Linq;
using UnityEngine;

public class MuteBGM : MonoBehaviour, IXml
{
  public StudioEventEmitter snapshop;

  public BoxCollider2D col;

  /// <summary>
  /// True while the snapshot is playing; it guards against calling Play or Stop again on every
  /// check.
  /// </summary>
  bool isPaused;

  public Timer checkTimer = new Timer(0.5f);


  void OnDisable()
  {
    // Stopping here keeps the snapshot from staying active when the object is disabled while the
    // target is inside.
    if(isPaused)
    {
      isPaused = false;
      snapshop.Stop();
    }
  }


  void Update()
  {
    if(checkTimer.Update(Time.deltaTime) && GameCamera.Instance && GameCamera.Instance.Observer)
    {
      // With no valid background track, nothing changes and isPaused keeps its current state.
      if(SoundManager.Instance.CurrentPlayingBGM.isValid())
      {
        var cameraPos = GameCamera.Instance.Observer.transform.position;
        var boundPos = col.bounds.min;
        var boundMaxPos = col.bounds.max;

        // This is an inclusive test on x and y only, and z is ignored. For example, with bounds
        // min (0,0) and max (20,14), a camera at (20,5) counts as inside.
        if(cameraPos.x >= boundPos.x && cameraPos.y >= boundPos.y && cameraPos.x <= boundMaxPos.x && cameraPos.y <= boundMaxPos.y)
        {
          if(!isPaused)
          {
            isPaused = true;
            snapshop.Play();
          }
        }
        else if(isPaused)
        {
          isPaused = false;
          snapshop.Stop();
        }
      }
    }
  }

  #region Save & Load
  public XElement Export()
  {
    XElement elem = new XElement("muteBGM");

    XElement colliderElem = new XElement("collider");
    colliderElem.Add(new XElement("size", BratavexUtility.Vector2ToString(col.size)));
    colliderElem.Add(new XElement("offset", BratavexUtility.Vector2ToString(col.offset)));

    elem.Add(colliderElem);

    return elem;
  }

  public void Import(XElement element)
  {
    if(element == null)
    {
      return;
    }

    XElement muteBGM = element.Element("muteBGM");
    if(muteBGM != null)
    {
      // These defaults apply whenever a child element is absent, so a muteBGM element with no
      // collider child still resets the collider to size 20x14 with zero offset. A missing muteBGM
      // element leaves the collider untouched.
      Vector2 colliderSize = new Vector2(20f, 14f);
      Vector2 colliderOffset = new Vector2(0f, 0f);

      XElement colliderElem = muteBGM.Element("collider");
      if(colliderElem != null)
      {
        XElement size = colliderElem.Element("size");
        if(size != null)
        {
          colliderSize = BratavexUtility.ParseToVector2(size.Value);
        }

        XElement offset = colliderElem.Element("offset");
        if(offset != null)
        {
          colliderOffset = BratavexUtility.ParseToVector2(offset.Value);
        }
      }

      col.size = colliderSize;
      col.offset = colliderOffset;
    }
  }
  #endregion
}
