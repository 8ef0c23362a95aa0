/*
 * Floating UI badge for one hero. It shows up to three icons for what the hero still needs, a
 * progress slider, and a pulse that speeds up when the hero is tense. Spots call setMainImage to
 * refresh the icons. LateUpdate places the badge above the head in screen space, but only while
 * the hero stands on a spot that has a display position.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AidHeroDisplay : MonoBehaviour
{
  private AidDistributionHero hero;
  public AidDistributionHero Hero
  {
    get { return hero; }
    set { hero = value; }
  }
  private GameObject guiFolder;

  public Image slider;

  public Image mainImage;
  public Image smallImage1;
  public Image smallImage2;
  /// <summary>
  /// Fixed order: main, small1, small2. They are assigned in Start before the first setMainImage
  /// call, which fills them.
  /// </summary>
  private Image[] images = new Image[3];
  public Color GreenColor = Color.green;
  public Color RedColor = Color.red;

  public float pulseSpeedNormal = 10;
  public float pulseSizeModNormal = 0.02f;
  public float pulseSpeedNervous = 10;
  public float pulseSizeModNervous = 0.04f;

  private Vector3 origScale = Vector3.zero;

  public void setMainImage()
  {
    // Highlights the product of the consumer spot the hero occupies, and nothing on any other
    // spot.
    if (hero.ActSlot == null || !(hero.ActSlot is AidConsumerSpot))
    {
      setMainImage(-1);
    }
    else
    {
      setMainImage((hero.ActSlot as AidConsumerSpot).productIndex - 1);
    }
  }
  /// <summary>
  /// ri is a resource index to show first, or -1. Icons are written into images in order, and the
  /// final count i decides how many slot parents stay active.
  /// </summary>
  public void setMainImage(int ri)
  {
    var ads = AidDistributionGame.instance;
    int i = 0;
    string path;
    if (!hero.Nasty && ads.NastyAround)
    {
      path = ads.Itempath + "dizzy";
      images[i++].overrideSprite = Resources.Load<Sprite>(path);
    }
    else if (!hero.Distributed)
    {
      path = ads.Itempath + "questionmark";
      images[i++].overrideSprite = Resources.Load<Sprite>(path);
    }
    else
    {
      if (ri != -1 && hero.neededAmounts[ri] > hero.consumedAmounts[ri])
      {
        path = ads.Itempath + ads.resourcetypes[ri].ToLower();
        images[i++].overrideSprite = Resources.Load<Sprite>(path);
      }

      bool done = true;
      int problem0 = 1;
      for (int j = 0; j < 4; j++)
      {
        if (hero.consumedAmounts[j] < hero.neededAmounts[j])
        {
          done = false;
          // A need of 2 with nothing consumed yet is listed twice, and only for the first such
          // resource. Example: needs {2,1,0,0}, all consumed 0 and ri -1 give the icons resource
          // 0, resource 0, resource 1.
          if (hero.neededAmounts[j] == 2 && problem0 == 1 && hero.consumedAmounts[j] < 1)
          {
            problem0 = 0;
          }
          // A resource already shown through ri is skipped, except on the pass where it was just
          // marked for doubling.
          if (j == ri && problem0 != 0)
          {
            continue;// alredy visualized
          }
          path = ads.Itempath + ads.resourcetypes[j].ToLower();
          images[i++].overrideSprite = Resources.Load<Sprite>(path);
          if (problem0 == 0)
          {
            j--;
            problem0 = -1;
          }
        }
      }
      // With nothing outstanding, the single icon shows either nasty or done.
      if (done)
      {
        if (hero.Nasty)
        {
          path = ads.Itempath + "nasty";
        }
        else
        {
          path = ads.Itempath + "done";
        }
        images[i++].overrideSprite = Resources.Load<Sprite>(path);
      }
    }

    for (int j = 0; j < 3; j++)
    {
      images[j].transform.parent.gameObject.SetActive(j < i);
    }
  }
  void Start()
  {
    if (hero == null)
    {
      Destroy(gameObject);
      return;
    }
    images[0] = mainImage;
    images[1] = smallImage1;
    images[2] = smallImage2;
    setMainImage(-1);
    guiFolder = transform.GetChild(0).gameObject;
    origScale = guiFolder.transform.localScale;
  }

  void LateUpdate()
  {
    bool nervous = false;
    float pulseSpeedCurrent = pulseSpeedNormal;
    float pulseSizeModCurrent = pulseSizeModNormal;
    // The badge counts as nervous when the hero is nasty, is registered on the distributor, waits
    // on a hurried queue spot, or is waiting or overeating on a consumer.
    if (hero.ActSlot != null)
    {
      if (hero.Nasty)
      {
        nervous = true;
      }
      else if (hero.ActSlot.Type == AidSpot.eType.distributor && hero.Distributed)
      {
        nervous = true;
      }
      else if (hero.ActSlot.Type == AidSpot.eType.queue && (hero.ActSlot as AidQueueSpot).Hurry)
      {
        nervous = true;
      }
      else if (hero.ActSlot.Type ==AidSpot.eType.consume)
      {
        if ((hero.ActSlot as AidConsumerSpot).action_type == eConsumeActionType.waiting || (hero.ActSlot as AidConsumerSpot).action_type == eConsumeActionType.overeating)
        {
          nervous = true;
        }
      }
    }
    if (nervous)
    {
      pulseSpeedCurrent = pulseSpeedNervous;
      pulseSizeModCurrent = pulseSizeModNervous;
    }
    // Example: with a size mod of 0.02, the scale swings between 0.98 and 1.02 of the original.
    float mod = 1f + Mathf.Sin(Time.time * pulseSpeedCurrent) * pulseSizeModCurrent;
    guiFolder.transform.localScale = origScale * mod;
    bool cutscene = Minigame.instance.start_cutscene && Minigame.instance.start_cutscene.activeInHierarchy;
    if (hero.State == AidDistributionHero.eState.onspot && hero.ActSlot != null && hero.ActSlot.displayPosition != AidSpot.eDisplayPosition.none && !cutscene)
    {
      var ads = AidDistributionGame.instance;
      guiFolder.SetActive(true);
      Vector3 pos = hero.mc.head.transform.position;
      // Height comes from the character's height value, not from the head bone, and is then offset
      // toward the spot's display side.
      pos.y = hero.mc.height;
      switch (hero.ActSlot.displayPosition)
      {
        case AidSpot.eDisplayPosition.up:
          pos += ads.guiPosOffsetUp;
          break;
        case AidSpot.eDisplayPosition.down:
          pos += ads.guiPosOffsetDown;
          break;
        case AidSpot.eDisplayPosition.right:
          pos += ads.guiPosOffsetRight;
          break;
        case AidSpot.eDisplayPosition.left:
          pos += ads.guiPosOffsetLeft;
          break;
      }
      transform.position = Camera.main.WorldToScreenPoint(pos);
      // The slider shows on consume and queue spots, and on the distributor only until
      // registration.
      slider.gameObject.SetActive(hero.ActSlot.Type == AidSpot.eType.consume || (!hero.Distributed && hero.ActSlot.Type == AidSpot.eType.distributor) || hero.ActSlot.Type == AidSpot.eType.queue);
    }
    else
    {
      guiFolder.SetActive(false);
    }
  }

  void Update()
  {
  }
}
