// Stand-in for the UI toolkit plug-in (UI, UIToolkit, sprites, buttons, layouts, texts,
// animations). There are no atlas or font files: every sprite has the same plain size, and the
// toolkit keeps what the game sets, hit-tests the touches it is handed and lists what is visible.
// UI coordinates run from the top left of the screen, x to the right and y downward as negative
// numbers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum UITextAlignMode
{
  Left,
  Center,
  Right,
  LEFT = Left,
  CENTER = Center
}

public enum UITextVerticalAlignMode
{
  Top,
  Middle,
  Bottom,
  TextCenter,
  TextBaseline,
  TOP = Top
}

public class GenericTouch
{
  public Vector2 position;
  public Vector2 deltaPosition;
  public TouchPhase phase;

  public static GenericTouch fromTouch(Touch touch)
  {
    return new GenericTouch
    {
      position = touch.position,
      deltaPosition = touch.deltaPosition,
      phase = touch.phase
    };
  }
}

/// <summary>
/// The scene's toolkit manager: it knows every toolkit and runs the toolkits' animations as its own
/// coroutines.
/// </summary>
public class UI : MonoBehaviour
{
  public static UI Instance { get; private set; }

  public List<UIToolkit> toolkitInstances = new List<UIToolkit>();

  public Camera UICamera { get { return camera; } }

  void Awake()
  {
    Instance = this;
  }

  void OnDestroy()
  {
    if (Instance == this)
    {
      Instance = null;
    }
  }

  public void AddToolkit(GameObject go)
  {
    UIToolkit toolkit = go.GetComponent<UIToolkit>();
    if (toolkit != null && !toolkitInstances.Contains(toolkit))
    {
      toolkitInstances.Add(toolkit);
    }
  }

  public void RemoveToolkit(GameObject go, bool destroy)
  {
    toolkitInstances.Remove(go.GetComponent<UIToolkit>());
    if (destroy)
    {
      Destroy(go);
    }
  }

  /// <summary>
  /// One line per visible sprite, "sprite IMAGE X Y", and per visible text, "text "STRING" X Y", at
  /// their centres in UI coordinates, for every toolkit on screen.
  /// </summary>
  public static List<string> VisibleElements()
  {
    List<string> lines = new List<string>();
    if (Instance == null)
    {
      return lines;
    }
    foreach (UIToolkit toolkit in Instance.toolkitInstances.ToArray())
    {
      if (!toolkit || !toolkit.gameObject.activeInHierarchy)
      {
        continue;
      }
      foreach (UISprite sprite in toolkit.sprites)
      {
        Vector3 c = sprite.center;
        if (sprite.visible && sprite.color.a > 0f && OnScreen(c))
        {
          lines.Add(string.Format("sprite {0} {1} {2}", sprite.imageName, Mathf.RoundToInt(c.x), Mathf.RoundToInt(c.y)));
        }
      }
      foreach (UIText font in toolkit.texts)
      {
        foreach (UIText.Entry entry in font.entries.Values)
        {
          if (!entry.hidden && !string.IsNullOrEmpty(entry.text) && OnScreen(entry.position))
          {
            lines.Add(string.Format("text \"{0}\" {1} {2}", entry.text, Mathf.RoundToInt(entry.position.x), Mathf.RoundToInt(entry.position.y)));
          }
        }
      }
    }
    return lines;
  }

  static bool OnScreen(Vector3 p)
  {
    return p.x >= 0f && p.x <= Screen.width && p.y <= 0f && p.y >= -Screen.height;
  }
}

public class UIToolkit : MonoBehaviour
{
  internal readonly List<UISprite> sprites = new List<UISprite>();
  internal readonly List<UIText> texts = new List<UIText>();
  UIButton pressed;

  void Awake()
  {
    if (UI.Instance != null)
    {
      UI.Instance.AddToolkit(gameObject);
    }
  }

  void OnDestroy()
  {
    if (UI.Instance != null)
    {
      UI.Instance.toolkitInstances.Remove(this);
    }
  }

  public void removeElement(UISprite sprite)
  {
    sprites.Remove(sprite);
  }

