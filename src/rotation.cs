using UnityEngine;

/// <summary>
/// Moves this object on an ellipse around the position it had at Start, using Width and Height as
/// radii.
/// </summary>
public class rotation : MonoBehaviour {

	[Tooltip ("Use Invert to modify the direction of the rotation")]
	public bool invert;

	[Tooltip ("Use it to control the start rotation point")]
	public bool horizontalFlip;

	[Tooltip ("Use it to create a spiral rotation")]
	public bool SpiralMode;	

	[Tooltip ("Use it to tweak the system lifetime")]
	public bool InfluenceLifetime;

	[Tooltip ("Use it to multiply the duration of particles")]
	public float LifeTimeMultiplier;

	//Specific SpiralModeValues
	public float SpiralWidthDensity;
	public float SpiralHeightDensity;


	//MainRotation Values
	public float timeCounter;
	public float Speed;
	public float Width;
	public float Height;

	//Object Components
	private ParticleSystem currentEffect;
	private ParticleSystem.Particle[] ParticleList;

	//Particle System Values
	private float particleCount;
	private float original_Width;
	private float original_Height;
	private float x;
	private float y;
	private float z;
	private float original_x;
	private float original_y;
	private float original_z;
	public bool ComponentPresent;


	void Awake () {

		// Assigns particle system to a local variable called currentEffect
		currentEffect = (ParticleSystem)GetComponent ("ParticleSystem");

		bool ComponentBool = (currentEffect!=null);

		if (ComponentBool) {

			ComponentPresent = true;

		} else {
				
			ComponentPresent = false;
		
		}
		
		if (InfluenceLifetime && ComponentPresent) {

			// Lifetime is multiplied and start speed divided by the same factor, so particles
			// travel about the same distance. A factor of 2 turns 5 s at 4 units/s into 10 s at 2
			// units/s.
			currentEffect.startLifetime = currentEffect.startLifetime * LifeTimeMultiplier; // Multiplication
			currentEffect.startSpeed = currentEffect.startSpeed/LifeTimeMultiplier; // Division
		
		}
	}


	void Start () {
		// The centre of the path is stored once, and each frame's offset is added to it rather
		// than to the current position.
		original_x = transform.position.x; // Stores the original X position.
		original_y = transform.position.y; // Stores the original Y position.
		original_z = transform.position.z; // Stores the original Z position.
		original_Width = Width;
		original_Height = Height;
		
		if (SpiralMode) {

			// A zero density would divide by zero in SpiralModeF, so it is replaced by 1.
			if (SpiralHeightDensity == 0) {
				SpiralHeightDensity = 1;
			}
			if (SpiralWidthDensity == 0) {
				SpiralWidthDensity = 1;
			}

		}

	}


	void SpiralModeF () {
		// Mode that adds gradual change to the rotation by controlling the width and height of the rotation.
		
		if (SpiralMode) {
		
			if (InfluenceLifetime) {
			
				//To prevent bug between SpiralMode and InfluenceLifetime, set particles again
				ParticleList = new ParticleSystem.Particle[currentEffect.particleCount];
				
				//Get Set to prevent http://forum.unity3d.com/threads/how-to-prevent-shuriken-reset-when-setting-the-same-samples.190619/
				currentEffect.GetParticles(ParticleList); // store the array
				particleCount = currentEffect.particleCount; // get particle count
				currentEffect.SetParticles(ParticleList, currentEffect.particleCount);
			
			}
			
			// Width and Height swing between minus and plus their starting values, so the path
			// shrinks through its centre and mirrors. With density 1, one full cycle takes about
			// 6.28 seconds; with density 2, about 12.57.
			Width = Mathf.Sin (Time.time * 1.0f/SpiralWidthDensity) * original_Width;
			Height = Mathf.Sin (Time.time * 1.0f/SpiralHeightDensity) * original_Height;

		
		}

	}


	void Update () {

		if (ComponentPresent) {

			//Get particle count & assign to the particleCount variable
			particleCount = currentEffect.particleCount;
		
			// This is logged every frame while no particles are alive.
			if (particleCount == 0) {
			
				Debug.Log ("Add a particle rate to your Emission component");
			
			}

			// The angle in radians grows by Speed per second, so a Speed of 3.14 gives half a turn
			// per second.
			timeCounter += Time.deltaTime * Speed;

			if (invert) {
				
				x = (Mathf.Sin (timeCounter) * Width);	//changes the x value of the position
				y = (Mathf.Cos (timeCounter) * Height);	// , the y value of the position
				// SpiralModeF runs after x and y are computed, so a new size takes effect from the
				// next frame.
				SpiralModeF (); // changes the width and height of the rotation
				z = 0;	//z value
				transform.position = new Vector3(x+original_x,y+original_y,z+original_z);	// sets the particle pos to the rotation
			
			}

			if (horizontalFlip) {
			
				// Negating both terms starts the path on the opposite side, half a turn ahead.
				x = ((Mathf.Cos (timeCounter) * Width) * -1);	//changes the x value of the position
				y = ((Mathf.Sin (timeCounter) * Height) * -1);	// , the y value of the position
				SpiralModeF (); // changes the width and height of the rotation
				z = 0;	//z value
				transform.position = new Vector3(x+original_x,y+original_y,z+original_z);	// sets the particle pos to the rotation
			
			}

			// When both flags are set, this block runs after the two above, and its position is
			// the one that stays for the frame.
			if (horizontalFlip && invert) {

				x = ((Mathf.Sin (timeCounter) * Width) * -1);	//changes the x value of the position
				y = ((Mathf.Cos (timeCounter) * Height) * -1);	// , the y value of the position
				SpiralModeF (); // changes the width and height of the rotation
				z = 0;	//z value
				transform.position = new Vector3(x+original_x,y+original_y,z+original_z);	// sets the particle pos to the rotation

			}

			if (!invert && !horizontalFlip) {
			
				x = (Mathf.Cos (timeCounter) * Width); //changes the x value of the position
				y = ((Mathf.Sin (timeCounter) * Height)); // , the y value of the position
				SpiralModeF (); // changes the width and height of the rotation
				z = 0;	//z value
				transform.position = new Vector3(x+original_x,y+original_y,z+original_z);	// sets the particle pos to the rotation
			}
		
		} else {
		
			Debug.Log ("Game Object must contain a Particle System Component.");
		
		}


	}
}
