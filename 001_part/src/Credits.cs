/*
 * Cycles through credit records, drawing each name and description as text over a gear with three
 * piece sprites placed on a circle around it. Update counts how long the current credit has been
 * shown. After DisplayTime it advances both indices and starts a coroutine that sweeps the pieces
 * into place while turning the gear, then swaps in the next credit's text. Piece and credit
 * indices wrap by modulo, so the credits loop. Tapping the background clears the text and pops the
 * screen; OnDestroy tears down the layout and switches the music back to the menu track.
 */
using UnityEngine;
using System.Collections;

public class Credits : MonoBehaviour
{
	/// <summary>
	/// Serializable, so CreditData can be filled in the inspector.
	/// </summary>
	[System.Serializable]
	public class CreditTextRecord
	{
		public string Name;
        public string Description;
	}
	
	private ScreenManager	screenManager;
	
	// Toolkits
	private UIToolkit		toolkit;
	
	// Main TileLayout
	private UIAbsoluteLayout	mainLayout;
	
	/// <summary>
	/// Angle in radians of the middle piece; it has no initializer, so it is 0.
	/// </summary>
	private float	Piece2Angle;
	
	/// <summary>
	/// Sprite base names, with ".png" appended. Pieces are picked modulo their count, so the array
	/// must not be empty.
	/// </summary>
	public string[]	PieceNames = null;
	public int		currentIndex = 0;
	
	// Background
	private UIButton	background;
	
	// Backing Logo
	private UISprite	planetoid;
	
	// Gear
	private UISprite	gear;
	private UISprite[]	pieces;
	
	// Credit List
	public CreditTextRecord[]	CreditData = null;
	/// <summary>
	/// Shared text renderers taken from ScreenManager, not owned by mainLayout, so Done clears them
	/// explicitly.
	/// </summary>
	private UIText				textHeader = null, text = null;

	private int					creditIndex = 0;
	private float				currentDisplayTime = 0.0f;
	
	// UI Properties
	public float	NameTextScale = 1.0f;
	public float	DescriptionTextScale = 1.0f;
	
	/// <summary>
	/// Nullable so the first ShowNextCredit can tell that there is no earlier text to delete.
	/// </summary>
	private UITextInstance?	nameText		= null;
	private UITextInstance?	descriptionText	= null;
	
	public Vector3	BackgroundPosition = Vector3.zero;
	public Vector3	PlanetoidPosition = Vector3.zero;
	public Vector3	GearPosition = Vector3.zero;
	public Vector3	NameTextPosition = Vector3.zero;
	public Vector3	DescriptionTextPosition = Vector3.zero;
	/// <summary>
	/// Parking spot for pieces not currently around the gear.
	/// </summary>
	private Vector3	PieceOffscreenPosition = new Vector3(-100, -100, 0);
	
	public float	GearRadius = 150.0f;
	/// <summary>
	/// Angles in radians: π/4 is 45° and 1.75π is 315°. With y negated in the position formula and
	/// GearRadius 150, a 45° piece lands at about (106, -106) from the gear.
	/// </summary>
	private float	Piece1Angle = Mathf.PI/4;
	private float	Piece3Angle = Mathf.PI*1.75f;
	
	/// <summary>
	/// The pieces start 45° behind their final angles and sweep forward into place.
	/// </summary>
	private float		RotationOffset = Mathf.PI/4;
	public float	RotationTime = 1.0f;
	/// <summary>
	/// Seconds between rotation steps, about 1/15 s.
	/// </summary>
	public float	RotationUpdateRate = 0.06666667f;
	public bool		IsRotating { get; private set; }
	
	public float	DisplayTime = 5.0f;

	void Awake()
	{
		toolkit = gameObject.GetComponent<UIToolkit>();
		screenManager = (ScreenManager)FindObjectOfType(typeof(ScreenManager));
		// Set in Awake, so the renderers exist before Start shows the first credit.
		textHeader = screenManager.FETextHeaderLarge;
		text	= screenManager.FETextLarge;
	}
	
