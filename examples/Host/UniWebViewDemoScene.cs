// The UniWebView plug-in's demo scene as it holds UniWebViewCube: the cube, the demo script it reports to, and the Target.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class UniWebViewDemoScene
{
	/// <summary>
	/// The physics engine's part (no Unity member): `send Cube Collide Target` reports a contact of
	/// the cube with the named object, as OnCollisionEnter with a Collision for that object.
	/// </summary>
	public class Contact : MonoBehaviour
	{
		void Collide(string other)
		{
			SendMessage("OnCollisionEnter", new Collision(GameObject.Find(other)));
		}
	}

	public static void Build()
	{
		GameObject root = new GameObject("Demo");
		root.SetActive(false);
		ExtraSelectScene.Child(root, "Main Camera").AddComponent<Camera>();
		UniWebDemo demo = ExtraSelectScene.Child(root, "UniWebDemo").AddComponent<UniWebDemo>();
		ExtraSelectScene.Child(root, "Target").AddComponent<BoxCollider>();
		ExtraSelectScene.Child(root, "Wall").AddComponent<BoxCollider>();
		GameObject cube = ExtraSelectScene.Child(root, "Cube");
		cube.AddComponent<BoxCollider>();
		cube.AddComponent<UniWebViewCube>().webViewDemo = demo;
		cube.AddComponent<Contact>();
		root.SetActive(true);
	}

	/// <summary>The alerts the demo was asked to show: (seconds since the cube started, first hit).</summary>
	public static IEnumerable<string> Describe()
	{
		GameObject go = ExtraSelectScene.Find("UniWebDemo");
		UniWebDemo demo = go == null ? null : go.GetComponent<UniWebDemo>();
		if (demo == null) {
			yield break;
		}
		yield return "alerts: " + (demo.Alerts.Count == 0 ? "none"
			: string.Join(" ", demo.Alerts.Select(a => "(" + a.Key.ToString("0.00") + "s, first=" + a.Value + ")")));
	}
}