  UIButton ButtonAt(Vector2 point)
  {
    UIButton hit = null;
    foreach (UISprite sprite in sprites)
    {
      UIButton button = sprite as UIButton;
      if (button != null && button.visible && button.Contains(point) && (hit == null || button.localPosition.z <= hit.localPosition.z))
      {
        hit = button;
      }
    }
    return hit;
  }

  /// <summary>
  /// A touch that begins on a visible button presses it, and releasing it still over that button
  /// fires onTouchUpInside. Returns whether the touch was over a button or pressing one.
  /// </summary>
  public bool UpdateInput(GenericTouch touch)
  {
    if (touch == null || !this || !gameObject.activeInHierarchy)
    {
      return false;
    }
    Vector2 point = new Vector2(touch.position.x, touch.position.y - Screen.height);
    UIButton hit = ButtonAt(point);
    switch (touch.phase)
    {
      case TouchPhase.Began:
        pressed = hit;
        if (hit != null)
        {
          hit.highlighted = true;
        }
        return hit != null;
      case TouchPhase.Moved:
      case TouchPhase.Stationary:
        if (pressed != null)
        {
          pressed.highlighted = pressed.Contains(point);
          return true;
        }
        return hit != null;
      default:
        UIButton released = pressed;
        pressed = null;
        if (released == null)
        {
          return hit != null;
        }
        released.highlighted = false;
        if (touch.phase == TouchPhase.Ended && sprites.Contains(released) && released.visible && released.Contains(point))
        {
          released.TouchUpInside();
        }
        return true;
    }
  }
}

public class UIObject
{
  public UIObject parentUIObject;
  public Vector3 localPosition;
  public Vector3 localScale = Vector3.one;
  public Vector3 eulerAngles;

  public Vector3 position
  {
    get { return parentUIObject == null ? localPosition : parentUIObject.position + localPosition; }
  }
}

public class UIAbsoluteLayout : UIObject
{
  readonly List<UISprite> children = new List<UISprite>();

  public void addChild(params UISprite[] sprites)
  {
    foreach (UISprite sprite in sprites)
    {
      children.Add(sprite);
      sprite.parentUIObject = this;
    }
  }

  public void removeChild(UISprite sprite, bool removeFromManager)
  {
    children.Remove(sprite);
    sprite.parentUIObject = null;
    if (removeFromManager)
    {
      sprite.manager.removeElement(sprite);
    }
  }

  public void removeChildren(bool removeFromManager)
  {
    foreach (UISprite sprite in children.ToArray())
    {
      removeChild(sprite, removeFromManager);
    }
  }

  public void positionFromTopLeft(float percentFromTop, float percentFromLeft)
  {
    localPosition = new Vector3(percentFromLeft * Screen.width, -percentFromTop * Screen.height, localPosition.z);
  }
}

public class UISpriteAnimation
{
  internal readonly float frameTime;
  internal readonly string[] frames;

  public UISpriteAnimation(float frameTime, string[] frames)
  {
    this.frameTime = frameTime;
    this.frames = frames;
  }
}

public class UIAnimation
{
  internal Coroutine running;

  /// <summary>
  /// Something to yield on that ends with the animation.
  /// </summary>
  public Coroutine chain()
  {
    return running;
  }
}

public static class Easing
{
  public static class Quartic
  {
    public static float easeOut(float t)
    {
      return 1f - Mathf.Pow(1f - t, 4f);
    }
  }
}

public class UISprite : UIObject
{
  /// <summary>
  /// In this stub every sprite is Size by Size, 100 × 100 before localScale, which fixes each
  /// sprite's centre and the area a touch hits; the real toolkit takes each sprite's size from its
  /// frame in the texture atlas.
  /// </summary>
  public const float Size = 100f;

  public readonly UIToolkit manager;
  public string imageName;
  public bool hidden;
  public Color color = Color.white;
  bool centered;

  protected UISprite(UIToolkit manager, string imageName, int xPos, int yPos, int depth)
  {
    this.manager = manager;
    this.imageName = imageName;
    localPosition = new Vector3(xPos, -yPos, depth);
    manager.sprites.Add(this);
  }

  public static UISprite create(UIToolkit manager, string filename)
  {
    return create(manager, filename, 0, 0, 0);
  }

  public static UISprite create(UIToolkit manager, string filename, int xPos, int yPos)
  {
    return create(manager, filename, xPos, yPos, 0);
  }

