using UnityEngine;

/// <summary>
/// Shows the stage accessories (pigeon, crows, shooting stars, star glitter, moon) chosen for a
/// draw: each enum value but Nothing names the child object that is shown.
/// </summary>
public class cEffectorGachaAccessaryController : MonoBehaviour
{
	public enum Karasu { Nothing, KarasuOne, KarasuFew, KarasuMany }
	public enum ShootingStar { Nothing, ShootingStarOne, ShootingStarFew, ShootingStarMany }
	public enum StarKira { Nothing, StarKiraWhite, StarKiraRed, StarKiraRainbow }
	public enum Moon { Nothing, HalfMoon, BigMoonYellow, BigMoonRed }

	public bool PigeonPos;
	public Karasu karasu;
	public ShootingStar shootingStar;
	public StarKira starKira;
	public Moon moon;

	[SerializeField] GameObject pigeon;
	[SerializeField] GameObject[] karasuObjects;
	[SerializeField] GameObject[] shootingStarObjects;
	[SerializeField] GameObject[] starKiraObjects;
	[SerializeField] GameObject[] moonObjects;

	void OnEnable()
	{
		if( pigeon != null ) { pigeon.SetActive( PigeonPos ); }
		Show( karasuObjects, (int)karasu );
		Show( shootingStarObjects, (int)shootingStar );
		Show( starKiraObjects, (int)starKira );
		Show( moonObjects, (int)moon );
	}

	// objects[i] は enum 値 i+1 の演出
	private static void Show( GameObject[] objects, int value )
	{
		if( objects == null ) { return; }
		for( int i = 0; i < objects.Length; i++ )
		{
			if( objects[i] != null ) { objects[i].SetActive( i + 1 == value ); }
		}
	}
}