	// Use this for initialization
	void Start ()
	{
		mainLayout = new UIAbsoluteLayout();
		
		// Background
		background = UIButton.create(toolkit, "Backing.png", "Backing.png", 0, 0, 0);
		background.centerize();
		mainLayout.addChild(background);
		background.onTouchUpInside += new UIButton.UIButtonTouchUpInside(Done);
		
		// Gear
		gear = UISprite.create(toolkit, "PieceGear.png", 0, 0, -1);
		gear.centerize();
		mainLayout.addChild(gear);	
		
		// Logo
		planetoid = UISprite.create(toolkit, "PlanetoidLogo.png", 0, 0, -3);
		planetoid.centerize();
		mainLayout.addChild(planetoid);
		
		// Pieces
		int	PieceCount = PieceNames.Length;
		pieces = new UISprite[PieceCount];
		
		// Load Pieces & Place Offscreen
		for(int i = 0; i < PieceCount; ++i)
		{
			pieces[i] = UISprite.create(toolkit, PieceNames[i] + ".png", 0, 0, -2);
			pieces[i].centerize();
			mainLayout.addChild(pieces[i]);
			
			pieces[i].localPosition = PieceOffscreenPosition;
		}
		
		IsRotating = false;
		
		currentIndex = 0;
		creditIndex = 0;
		
		// Set Position
		SetUIPositions();
		
		// Launch initial credit
		ShowNextCredit(false);
		
		// Clears the flag that FreeLevelComplete's back button sets before loading the front end.
		GlobalsManager.Instance.JumpToCredits = false;
		
		// Play credits audio
		AudioManager.Instance.FadeOutTrack();
		AudioManager.Instance.PlayTrack(AudioManager.AudioGroup.Credits);
	}
	
