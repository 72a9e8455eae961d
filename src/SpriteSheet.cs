/*
 * Plays a flipbook from a texture laid out as a grid of _uvTieX by _uvTieY frames by moving the
 * material's texture offset. Play sets the duration and restarts at frame 0; Update maps elapsed
 * lifeTime to a frame, left to right and top to bottom. When time runs out it resets, and with
 * destroyOnFinish it returns the object to its pool or destroys it. The renderer stays hidden
 * until sleepTime has run down.
 */
using UnityEngine;

public class SpriteSheet : MonoBehaviour {

	public int _uvTieX = 1;
	public int _uvTieY = 1;
	public int _totalFrame = 9;

	Vector2 _size;
	Renderer _myRenderer;
	private int _lastIndex = -1;
	private bool freezeFrame = false;
	
	public bool behaveLikeChrisWants = false;

    public float lifeTime;
    public float startLifeTime;
    public float sleepTime;
    public bool reverse;
	
	public bool justMouseUp;
	
	public bool destroyOnFinish = false;
	
	public ObjectPool pool;
	
	
	void Start () {
		//由 (1, 1) 算出單位 size
		_size = new Vector2(1f / _uvTieX, 1f / _uvTieY);
		//取得系統己經配置好的 material。
		//_myRenderer.material 在 Editor mode 底下，會改到原始 material 的內容。
		//Game run 的時候就沒差了。
		_myRenderer = renderer;
		if(_myRenderer == null)
		{
			this.enabled = false;
		}
		else
		{
			_myRenderer.material.SetTextureScale ("_MainTex", _size);
			
			_myRenderer.enabled = false;
		}
	}

	void Update () {

		// In this mode sleepTime and renderer toggling are skipped, and the sheet stops updating
		// once lifeTime passes startLifeTime.
		if(behaveLikeChrisWants) {
			if( lifeTime > startLifeTime) {
				return;
			}
		} else {
	        // sleepTime counts down while the renderer is hidden, delaying the first visible
	        // frame.
	        if( sleepTime > 0f) {
	            sleepTime -= Time.deltaTime;
				_myRenderer.enabled = false;
	            return;
	        }
			_myRenderer.enabled = true;
		}
		
	
        if (startLifeTime > 0) {
            //先決定現在是要播放哪個 frame:由左而右，由上到下。

			//這個值會是 0 ~ _totalFrame-1
			int index = (int)(lifeTime / startLifeTime * (_totalFrame)) % ( _uvTieX * _uvTieY);
            if (reverse) {
				index = (_totalFrame - index - 1);
            }
			

			//當 index 跟 _lastIndex 不一樣才有必要更新 material 的 uv 座標。
			if(index != _lastIndex)
			{
				//計算 uv 座標偏移
		        //計算 index 在第幾行
				int uIndex = index % _uvTieX;
				// For index 2 in a 3-wide grid, uIndex is 2 and vIndex 0, giving offset (0.667,
				// 0.667) since rows are counted down from the texture's top.
				int vIndex = index / _uvTieX;
			
				//splite offset = left bottom 的座標，可用來計算 uv 座標偏移
				//由左而右，由上到下。
				Vector2 offset = new Vector2(uIndex * _size.x, 1.0f - _size.y - vIndex * _size.y);
            
				//繪圖
				_myRenderer.material.SetTextureOffset ("_MainTex", offset);
				_myRenderer.material.SetTextureScale ("_MainTex", _size);

            	_lastIndex = index;
			}
			
			// SetFrame can freeze time so the chosen frame is held.
			if(!freezeFrame)
            	lifeTime += Time.deltaTime;
				
        }

        // Setting startLifeTime to 0 stops frame updates until Play is called again.
        if (lifeTime > startLifeTime) {
            startLifeTime = 0;
            lifeTime = 0;
			if(destroyOnFinish)
            	HandleDestroy();
        }
		
	}
	
	public void SetColor(Color color)
	{
		this.renderer.material.color = color;
	}
	public int GetFrame()
	{
		return (int)((lifeTime / startLifeTime) * _totalFrame);
	}
	public void SetFrame(int frame, bool freezeFrame = true)
	{
		// Depends on startLifeTime, so call it after Play: frame 3 of 9 with 1.8 s gives lifeTime
		// 0.6 s.
		lifeTime = (frame / (float)_totalFrame) * startLifeTime;
		this.freezeFrame = freezeFrame;
	}
	
	public void Play(float totalTime)
	{
		startLifeTime = totalTime;
		SetFrame(0, false);
	}
	
	public void RegisterTouch()
	{
		justMouseUp = true;
	}
	
	public float GetTotalTime()
	{
		// Includes the initial sleep delay as well as the play time.
		return (sleepTime + startLifeTime);
	}
	
	private void StoreInPool()
	{
		pool.Store(gameObject);
	}
	
	/// <summary>
	/// Prefers returning the object to its pool over destroying it.
	/// </summary>
	public void HandleDestroy()
	{
		startLifeTime = 0;
		lifeTime = 0;
		if(pool != null)
		{
			StoreInPool();
		}
		else
		{
        	Destroy(this.gameObject);
		}
	}
}
