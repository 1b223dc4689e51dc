/*
 * On each collision with an object named Target, passes the demo the seconds since Start and a
 * flag that is true only on the first hit.
 */
using UnityEngine;

public class UniWebViewCube : MonoBehaviour {

	public UniWebDemo webViewDemo;
	private float startTime;
	private bool firstHit = true;
	
	void Start() {
		startTime = Time.time;
	}

	private void OnCollisionEnter(Collision col){
		if(col.gameObject.name == "Target"){
			webViewDemo.ShowAlertInWebview(Time.time - startTime, firstHit);
			firstHit = false;
		}
	}
}
