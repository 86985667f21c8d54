/*
 * Spins its object every frame by per-axis speeds in degrees per second, scaled by frame time so
 * the rate holds at any frame rate.
 */
using UnityEngine;

namespace Data.Map.Script
{
    public class RotateThis : MonoBehaviour
    {
        public float rotationSpeedX = 0;
        public float rotationSpeedZ = 0;
        /// <summary>
        /// When true, the rotation uses the object's own axes; when false, world axes.
        /// </summary>
        public bool local = true;
	    public float rotationSpeedY = 1.0f;

        
	    void Start ()
        {

	    }
	
	    // Update is called once per frame
	    void Update ()
        {
            if( this.local == true )
                transform.Rotate(new Vector3(rotationSpeedX, rotationSpeedY, rotationSpeedZ) * Time.deltaTime);

            if( this.local == false )
                transform.Rotate( new Vector3( rotationSpeedX, rotationSpeedY, rotationSpeedZ ) * Time.deltaTime, Space.World );
	    }
    }
}
