/*
 * Shows a horizontal, swipeable row of five badge sprites centred on one level, with a title and a
 * description for the centre badge. Start collects one toolkit per prize tier from the
 * ScreenManager, registers the swipe handlers and builds the layout around BadgeIndex; OnDestroy
 * unregisters them and tears the layout down. While dragging, every badge moves by the drag
 * offset, and when that offset passes half a BadgeOffset the five-slot array is rotated by one
 * badge and the offset is rebased. On release, a coroutine carries on the last drag speed and then
 * eases the offset back to zero. A completed level shows its prize images from its tier's toolkit;
 * any other level shows placeholder images from this screen's toolkit.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Badge screen, allows for a swipe between badges
/// </summary>
public class Badges : MonoBehaviour, IScreen
{
	private ScreenManager	screenManager;
	
	// Toolkits
	private UIToolkit		toolkit;
	
	private UIAbsoluteLayout	mainLayout;
	
	/// <summary>
	/// Indexed by tier. LoadBadge, LoadTitle and LoadDescription choose an entry as level index
	/// divided by LevelsPerTier.
	/// </summary>
	private UIToolkit[]	PrizeToolkits;
	
	// Background
	private UISprite		backgroundImage;
	
	//// Returns
	private UIButton		returnButton;
	private UIButton		achievementsButton;
	
	//// Badges
	private UISprite[]		badgeImages;
	/// <summary>
	/// Rebuilt whenever the centre badge changes; the previous sprite is removed from mainLayout
	/// first, so only one title is shown.
	/// </summary>
	private UISprite		badgeTitle;
	private UISprite		badgeDescription;

	// Index of Center Badge
	private int BadgeIndex = 1;
	
	// Number of Badges to Show onscreen
	private int BadgeCount = 5;

	
	// UI Properties
	public Vector3			BackgroundPosition	= Vector3.zero;
	public Vector3			ReturnButtonPosition	= Vector3.zero;
	public Vector3			BadgeCenterPosition	= Vector3.zero;
	public Vector3			BadgeOffset	= Vector3.zero;
	
	public Vector3			BadgeTitlePosition = Vector3.zero;
	public Vector3			BadgeDescriptionPosition = Vector3.zero;
	public Vector3			AchievementsButtonPosition = Vector3.zero;
	
	/// <summary>
	/// Scale of a badge exactly at BadgeCenterPosition; SetBadgeScale blends it to
	/// BadgeDefaultScale over one BadgeOffset.x of distance.
	/// </summary>
	public Vector3			BadgeCenterScale = new Vector3(1.2f, 1.2f, 0.0f);
	public Vector3			BadgeDefaultScale = Vector3.one;
	
	// Swipes
	public float		SwipeSmoothTime = 0.4f;
	/// <summary>
	/// Correction added by slot shifts during the current drag, always a whole multiple of
	/// BadgeOffset.x, so positions stay continuous after a shift.
	/// </summary>
	private Vector3		BadgeDelta = Vector3.zero;
	/// <summary>
	/// Horizontal offset currently applied to every badge, kept between minus and plus half a
	/// BadgeOffset.x by the shift logic.
	/// </summary>
	private Vector3		TotalDelta = Vector3.zero;
	/// <summary>
	/// Change in drag x since the previous update; DoFinishSwipe uses it as the starting speed for
	/// the glide after release.
	/// </summary>
	private float		CurrentVelocity;
	public float		VelocityCutoff = 1.0f;
	/// <summary>
	/// Compared with TotalDelta.sqrMagnitude, so it is a squared distance: 1.0 means within 1 unit
	/// of centre.
	/// </summary>
	public float		DeltaSquareCutoff = 1.0f;
	
	void Awake ()
	{
		toolkit = gameObject.GetComponent<UIToolkit>();
		screenManager = (ScreenManager)FindObjectOfType(typeof(ScreenManager));
	}
	
	// Use this for initialization
	void Start ()
	{
		PlanetoidController planetoid = (PlanetoidController)FindObjectOfType(typeof(PlanetoidController));
		// The planetoid is hidden while this screen is up and shown again in OnDestroy.
		planetoid.Hide();
		
		ScreenManager	atlasManager = (ScreenManager)FindObjectOfType (typeof (ScreenManager));
		// Overrides the field initializer, so the row always opens centred on level index 0.
		BadgeIndex = 0;
		
		int	numberOfTiers = atlasManager.PrizeTiers.Length;
		
		PrizeToolkits = new UIToolkit[numberOfTiers];
		
		// Caches each prize tier's toolkit once, so badge loading does not look them up per
		// sprite.
		for(int i = 0; i < numberOfTiers; i++)
		{
			UIToolkit	temp = atlasManager.PrizeTiers[i].GetComponent<UIToolkit>();
			PrizeToolkits[i] = temp;
		}
		
		// Register Swipe Handlers
		InputBehaviour.Instance.Swipe.SwipeStarted += new OnSwipeStartEventHandler(DoSwipeStarted);
		InputBehaviour.Instance.Swipe.SwipeUpdate += new OnSwipeUpdateEventHandler(DoSwipeUpdate);
		InputBehaviour.Instance.Swipe.SwipeEnded += new OnSwipeEndedEventHandler(DoSwipeEnd);

		mainLayout = new UIAbsoluteLayout();
		
		// Background
		backgroundImage = UISprite.create(toolkit, "background.png", 0, 0, 0);
		backgroundImage.centerize();
		mainLayout.addChild(backgroundImage);
		
		// Return
		returnButton = UIButton.create(toolkit, "BackButton.png", "BackButtonHighlight.png", 0, 0, -1);
		returnButton.centerize();
		mainLayout.addChild(returnButton);
		returnButton.onTouchUpInside += new UIButton.UIButtonTouchUpInside(Return);
		
		// Badges
		badgeImages = new UISprite[BadgeCount];
		
		// Fills all five slots; this must run before UpdateBadgePositions, which indexes slots 0
		// to 4 directly.
		LoadBadges(BadgeIndex);
		
		UpdateBadgePositions(Vector3.zero);
		
		// Description and Title
		LoadDescription(BadgeIndex);
		LoadTitle(BadgeIndex);
		
		SetUIPositions();
		
		// Reported every time this screen starts.
		AchievementManager.Instance.ReportAchievement("Achivement_Badges", 100.0f);
	}
	
	void OnDestroy()
	{
		// Un-Register Swipe Handlers
		InputBehaviour.Instance.Swipe.SwipeStarted -= new OnSwipeStartEventHandler(DoSwipeStarted);
		// Removing a newly built delegate works because C# delegates for the same method and
		// target compare equal.
		InputBehaviour.Instance.Swipe.SwipeUpdate -= new OnSwipeUpdateEventHandler(DoSwipeUpdate);
		InputBehaviour.Instance.Swipe.SwipeEnded -= new OnSwipeEndedEventHandler(DoSwipeEnd);
		
		InputBehaviour.Instance.UIToolkitTap.Enabled = true;
		UnloadMainAssets();
		
		PlanetoidController planetoid = (PlanetoidController)FindObjectOfType(typeof(PlanetoidController));
		planetoid.Show();
	}
	
	private void SetUIPositions()
	{
		backgroundImage.localPosition = BackgroundPosition;
		returnButton.localPosition = ReturnButtonPosition;
	}
	
	// Load the Center Badge, Prior Badges(2), Next Badges(2)
	private void LoadBadges(int startIndex)
	{
		// With BadgeCount 5, FloorToInt(2.5) is 2, so a centre of 0 loads levels -2 to 2 into
		// slots 0 to 4. WrapIndex turns -2 and -1 into NumberOfLevels - 2 and NumberOfLevels - 1.
		startIndex -= Mathf.FloorToInt(BadgeCount/2.0f);
		
		for(int i = 0; i < BadgeCount; i++)
		{
			int level = WrapIndex(startIndex + i);
			UISprite temp = LoadBadge(level);
			temp.centerize();
			mainLayout.addChild(temp);
			badgeImages[i] = temp;
		}
	}
	
	private void UnloadBadges()
	{
		for(int i = 0; i < BadgeCount; i++)
		{
			// Removes each slot's sprite from the layout; the array still holds the references
			// afterwards.
			mainLayout.removeChild(badgeImages[i], true);
		}		
	}
	
	// Try load a small badge
	private UISprite LoadBadge(int index)
	{
		// index is zero-based and levelDifficulty is one-based. For example, index 11 with 10
		// levels per tier gives tier 1 and the file "Level_012_Prize_Small.png", because {0:000}
		// pads the number to three digits.
		int	tier	= index / (GlobalsManager.Instance.LevelsPerTier);
		int	levelDifficulty = index + 1;
		
		if(GlobalsManager.Instance.GetLevelComplete(levelDifficulty))
			return	UISprite.create(PrizeToolkits[tier], string.Format("Level_{0:000}_Prize_Small.png", levelDifficulty), 0, 0, -1);
		else
			return UISprite.create(toolkit, "NoPrizeYet_Badge.png", 0, 0, -1);
	}
	
	// Load Badge Title
	private void LoadTitle(int index)
	{
		int	tier	= index / (GlobalsManager.Instance.LevelsPerTier);
		int	levelDifficulty = index + 1;
		
		// Try unload previous title
		if(badgeTitle != null)
		{
			// Clears the reference so the new title replaces it in both the field and the layout.
			mainLayout.removeChild(badgeTitle, true);
			badgeTitle = null;
		}
		
		// Try load new title
		if(GlobalsManager.Instance.GetLevelComplete(levelDifficulty))
		{
			badgeTitle = UISprite.create(PrizeToolkits[tier], string.Format("Level_{0:000}_PrizeTitle.png", levelDifficulty), 0, 0, -1);
			mainLayout.addChild(badgeTitle);
			badgeTitle.localPosition = BadgeTitlePosition;
		}
		else
		{
			badgeTitle = UISprite.create(toolkit, "NoPrizeYet_PrizeTitle.png", 0, 0, -1);
			mainLayout.addChild(badgeTitle);
			badgeTitle.localPosition = BadgeTitlePosition;
		}
	}
	
	// Load description
	private void LoadDescription(int index)
	{
		int	tier	= index / (GlobalsManager.Instance.LevelsPerTier);
		int	levelDifficulty = index + 1;
		
		// Try unload current description
		if(badgeDescription != null)
		{
			mainLayout.removeChild(badgeDescription, true);
			badgeDescription = null;
		}
		
		// Try load new description
		if(GlobalsManager.Instance.GetLevelComplete(levelDifficulty))
		{
			badgeDescription = UISprite.create(PrizeToolkits[tier], string.Format("Level_{0:000}_PrizeDesc.png", levelDifficulty), 0, 0, -1);
			mainLayout.addChild(badgeDescription);
			badgeDescription.localPosition = BadgeDescriptionPosition;
		}
		else
		{
			badgeDescription = UISprite.create(toolkit, "NoPrizeYet_PrizeDesc.png", 0, 0, -1);
			mainLayout.addChild(badgeDescription);
			badgeDescription.localPosition = BadgeDescriptionPosition;
		}
	}
	
	///////////////////////////////////////////////////////////////
	// Cleanup
	///////////////////////////////////////////////////////////////
	
	private void UnloadMainAssets()
	{
		// Removes every child, which includes the badges, title and description as well as the
		// background and button.
		mainLayout.removeChildren(true);
		mainLayout = null;
		
		return;
	}
	

	
	///////////////////////////////////////////////////////////////
	// Positions
	///////////////////////////////////////////////////////////////
	
	private void SetBadgeScale(UISprite badge)
	{
		// The distance from centre is clamped to 0 to BadgeOffset.x, then normalised. For example,
		// with an offset of 200 and a badge 50 away, the blend is 0.25 and the scale is lerp(1.2,
		// 1, 0.25) = 1.15. Badges a full offset or more away get the default scale. This divides
		// by BadgeOffset.x, so the value must be non-zero.
		float	distanceDelta = Mathf.Abs(badge.localPosition.x - BadgeCenterPosition.x);
		distanceDelta = Mathf.Clamp(distanceDelta, 0.0f, BadgeOffset.x);
		float	blendValue = distanceDelta / BadgeOffset.x;
		
		badge.localScale = Vector3.Lerp(BadgeCenterScale, BadgeDefaultScale, blendValue);
	}
	
	// Update Screen-Space Positions of Badges based on Global Delta
	private void UpdateBadgePositions(Vector3 delta)
	{
		// Slots 0 to 4 sit at -2 to +2 offsets from centre, all shifted by the same delta; the
		// code assumes exactly five slots.
		badgeImages[0].localPosition = BadgeCenterPosition - (2*BadgeOffset) + delta;
		badgeImages[1].localPosition = BadgeCenterPosition - BadgeOffset + delta;
		badgeImages[2].localPosition = BadgeCenterPosition + delta;
		badgeImages[3].localPosition = BadgeCenterPosition + BadgeOffset + delta;
		badgeImages[4].localPosition = BadgeCenterPosition + (2*BadgeOffset) + delta;
		
		SetBadgeScale(badgeImages[0]);
		SetBadgeScale(badgeImages[1]);
		SetBadgeScale(badgeImages[2]);
		SetBadgeScale(badgeImages[3]);
		SetBadgeScale(badgeImages[4]);
	}
	
	// Increment Badges, shifts the array left, removes the first badge, loads a new badge at the end of the array
	// center is the 3rd badge, array covers current index - 2 to current index + 2
	private void IncrementBadges()
	{
		// The array shifts but positions do not; the caller calls UpdateBadgePositions afterwards,
		// so the sprites move into place on the same update.
		BadgeIndex = WrapIndex(BadgeIndex+1);

		LoadDescription(BadgeIndex);
		LoadTitle(BadgeIndex);
		
		// Store UI on far left of item
		mainLayout.removeChild(badgeImages[0], true);
		// Each kept sprite moves one slot left; only slot 4 is newly loaded, for the badge two
		// past the new centre.
		badgeImages[0] = badgeImages[1];
		badgeImages[1] = badgeImages[2];
		badgeImages[2] = badgeImages[3];
		badgeImages[3] = badgeImages[4];
		badgeImages[4] = LoadBadge(WrapIndex(BadgeIndex + 2));
		badgeImages[4].centerize();
		mainLayout.addChild(badgeImages[4]);
	}
	
	private void DecrementBadges()
	{
		// Mirror of IncrementBadges: drops slot 4, shifts the rest right and loads slot 0 for the
		// badge two before the new centre.
		BadgeIndex = WrapIndex(BadgeIndex-1);
		
		LoadDescription(BadgeIndex);
		LoadTitle(BadgeIndex);
		
		// Store UI on far right of item
		mainLayout.removeChild(badgeImages[4], true);
		badgeImages[4] = badgeImages[3];
		badgeImages[3] = badgeImages[2];
		badgeImages[2] = badgeImages[1];
		badgeImages[1] = badgeImages[0];
		badgeImages[0] = LoadBadge(WrapIndex(BadgeIndex - 2));
		badgeImages[0].centerize();
		mainLayout.addChild(badgeImages[0]);	
	}

  	/////////////////////////////////////////////////////////////////////////////////////
	// Swipes
	/////////////////////////////////////////////////////////////////////////////////////
	
	public void DoSwipeStarted ()
	{
		// Clears the previous drag's offset, and the named StopCoroutine halts any glide still
		// running, so it cannot fight the new drag.
		BadgeDelta = Vector3.zero;
		TotalDelta = Vector3.zero;
		
		// Cancel Finish
		StopCoroutine("DoFinishSwipe");
	}
	
	/// <summary>
	/// Handle user swiping badges
	/// </summary>
	public void DoSwipeUpdate (Vector2 swipeDelta)
	{
		// Update Finish Velocity: the change of the drag since the last update, without BadgeDelta
		CurrentVelocity = swipeDelta.x - (TotalDelta.x - BadgeDelta.x);
		
		// Update Delta
		TotalDelta = new Vector3(swipeDelta.x, 0.0f, 0.0f) + BadgeDelta;
		
		// Shift List
		if(TotalDelta.x > BadgeOffset.x/2)
		{
			// Resulting Delta, should work based on screen resolution, TotalDelta - (Unit Size/2)f
			BadgeDelta -= new Vector3(BadgeOffset.x, 0.0f, 0.0f);
			// Example: with BadgeOffset.x 200 and a drag reaching x = 120, TotalDelta 120 passes
			// 100. BadgeDelta becomes -200 and TotalDelta becomes -80. After DecrementBadges, the
			// old centre sprite sits in slot 3 at +200 - 80 = 120, the same place it was, so
			// nothing jumps.
			TotalDelta = new Vector3(swipeDelta.x, 0.0f, 0.0f) + BadgeDelta;
			
			DecrementBadges();
		}
		else if(TotalDelta.x < -BadgeOffset.x/2f)
		{
			// Mirror case for a leftward drag past half an offset: the centre advances and the
			// offset is raised by one BadgeOffset.x.
			BadgeDelta += new Vector3(BadgeOffset.x, 0.0f, 0.0f);
			TotalDelta = new Vector3(swipeDelta.x, 0.0f, 0.0f) + BadgeDelta;
			
			IncrementBadges();
		}
		
		UpdateBadgePositions(TotalDelta);
	}
	
	// Smooth to between values
	public void DoSwipeEnd ()
	{
		// Started by name so that DoSwipeStarted can stop it by name.
		StartCoroutine("DoFinishSwipe");
	}
	
	private IEnumerator DoFinishSwipe()
	{
		// Dampen, then smooth to zero
		float	velocityAccel = 0.0f;
		// Phase 1 keeps moving with the release speed, damped toward zero over SwipeSmoothTime. It
		// uses the same half-offset shift rule, but rebases TotalDelta itself because there is no
		// drag delta now. It ends once the speed drops to VelocityCutoff or below.
		while(Mathf.Abs(CurrentVelocity) > VelocityCutoff)
		{
			// Dampen velocity
			CurrentVelocity =Mathf.SmoothDamp(CurrentVelocity, 0.0f, ref velocityAccel, SwipeSmoothTime);
			
			// Update Delta
			TotalDelta += new Vector3(CurrentVelocity * Time.deltaTime, 0.0f, 0.0f);
			
			// Shift List
			if(TotalDelta.x > BadgeOffset.x/2)
			{
				// Resulting Delta, should work based on screen resolution, TotalDelta - (Unit Size/2)f
				TotalDelta -= new Vector3(BadgeOffset.x, 0.0f, 0.0f);
				
				DecrementBadges();
			}
			else if(TotalDelta.x < -BadgeOffset.x/2f)
			{
				TotalDelta += new Vector3(BadgeOffset.x, 0.0f, 0.0f);
				
				IncrementBadges();
			}
			
			UpdateBadgePositions(TotalDelta);
			
			// Yields one frame, so each step is drawn before the next one.
			yield return null;
		}
		
		// Lerp to 0
		Vector3	velocity = new Vector3(CurrentVelocity, 0.0f, 0.0f);
		// Phase 2 eases the offset back to centre, seeded with the leftover speed, until its
		// squared length is within DeltaSquareCutoff.
		while(TotalDelta.sqrMagnitude > DeltaSquareCutoff)
		{
			// Smooth towards center
			TotalDelta = Vector3.SmoothDamp(TotalDelta, Vector3.zero, ref velocity, SwipeSmoothTime);	
			
			UpdateBadgePositions(TotalDelta);
			
			yield return null;
		}
		
		// Set to 0
		TotalDelta = Vector3.zero;	
		
		// Snaps to exactly zero, so the centre badge ends at BadgeCenterPosition with
		// BadgeCenterScale.
		UpdateBadgePositions(TotalDelta);
	}
	
	
	/// <summary>
	/// Keep the index within the range of levels
	/// </summary>
	private int	WrapIndex(int i)
	{
		while(i >= GlobalsManager.Instance.NumberOfTiers)
		{
			i -= GlobalsManager.Instance.NumberOfLevels;
		}
		
		// Negative indices are raised by NumberOfLevels; for example, -1 becomes NumberOfLevels -
		// 1.
		while(i < 0)
		{
			i+= GlobalsManager.Instance.NumberOfLevels;
		}
		
		return	i;
	}
	
	///////////////////////////////////////////////////////////////
	// Button Handlers
	///////////////////////////////////////////////////////////////
	
	private void Return(UIButton sender)
	{
		AudioManager.Instance.PlaySfx(Sfx.ButtonUp);
		
		screenManager.PopScreen();
	}
}
