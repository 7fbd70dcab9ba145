using UnityEngine;
using System.Collections;



/// <summary>
/// The object named "StreamBundle" that streams in while a level plays; leaving the room kills it.
/// </summary>
public class StreamBundle : MonoBehaviour
{
	//stops whatever it is streaming and removes the object
	public void kill()
	{
		StopAllCoroutines();
		Destroy(gameObject);
	}
}
