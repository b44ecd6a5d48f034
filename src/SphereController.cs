using UnityEngine;

/// <summary>
/// A drawn ball in the machine. With no physics engine it falls under Physics.gravity, bounces on
/// a floor below its start and rolls for rollTime seconds, then rests and raises OnStop once. A
/// frozen ball stays where it is and raises nothing.
/// </summary>
public class SphereController : MonoBehaviour
{
	public delegate void SphereAction();

	public event SphereAction OnStop;

	public float rollTime = 2f;

	public float fallHeight = 400f;

	public float bounciness = 0.45f;

	public float maxSideSpeed = 250f;

	public float spinFactor = 0.5f;

	private Vector3 velocity;

	private float floorY;

	private float elapsed;

	private bool stopped;

	private bool frozen;

	public void Start()
	{
		floorY = transform.localPosition.y - fallHeight;
		velocity = new Vector3(Random.Range(-maxSideSpeed, maxSideSpeed), 0f, 0f);
	}

	public void Freeze()
	{
		frozen = true;
		velocity = Vector3.zero;
	}

	public void Update()
	{
		if (frozen || stopped)
		{
			return;
		}
		float dt = Time.deltaTime;
		elapsed += dt;
		velocity += Physics.gravity * dt;
		Vector3 position = transform.localPosition + velocity * dt;
		if (position.y < floorY)
		{
			position.y = floorY;
			velocity.y = -velocity.y * bounciness;
			velocity.x *= 0.8f;
		}
		transform.localPosition = position;
		Vector3 angles = transform.localEulerAngles;
		transform.localEulerAngles = new Vector3(angles.x, angles.y, angles.z - velocity.x * spinFactor * dt);
		if (elapsed >= rollTime)
		{
			stopped = true;
			velocity = Vector3.zero;
			Debug.Log("SphereController - Update() ball at rest");
			if (OnStop != null)
			{
				OnStop();
			}
		}
	}
}
