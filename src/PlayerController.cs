using UnityEngine;

/// <summary>
/// One runner on its track: a bot runs and taps by itself, the player's taps come from GameManager.
/// Whoever reaches the race's length stops and tells GameManager.
/// </summary>
public class PlayerController : MonoBehaviour
{
	public enum RunPhase { Stop, Attention, March }

	public Transform[] wayPoints;
	public int idRunner;
	public bool isBot = true;

	public int dashLevel;
	public int staminaLevel;
	public int speedLevel;
	public int jumpSpeedLevel;

	public float distanceTravelled;
	// Running speed in m/s; each tap adds speed to it.
	public float dash;
	public float speed;
	public float staminaCurrent;
	public float staminaMax;

	public RunPhase phase;
	public bool attention;
	public bool march;
	// Set while a tap is due and not made: dash then slips back towards its start.
	public bool dontClick;

	private float startDash;
	private int wayPointId;
	private float tapTimer;
	// Stamina cost and cooldown of a tap by race distance, as in GameManager.AddSpeed.
	private static readonly float[] tapCosts = { 2, 5, 10 };
	private static readonly float[] tapCooldowns = { 0.5f, 1.5f, 3f };

	void Start ()
	{
		staminaMax = staminaCurrent = 100 + 10 * staminaLevel;
		speed = 0.5f + 0.03f * speedLevel;
		dash = startDash = 4 + 0.1f * dashLevel;
	}

	void Update ()
	{
		if(isBot)
		{
			if(attention) phase = RunPhase.Attention;
			if(march) phase = RunPhase.March;
		}
		if(phase != RunPhase.March) return;

		var race = GameManager.Instance;
		if(isBot)
		{
			// A bot taps as its cooldown, a quarter longer than the player's, runs out.
			tapTimer -= Time.deltaTime;
			dontClick = tapTimer <= 0;
			if(dontClick && staminaCurrent >= 10)
			{
				dontClick = false;
				dash += speed;
				staminaCurrent -= tapCosts[race.idDistance];
				tapTimer = tapCooldowns[race.idDistance] * 1.25f;
			}
		}
		if(dontClick) dash = Mathf.MoveTowards(dash, startDash, Time.deltaTime);

		float step = dash * Time.deltaTime;
		distanceTravelled += step;
		transform.position = Vector3.MoveTowards(transform.position, wayPoints[wayPointId].position, step);
		if(transform.position == wayPoints[wayPointId].position && wayPointId < wayPoints.Length - 1) wayPointId++;

		if(distanceTravelled >= (race.isRaceWithObstcls ? race.disRacesWithObstcls : race.disRaces)[race.idDistance])
		{
			phase = RunPhase.Stop;
			attention = march = false;
			race.EndRace(!isBot);
		}
	}
}