  public static UISprite create(UIToolkit manager, string filename, int xPos, int yPos, int depth)
  {
    return new UISprite(manager, filename, xPos, yPos, depth);
  }

  public bool visible
  {
    get { return !hidden; }
    set { hidden = !value; }
  }

  /// <summary>
  /// Makes localPosition the sprite's centre instead of its top left corner.
  /// </summary>
  public void centerize()
  {
    centered = true;
  }

  public void positionCenter()
  {
    Vector3 middle = new Vector3(Screen.width / 2f, -Screen.height / 2f, localPosition.z);
    localPosition = centered ? middle : middle + new Vector3(-Size * localScale.x / 2f, Size * localScale.y / 2f, 0f);
  }

  public Vector3 center
  {
    get { return centered ? position : position + new Vector3(Size * localScale.x / 2f, -Size * localScale.y / 2f, 0f); }
  }

  internal bool Contains(Vector2 point)
  {
    Vector3 c = center;
    return Mathf.Abs(point.x - c.x) <= Size * Mathf.Abs(localScale.x) / 2f && Mathf.Abs(point.y - c.y) <= Size * Mathf.Abs(localScale.y) / 2f;
  }

  public UISpriteAnimation addSpriteAnimation(string name, float frameTime, params string[] frames)
  {
    return new UISpriteAnimation(frameTime, frames);
  }

  public void playSpriteAnimation(UISpriteAnimation animation, int loopCount)
  {
    if (UI.Instance != null)
    {
      UI.Instance.StartCoroutine(Animate(animation, loopCount));
    }
  }

  IEnumerator Animate(UISpriteAnimation animation, int loopCount)
  {
    for (int loop = 0; loop < loopCount; loop++)
    {
      foreach (string frame in animation.frames)
      {
        imageName = frame;
        yield return new WaitForSeconds(animation.frameTime);
      }
    }
  }

  public UIAnimation scaleTo(float duration, Vector3 target, Func<float, float> ease)
  {
    UIAnimation animation = new UIAnimation();
    if (UI.Instance != null)
    {
      animation.running = UI.Instance.StartCoroutine(Scale(duration, target, ease));
    }
    return animation;
  }

  IEnumerator Scale(float duration, Vector3 target, Func<float, float> ease)
  {
    Vector3 start = localScale;
    for (float elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
    {
      localScale = Vector3.Lerp(start, target, ease(elapsed / duration));
      yield return null;
    }
    localScale = target;
  }
}

public class UIButton : UISprite
{
  public delegate void UIButtonTouchUpInside(UIButton sender);

  public event UIButtonTouchUpInside onTouchUpInside;

  readonly string normalImage;
  readonly string highlightedImage;

  UIButton(UIToolkit manager, string filename, string highlightedFilename, int xPos, int yPos, int depth)
    : base(manager, filename, xPos, yPos, depth)
  {
    normalImage = filename;
    highlightedImage = highlightedFilename;
  }

  public static UIButton create(UIToolkit manager, string filename, string highlightedFilename)
  {
    return create(manager, filename, highlightedFilename, 0, 0, 0);
  }

  public static UIButton create(UIToolkit manager, string filename, string highlightedFilename, int xPos, int yPos)
  {
    return create(manager, filename, highlightedFilename, xPos, yPos, 0);
  }

  public static UIButton create(UIToolkit manager, string filename, string highlightedFilename, int xPos, int yPos, int depth)
  {
    return new UIButton(manager, filename, highlightedFilename, xPos, yPos, depth);
  }

  internal bool highlighted
  {
    set { imageName = value ? highlightedImage : normalImage; }
  }

  internal void TouchUpInside()
  {
    if (onTouchUpInside != null)
    {
      onTouchUpInside(this);
    }
  }
}

public class UIHighlightableSprite : UISprite
{
  readonly string normalImage;
  readonly string highlightedImage;
  bool isHighlighted;

  UIHighlightableSprite(UIToolkit manager, string filename, string highlightedFilename)
    : base(manager, filename, 0, 0, 0)
  {
    normalImage = filename;
    highlightedImage = highlightedFilename;
  }

