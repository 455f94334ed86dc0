/*
 * Posts one score for the first listed player on the configured board, waits, then requests that
 * board's scores for all listed players. It logs each returned player and score.
 */
using UnityEngine;
using System.Collections;
using Boomlagoon.JSON;
using Alnero;


public class TestPutScore : MonoBehaviour {
	public string Board;

	public string[] PlayerIds;

	public int Score;

	// Use this for initialization
	void Start () {
		if (PlayerIds.Length < 1) {
			return;
		}

		StartCoroutine(RunTests());
	}

	public IEnumerator RunTests() {
		// The two fixed 1.5 second waits are the only ordering, so the fetch is not tied to the
		// post's reply.
		yield return new WaitForSeconds(1.5f);

		WebServiceManager.instance.PostScore(PostedScore, Board, PlayerIds[0], Score);

		yield return new WaitForSeconds(1.5f);

		WebServiceManager.instance.GetScores(GotScores, Board, PlayerIds);
	}

	private void PostedScore(IRequest<JSONObject> req) {
		Debug.Log("PostedScore " + req.Status);
	}

	private void GotScores(IRequest<JSONObject> req) {
		Debug.Log("GotScores " + req.Status);
		foreach (JSONValue entry in req.Result.GetArray("scores")) {
			JSONObject obj = entry.Obj;
			Debug.Log("  " + obj.GetString("player")
			          + " : " + obj.GetNumber("score"));
		}
	}
}
