/*
 * Smoothly moves the camera's field of view and position toward a target state that game events
 * set. Three CameraState objects share the work: the initial state is taken from the camera in
 * Start and restored on reset, game over and level load; the target state is written by the event
 * handlers; and the blend state is damped toward the target each Update and then written to the
 * camera. Each handler sets a target FoV or height together with _blendRate, which serves as the
 * damping time. Gameplay events raise the target height according to how many layers hold blocks
 * and how full the highest one is.
 */
using UnityEngine;

public class CameraManager : MonoBehaviour {

	#region Members

	public GameObject _sphereBase;

	public float StartCameraBlendSpeed = 0.1f;
	public float StartCameraFoV = 30.0f;

	public float EndCameraBlendSpeed = 0.1f;
	public float EndCameraFoV = 10.0f;

	public float UpdateCameraBlendSpeed = 0.1f;

	/// <summary>
	/// SmoothDamp smoothing time in seconds for both FoV and position; larger values blend more
	/// slowly.
	/// </summary>
	private float _blendRate = 1.0f;
	/// <summary>
	/// Velocities that SmoothDamp carries from frame to frame; they are never reset when the target
	/// changes.
	/// </summary>
	private float _blendFoVVelocity = 0.0f;
	private Vector3 _blendPositionVelocity = Vector3.zero;

	#endregion

	#region Camera State

	public class CameraState
	{
		public float FoV = 40.0f;
		public Vector3 Position = Vector3.zero;
		
		/// <summary>
		/// Writes this instance's values into rhv, so a.Copy(b) makes b match a.
		/// </summary>
		public void Copy(CameraState rhv)
		{
			rhv.FoV = FoV;
			rhv.Position = Position;
		}
		
		/// <summary>
		/// FoV is compared exactly, while Unity's Vector3 == treats nearly equal positions as
		/// equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			CameraState i = obj as CameraState;
			bool bReturn = (true);
			bReturn &= ( FoV == i.FoV );
			bReturn &= ( Position == i.Position );
			
			return ( bReturn );
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	private CameraState _initialState = new CameraState();
	private CameraState _targetState = new CameraState();
	private CameraState _blendState = new CameraState();

	#endregion 

    #region Camera height modes

    /// <summary>
    /// Number of cells in one layer (UnitsPerAxis squared); GetCameraHeight divides by it to get
    /// how full a layer is.
    /// </summary>
    private float MaxPiecesPerLevel;

    public float CameraHeightPerLevel = 1f;
    public float CameraHeightOffset = 12.0f;

    public float WarningBlendSpeed = 0.1f;
    public float WarningEndBlendSpeed = 20.0f;
    public float WarningZoomFoV = 25.0f;
    public float WarningEndFoV = 30.0f;

	#endregion 

    #region setup / teardown

	private void Awake()
	{
		useGUILayout = false;
		GameUtility.SubscribeToMessages(this.gameObject);
	}

	private void Start () 
	{
        MaxPiecesPerLevel = GlobalsManager.Instance.UnitsPerAxis * GlobalsManager.Instance.UnitsPerAxis;

		_blendState.FoV = camera.fieldOfView;
		_blendState.Position = transform.position;

		// Target and initial both start equal to the camera's current values, so Update blends
		// nothing until an event changes the target.
		_blendState.Copy(_targetState); 
		_blendState.Copy(_initialState);
	}

	protected void OnDestroy()
	{
		GameUtility.UnsubscribeFromMessages(this.gameObject);
	}

    #endregion

    #region Main loop

	private void Update () 
	{
		// Once blend and target match, damping stops, but the blend state is still written to the
		// camera every frame.
		if (!_targetState.Equals(_blendState)) {

            // check for blend state other than camera has changed 
			_blendState.FoV = Mathf.SmoothDamp(_blendState.FoV, _targetState.FoV, ref _blendFoVVelocity, _blendRate);
            _blendState.Position = Vector3.SmoothDamp(_blendState.Position, _targetState.Position, ref _blendPositionVelocity, _blendRate);
		}

        // set blend position and FoV
        camera.fieldOfView = _blendState.FoV;
        transform.position = _blendState.Position;
    }

    #endregion

    #region Camera Position

    /// <summary>
    /// Uses the highest layer that has blocks plus that layer's fill fraction. Example:
    /// UnitsPerAxis 4 (16 cells per layer) with 8 blocks on layer 2 as the top layer gives (2 +
    /// 0.5) * CameraHeightPerLevel + CameraHeightOffset, so 14.5 with the defaults; no blocks gives
    /// just the offset.
    /// </summary>
    float GetCameraHeight()
    {
        float height = 0f;
		float normHeight = 0f;
        float numLayers = GlobalsManager.Instance.MaxLayers;
        for (int i = 0; i < numLayers; i++) {
            float pieces = MapManager.Instance.GetNumberOfBlocksOnLayer(i);
            if (pieces > 0) {
                height = i;
                normHeight = pieces / MaxPiecesPerLevel;
            }
        }
        return ((height + normHeight) * CameraHeightPerLevel) + CameraHeightOffset;
    }

    void SetStartCamera()
    {
        _blendRate = StartCameraBlendSpeed;
        _targetState.FoV = StartCameraFoV;
    }

    void SetEndCamera()
    {
        _blendRate = EndCameraBlendSpeed;
        _targetState.FoV = EndCameraFoV;
    }

    void UpdateCameraForGameplay()
    {
    	float height = GetCameraHeight();

        _blendRate = UpdateCameraBlendSpeed;
    	// Only y of the target moves; x and z keep their previous values.
    	_targetState.Position.y = _sphereBase.transform.position.y + height;
    }

    #endregion

    #region public methods

    public void OnCameraEvent(OnCameraEventHandler e)
    {
        switch (e.EventType) {
            case CameraEvent.GameStart:
                UpdateCameraForGameplay();
                break;
            case CameraEvent.GameUpdate:
                UpdateCameraForGameplay();
                break;
            default:
                Debug.LogError("Unrecognized camera event " + e.EventType.ToString("G"));
                break;
        }
    }

    #endregion

	#region event handlers

    private void OnStartWarningEvent(OnStartWarningEventHandler eventArgs)
    {
        _blendRate = WarningBlendSpeed;
        _targetState.FoV = WarningZoomFoV;
    }

    private void OnEndWarningEvent(OnEndWarningEventHandler eventArgs)
    {
        _blendRate = WarningEndBlendSpeed;
        _targetState.FoV = WarningEndFoV;
    }

	private void OnGameStartEvent(OnGameStartHandler eventArgs)
	{
        SetStartCamera();
	}

    private void OnGameResetEvent(OnGameResetEventHandler eventArgs)
    {
        // Sends the target back to the initial state, and the camera blends there at whatever
        // _blendRate was last set.
        _initialState.Copy(_targetState);
    }

    private void OnGameOverEvent(OnGameOverHandler eventArgs)
    {
        _initialState.Copy(_targetState);
    }

    private void OnGameOverStartEvent(OnGameOverStartEventHandler eventArgs)
    {
        if ( eventArgs.GameWon ) {
            SetEndCamera();
        }
    }
    

    private void OnLoadLevelEvent(OnLoadLevelEventHandler eventArgs)
    {
        // Copying into the blend state as well makes the camera jump to the initial values on the
        // next Update, with no blend; SetStartCamera then starts a FoV blend from there.
        _initialState.Copy(_blendState);
        _initialState.Copy(_targetState);
        SetStartCamera();
    }

    #endregion
}