  public static UIHighlightableSprite create(UIToolkit manager, string filename, string highlightedFilename)
  {
    return new UIHighlightableSprite(manager, filename, highlightedFilename);
  }

  public bool highlighted
  {
    get { return isHighlighted; }
    set
    {
      isHighlighted = value;
      imageName = value ? highlightedImage : normalImage;
    }
  }
}

public class UIThreeStateSprite : UISprite
{
  public enum EState
  {
    ENormal,
    ELighted,
    ELightedRed
  }

  readonly string[] images;

  UIThreeStateSprite(UIToolkit manager, string normal, string lighted, string lightedRed)
    : base(manager, normal, 0, 0, 0)
  {
    images = new[] { normal, lighted, lightedRed };
  }

  public static UIThreeStateSprite create(UIToolkit manager, string normal, string lighted, string lightedRed)
  {
    return new UIThreeStateSprite(manager, normal, lighted, lightedRed);
  }

  public void SetState(EState state)
  {
    imageName = images[(int)state];
  }
}

/// <summary>
/// A font on a toolkit. Each text it shows has a lasting index, so deleting one leaves the indices
/// of the others as they were.
/// </summary>
public class UIText
{
  internal class Entry
  {
    public string text;
    public Vector3 position;
    public float scale;
    public bool hidden;
  }

  public bool forceLowAscii;
  internal readonly SortedDictionary<int, Entry> entries = new SortedDictionary<int, Entry>();
  int nextIndex;

  /// <summary>
  /// The font and texture file names are ignored in this stub, which loads no glyphs; the real
  /// UIText reads its letter layout from the font file.
  /// </summary>
  public UIText(UIToolkit manager, string fontFilename, string textureFilename)
  {
    manager.texts.Add(this);
  }

  public UITextInstance addTextInstance(string text, float xPos, float yPos, float scale, int depth, Color color, UITextAlignMode alignMode, UITextVerticalAlignMode verticalAlignMode)
  {
    int index = nextIndex++;
    // Colour and both alignment modes are dropped in this stub: the text is stored at the given
    // point exactly and builds no letter sprites, while the real toolkit colours the letters and
    // places them by the alignment.
    entries[index] = new Entry { text = text, position = new Vector3(xPos, -yPos, depth), scale = scale };
    return new UITextInstance(this, index);
  }

  public UITextInstance addTextInstance(string text, float xPos, float yPos, float scale, int depth, Color color, UITextAlignMode alignMode)
  {
    return addTextInstance(text, xPos, yPos, scale, depth, color, alignMode, UITextVerticalAlignMode.Top);
  }

  public UITextInstance addTextInstance(string text, float xPos, float yPos, float scale, float lineSpacing, int depth, Color[] colors, UITextAlignMode alignMode, UITextVerticalAlignMode verticalAlignMode)
  {
    return addTextInstance(text, xPos, yPos, scale, depth, colors[0], alignMode, verticalAlignMode);
  }

  public void deleteText(int index)
  {
    entries.Remove(index);
  }

  public void removeAllText()
  {
    entries.Clear();
  }

  internal Entry Get(int index)
  {
    Entry entry;
    return entries.TryGetValue(index, out entry) ? entry : new Entry();
  }
}

/// <summary>
/// A handle on one text of a UIText: its setters write through to that text.
/// </summary>
public struct UITextInstance
{
  readonly UIText parent;
  public readonly int textIndex;

  internal UITextInstance(UIText parent, int textIndex)
  {
    this.parent = parent;
    this.textIndex = textIndex;
  }

  /// <summary>
  /// A field that starts as null holds a handle on no text.
  /// </summary>
  public static implicit operator UITextInstance(UIText parent)
  {
    return new UITextInstance(parent, -1);
  }

  UIText.Entry Entry { get { return parent == null ? new UIText.Entry() : parent.Get(textIndex); } }

  public string text
  {
    get { return Entry.text; }
    set { Entry.text = value; }
  }

  public Vector3 localPosition
  {
    get { return Entry.position; }
    set { Entry.position = value; }
  }

  public bool hidden
  {
    get { return Entry.hidden; }
    set { Entry.hidden = value; }
  }

  public float scale { get { return Entry.scale; } }

  public void setScaleForAllLetters(float scale)
  {
    Entry.scale = scale;
  }
}
