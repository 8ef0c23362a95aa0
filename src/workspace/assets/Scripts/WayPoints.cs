/*
 * Moves an object along a list of transforms: each frame it turns toward the current point plus a
 * fixed random offset and steps forward. Start gives each instance slightly different turn, move
 * and animation speeds. At the end of the list it wraps to the first point or stops.
 */
using UnityEngine;

public class WayPoints : MonoBehaviour {

	public Transform[] wayPointList;

	public int currentWayPoint = 0;
	Transform targetWayPoint;

	[Range(0.1f, 10f)]
	public float rotationSpeed = 4.0f;
	[Range(0.1f, 10f)]
	public float movingSpeed = 4.0f;

	[Range(0f, 5f)]
	public float rotationSpeedRandom = 0.5f;
	[Range(0f, 5f)]
	public float movingSpeedRandom = 0.5f;

	[Range(0, 1f)]
	public float wayPointOffsetRandomX = 0.2f;
	[Range(0, 1f)]
	public float wayPointOffsetRandomY = 0.2f;
	[Range(0, 1f)]
	public float wayPointOffsetRandomZ = 0.2f;
	[Range(0, 1f)]
	public float animationSpeedRandom = 0.2f;
	Vector3 wayPointOffset = Vector3.zero;
	Vector3 targetPosition = Vector3.zero;

	public bool looped = true;

	// Use this for initialization
	void Start () {

		rotationSpeed += Random.Range(-rotationSpeedRandom, rotationSpeedRandom);
		movingSpeed += Random.Range(-movingSpeedRandom, movingSpeedRandom);

		// These fields are overwritten by the sampled offset, e.g. 0.2 becomes a value in [-0.2,
		// 0.2], so the inspector range is lost after Start.
		wayPointOffsetRandomX = Random.Range(-wayPointOffsetRandomX, wayPointOffsetRandomX);
		wayPointOffsetRandomY = Random.Range(-wayPointOffsetRandomY, wayPointOffsetRandomY);
		wayPointOffsetRandomZ = Random.Range(-wayPointOffsetRandomZ, wayPointOffsetRandomZ);
		wayPointOffset.x = wayPointOffsetRandomX;
		wayPointOffset.y = wayPointOffsetRandomY;
		wayPointOffset.z = wayPointOffsetRandomZ;

		// Needs a non-empty list and a valid starting index.
		targetWayPoint = wayPointList[currentWayPoint];
		targetPosition = targetWayPoint.position + wayPointOffset;

		foreach(Animator a in GetComponentsInChildren<Animator>()) {
			a.speed += Random.Range(-animationSpeedRandom, animationSpeedRandom);
		}
	}
	
	// Update is called once per frame
	void Update () {

		if(currentWayPoint >= wayPointList.Length)
			return;

		Vector3 direction = targetPosition - transform.position;
		Quaternion rotation = Quaternion.LookRotation(direction);
		transform.rotation = Quaternion.Slerp(transform.rotation, rotation, rotationSpeed * GameEngine.DT);

		transform.Translate(new Vector3(0, 0, movingSpeed * GameEngine.DT));

		// The arrival radius grows with speed and shrinks with turn rate, e.g. 4 / 4 = 1 unit and
		// 6 / 2 = 3 units.
		bool reached = Vector3.Distance(transform.position, targetPosition) <= movingSpeed / rotationSpeed;

		if(reached) {

			currentWayPoint++;
			// When looped, the index wraps to 0. Otherwise it reaches the list length, and both
			// this check and the guard at the top of Update stop all further movement.
			if(looped) {
				currentWayPoint %= wayPointList.Length;
			}

			if(currentWayPoint >= wayPointList.Length)
				return;

			targetWayPoint = wayPointList[currentWayPoint];
			targetPosition = targetWayPoint.position + wayPointOffset;
		}
	}
}
