using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class UVAnimation
{
    public float FrameTime = 1.0f / 15.0f;		// Time between frame changes
    public int MaterialIndex;					// Material to modify, not used
    public int Frames;							// Frame count for animation
    public UVSet[] UVs;							// Array of UV offsets per frame
    public Vector2 Scale = Vector2.one;			// Scale for texture

    /// <summary>
    /// Converts a pixel rectangle per frame into UV offsets. Frames run left to right, framesWide
    /// per row, then down. Example: 64x64 frames at pixel 0,0 in a 256x256 texture with framesWide
    /// 4; frame 5 is column 1, row 1, so u = 64/256 = 0.25 and v = 1 - 128/256 = 0.5.
    /// </summary>
    public UVAnimation(float frameRate, int frames, int framesWide, int startU, int startV, int width, int height, float textureWidth, float textureHeight)
    {
        // A frameRate of 0 gives an infinite FrameTime, so Update never advances the frame.
        FrameTime = 1.0f / frameRate;
        Frames = frames;
        UVs = new UVSet[frames];

        for (int t = 0; t < frames; t++)
        {
            float u = (float)(startU + ((t % framesWide) * width)) / textureWidth;
            // Pixel rows count from the top but V counts from the bottom. Adding height makes the
            // offset point at the frame's lower edge.
            float v = 1.0f - (float)(startV + height + ((t / framesWide) * height)) / textureHeight;
            UVs[t] = new UVSet(u, v);

            // Every frame has the same size, so Scale is the same each pass. With zero frames
            // Scale keeps its Vector2.one default.
            float scaleX = (float)width / textureWidth;
            float scaleY = (float)height/textureHeight;
            Scale = new Vector2(scaleX, scaleY);
        }
    }
}

public class UVAnimationManager : MonoBehaviour 
{
    #region Serialized Data Structures
    [Serializable]
    public class AnimationRecord
    {
        public string Name;					// Identifier for animation
        public float FrameRate = 15.0f;		// Frames per second when playing animation
        public int Frames;					// How many frames the animation has
        public int FramesWide;				// How many frames along the X Axis in the texture
        public int StartUPixels;			// Starting pixel U
        public int StartVPixels;			// Starting pixel V
        public int HeightPixels;			// Sprite height
        public int WidthPixels;				// Sprite width
    }
    #endregion

    public AnimationRecord[] Animations;		// List of animations for this particular manager

    private int _loop = -1;						// How many times to loop the animation, -1 if infinite.
    private Dictionary<string, UVAnimation> _animations;	// Dictionary of UV records, indexed by animation name
    private UVAnimation _playing;				// Current playing animation 
    private float _playTime;					// Timer used to tick frame rates and switch frames
    private int _playFrame;						// Frame currently playing

    private Renderer cachedRenderer;			// Cached reference to the renderer that will be updated with a new texture offset

    public bool IsPlaying { get { return _playing != null; } }
    /// <summary>
    /// This is the fraction of the current pass, e.g. frame 3 of 12 gives 0.25.
    /// </summary>
    public float Progress { get { return IsPlaying ? (float)_playFrame / (float)_playing.Frames : 0.0f; } }

    private void Awake()
    {
        _animations = new Dictionary<string, UVAnimation>();

        cachedRenderer = renderer;
        
        if (Animations != null && Animations.Length > 0)
        {
            // Every record is measured against this one texture size, so a renderer with a main
            // texture is required whenever Animations is non-empty.
            Texture t = renderer.sharedMaterial.mainTexture;
            foreach (AnimationRecord anim in Animations)
            {
                UVAnimation a = new UVAnimation(anim.FrameRate, anim.Frames, anim.FramesWide, anim.StartUPixels, 
                                                anim.StartVPixels, anim.WidthPixels, anim.HeightPixels, t.width, t.height);
                AddAnimation(anim.Name, a);
            }
        }
    } 

    private void Update()
    {
        if (_playing != null)
        {
            bool update = false;
            _playTime += Time.deltaTime;
            // After a long frame this catches up several frames at once and carries the remainder,
            // so the average rate holds.
            while (_playTime >= _playing.FrameTime)
            {
                _playTime -= _playing.FrameTime;
                _playFrame++;
                update = true;
            }
            // Each wrap uses up one loop when the count is positive, and playback stops when it
            // reaches 0. A count of zero or less loops forever.
            while (_playFrame >= _playing.Frames)
            {
                _playFrame -= _playing.Frames;
                if (_loop > 0)
                {
                    _loop--;
                    if (_loop == 0)
                    {
                        _playing = null;
                        break;
                    }
                }
            }
            if (update)
            {
                if (_playing != null)
                {
                    UVSet uvs = _playing.UVs[_playFrame];
                    // sharedMaterial is changed, so every renderer using this material shows the
                    // same offset.
                    cachedRenderer.sharedMaterial.SetTextureOffset("_MainTex", new Vector2(uvs.U, uvs.V));
                }
            }
        }
    }

    // Adds an animation directly by passing in the animation
    public void AddAnimation(string name, UVAnimation animation)
    {
        // Dictionary.Add throws on a duplicate name.
        _animations.Add(name, animation);
    }

    // Sets the offset for a given animation, does not play the animation
    public void PlayAnimationFrame(string name, int frame)
    {
        if (_animations.ContainsKey(name))
        {
            _playing = null;
            // Clearing _playing and _loop keeps Update from overwriting the frame set here.
            _loop = 0;
            UVAnimation a = _animations[name];
            // The frame must be within 0..Frames-1.
            UVSet uvs = a.UVs[frame];
            cachedRenderer.sharedMaterial.SetTextureOffset("_MainTex", new Vector2(uvs.U, uvs.V));
            cachedRenderer.sharedMaterial.SetTextureScale("_MainTex", a.Scale);
        }
    }

    // Play an animation a specific number of times
    public void PlayAnimation(string name, int count)
    {
        if (_animations.ContainsKey(name))
        {
            _playing = _animations[name];
            // A count of N plays N full passes and then holds the last offset.
            _loop = count;
            _playFrame = 0;
            _playTime = 0.0f;
            UVSet uvs = _playing.UVs[0];
            cachedRenderer.sharedMaterial.SetTextureOffset("_MainTex", new Vector2(uvs.U, uvs.V));
            cachedRenderer.sharedMaterial.SetTextureScale("_MainTex", _playing.Scale);
        }
    }
}
