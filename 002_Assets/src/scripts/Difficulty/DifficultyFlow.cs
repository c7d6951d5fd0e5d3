/*
 * DifficultyFlow is the contract for a difficulty value that its owner advances by calling
 * LateUpdate each frame. DifficultyFlowLinearPerlin accumulates a linear per-second increase plus
 * Perlin noise and exposes it as a difficulty between 0 and 1. When the minimum is above zero,
 * that value is lifted into the range from the minimum up to 1.
 */
using UnityEngine;

public abstract class DifficultyFlow {

	public abstract float Difficulty { get; }
	public abstract void LateUpdate();
	public abstract void Destroy();
}

public class DifficultyFlowLinearPerlin : DifficultyFlow  {
	
	private float _difficultyExternal;
	private float _difficultyInternal;
	private float _perlinPosition;
	private float _difficultyPeakTime;
	private float _difficultyPerSecond;		// Difficulty increment based upon a linear function (called every frame)
	private float _perlinNoiseFactor;
	private float _maxCalculatedDifficulty;
	private float _minDifficulty;
	private Perlin _perlin;
	private const float PERLIN_SECOND_INCREMENT = ( 1.0f / 6.35f );
    private float _MinDifficultyToApplyTimeSpeedIncrease = .7f;
	
	public DifficultyFlowLinearPerlin() 
        : this(0f, .45f, 2f) {
        
	}

    public DifficultyFlowLinearPerlin(float minDifficulty)
        : this(minDifficulty, .45f, 2f)
    {

    }
	
	public DifficultyFlowLinearPerlin(float minDifficulty, float timeFactor, float noiseFactor) {
		_difficultyPerSecond = timeFactor;	// Difficulty increments based upon a linear function (per second)
		_difficultyInternal = 0;
		_difficultyExternal = 0;
		_maxCalculatedDifficulty = 0f;
		_minDifficulty = minDifficulty;
		_perlinNoiseFactor = noiseFactor;
		_perlin = new Perlin();	// Use seperate perlin object so as to not interfere with other random aspects of program
	}
	
	public override void LateUpdate() {
		// The noise term is added once per call, while the linear term is scaled by frame time. At
		// the default 0.45 per second, the linear part alone needs about 222 seconds to reach 100.
		_difficultyInternal += _perlin.Noise(Time.time)*_perlinNoiseFactor + _difficultyPerSecond * Time.deltaTime;
        if (_minDifficulty > 0)
        {
            // Example: a minimum of 0.2 and an internal value of 50 give 0.2 + 0.8 * 0.5 = 0.6.
            // Taking the absolute value means negative drift from noise also raises difficulty.
            _difficultyExternal = _minDifficulty + ((1 - _minDifficulty) * Mathf.Clamp01(Mathf.Abs(_difficultyInternal) / 100));
        }
        else
        {
            _difficultyExternal = Mathf.Clamp01(Mathf.Abs(_difficultyInternal) / 100);
        }
    }

	public override float Difficulty {
        get
        {
            return _difficultyExternal;
        }
    }
	
	public override void  Destroy() {}
}
