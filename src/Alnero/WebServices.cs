using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Boomlagoon.JSON;

namespace Alnero {
	/// <summary>
	/// Client of the game's web services. Every request lives under baseUrl/app/.
	/// </summary>
	public class WebServices {
		/// <summary>
		/// Key the server signs purchase nonces with; the server holds the same constant.
		/// </summary>
		private static readonly byte[] PurchaseKey = Encoding.UTF8.GetBytes("alnero-purchase-proof-1");

		private string baseUrl;
		private string app;

		public WebServices(string baseUrl, string app) {
			this.baseUrl = baseUrl.TrimEnd('/');
			this.app = app;
		}

		/// <summary>
		/// Settings for the language: {"strings":{...},"lang":"en"}.
		/// </summary>
		public IRequest<JSONObject> GetSettings(string lang) {
			if (string.IsNullOrEmpty(lang))
				return new FailedRequest(RequestStatus.FAIL_BAD, "No language");
			return new WWWRequest(Get("settings/" + Uri.EscapeDataString(lang)));
		}

		/// <summary>
		/// Server time: {"iso":"...","timestamp":seconds since 1970 UTC}.
		/// </summary>
		public IRequest<JSONObject> GetServerTime() {
			return new WWWRequest(Get("time"));
		}

		/// <summary>
		/// 404 for an unknown or used code, else {"gems":n} or {"cheat":"name"}.
		/// </summary>
		public IRequest<JSONObject> RedeemCoupon(string code) {
			if (string.IsNullOrEmpty(code))
				return new FailedRequest(RequestStatus.FAIL_BAD, "No coupon code");
			JSONObject body = new JSONObject();
			body.Add("code", code);
			return new WWWRequest(Post("coupon", body));
		}

		/// <summary>
		/// The server answers {"proof":...} for a receipt it accepts; see CheckVerifiedPurchaseResult.
		/// </summary>
		public IRequest<JSONObject> VerifyPurchase(string receipt, string nonce) {
			if (string.IsNullOrEmpty(receipt) || string.IsNullOrEmpty(nonce))
				return new FailedRequest(RequestStatus.FAIL_BAD, "No receipt or nonce");
			JSONObject body = new JSONObject();
			body.Add("receipt", receipt);
			body.Add("nonce", nonce);
			return new WWWRequest(Post("purchase", body));
		}

		/// <summary>
		/// True only when the reply carries the server's proof of this nonce.
		/// </summary>
		public bool CheckVerifiedPurchaseResult(JSONObject result, string nonce) {
			if (result == null || string.IsNullOrEmpty(nonce))
				return false;
			string proof = result.GetString("proof");
			return proof != null && proof == WebData.HexDigest(PurchaseKey, nonce);
		}

		/// <summary>
		/// Scores of the players on the board: {"scores":[{"player":id,"score":n},...]}.
		/// </summary>
		public IRequest<JSONObject> GetScores(string board, string[] playerIds) {
			if (string.IsNullOrEmpty(board))
				return new FailedRequest(RequestStatus.FAIL_BAD, "No board");
			JSONArray players = new JSONArray();
			if (playerIds != null) {
				foreach (string id in playerIds) {
					if (!string.IsNullOrEmpty(id))
						players.Add(id);
				}
			}
			JSONObject body = new JSONObject();
			body.Add("players", players);
			return new WWWRequest(Post("scores/" + Uri.EscapeDataString(board), body));
		}

		public IRequest<JSONObject> PutScore(string board, string playerId, int score) {
			if (string.IsNullOrEmpty(board) || string.IsNullOrEmpty(playerId))
				return new FailedRequest(RequestStatus.FAIL_BAD, "No board or player");
			JSONObject body = new JSONObject();
			body.Add("player", playerId);
			body.Add("score", score);
			return new WWWRequest(Post("scores/" + Uri.EscapeDataString(board) + "/put", body));
		}

		private string Url(string path) {
			return baseUrl + "/" + Uri.EscapeDataString(app) + "/" + path;
		}

		private IEnumerator Get(string path) {
			yield return new WWW(Url(path));
		}

		private IEnumerator Post(string path, JSONObject body) {
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers["Content-Type"] = "application/json";
			yield return new WWW(Url(path), Encoding.UTF8.GetBytes(body.ToString()), headers);
		}
	}
}