	private void ShowNextCredit(bool deleteText)
	{
		currentDisplayTime = 0.0f;
		
		// Move Pieces To Initial Locations
		Vector3	p1 = new Vector3(GearRadius * Mathf.Cos(Piece1Angle), -GearRadius * Mathf.Sin(Piece1Angle), 0.0f) + GearPosition;
		Vector3	p2 = new Vector3(GearRadius * Mathf.Cos(Piece2Angle), -GearRadius * Mathf.Sin(Piece2Angle), 0.0f) + GearPosition;
		Vector3	p3 = new Vector3(GearRadius * Mathf.Cos(Piece3Angle), -GearRadius * Mathf.Sin(Piece3Angle), 0.0f) + GearPosition;
		
		int	offset = currentIndex;
		pieces[(offset + 0) % pieces.Length].localPosition = p1;
		pieces[(offset + 1) % pieces.Length].localPosition = p2;
		pieces[(offset + 2) % pieces.Length].localPosition = p3;
		
		// With deleteText false, old text is deleted only if a handle exists. With true, both
		// handles are read directly, so they must already hold values, as they do after the first
		// call.
		if(!deleteText && nameText.HasValue)
		{
			textHeader.deleteText(nameText.Value.textIndex);
		}
		
		if(!deleteText && descriptionText.HasValue)
		{
			text.deleteText(descriptionText.Value.textIndex);
		}
		
		if(deleteText)
		{
			textHeader.deleteText(nameText.Value.textIndex);
			text.deleteText(descriptionText.Value.textIndex);
		}
		
		// The modulo loops the list: with 6 records, creditIndex 7 shows record 1.
		CreditTextRecord rec = CreditData[creditIndex % CreditData.Length];
		
		// Load text
		nameText = textHeader.addTextInstance(rec.Name, (int)NameTextPosition.x, (int)NameTextPosition.y, NameTextScale, (int)NameTextPosition.z, Color.white, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
		descriptionText = text.addTextInstance(rec.Description,(int)DescriptionTextPosition.x, (int)DescriptionTextPosition.y, DescriptionTextScale, (int)DescriptionTextPosition.z, Color.white, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
	}
	
	private	void StartGearRotation()
	{
		// Stops any unfinished rotation, and IsRotating keeps Update from starting another until
		// this one ends.
		StopCoroutine("DoGearRotation");
		
		IsRotating = true;
		
		// Move Pieces off-screen
		for(int i = 0; i < pieces.Length; ++i)
		{
			// Hides every piece, so only the three placed next are visible.
			pieces[i].localPosition = PieceOffscreenPosition;
		}
		
		// Move Parts to start position, minus offset
		Vector3	p1 = new Vector3(GearRadius * Mathf.Cos(Piece1Angle - RotationOffset), -GearRadius * Mathf.Sin(Piece1Angle - RotationOffset), 0.0f) + GearPosition;
		Vector3	p2 = new Vector3(GearRadius * Mathf.Cos(Piece2Angle - RotationOffset), -GearRadius * Mathf.Sin(Piece2Angle - RotationOffset), 0.0f) + GearPosition;
		Vector3	p3 = new Vector3(GearRadius * Mathf.Cos(Piece3Angle - RotationOffset), -GearRadius * Mathf.Sin(Piece3Angle - RotationOffset), 0.0f) + GearPosition;
		
		int	offset = currentIndex;
		pieces[(offset + 0) % pieces.Length].localPosition = p1;
		pieces[(offset + 1) % pieces.Length].localPosition = p2;
		pieces[(offset + 2) % pieces.Length].localPosition = p3;
		
		// Start
		StartCoroutine("DoGearRotation");
	}
	
	private	IEnumerator	DoGearRotation()
	{
		// Blend step per update, (1/RotationTime) * RotationUpdateRate
		float	rotateRate = 1.0f / RotationTime * RotationUpdateRate;
		float	currentBlend = 0.0f;
		
		// Rotate Gear
		Vector3	euler = gear.eulerAngles;
		float	startEuler = euler.z;
		// The gear turns back by RotationOffset converted to degrees: 45° for π/4.
		float	endEuler = startEuler - (57.29578f*RotationOffset);		// 57.29578 = 180/Mathf.PI, to convert to degrees
		
		while(currentBlend <= 1.0f)
		{
			// The offset shrinks from RotationOffset to 0, so each piece moves from 45° behind its
			// final angle to that angle.
			float	blendOffset = Mathf.Lerp(RotationOffset, 0.0f, currentBlend);
			currentBlend += rotateRate;
			
			// Move Parts towards final position, minus blended offset
			Vector3	p1 = new Vector3(GearRadius * Mathf.Cos(Piece1Angle - blendOffset), -GearRadius * Mathf.Sin(Piece1Angle - blendOffset), 0.0f) + GearPosition;
			Vector3	p2 = new Vector3(GearRadius * Mathf.Cos(Piece2Angle - blendOffset), -GearRadius * Mathf.Sin(Piece2Angle - blendOffset), 0.0f) + GearPosition;
			Vector3	p3 = new Vector3(GearRadius * Mathf.Cos(Piece3Angle - blendOffset), -GearRadius * Mathf.Sin(Piece3Angle - blendOffset), 0.0f) + GearPosition;
			
			int	offset = currentIndex;
			pieces[(offset + 0) % pieces.Length].localPosition = p1;
			pieces[(offset + 1) % pieces.Length].localPosition = p2;
			pieces[(offset + 2) % pieces.Length].localPosition = p3;
			
			// Rotate Gear
			float	euler_z = Mathf.Lerp(startEuler, endEuler, currentBlend);
			gear.eulerAngles = new Vector3(0.0f, 0.0f, euler_z);

			yield return new WaitForSeconds(RotationUpdateRate);
		}
		
		// Set spin back to correct position
		gear.eulerAngles = new Vector3(0.0f, 0.0f, endEuler);
		
		IsRotating = false;
		
		// Display Next Text
		ShowNextCredit(true);
		
		// Issue an achievement when the last credit shows for the first time
		if(creditIndex == CreditData.Length - 1)
		{
			AchievementManager.Instance.ReportAchievement("grp.Achievement_Credits", 100.0f);
		}
	}

	void Update()
	{
		// Reset by ShowNextCredit, so this measures how long the current credit has been on
		// screen.
		currentDisplayTime += Time.deltaTime;
		
		// Display time elapsed & no transition has begun yet
		if(currentDisplayTime > DisplayTime && !IsRotating)
		{
			++currentIndex;
			++creditIndex;
			StartGearRotation();
		}
	}
	
	void OnDestroy()
	{
		mainLayout.removeChildren(true);
		mainLayout = null;

		AudioManager.Instance.FadeOutTrack();
		AudioManager.Instance.PlayTrack(AudioManager.AudioGroup.Menu);
	}

	private void SetUIPositions()
	{
		background.localPosition = BackgroundPosition;
		planetoid.localPosition = PlanetoidPosition;
		gear.localPosition = GearPosition;
	}
	
	///////////////////////////////////////////////////////////////
	// Button Handlers
	///////////////////////////////////////////////////////////////
	
	private void Done(UIButton sender)
	{
		// This text lives in ScreenManager's renderers, so removing mainLayout would not clear it.
		textHeader.removeAllText();
		text.removeAllText();
		
		screenManager.PopScreen();
	}
}
