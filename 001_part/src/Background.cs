/*
 * Creates a background sprite from this object's UIToolkit at start and positions it centered.
 */
using UnityEngine;

public class Background : MonoBehaviour
{
	private UIToolkit _toolkit;
	private UISprite background;

    void Start()
    {
        _toolkit = GetComponent<UIToolkit>();

       	background = UISprite.create(_toolkit, "background.png", 0, 0, 5);
		background.positionCenter();
    }
}
